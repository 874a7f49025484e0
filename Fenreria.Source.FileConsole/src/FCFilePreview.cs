/*
 * Steps a preview through the records of the open playback file, one frame or one jump at a time,
 * and reports the frame position to subscribers. It keeps first, last and current frame indices,
 * all starting at 1. Each navigation call returns at once when the file name is empty. Otherwise
 * it adjusts the index under the callback collection's lock, writes it to the playback file's
 * CurrentRecord and raises CurrentFrameIndexChanged. A PlaybackFileRouter registered on the trunk
 * relays playback file name changes, which reset the range to run from 1 to the file's record
 * count. The current frame's time stamp is read from the background persister on demand.
 */
using System;
using System.Globalization;
using System.Linq;

using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces;
using Fenreria.Interfaces.FileConsole;
using Fenreria.Interfaces.Setup;
using EvsaLix.Configuration;
using EvsaLix.Diagnostics;
using Fenreria.TreePattern.Interfaces;
using Fenreria.TreePattern;
using Fenreria.Shared;

namespace Fenreria.Source.FileConsole
{
  public class FCFilePreview : SingletonRefObject,
                               IFilePreview
  {
    #region Private data
    // Callbacks
    private ServerChangeCollection<IFilePreviewChange> _callbackImp;
    // Retain interfaces
    private IPlaybackFile _playbackFile;
    // Other
    private ulong _firstFrameIndex;
    private ulong _lastFrameIndex;
    /// <summary>
    /// Indices are 1-based record numbers within the playback file; _lastFrameIndex is refreshed
    /// only when a new file name arrives.
    /// </summary>
    private ulong _currentFrameIndex;
    private ICoreLogicTrunk _trunk;
    #endregion Private data

    #region Construction
    //Construction
    public FCFilePreview(ICoreLogicTrunk trunk)
    {
     
      _trunk= trunk;
      // The playback file is fetched from the trunk once, so it must be registered there before
      // this preview is constructed.
      _playbackFile = (IPlaybackFile)_trunk.GetInterfaceX(FileConsoleInterfaces.PLAYBACK_FILE.ToString());
      _callbackImp = new ServerChangeCollection<IFilePreviewChange>();
      //Init
      _firstFrameIndex = 1;
      _currentFrameIndex = 1;
      _lastFrameIndex = 1;
      // The handler is attached before the router is registered, so any name notification raised
      // by the refresh below is already handled.
      _router.PlaybackFileNameChange += new Interfaces.Events.Void_Object(_router_PlaybackFileNameChange);

      // Get callback from playbackFile, so you know what is going on
      _trunk.AddCallback(_router);
      _trunk.EventRefresh(_router);

    }

    private void _router_PlaybackFileNameChange(object sender)
    {
      if (!(sender is IPlaybackFile))
      {
        throw new ArgumentException("Expecting IPlaybackFile");
      }
      // A null name leaves the range as it was; otherwise the preview goes back to frame 1 and the
      // last index becomes the file's record count. A newly opened playback file has already gone
      // back to record 1 itself. No lock here: this runs inside the playback file's lock, which
      // Next and the others take inside this one.
      if ((sender as IPlaybackFile).PlaybackFileName != null)
      {
        _lastFrameIndex = _playbackFile.TotalRecords;
        _firstFrameIndex = 1;
        _currentFrameIndex = 1;
        _callbackImp.CallAll(cb => cb.FirstFrameIndexChanged(this));
        _callbackImp.CallAll(cb => cb.LastFrameIndexChanged(this));
        _callbackImp.CallAll(cb => cb.CurrentFrameIndexChanged(this));
      }
    }

    /// <summary>
    /// As a field initializer this runs before the constructor body, so _router is non-null when
    /// the constructor subscribes to it.
    /// </summary>
    private PlaybackFileRouter _router = new PlaybackFileRouter();
    #endregion

    #region IFilePreview Members

    public void Next()
    {
   
      if (_playbackFile.PlaybackFileName == string.Empty)
      {
        return;
      }
      lock (_callbackImp)
      {
        // Stops at the file's record count: with 5 records, a current index of 5 returns
        // unchanged, while 4 becomes 5 and CurrentRecord is set to 5.
        if (_currentFrameIndex == _playbackFile.TotalRecords)
        {
          return;
        }
        _currentFrameIndex++;
        // Writing CurrentRecord makes the playback file notify its own subscribers before this
        // class raises CurrentFrameIndexChanged.
        _playbackFile.CurrentRecord = _currentFrameIndex;
        _callbackImp.CallAll(cb => cb.CurrentFrameIndexChanged(this));
      }
    }

    public void Previous()
    {
    
      if (_playbackFile.PlaybackFileName == string.Empty)
      {
        return;
      }

      lock (_callbackImp)
      {
        // The lower bound here is the literal 1, which equals _firstFrameIndex because that field
        // is only ever set to 1.
        if (_currentFrameIndex == 1)
        {
          return;
        }
        _currentFrameIndex--;
        _playbackFile.CurrentRecord = _currentFrameIndex;
        _callbackImp.CallAll(cb => cb.CurrentFrameIndexChanged(this));
      }
    }

    public void First()
    {
      if (_playbackFile.PlaybackFileName == string.Empty)
      {
        return;
      }
      lock (_callbackImp)
      {
        _currentFrameIndex = 1;
        _playbackFile.CurrentRecord = _currentFrameIndex;
        _callbackImp.CallAll(cb => cb.CurrentFrameIndexChanged(this));
      }
    }

    public void Last()
    {
      if (_playbackFile.PlaybackFileName == string.Empty)
      {
        return;
      }
      lock (_callbackImp)
      {
        // Jumps to TotalRecords as read from the playback file at call time, not to the cached
        // _lastFrameIndex.
        _currentFrameIndex = _playbackFile.TotalRecords;
        _playbackFile.CurrentRecord = _currentFrameIndex;
        _callbackImp.CallAll(cb => cb.CurrentFrameIndexChanged(this));
      }
    }

    public ulong CurrentFrameIndex
    {
      get
      {
        return _currentFrameIndex;
      }
      set
      {
        if (_playbackFile.PlaybackFileName == string.Empty)
        {
          return;
        }
        lock (_callbackImp)
        {
          // Out-of-range values are clamped rather than rejected: with 20 records, 50 becomes 20,
          // 0 becomes 1 and 7 stays 7. The notification fires even when the index did not change.
          if (value > _playbackFile.TotalRecords)
          {
            _currentFrameIndex = _playbackFile.TotalRecords;
          }
          else if (value < _firstFrameIndex)
          {
            _currentFrameIndex = _firstFrameIndex;
          }
          else
          {
            _currentFrameIndex = value;
          }
          _playbackFile.CurrentRecord = _currentFrameIndex;
          _callbackImp.CallAll(cb => cb.CurrentFrameIndexChanged(this));
        }
      }
    }

    /// <summary>
    /// The time stamp that the previewed record was saved with, read from the open file;
    /// DateTime.MinValue when the record can't be read.
    /// </summary>
    public DateTime CurrentFrameDateTime
    {
      get
      {
        // The persister is looked up on every read. The frame is loaded by the current index, and
        // the time stamp is a string in the TIMESTAMP entry of the RAWFRAME node.
        var persister = (IRestoreSettings)_trunk.GetInterfaceX(PersisterInterfaces.BG_PERSISTER.ToString());
        IPersistentStateDictionary frameNode = new PersistentStateDictionary();
        if (persister.ReadFrame(_currentFrameIndex, frameNode) == PersisterStatus.GOOD
            && frameNode.TryGetValue(FrameState.RAWFRAME.ToString(), out IPersistentStateDictionary rawFrame)
            && rawFrame.TryGetValue(RawFrameState.TIMESTAMP.ToString(), out string timeStamp))
        {
          // RoundtripKind keeps the UTC or local kind carried by the string; a string that is
          // present but cannot be parsed throws FormatException instead of falling through to
          // MinValue.
          return DateTime.Parse(timeStamp, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }
        return DateTime.MinValue;
      }
    }

    public ulong FirstFrameIndex
    {
      get
      {
        return _firstFrameIndex;
      }
    }

    public ulong LastFrameIndex
    {
      get
      {
        return _lastFrameIndex;
      }
    }
    #endregion

    #region ISupportServerChange Members

    public bool AddCallback(IServerChange callback)
    {
      lock (_callbackImp)
      {
        if (callback is IFilePreviewChange)
        {
          return _callbackImp.AddCallback(callback as IFilePreviewChange);
        }
        return false;
      }
    }

    public bool RemoveCallback(IServerChange callback)
    {
      lock (_callbackImp)
      {
        if (callback is IFilePreviewChange)
        {
          return _callbackImp.RemoveCallback(callback as IFilePreviewChange);
        }
        return false;
      }
    }


    /// <summary>
    /// Sends all three index notifications to one subscriber so it can read the current position
    /// without waiting for a change.
    /// </summary>
    public void EventRefresh(IServerChange callback)
    {
      if (callback is IFilePreviewChange)
      {
        IFilePreviewChange cb = callback as IFilePreviewChange;
        cb.CurrentFrameIndexChanged(this);
        cb.FirstFrameIndexChanged(this);
        cb.LastFrameIndexChanged(this);
      }
    }

    #endregion

    #region IPersistent Members

    public IPersistentStateDictionary GetState()
    {
      var myDict = new PersistentStateDictionary();
      return myDict;  //Intentionally empty
    }

    public void SetState(IPersistentStateDictionary nodes)
    {
   //Intentionally blank
    }

    #endregion
  }
}
