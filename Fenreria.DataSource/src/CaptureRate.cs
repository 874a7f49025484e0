/*
 * Counts the frames it receives as a frame computer and reports the count to subscribers once a
 * second, then resets it to zero. It registers itself with the frame computer manager and with the
 * source start/stop service taken from the trunk. The timer runs only while the source is running;
 * on stop the count is zeroed and a final rate of 0 is reported.
 */
using System;
using System.Threading;
using System.Timers;
using Fenreria.Interfaces;
using Fenreria.Interfaces.ConsoleService;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.DataSource
{
  public class CaptureRate : IFrameComputer,ICaptureRate
  {
    private string _uniqueID;
    private int _numFramesCaught;
    ServerChangeCollection<ICaptureRateChange> _callbackImp;
    private System.Timers.Timer _timer;
       
    /// <summary>
    /// The timer fires every 1000 ms and repeats, but it starts only when UpdateStatus sees the
    /// source running.
    /// </summary>
    public CaptureRate( ICoreLogicTrunk CoreObs )
    {      
      Guid g = Guid.NewGuid();
      _uniqueID = g.ToString();
      _callbackImp = new ServerChangeCollection<ICaptureRateChange>();
      _timer= new System.Timers.Timer(1000);

      var captureManagerObject = CoreObs.GetInterfaceX(DataSourceInterfaces.FRAME_COMPUTER_MANAGER.ToString());
      var frameComputers = captureManagerObject as IManageFrameComputers;
      frameComputers.AddFrameComputer(this);
      var dataSourceObject = CoreObs.GetInterfaceX(DataSourceInterfaces.START_STOP_SOURCE.ToString());
      var ssr = new SourceStartStopChangeRouter();
      ssr.SourceStatusChange += UpdateStatus;
      var dataSourceAsUpdatable = dataSourceObject as ISourceStartStop;
      if (!dataSourceAsUpdatable.AddCallback(ssr))
      {
        throw new InvalidOperationException("CaptureRate is unable to register for DataSource start/stop events");
      }
      _timer.Elapsed += Timer_Elapsed;
      _timer.AutoReset= true;
    }

    /// <summary>
    /// Reports and resets under one lock, so frames counted in between are not lost; 30 frames in a
    /// second report 30, and the next second starts from 0.
    /// </summary>
    private void Timer_Elapsed( object sender, ElapsedEventArgs e )
    {
      lock ( _callbackImp )
      {
        _callbackImp.CallAll(cb => cb.RateChanged( _numFramesCaught));
        _numFramesCaught = 0;
      }

    }
    /// <summary>
    /// FRAME priority places this in the group that receives every frame, even while result and
    /// display computers fall behind.
    /// </summary>
    public FrameComputingPriority ComputingPriority
    {
      get { return FrameComputingPriority.FRAME; }
    }
    public void ReceiveFrame(IFrame frame)
    {
      lock (_callbackImp)
      {
        _numFramesCaught++;
      }
    }
    /// <summary>
    /// All counting happens in ReceiveFrame, so compute has no work to do.
    /// </summary>
    public void ComputeFrame()  { }
    public string UniqueKey
    {
      get { return _uniqueID ; }
    }
    public bool AddCallback( IServerChange callback )
    {
      lock (_callbackImp)
      {
        return _callbackImp.AddCallback(callback as ICaptureRateChange);
      }
    }

    public bool RemoveCallback(IServerChange callback)
    {
      lock (_callbackImp)
      {
        return _callbackImp.RemoveCallback(callback as ICaptureRateChange);
      }
    }
    public void EventRefresh( IServerChange callback ) {  }
    /// <summary>
    /// Any status other than Running counts as stopped: the count is zeroed, the timer halts and a
    /// rate of 0 is sent.
    /// </summary>
    public void UpdateStatus(Object sender)
    {
        if ((sender as ISourceStartStop).Status != DataSourceStatus.Running)
        {
          _numFramesCaught = 0;
          _timer.Stop();
          Timer_Elapsed(null,null);
        }
        else
        {
          _timer.Start();
        }
    }

  }
}
