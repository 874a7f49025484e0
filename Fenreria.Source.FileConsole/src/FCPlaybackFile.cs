/*
 * Tracks which recorded data file is being played back and the record range within it. It keeps a
 * most-recently-used list of up to ten file names, persisted through the settings helper, and
 * stops or restarts the data source. Setting PlaybackFileName opens the file in the background
 * persister, reads its frame count, resets the range to start at record 1 and raises
 * PlaybackFileNameChanged; components such as the file preview follow it through
 * IPlaybackFileChange callbacks. The run-control methods reach ISourceStartStop through the trunk
 * and stop or restart it only while it is running, on tasks nobody waits for. _firedFileNotFound
 * links FileNotFoundAbortRun to the next ResetRun, which consumes the flag instead of restarting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Fenreria.Interfaces.FileConsole;
using EvsaLix.Configuration;
using EvsaLix.Extensions;
using Fenreria.TreePattern;
using Fenreria.Interfaces.Setup;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Shared;
using Fenreria.Interfaces.DataSource;

namespace Fenreria.Source.FileConsole
{
  public class FCPlaybackFile : SingletonRefObject,
                                IPlaybackFile
  {
    #region Private data
    // States
    private string _playbackFileName = string.Empty;
    /// <summary>
    /// Holds the name of the file dropped after a not-found abort; it is cleared whenever a new
    /// file name is accepted.
    /// </summary>
    private string _failedFile = string.Empty;
    private List<string> _playbackFileRecentList;
    // Callbacks
    private ServerChangeCollection<IPlaybackFileChange> _callbackImp;
    // Retained interfaces
    private IRestoreSettings _persister;
    private ISettingsHelper _settingsHelper;
    private ulong _startRecord;
    private ulong _numRecords;
    private ulong _totalNumRecords;
    /// <summary>
    /// Record numbers are 1-based once a file is open; all four stay 0 until then.
    /// </summary>
    private ulong _currentRecord;
    private ICoreLogicTrunk _fcTrunk;
    /// <summary>
    /// Set by FileNotFoundAbortRun so that repeated not-found reports act only once; the next
    /// ResetRun clears it.
    /// </summary>
    private bool _firedFileNotFound;
    #endregion Private data

    #region Construction
    public FCPlaybackFile(ICoreLogicTrunk trunk)
    {
      _fcTrunk = trunk;
      // The background persister and the settings helper must both be registered on the trunk
      // already; if either is missing, construction throws InvalidOperationException.
      _persister = (IRestoreSettings)_fcTrunk.GetInterfaceX(PersisterInterfaces.BG_PERSISTER.ToString());
      if (_persister == null)
      {
        throw new InvalidOperationException("FCPlaybackFile was unable to find a FCPersister");
      }
      //Retain interfaces
      _settingsHelper = (ISettingsHelper)_fcTrunk.GetInterfaceX(PersisterInterfaces.SETTINGS_HELPER.ToString());
      if (_settingsHelper == null)
      {
        throw new InvalidOperationException("FCPlaybackFile was unable to find a SettingsHelper");
      }
      // Recent list creation
      _playbackFileRecentList = new List<string>();
      // The recent list is loaded from, and saved back to, the same Recent_DataFileList settings
      // key.
      _settingsHelper.ReadStringList("Recent_DataFileList", _playbackFileRecentList);
      
        _callbackImp = new ServerChangeCollection<IPlaybackFileChange>();
        // Init 
        _startRecord = 0;
        _numRecords = 0;
        _currentRecord = 0;
        _totalNumRecords = 0;
    }
    #endregion Construction

    #region IPlaybackFile Members

    public string PlaybackFileName
    {
      get
      {
        return _playbackFileName;
      }
      set
      {
        // Not sure why we have got a empty file here.
        if((value == string.Empty) || (value == null))
        {
            // An empty or null name leaves the current file open and only reports EmptyFileName to
            // subscribers.
            _callbackImp.CallAll(cb => cb.EmptyFileName(this));
            return;
        }

        if (_playbackFileName == value)
        {
          return;
        }
        lock (this)
        {

          _playbackFileName = value;
          _failedFile = string.Empty;
          // Removing the name first moves a reopened file to the front instead of listing it
          // twice. If ten other names are already listed, the oldest, at index 9, is dropped so
          // the list holds ten after the insert.
          _playbackFileRecentList.Remove(_playbackFileName);
          if (_playbackFileRecentList.Count == 10)
          {
            _playbackFileRecentList.RemoveAt(9);
          }
          _playbackFileRecentList.Insert(0, _playbackFileName);
          _settingsHelper.WriteStringList("Recent_DataFileList", _playbackFileRecentList);
          _settingsHelper.Persist();
          // Set the file in the platform data file so the FrameTimeStamp call will work
          _persister.Set(_playbackFileName);
          
          // Read after Set so the count belongs to the new file; TotalRecordsChanged fires only
          // when the count differs from the previous file's.
          ulong totalNumRecords = _persister.NumFramesPersisted;
          if (_totalNumRecords != totalNumRecords)
          {
            _totalNumRecords = totalNumRecords;
            _callbackImp.CallAll(cb => cb.TotalRecordsChanged(this));
          }
          // Order matters here. NumberOfRecords clamps against _totalNumRecords, which is updated
          // above. StartRecord and CurrentRecord ignore writes while the name is empty, so the
          // name is stored first. The name notification goes last so subscribers see the finished
          // range.
          NumberOfRecords = _totalNumRecords;
          StartRecord = 1;
          CurrentRecord = 1;
          _callbackImp.CallAll(cb => cb.PlaybackFileNameChanged(this));
        }
      }
    }

    public string FailedFileName
    {
        get { return _failedFile; }
    }

    public IList PlaybackFileRecentList
    {
      get
      {
        // Returns a fresh copy, so callers can't change the stored recent list.
        IList returnList = new List<string>();
        foreach (string fileName in _playbackFileRecentList)
        {
          returnList.Add(fileName);
        }
        return returnList;
      }
    }

    public ulong StartRecord
    {
      get
      {
        return _startRecord;
      }
      set
      {
        if (_playbackFileName == string.Empty)
        {
          return;
        }

        if (_startRecord == value)
        {
          return;
        }
        lock (this)
        {
          // Clamped to the range 1 through the total: with 20 records, 25 becomes 20 and 0 becomes
          // 1. The equality check above runs on the raw value, before clamping.
          if (value > _totalNumRecords)
          {
            _startRecord = _totalNumRecords;
          }
          else if (value < 1)
          {
            _startRecord = 1;
          }
          else
          {
            _startRecord = value;
          }
          _callbackImp.CallAll(cb => cb.StartRecordChanged(this));
        }
      }
    }

    public ulong CurrentRecord
    {
      get
      {
        return _currentRecord;
      }
      set
      {
        if (_playbackFileName == string.Empty)
        {
          return;
        }
        lock (this)
        {
          // Unlike StartRecord, the value is not clamped. The notification is raised outside the
          // lock, and even when the value is unchanged.
          _currentRecord = value;
        }
        _callbackImp.CallAll(cb => cb.CurrentRecordChanged(this));
      }
    }

    public ulong NumberOfRecords
    {
      get
      {
        return _numRecords;
      }
      set
      {
        if (_numRecords == value)
        {
          return;
        }
        lock (this)
        {
          // There is no open-file check here; with 20 records, 30 becomes 20 and 0 becomes 1.
          if (value > _totalNumRecords)
          {
            _numRecords = _totalNumRecords;
          }
          else if (value < 1)
          {
            _numRecords = 1;
          }
          else
          {
            _numRecords = value;
          }
          _callbackImp.CallAll(cb => cb.NumberOfRecordsChanged(this));
        }
      }
    }

    public ulong TotalRecords
    {
      get 
      {
        return _totalNumRecords;
      }
    }

    public void AbortRun()
    {
      ISourceStartStop sss = (ISourceStartStop)_fcTrunk.GetInterfaceX(Interfaces.DataSource.DataSourceInterfaces.START_STOP_SOURCE.ToString());
      if (sss == null)
      {
        throw new InvalidOperationException("Can't find the interface to call stop");
      }
      if (sss.Status == DataSourceStatus.Running)
      {
        // Stop runs on a thread-pool task that nobody waits for, so the source may still be
        // running when subscribers get PlaybackFileNameChanged.
        Task.Run(() => sss.Stop()).Forget();
        _callbackImp.CallAll(cb => cb.PlaybackFileNameChanged(this));
      }
    }
  
    /// <summary>
    /// Stops a running source, then reports the exception to subscribers even if the source was not
    /// running.
    /// </summary>
    public void ErrorAbortRun(Exception ex)
    {
        AbortRun();
        _callbackImp.CallAll(cb => cb.PlaybackErrorOccurred(ex));
    }

    public void FileNotFoundAbortRun()
    {
      ISourceStartStop sss = (ISourceStartStop)_fcTrunk.GetInterfaceX(Interfaces.DataSource.DataSourceInterfaces.START_STOP_SOURCE.ToString());
      if (sss == null)
      {
        throw new InvalidOperationException("Expecting an ISourceStartStop");
      }
      if (sss.Status == DataSourceStatus.Running)
      {
        Task.Run(() =>
        {
          sss.Stop();
        }).Forget();
        

        // Only the first not-found report drops the file from the recent list and clears the name.
        // The field is written directly, bypassing the setter, so no EmptyFileName or
        // PlaybackFileNameChanged is raised and the record fields keep their values.
        if (_firedFileNotFound == false)
        {
          _playbackFileRecentList.Remove(_playbackFileName);
          _settingsHelper.WriteStringList("Recent_DataFileList", _playbackFileRecentList);
          _settingsHelper.Persist();
          _failedFile = _playbackFileName;
          _playbackFileName = string.Empty;
          _callbackImp.CallAll(cb => cb.FileNotFoundChanged(this));
        }
        _firedFileNotFound = true;
      }
    }

    public void ResetRun()
    {
      // A pending not-found abort is consumed here: the flag is cleared and the source is not
      // restarted.
      if (_firedFileNotFound)
      {
        _firedFileNotFound = false;
        return;
      }
      ISourceStartStop sss = (ISourceStartStop)_fcTrunk.GetInterfaceX(Interfaces.DataSource.DataSourceInterfaces.START_STOP_SOURCE.ToString());
      if (sss == null)
      {
        throw new InvalidOperationException("Can't find the interface to call start and stop");
      }
      if (sss.Status == DataSourceStatus.Running)
      {
        // Stop, a 100 ms pause and Start run in order on one background task that the caller does
        // not wait for.
        Task.Run(() =>
        {
          sss.Stop();
          Thread.Sleep(100); //Intentional Thread Sleep
          sss.Start();
        }).Forget();
      }
    }

    /// <summary>
    /// Update the recent file list if a file was missing.
    /// </summary>
    /// <param name="missingFile">Name of the file that is missing</param>
    //This member function has been added to fix the moved file related issue.
    public void UpdateFileList(string missingFile)
    {
      // Only a name that is in the list causes the settings to be written and persisted.
      if (_playbackFileRecentList.Contains(missingFile))
      {
        _playbackFileRecentList.Remove(missingFile);
        _settingsHelper.WriteStringList("Recent_DataFileList", _playbackFileRecentList);
        _settingsHelper.Persist();
      }
    }

    #endregion

    #region ISupportServerChange Members

    public bool AddCallback(IServerChange callback)
    {
      lock ( _callbackImp)
      {
        if (callback is IPlaybackFileChange)
        {
          return _callbackImp.AddCallback(callback as IPlaybackFileChange);
        }
        return false;
      }
    }

    public bool RemoveCallback(IServerChange callback)
    {
      lock (_callbackImp)
      {
        if (callback is IPlaybackFileChange)
        {
          return _callbackImp.RemoveCallback(callback as IPlaybackFileChange);
        }
        return false;
      }
    }

    /// <summary>
    /// Replays all five notifications to one subscriber so it can read the current file and range.
    /// </summary>
    public void EventRefresh(IServerChange callback)
    {
      if (callback is IPlaybackFileChange)
      {
        IPlaybackFileChange cb = callback as IPlaybackFileChange;
        cb.NumberOfRecordsChanged(this);
        cb.PlaybackFileNameChanged(this);
        cb.StartRecordChanged(this);
        cb.CurrentRecordChanged(this);
        cb.TotalRecordsChanged(this);
      }
    }

    #endregion

    #region IPersistent Members

    public IPersistentStateDictionary GetState()
    {
      var myDict = new PersistentStateDictionary();
      return myDict;
    }

    public void SetState(IPersistentStateDictionary nodes)
    {
    }

    #endregion
  }
}
