/*
 * Holds four on/off switches for the file console, covering capture settings, the playback file,
 * the file preview and the playback rate, and tells subscribers when one flips. Each setter
 * returns early on an equal value. Otherwise it changes the field and calls every
 * IFileConsoleAccessChange subscriber while holding the callback collection's lock, which
 * AddCallback and RemoveCallback also take. GetState saves the four flags under enum member names,
 * and SetState writes them back through the setters, so a restore notifies only for flags that
 * differ.
 */
using Fenreria.Interfaces.FileConsole;
using EvsaLix.Diagnostics;
using Fenreria.TreePattern;
using EvsaLix.Configuration;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Shared;


namespace Fenreria.Source.FileConsole
 {
  public class FCFileConsoleAccess : SingletonRefObject,
                                     IFileConsoleAccess
  {
    #region Private data
    // State
    private bool _captureSettingsOn;
    /// <summary>
    /// The playback file and playback rate switches start on; capture settings and file preview
    /// start off.
    /// </summary>
    private bool _playbackFileOn = true;
    private bool _filePreviewOn;
    private bool _playbackRateOn = true;
    // Callbacks
    private ServerChangeCollection<IFileConsoleAccessChange> _callbackImp;
    //Retained interface
    private ICoreLogicTrunk _trunk;
    #endregion Private data

    //Construction
    public FCFileConsoleAccess(ICoreLogicTrunk trunk)
    {      
      _trunk = trunk;
      _callbackImp = new ServerChangeCollection<IFileConsoleAccessChange>(); 
    }

    #region IFileConsoleAccess Members

    public bool CaptureSettingsOn
    {
      get
      {
        return _captureSettingsOn;
      }
      set
      {
        // Setting the same value again does nothing, so assigning true twice fires
        // CaptureSettingsOnChanged once.
        if (value == _captureSettingsOn)
        {
          return;
        }
        // Subscribers are called while this lock is held, so the subscriber list cannot change
        // during CallAll.
        lock (_callbackImp)
        {
          _captureSettingsOn = value;
          _callbackImp.CallAll(cb => cb.CaptureSettingsOnChanged(this));
        }
      }
    }

    public bool PlaybackFileOn
    {
      get
      {
        return _playbackFileOn;
      }
      set
      {
        if (_playbackFileOn == value)
        {
          return;
        }
        lock (_callbackImp)
        {
          _playbackFileOn = value;
          _callbackImp.CallAll(cb => cb.PlaybackFileOnChanged(this));
        }
      }
    }

    public bool FilePreviewOn
    {
      get
      {
        return _filePreviewOn;
      }
      set
      {
        if (_filePreviewOn == value)
        {
          return;
        }
        lock (_callbackImp)
        {
          _filePreviewOn = value;
          _callbackImp.CallAll(cb => cb.FilePreviewOnChanged(this));
        }
      }
    }

    public bool PlaybackRateOn
    {
      get
      {
        return _playbackRateOn;
      }
      set
      {
        if (_playbackRateOn == value)
        {
          return;
        }
        lock (_callbackImp)
        {
          _playbackRateOn = value;
          _callbackImp.CallAll(cb => cb.PlaybackRateOnChanged(this));
        }
      }
    }

    #endregion

    #region ISupportServerChange Members

    public bool AddCallback(IServerChange callback)
    {
      lock (_callbackImp)
      {
        if (callback is IFileConsoleAccessChange)
        {
          return _callbackImp.AddCallback(callback as IFileConsoleAccessChange);
        }
        return false;
      }
    }

    public bool RemoveCallback(IServerChange callback)
    {
      lock (_callbackImp)
      {
        if (callback is IFileConsoleAccessChange)
        {
          return _callbackImp.RemoveCallback(callback as IFileConsoleAccessChange);
        }
        return false;
      }
    }

    /// <summary>
    /// Replays all four notifications to one subscriber, whether or not anything changed, so it can
    /// read the current switches.
    /// </summary>
    public void EventRefresh(IServerChange callback)
    {
      if (callback is IFileConsoleAccessChange)
      {
        IFileConsoleAccessChange cb = callback as IFileConsoleAccessChange;
        cb.CaptureSettingsOnChanged(this);
        cb.PlaybackFileOnChanged(this);
        cb.FilePreviewOnChanged(this);
        cb.PlaybackRateOnChanged(this);
      }
    }

    #endregion

    #region IPersistent Members

    public IPersistentStateDictionary GetState()
    {
      // Keys are the ToString names of FCFileConsoleAccessState members, and SetState must look
      // them up under the same names.
      var myDict = new PersistentStateDictionary();
      // Add all the control state property values 
      myDict[FCFileConsoleAccessState.CAPTURE_SETTINGS_ON.ToString()] = _captureSettingsOn;
      myDict[FCFileConsoleAccessState.PLAYBACK_FILE_ON.ToString()] = _playbackFileOn;
      myDict[FCFileConsoleAccessState.FILE_PREVIEW_ON.ToString()] = _filePreviewOn; 
      myDict[FCFileConsoleAccessState.PLAYBACK_RATE_ON.ToString()]= _playbackRateOn;
      return myDict;
    }

    /// <summary>
    /// Values are applied through the public setters rather than the fields, so each restored flag
    /// that differs from its current value raises its change notification.
    /// </summary>
    public void SetState(IPersistentStateDictionary nodes)
    {
      // Apply to the state the control state property values persisted
      nodes.TryApplyValue(FCFileConsoleAccessState.CAPTURE_SETTINGS_ON.ToString(), (bool on) => { CaptureSettingsOn = on; });
      nodes.TryApplyValue(FCFileConsoleAccessState.PLAYBACK_FILE_ON.ToString(), (bool on) => { PlaybackFileOn = on; });
      nodes.TryApplyValue(FCFileConsoleAccessState.PLAYBACK_FILE_ON.ToString(), (bool on) => { PlaybackFileOn = on; });
      nodes.TryApplyValue(FCFileConsoleAccessState.FILE_PREVIEW_ON.ToString(), (bool on) => { FilePreviewOn = on; });
      nodes.TryApplyValue(FCFileConsoleAccessState.PLAYBACK_RATE_ON.ToString(), (bool on) => { PlaybackRateOn = on; });
    }

    #endregion
  }
}
