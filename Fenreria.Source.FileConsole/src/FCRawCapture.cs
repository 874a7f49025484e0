using System;
using System.Threading;
using EvsaLix.Configuration;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.FileConsole;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.Setup;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.FileConsole
{
	/// <summary>
	/// The main job of this class is to gather up persistent settings from Persister and apply them to the
	/// raw frame.
	/// </summary>
	public sealed class FCRawCapture : SingletonRefObject, IRawCapture
	{
		private readonly ICoreLogicTrunk _fcTrunk;
		private readonly IRestoreSettings _persister;
		private readonly IPlaybackFile _playbackFile;
		private readonly object _configGate = new object();
		private readonly PlaybackRateRouter _PBR_Router = new PlaybackRateRouter();
		private readonly PlaybackFileRouter _PF_Router = new PlaybackFileRouter();
		private readonly ManualResetEventSlim _readNextFrameEvent = new ManualResetEventSlim(false);
		private bool _aborting;
		private bool _formatsMatch;
		private bool _loopContinuously = true;
		private ulong _numPlayed;
		private ulong _numRecordsInFile;
		private ulong _numToPlay;
		private ulong _readRecNum;
		private ulong _sequenceId;
		private bool _running;
		private ulong _startRecord;
		private bool _reading;

		public FCRawCapture(ICoreLogicTrunk trunk)
		{
			_fcTrunk = trunk;
			_playbackFile = (IPlaybackFile)trunk.GetInterfaceX(FileConsoleInterfaces.PLAYBACK_FILE.ToString());
			_persister = (IRestoreSettings)trunk.GetInterfaceX(PersisterInterfaces.BG_PERSISTER.ToString());
			_startRecord = _playbackFile.StartRecord;
			_readRecNum = _startRecord;
			_numRecordsInFile = _playbackFile.TotalRecords;
			_sequenceId = 1;
			_PF_Router.StartRecordChange += StartRecordChange;
			_PF_Router.NumberOfRecordsChange += NumberOfRecordsChange;
			_PF_Router.PlaybackFileNameChange += PlaybackFileNameChange;
			_PBR_Router.CurrentRateEventDueChange += CurrentRateEventDue;
			_PBR_Router.LoopContinuouslyChange += LoopContinuouslyChange;
			// Registering the routers lets file and rate changes reach this object. EventRefresh
			// then pushes the current file state straight away.
			_fcTrunk.AddCallback(_PF_Router);
			_fcTrunk.AddCallback(_PBR_Router);
			_fcTrunk.EventRefresh(_PF_Router);
		}

		#region Callbacks

		private void LoopContinuouslyChange(object sender)
		{
			var src = sender as IPlaybackRate;
			if (src == null)
			{
				throw new InvalidOperationException("Expecting an IPlaybackRateChange");
			}
			lock (_configGate)
			{
				_loopContinuously = src.LoopContinuously;
			}
		}

		/// <summary>
		/// The number of records to play has changed.
		/// </summary>
		/// <param name="sender">The playback file</param>
		private void NumberOfRecordsChange(object sender)
		{
			var commandSource = sender as IPlaybackFile;
			if (commandSource == null)
			{
				throw new InvalidOperationException("Expecting an IPlaybackFile");
			}
			lock (_configGate)
			{
				_numToPlay = commandSource.NumberOfRecords;
				// Counters are reset only when the new count is at or below what has already
				// played. Otherwise playback continues from where it is.
				if (_numPlayed < _numToPlay)
				{
					return;
				}
				_readRecNum = _startRecord;
				_numPlayed = 0;
			}

		}

		/// <summary>
		/// The user has loaded a new file, or is saving to a new file.
		/// </summary>
		/// <param name="sender">The playback file</param>
		private void PlaybackFileNameChange(object sender)
		{
			var playFile = sender as IPlaybackFile;
			if (playFile == null)
			{
				throw new InvalidOperationException("Expecting an IPlaybackFile");
			}

			lock (_configGate)
			{
				_persister.Set(playFile.PlaybackFileName);
				_sequenceId = 1;
				// Called with the lock already held. This works because lock allows the same
				// thread to enter again.
				StartRecordChange(sender);
				_readRecNum = _startRecord;
				_numPlayed = 0;
				_numToPlay = playFile.NumberOfRecords;
				_numRecordsInFile = playFile.TotalRecords;
				// When looping, a newly named file restarts the run. The timer is restarted below,
				// outside the lock, if capture is running.
				if (!_aborting && playFile.PlaybackFileName != string.Empty && _loopContinuously)
				{
					playFile.ResetRun();		// Will make IsRunning false
				}
			}
            if (_running)
			{
				var playbackRate = _fcTrunk.GetInterfaceX(FileConsoleInterfaces.PLAYBACK_RATE.ToString()) as IPlaybackRate;
				playbackRate?.StartTimer();		// Will make IsRunning true
			}
		}

		/// <summary>
		/// A new frame is required.
		/// </summary>
		/// <param name="sender"></param>
		private void CurrentRateEventDue(object sender)
		{
			// Reads are ended here on the clock thread once the requested records have played
			// without looping.
			if (_aborting)
			{
				_playbackFile.AbortRun();		// Will make IsRunning false
				return;
			}
			if (!_running)
			{
				return;
			}

			_readNextFrameEvent.Set();
		}

		// Based on playbackFile info
		private void StartRecordChange(object sender)
		{
			var playFile = sender as IPlaybackFile;
			if(playFile == null)
			{
				throw new ArgumentException("Expected IPlaybackFile");
			}
			lock (_configGate)
			{
				_startRecord = _playbackFile.StartRecord;
				_readRecNum = _startRecord;
			}
		}
		#endregion Callbacks

		public void SetSharedBuffers(IRawFrame[] sharedBuffers)
		{
			_formatsMatch = true;
		}

		public uint MinBuffersRequired
		{
			get { return 0; }
		}

		public void UnlockBuffer(uint bufferIndex)
		{
		}

		/// <summary>
		/// Tries to read a new frame from the frame buffers.
		/// </summary>
        /// <param name="rawFrame"></param>
		/// <returns>Returns true if successful.</returns>
		public bool Read(ref IRawFrame rawFrame)
		{
			try
			{
				_reading = true;
                rawFrame.SkipNewData = true;
                if (_aborting)
				{
					return false;
				}

                // Stays false from a format mismatch until the framework calls SetSharedBuffers
                // again after the format change.
                if (!_formatsMatch)    // Just don't send this it causes problems
                {
                    rawFrame.SequenceID = 0;
                    return false;
                }

                // wait for signal from clock.
                _readNextFrameEvent.Wait();
				// Stop sets the event to wake this wait. The running check makes sure that wake
				// does not read a frame.
				if (!_running)
				{
					return false;
				}
				_readNextFrameEvent.Reset();

				// Get it from the FIO
				IPersistentStateDictionary frameNode = new PersistentStateDictionary();
				PersisterStatus stat = _persister.ReadFrame(_readRecNum, frameNode);
				if (stat == PersisterStatus.DOESNT_EXIST && !string.IsNullOrEmpty(_playbackFile.PlaybackFileName))
				{
					_playbackFile.FileNotFoundAbortRun();
					return false;
				}
				if (stat != PersisterStatus.GOOD)
				{
					_playbackFile.ErrorAbortRun(PersistenceException.GetException(stat));
					return false;
				}

                IPersistentStateDictionary frameState = new PersistentStateDictionary();
                if (frameNode[FrameState.RAWFRAME.ToString()] != null)
                {
                    frameState = (PersistentStateDictionary)frameNode[FrameState.RAWFRAME.ToString()];
                }

                // Don't go sending old one's
                if (frameNode[FrameState.HASDATA.ToString()] != null)
                {
                    // Records whose flag is false are skipped but still count toward the number
                    // played.
                    if (!(bool)frameNode[FrameState.HASDATA.ToString()])
                    {
                        MoveToNextRecord();
                        return false;
                    }
                }

                // Change format if needed (Do this before loading the data)
                IRawFrameFormat readFrameFormat = new RawFrame((int)frameState[RawFrameState.WIDTH.ToString()],
                    (int)frameState[RawFrameState.HEIGHT.ToString()],
                    DataEncoding.S32, // Everything is forced as a 32-bit pixel format, one int a pixel as the file holds them
                    (int)frameState[RawFrameState.BINNINGX.ToString()],
                    (int)frameState[RawFrameState.BINNINGY.ToString()],
                    (BinType)frameState[RawFrameState.BINTYPE.ToString()]);

                var rds = _fcTrunk.GetInterfaceX(RawDataSourceInterfaces.RawDataSource.ToString()) as IRawDataSource;
                IRawFrameFormat currentFrameFormat = null;
                if (rds is not null)
                {
                    currentFrameFormat = rds.CurrentFrameFormat;
                }

                // A frame whose size or binning differs from the current format is not loaded. The
                // format switch runs on its own thread. Playback restarts at this record once the
                // buffers are rebuilt.
                if (currentFrameFormat.ToString() != readFrameFormat.ToString())
                {
                    MemoryMap.UnmapAll();

                    _formatsMatch = false;
                    rawFrame.SequenceID = 0;
                    // Moving the start here makes the counter reset replay from the record that
                    // caused the switch.
                    _startRecord = _readRecNum;

                    new Thread(() =>
                    {
                        // Fix the format
                        rds.AddCustomFrameFormat(readFrameFormat);
                        rds.SetFrameFormatByName(readFrameFormat.ToString());
                        rds.RemoveFrameFormatByName(currentFrameFormat.ToString());
                    })
                    {
                        Name = "FC FrameFormat Change"
                    }
                        .Start();

                    return false;
                }

                // Pass through stuff
                rawFrame.SetState(frameState);

                // Fix the data
                DataEncoding frameEncoding = rawFrame.BitEncoding;
                // The stored pixels are copied as 32-bit ints whatever encoding the state holds. The
                // original encoding is put back after the copy.
                rawFrame.BitEncoding = DataEncoding.S32;  // We know due to format that this is S32
                int[] pixels = Frame.ReadDataFromState(frameNode);

                unsafe
				{
					var rfData = (int*)MemoryMap.GetMemoryPointer(rawFrame, FileMapAccessType.Write).ToPointer();
					int len = rawFrame.Width * rawFrame.Height;
					for (int idx = 0; idx < len; idx++)
					{
                        *rfData = pixels[idx];
						rfData++;
					}
                }

                rawFrame.BitEncoding = frameEncoding;

                // Message things up
                rawFrame.SequenceID = _sequenceId++;
				rawFrame.Options = RawFrameOptions.FileConsoleFrame;
				rawFrame.SkipNewData = false;

				// Load Data Source info
				IPersistentStateDictionary frameSettingsNode = new PersistentStateDictionary();
                _persister.ReadSetup(frameSettingsNode);


                // Model and serial from the saved setup are filled in only when the frame lacks
                // one of them. Values already present are kept.
                if (rawFrame as IFrameMetadata is { } frameMetaData &&
                    (frameMetaData.GetMetadata<string>(FrameMetadataKeys.DataSource) is null ||
                    frameMetaData.GetMetadata<string>(FrameMetadataKeys.DataSourceSerialNumber) is null))
                {
                    var (dataSourceModel, dataSourceSerial) = GetCameraModelAndSerialFromSettings(frameSettingsNode);

                    if (dataSourceModel is not null)
                    {
                        frameMetaData.SetMetadata(FrameMetadataKeys.DataSource, dataSourceModel);
                    }

                    if (dataSourceSerial is not null)
                    {
                        frameMetaData.SetMetadata(FrameMetadataKeys.DataSourceSerialNumber, dataSourceSerial);
                    }
                }

                MoveToNextRecord();
				return true;
			}
			finally
			{
				_reading = false;
			}
		}

		/// <summary>
		/// Works with simple persistence schema
		/// </summary>
		/// <param name="settings"></param>
		/// <returns></returns>
		private (string?, string?) GetCameraModelAndSerialFromSettings(IPersistentStateDictionary settings)
		{
			// Get Data Source Details
			if (settings.TryGetValue(DataSourceInterfaces.DATA_SOURCE_MANAGER.ToString(), out IPersistentStateDictionary dataSourceSettings)
                && dataSourceSettings.TryGetValue(DataSourceInterfaces.SOURCE_SELECT_CONNECT.ToString(), out IPersistentStateDictionary dataSourceInfo))
            {
                var info = dataSourceInfo["SELECTED_DATA_SOURCE"];

                if (info is DSInfo)
                {
                    return ((info as DSInfo).ModelNumber, (info as DSInfo).SerialNumber);
                }
                else if (info is string)
                {
                    // Older string settings hold fields split by '~'. The model is at index 1 and
                    // the serial at index 2.
                    return ((info as string).Split('~')[1], (info as string).Split('~')[2]);
                }
            }

            return (null, null);
        }

		private void MoveToNextRecord()
		{
			ulong recNo;
			lock (_configGate)
			{
				_readRecNum++;
				// Record numbers start at 1. Going past the last record wraps to 1, so a range can
				// run across the end of the file.
				if (_readRecNum > _numRecordsInFile)
				{
					_readRecNum = 1;
				}
				recNo = _readRecNum;
				if (++_numPlayed >= _numToPlay)
				{
					// We've played the requested number of records
					if (!_loopContinuously)
					{
						// Only played it once, setup to stop
						_aborting = true;
						_playbackFile.AbortRun();	// Will make IsRunning false
					}
					// Reset the counters
					_readRecNum = _startRecord;
					_numPlayed = 0;

				}
			}
			// Actually lets the PlaybackFileName Change event know that we started on a new file
			_playbackFile.CurrentRecord = recNo;
		}

		/// <summary>
		/// Start sending files
		/// </summary>
		public void Start()
		{
			if (_running)
			{
				// Already started, but might need to restart the timer
				if (_playbackFile.PlaybackFileName != string.Empty)
				{
					var playbackRate = _fcTrunk.GetInterfaceX(FileConsoleInterfaces.PLAYBACK_RATE.ToString()) as IPlaybackRate;
					playbackRate?.StartTimer();
				}
                return;
			}

			// Restart
			lock (_configGate)
			{
				_numPlayed = 0;
				_readRecNum = _startRecord;
			}
			_running = true;
            _readNextFrameEvent.Reset();
			if (_playbackFile.PlaybackFileName != string.Empty)
			{
				var playbackRate = _fcTrunk.GetInterfaceX(FileConsoleInterfaces.PLAYBACK_RATE.ToString()) as IPlaybackRate;
				playbackRate?.StartTimer();		// Will make IsRunning true
			}
            else
            {
                new Thread(()=>
                {
                    // Assigning the empty name raises a file name change on a separate thread,
                    // which keeps it out of Start.
                    _playbackFile.PlaybackFileName = string.Empty;
                })
                {
                    Name = "I'm trying to find a file here"
                }
                    .Start();
            }
		}

		/// <summary>
		/// Stop sending files
		/// </summary>
		public void Stop()
		{
			_running = false;
			_aborting = false;
			var playbackRate = _fcTrunk.GetInterfaceX(FileConsoleInterfaces.PLAYBACK_RATE.ToString()) as IPlaybackRate;
			playbackRate?.StopTimer();
			_readNextFrameEvent.Set();
            // Waits until any Read in progress has returned, so shutdown does not race a frame
            // copy.
            SpinWait.SpinUntil(() => !_reading);
		}

		public void Dispose()
		{
			Stop();
			_readNextFrameEvent?.Dispose();
        }
	}
}
