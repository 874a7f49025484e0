/*
 * Receives raw frames from a consumer, builds each into a buffered frame through a processor, and
 * hands it to three groups of frame computers: frame, result and display. UpdateData is the entry
 * point for each raw frame: it fills a frame from the buffer, counts finished frames against an
 * optional limit, and calls DistributeFrame. DistributeFrame gives the frame to every computer in
 * a group before asking each one to compute. When frame priority is on and the source is running,
 * result and display computers run for one frame at a time on a low-priority thread, while frame
 * computers see every frame. Source start/stop and ultracal events set the running and
 * display-only flags that steer this path.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvsaLix.Configuration;
using EvsaLix.Extensions;
using Fenreria.Interfaces;
using Fenreria.Interfaces.ConsoleService;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.DataSource
{
  public class Capture
    : SingletonRefObject,
      ICapture,
      IPersistent,
      ISupportServerChange,
      IManageFrameComputers,
      IManageFrameComputersImmediate
  {
    private readonly IFrameBuffer _buffer;
    /// <summary>
    /// Subscribers that get priority changes, frame-count changes and end-of-distribution
    /// callbacks.
    /// </summary>
    private readonly ServerChangeCollection<ICaptureChange> _callbackImp;
    private readonly IConsumer _consumer;
    private readonly IProcessor _processor;
    private readonly ISourceStartStop _sourceStartStop;

    /// <summary>
    /// Guards _currentFrame where it is read or replaced outside the raw-frame path in UpdateData.
    /// </summary>
    private readonly object _frameLock = new object();

    /// <summary>
    /// The lists are immutable and replaced whole under _listLock, so any code holding a reference
    /// walks a stable snapshot while computers are added or removed.
    /// </summary>
    private ImmutableList<IFrameComputer> _frameComputers = ImmutableList<IFrameComputer>.Empty;
    private ImmutableList<IFrameComputer> _resultComputers = ImmutableList<IFrameComputer>.Empty;
    private ImmutableList<IFrameComputer> _displayComputers = ImmutableList<IFrameComputer>.Empty;
    private readonly object _listLock = new object();

    private IFrame _currentFrame;
    private bool _dataSourceRunning;
    private bool _framePriority;
    /// <summary>
    /// SequenceID of the last frame handed to the low-priority pass; StatusUpdated compares against
    /// it so the same frame is not sent through that pass twice.
    /// </summary>
    private ulong _lastPrioritySequenceNum;
    private IFrame _lowPriorityFrame;
    /// <summary>
    /// Counts completed frames toward _numFramesToCapture, where zero means no limit; it is reset
    /// when the source stops.
    /// </summary>
    private int _numFramesCaptured;
    private int _numFramesToCapture;
    /// <summary>
    /// True while the low-priority thread runs; DistributeFrame starts no new pass until it clears.
    /// </summary>
    private bool _resultsRunning;
    /// <summary>
    /// Set once the capture limit is reached; UpdateData drops incoming raw frames until StopFrames
    /// clears it after the source stops.
    /// </summary>
    private bool _stopDistribution;
    private bool _suspend;
    /// <summary>
    /// Mirrors the ultracal in-process state; while it is true only display computers receive and
    /// compute frames.
    /// </summary>
    private bool _toDisplayOnly;
    /// <summary>
    /// Starts true so the first raw frame takes a fresh buffer frame; false means the processor
    /// needs more raw data for the same frame.
    /// </summary>
    private bool _processorDone = true;

    #region Constructor
    /// <summary>
    /// Subscribes to the consumer's NewFrame, source start/stop and ultracal events, and throws if
    /// any registration fails.
    /// </summary>
    public Capture( ISourceStartStop sourceStartStop,
                    IFrameBuffer frameBuffer,
                    IProcessor processor,
                    IConsumer consumer,
                    IUltracalNotification ultracalNotification )
    {
      if ( ultracalNotification is null )
      {
        throw new ArgumentNullException( nameof( ultracalNotification ) );
      }

      _callbackImp = new ServerChangeCollection<ICaptureChange>();
      _buffer = frameBuffer ?? throw new ArgumentException("frameBuffer not found in trunk");
      _processor = processor ?? throw new ArgumentException("processor not found in trunk");
      _consumer = consumer ?? throw new ArgumentException("consumer not found in trunk");
      _consumer.NewFrame += UpdateData;

      _sourceStartStop = sourceStartStop ?? throw new ArgumentException("sourceStartStop not found in trunk");

      var ssr = new SourceStartStopChangeRouter();
      ssr.SourceStatusChange += StatusUpdated;
      if (!_sourceStartStop.AddCallback(ssr))
      {
        throw new Exception("Capture unable to register for the SourceStart event");
      }

      var ur = new UltracalRouter();
      ur.StatusChanged += ur_StatusChanged;
      if (!ultracalNotification.AddCallback(ur))
      {
        throw new InvalidOperationException("Capture was unable to register for ultracal change events");
      }
      // An immediate refresh sets _toDisplayOnly from the current ultracal state instead of
      // waiting for the next change.
      ultracalNotification.EventRefresh(ur);
    }
    #endregion

    #region ICapture
    /// <summary>
    /// Both sizes come from the raw source's current frame format, or from a 640x480 default when
    /// that format cannot be read.
    /// </summary>
    public ulong BufferedFrameSize
    {
      get { return _buffer.FrameSize(GetTmpRawFrame()); }
    }

    public ulong MaxBufferedFrames
    {
      get { return _buffer.MaxFrames(GetTmpRawFrame()); }
    }

    public int NumFramesToProcess
    {
      get
      {
        return _numFramesToCapture;
      }
      set
      {
        // Negative counts become 0, meaning no limit; setting the same value raises no callback.
        if (value < 0)
        {
          value = 0;
        }

        if (_numFramesToCapture == value)
        {
          return;
        }
        _numFramesToCapture = System.Math.Min(value, Int32.MaxValue);
        _callbackImp.CallAll(cb => cb.NumToProcessChanged(this));
      }
    }

    public bool AddCallback(IServerChange callback)
    {
      // Callbacks are cast to ICaptureChange; any other type reaches the collection as null.
      return _callbackImp.AddCallback(callback as ICaptureChange);
    }

    public bool RemoveCallback(IServerChange callback)
    {
      return _callbackImp.RemoveCallback(callback as ICaptureChange);
    }

    /// <summary>
    /// Pushes the current priority and count to a single subscriber so it starts in step with the
    /// current state.
    /// </summary>
    public void EventRefresh(IServerChange callback)
    {
      var cbo = callback as ICaptureChange;
      if ( cbo == null )
      {
        return;
      }
      cbo.PriorityChanged(this);
      cbo.NumToProcessChanged(this);
    }

    /// <summary>
    /// Only priority and frame count are saved, under the keys that SetState reads back.
    /// </summary>
    public IPersistentStateDictionary GetState()
    {
      IPersistentStateDictionary ret = new PersistentStateDictionary();
      ret["FRAME_PRIORITY"] = _framePriority;
      ret["NUM_FRAMES"] = _numFramesToCapture;
      return ret;
    }

    /// <summary>
    /// Values are set through the property setters so subscribers get change callbacks; a missing
    /// key leaves that value unchanged.
    /// </summary>
    public void SetState(IPersistentStateDictionary nodes)
    {
      if (nodes == null)
        return;

      if (nodes.ContainsKey("FRAME_PRIORITY"))
      {
        FramePriority= (bool) nodes["FRAME_PRIORITY"];
      }

      if (nodes.ContainsKey("NUM_FRAMES"))
      {
        NumFramesToProcess = (int) nodes["NUM_FRAMES"];
      }
    }

    /// <summary>
    /// The add runs on a thread-pool task, so the computer may not be in its list yet when this
    /// returns.
    /// </summary>
    public void AddFrameComputer(IFrameComputer frameComputer)
    {
      if (frameComputer is null)
      {
        throw new ArgumentNullException(nameof(frameComputer));
      }

      Task.Run(() => ((IManageFrameComputersImmediate)this).AddFrameComputerImmediate(frameComputer)).Forget();
    }

    public void RemoveFrameComputer(IFrameComputer frameComputer)
    {
      if (frameComputer is null)
      {
        throw new ArgumentNullException(nameof(frameComputer));
      }

      Task.Run(() => ((IManageFrameComputersImmediate)this).RemoveFrameComputerImmediate(frameComputer)).Forget();
    }

    /// <summary>
    /// Replaces the current frame and distributes it on the caller's thread.
    /// </summary>
    public void ComputeFrame(IFrame f)
    {
      lock ( _frameLock )
      {
        _currentFrame = f;
      }
      DistributeFrame();
    }

    public bool SuspendFrames
    {
      get
      {
        return _suspend;
      }
      // Suspending stops display computers from receiving and computing. Resuming with a frame on
      // hand redistributes that frame on a task so displays catch up.
      set
      {
        _suspend = value;
        if (_currentFrame == null || _suspend)
          return;
        DistributeFrameOnNewThread();
      }
    }
    public void StopFrames()
    {

      // The source is stopped on a task; once Stop returns, _stopDistribution is cleared so frames
      // flow again after a restart.
      Task.Run(() =>
      {
        _sourceStartStop.Stop();
        _stopDistribution = false;
      }).Forget();

      Thread.Sleep(1);
    }

    public bool FramePriority
    {
      get
      {
        return _framePriority;
      }
      set
      {
        // When priority is on and the source is running, DistributeFrame moves result and display
        // computers to the low-priority thread.
        if (_framePriority == value)
        {
          return;
        }

        _framePriority = value;

        lock(_callbackImp)
        {
          _callbackImp.CallAll(cb => cb.PriorityChanged(this));
        }
      }
    }
    #endregion


    #region IManageFrameComputersImmediate
    void IManageFrameComputersImmediate.RemoveFrameComputerImmediate(IFrameComputer frameComputer)
    {
      lock (_listLock)
      {
        // The computer's current ComputingPriority picks the list; removing a computer that is not
        // in the list leaves the list unchanged.
        switch (frameComputer.ComputingPriority)
        {
          case FrameComputingPriority.FRAME:
            _frameComputers = _frameComputers.Remove(frameComputer);
            break;
          case FrameComputingPriority.RESULT:
            _resultComputers = _resultComputers.Remove(frameComputer);
            break;
          case FrameComputingPriority.DISPLAY:
            _displayComputers = _displayComputers.Remove(frameComputer);
            break;
        }
      }
    }

    /// <summary>
    /// Each list holds a computer at most once. A newly added computer is given the current frame
    /// and computes at once, outside the lock, so it has data before the next frame arrives.
    /// </summary>
    void IManageFrameComputersImmediate.AddFrameComputerImmediate(IFrameComputer frameComputer)
    {
      bool addOccured = false;
      lock (_listLock)
      {
        switch (frameComputer.ComputingPriority)
        {
          case FrameComputingPriority.FRAME:
            if (!_frameComputers.Contains(frameComputer))
            {
              _frameComputers = _frameComputers.Add(frameComputer);
              addOccured = true;
            }
            
            break;
          case FrameComputingPriority.RESULT:
            if (!_resultComputers.Contains(frameComputer))
            {
              _resultComputers = _resultComputers.Add(frameComputer);
              addOccured = true;
            }
            
            break;
          case FrameComputingPriority.DISPLAY:
            if (!_displayComputers.Contains(frameComputer))
            {
              _displayComputers = _displayComputers.Add(frameComputer);
              addOccured = true;
            }
            break;
        }
      }

      if (!addOccured || _currentFrame == null)
      {
        return;
      }

      ((IReceiveFrames)frameComputer).ReceiveFrame(_currentFrame);
      frameComputer.ComputeFrame();
    }
    #endregion

    /// <summary>
    /// Each raw frame from the consumer is processed into a frame, and only a frame for which
    /// Process returns true is counted and distributed.
    /// </summary>
    public void UpdateData(IRawFrame frame)
    {
      if (_stopDistribution)
      {
        return;
      }

      IFrame frm;
      // A frame is reused only when the processor is still filling it and the dimensions match, so
      // a multi-part frame is built in place; a size change starts a new buffer frame.
      if (!_processorDone &&
          _currentFrame.Height == frame.Height &&
          _currentFrame.Width == frame.Width)
      {
        frm = _currentFrame;
      }
      else
      {
        frm = _buffer.GetFrame(frame);
      }

      try
      {
        _processorDone = _processor.Process(frame, frm);
      }
      catch (OutOfMemoryException)
      {
        _buffer.NumFrames--;
        GC.Collect();
        GC.WaitForPendingFinalizers();
        _processorDone = _processor.Process(frame, frm);
      }

      _currentFrame = frm;

      if (!_processorDone)
      {
        return;
      }

      // Example: with a limit of 3, the third finished frame raises the count to 3, sets
      // _stopDistribution and stops the source, and that frame is still distributed below.
      if (_numFramesToCapture > 0)
      {
        _stopDistribution = ++_numFramesCaptured >= _numFramesToCapture;
        if (_stopDistribution)
        {
          StopFrames();
        }
      }

      DistributeFrame();
      // Locked on the same collection object as the FramePriority setter, so finish and priority
      // callbacks do not interleave.
      lock (_callbackImp)
      {
        // Timing sensitive callback for sending all data for a single frame...
        _callbackImp.CallAll(cb => cb.DistributeFrameFinished(this));
      }
    }

    /// <summary>
    /// Runs each computer in order. On out-of-memory it collects and retries once. A second failure
    /// shrinks the buffer by one frame and skips the rest of the group for this frame, unless only
    /// one frame is left, in which case the error propagates.
    /// </summary>
    private void ComputeFrame( IReadOnlyList<IFrameComputer> computers )
    {
      foreach ( var computer in computers )
      {
        try
        {
         computer.ComputeFrame();
        }
        catch (OutOfMemoryException)
        {
          GC.Collect();
          GC.WaitForPendingFinalizers();
          try
          {
            computer.ComputeFrame();
          }
          catch (OutOfMemoryException)
          {
            if (_buffer.NumFrames == 1)
            {
              throw;
            }
            _buffer.NumFrames--;
            return;
          }
        }
      }
    }

    /// <summary>
    /// Within each group, every computer receives the frame before any ComputeFrame call.
    /// </summary>
    private void DistributeFrame()
    {
      List<IFrameComputer> copyResultComputers;
      List<IFrameComputer> copyDisplayComputers;
      IFrame frame;

      lock ( _frameLock )
      {
        frame = _currentFrame;
      }

      // Display-only mode skips frame and result computers.
      if ( !_toDisplayOnly )
      {
        ReceiveFrame( _frameComputers, frame );
      }

      // Without priority, or with the source stopped, all groups receive and compute on this
      // thread.
      if ( !FramePriority || !_dataSourceRunning ) // This check is for when the consumer is iterating to get multiple frames e.g. multi-pass
      {
        if ( !_toDisplayOnly )
        {
          ReceiveFrame( _resultComputers, frame );
        }
        if ( !_suspend )
        {
          ReceiveFrame( _displayComputers, frame );
        }

        if ( !_toDisplayOnly )
        {
          ComputeFrame( _frameComputers );
          ComputeFrame( _resultComputers );
        }

        if ( !_suspend )
        {
          ComputeFrame( _displayComputers );
        }
      }
      else
      {
        // Frames that arrive while a low-priority pass runs go only to frame computers.
        if ( !_resultsRunning )
        {
          _resultsRunning = true;
          _lastPrioritySequenceNum = _currentFrame.SequenceID;
          // The earlier protect state is saved so that protection is released for fnum below only
          // when this call turned it on.
          var inWriteProtect = _buffer.WriteProtectOn || _buffer.WriteProtectAllOn;
          _buffer.WriteProtectOn = true;
          var fnum = _buffer.CurrentFrameNum;
          _lowPriorityFrame = _currentFrame;
          // Copies fix the set of computers the background thread works on, whatever is added or
          // removed later.
          copyResultComputers = new List<IFrameComputer>();
          if (!_toDisplayOnly)
          {
            foreach (var resultComputer in _resultComputers)
            {
              copyResultComputers.Add(resultComputer);
            }

            ReceiveFrame(copyResultComputers, _lowPriorityFrame);
          }

          copyDisplayComputers = new List<IFrameComputer>();
          foreach ( var fc in _displayComputers )
          {
            copyDisplayComputers.Add( fc );
          }

          if ( !_suspend )
          {
            ReceiveFrame( copyDisplayComputers, _lowPriorityFrame );
          }

          // Receive has already run on this thread; the background thread only computes, and its
          // finally clears _resultsRunning even if a computer throws.
          var thread = new Thread( delegate()
          {
            try
            {
              if (!_toDisplayOnly)
              {
                ComputeFrame(copyResultComputers);
              }
              if (!_suspend)
              {
                ComputeFrame(copyDisplayComputers);
              }
            }
            catch (Exception e)
            {
              // Traced as Forget traces a fault of the other background passes, so a computer that
              // throws neither ends the program nor stops later passes.
              System.Diagnostics.Trace.TraceError(e.ToString());
            }
            finally
            {
              _resultsRunning = false;
            }
          } );

          if ( !inWriteProtect )
            _buffer.ReleaseWriteProtect( fnum );
            
          // Lowest priority makes this pass yield to the threads on the capture path.
          thread.Priority = ThreadPriority.Lowest;
          thread.Name = "Fenreria.Capture.DistributeFrame";
          thread.Start();
        }
        // Frame computers compute on every frame, whether or not a low-priority pass is running.
        ComputeFrame( _frameComputers );
      }
    }

    /// <summary>
    /// Skipped while any display computer that is an IUltracal reports that an ultracal is in
    /// process.
    /// </summary>
    private void DistributeFrameOnNewThread()
    {
        if (_displayComputers.OfType<IUltracal>().Any(u => u.UltracalInProcess))
        {
            return;
        }

        Task.Run((() => { DistributeFrame();})).Forget();
    }

    /// <summary>
    /// Reads the format from the raw source in the consumer's trunk. A missing source or any
    /// exception gives the default format.
    /// </summary>
    private IRawFrameFormat GetTmpRawFrame()
    {
      IRawFrameFormat returnObject = null;

      if ( _consumer.RawDataSourceTrunk != null )
      {
        try
        {
          var obs = _consumer.RawDataSourceTrunk.GetInterfaceX( "RAW_DATA_SOURCE" );
          returnObject = ( obs as IRawDataSource )?.CurrentFrameFormat;
        }
        catch
        {
          // ignored
        }
      }
      //  return ultimate default if we could not get an object
      return returnObject ?? new RawFrame(640, 480, DataEncoding.S16, 1, 1, BinType.None);
    }
    
    /// <summary>
    /// Uses the same out-of-memory handling as ComputeFrame: one retry after a collection, then
    /// shrink the buffer and skip the rest of the group, or rethrow when one frame is left.
    /// </summary>
    private void ReceiveFrame(IReadOnlyList<IFrameComputer> computers, IFrame frame)
    {
      foreach ( var computer in computers )
      {
        try
        {
          ((IReceiveFrames)computer).ReceiveFrame( frame );
        }
        catch (OutOfMemoryException)
        {
          GC.Collect();
          GC.WaitForPendingFinalizers();
          try
          {
            ((IReceiveFrames)computer).ReceiveFrame(frame);
          }
          catch (OutOfMemoryException)
          {
            if (_buffer.NumFrames == 1)
            {
              throw;
            }
            _buffer.NumFrames--;
            return;
          }
        }
      }
    }

    /// <summary>
    /// Updates the running flag from the source status. On a stop it may redistribute the last
    /// frame that holds data, or give the last frame to the result and display computers.
    /// </summary>
    private void StatusUpdated(Object sender)
    {
      var dss = sender as ISourceStartStop;

      if (dss == null)
      {
        throw new InvalidOperationException("Expecting an ISourceStartStop here");
      }

      _dataSourceRunning = dss.Status == DataSourceStatus.Running;

      IFrame lastFrame;

      lock (_frameLock)
      {
        lastFrame = _currentFrame;
      }

      if (!_dataSourceRunning)
      {
        _numFramesCaptured = 0;
        if (lastFrame == null)
        {
          return;
        }
        // A current frame without data means the stop came mid-frame, so the previous buffer frame
        // becomes current and is distributed.
        if (!lastFrame.HasData)
        {
          // Go back and get the the last frame that has data
          var fnum = _buffer.CurrentFrameNum - 1;
          lock (_frameLock)
          {
            _currentFrame = fnum == 0 ? _buffer.GetFrame(_buffer.NumFrames) : _buffer.GetFrame(fnum);
          }
          DistributeFrame();
          return;
        }
      }

      // Without frame priority, DistributeFrame has already run every group synchronously, so
      // nothing is left to do.
      if (!_framePriority )
      {
        return;
      }

      // Only a stop with a known last frame newer than the last priority frame gets a catch-up
      // pass.
      if (!_dataSourceRunning && lastFrame != null) // This check is for when the consumer is iterating to get multiple frames e.g. multi-pass
      {
        if (_lastPrioritySequenceNum >= lastFrame.SequenceID)
        {
          return;
        }
      }
      else
      {
        return;
      }

      // since _currentFrame is going to be volitile, we are going to snapshot it now.
      _lastPrioritySequenceNum = lastFrame.SequenceID;
      _lowPriorityFrame = lastFrame;

      // Result and display computers receive and compute the snapshot on a task; _suspend still
      // gates the display computers.
      Task.Run((() =>
      {
        ReceiveFrame( _resultComputers, _lowPriorityFrame );
        if ( !_suspend )
        {
          ReceiveFrame( _displayComputers, _lowPriorityFrame );
        }

        ComputeFrame( _resultComputers );
        if ( !_suspend )
        {
          ComputeFrame( _displayComputers );
        }
      } )).Forget();
    }

    /// <summary>
    /// Tracks the ultracal in-process state, which DistributeFrame reads as display-only mode.
    /// </summary>
    private void ur_StatusChanged(Object sender)
    {
      var u = sender as IUltracalNotification;
      if ( u == null )
      {
        throw new InvalidOperationException( "Expected an IUltracalNotification here" );
      }
      _toDisplayOnly = u.UltracalInProcess;
    }
  }
}
