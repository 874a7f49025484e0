using EvsaLix.Configuration;
using EvsaLix.Diagnostics;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Applications;
using Fenreria.Interfaces.FileConsole;
using Fenreria.Interfaces.Logger;
using Fenreria.Setup;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using Fenreria.DataSource;
using Fenreria.Interfaces.Setup;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;


namespace Fenreria.Source.FileConsole
{
	/// <summary>
	/// This enum is used as an internal state control for the Save/Restore mechanism (GetState(), SetState()).
	/// </summary>
	public enum FileConsoleCoreLogicTrunkState
	{
		/// <summary>
		/// When saved/restored as an XML file's (or any other API which uses GetState() SetState()) key, this key holds a FileConsoleAccessState object's node value.
		/// </summary>
		FILECONSOLE_ACCESS,

		/// <summary>
		/// When saved/restored as an XML file's (or any other API which uses GetState() SetState()) key, this key holds a CaptureSettingsState object's node value.
		/// </summary>
		CAPTURE_SETTINGS,

		/// <summary>
		/// When saved/restored as an XML file's (or any other API which uses GetState() SetState()) key, this key holds a FilePreviewState object's node value.
		/// </summary>
		FILE_PREVIEW,

		/// <summary>
		/// When saved/restored as an XML file's (or any other API which uses GetState() SetState()) key, this key holds a FileSettingsState object's node value.
		/// </summary>
		PLAYBACK_FILE,

		/// <summary>
		/// When saved/restored as an XML file's (or any other API which uses GetState() SetState()) key, this key holds a PlaybackRateState object's node value.
		/// </summary>
		PLAYBACK_RATE,

		/// <summary>
		/// When saved/restored as an XML file's (or any other API which uses GetState() SetState()) key, this key holds a RawDataSourceState object's node value.
		/// </summary>
		RAWDATASOURCE
	}


	/// <summary>
	/// This enum is used as an internal state control for the Save/Restore mechanism (GetState(), SetState()).
	/// </summary>
	public enum FCFileConsoleAccessState
	{
		/// <summary>
		/// When saved/restored as an XML file's (or any other API which uses GetState() SetState()) key, this key holds a CaptureSettings object's enabled value.
		/// </summary>
		CAPTURE_SETTINGS_ON,

		/// <summary>
		/// When saved/restored as an XML file's (or any other API which uses GetState() SetState()) key, this key holds a PlaybackFile object's enabled value.
		/// </summary>
		PLAYBACK_FILE_ON,

		/// <summary>
		/// When saved/restored as an XML file's (or any other API which uses GetState() SetState()) key, this key holds a FilePreview object's enabled value.
		/// </summary>
		FILE_PREVIEW_ON,

		/// <summary>
		/// When saved/restored as an XML file's (or any other API which uses GetState() SetState()) key, this key holds a PlaybackRate object's enabled value.
		/// </summary>
		PLAYBACK_RATE_ON,
	}

	/// <summary>
	/// This enum is used as an internal state control for the Save/Restore mechanism (GetState(), SetState()).
	/// </summary>
	public enum FCPlaybackRateState
	{
		/// <summary>
		/// When saved/restored as an XML file's (or any other API which uses GetState() SetState()) key, this key holds a PlaybackRate object's IsLoopContinuously value.
		/// </summary>
		LOOP_CONTINUOUSLY,

		/// <summary>
		/// When saved/restored as an XML file's (or any other API which uses GetState() SetState()) key, this key holds a PlaybackRate object's IsThrottle value.
		/// </summary>
		THROTTLE,

		/// <summary>
		/// When saved/restored as an XML file's (or any other API which uses GetState() SetState()) key, this key holds a PlaybackRate object's IsFrameRate value.
		/// </summary>
		FRAME_RATE,
	}

	/// <summary>
	/// This class is the CoreLogicTrunk implementation of the FileConsole realtime datasource.
	/// </summary>
	public class FileConsoleCoreLogicTrunk : DataServerCoreLogicTrunk
	{
		bool _initialized = false;
		/// <summary>
		/// Creates every part once, on first lookup of an unknown key; keys already present in the
		/// dictionary are kept, so parts added beforehand are never replaced.
		/// </summary>
		private void InitializeMembers()
		{
			if (_initialized == false)
			{
				// Set before any part is built, so a lookup made from inside a constructor below
				// does not start a second initialization.
				_initialized = true;

                // One FCPlaybackRate instance serves both FRAMERATE and PLAYBACK_RATE, so frame
                // rate and playback rate share one state.
                FCPlaybackRate playbackRate;

				if (true != _interfaceDict.ContainsKey(PersisterInterfaces.SETTINGS_HELPER.ToString()))
				{
                    //IApplicationInfo
					var appInfo = GetInterfaceX(ApplicationInterfaces.APPLICATION_INFO.ToString()) as EvsaLix.Application.IApplicationInfo;

					// Reading the application info goes back through GetInterfaceX; the settings
					// helper is rooted in the user settings directory, and appInfo must not be
					// null here.
					AddInterfaceX(PersisterInterfaces.SETTINGS_HELPER.ToString(), new SettingsHelper(appInfo.DirectoryInfo.UserSettings));
				}

				if (true != _interfaceDict.ContainsKey(PersisterInterfaces.BG_PERSISTER.ToString()))
				{
					AddInterfaceX(PersisterInterfaces.BG_PERSISTER.ToString(), new Persister(this));
				}

				if (true != _interfaceDict.ContainsKey(FileConsoleInterfaces.FILECONSOLE_ACCESS.ToString()))
				{
					AddInterfaceX(FileConsoleInterfaces.FILECONSOLE_ACCESS.ToString(), new FCFileConsoleAccess(this) as IFileConsoleAccess);
				}
				if (true != _interfaceDict.ContainsKey(FileConsoleInterfaces.CAPTURE_SETTINGS.ToString()))
				{
					AddInterfaceX(FileConsoleInterfaces.CAPTURE_SETTINGS.ToString(), new FCCaptureSettings(this) as ICaptureSettings);
				}

				if (true != _interfaceDict.ContainsKey(FileConsoleInterfaces.PLAYBACK_FILE.ToString()))
				{
					AddInterfaceX(FileConsoleInterfaces.PLAYBACK_FILE.ToString(), new FCPlaybackFile(this) as IPlaybackFile);
				}

				// Created even when both keys already exist; in that case this instance is simply
				// not stored.
				playbackRate = new FCPlaybackRate();

				if (true != _interfaceDict.ContainsKey(FileConsoleInterfaces.FRAME_RATE.ToString()))
				{
                    //Add FCPlaybackRate as IFrameRate
                    AddInterfaceX(FileConsoleInterfaces.FRAME_RATE.ToString(), playbackRate as IFrameRate);
				}

				if (true != _interfaceDict.ContainsKey(FileConsoleInterfaces.PLAYBACK_RATE.ToString()))
				{
                    //Add FCPlaybackRate as IPlaybackRate
                    AddInterfaceX(FileConsoleInterfaces.PLAYBACK_RATE.ToString(), playbackRate as IPlaybackRate);
				}

				if (true != _interfaceDict.ContainsKey(FileConsoleInterfaces.FILE_PREVIEW.ToString()))
				{
					AddInterfaceX(FileConsoleInterfaces.FILE_PREVIEW.ToString(), new FCFilePreview(this) as IFilePreview);
				}

				if (!_interfaceDict.ContainsKey(RawDataSourceInterfaces.RawCapture.ToString()))
				{
					// Under the data server's name for it and the contract's own.
					var rawCapture = new FCRawCapture(this);
					AddInterfaceX(RawDataSourceInterfaces.RawCapture.ToString(), rawCapture);
					AddInterfaceX(RawDataSourceInterfaces.RAW_CAPTURE.ToString(), rawCapture);
				}

				if (!_interfaceDict.ContainsKey(RawDataSourceInterfaces.RawDataSource.ToString()))
				{
					// One source under each name it is asked for: the data server's provider uses
					// the first two, the main program's consumer the third.
					var rawDataSource = new FCRawDataSource(this);
					AddInterfaceX(RawDataSourceInterfaces.RawDataSource.ToString(), rawDataSource);
					AddInterfaceX(RawDataSourceInterfaces.IRawDataSource.ToString(), rawDataSource);
					AddInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString(), rawDataSource);
				}
			}
		}

        

		/// <summary>
		/// This method returns the requested interface object (logger, settings, playback, raw data source, etc.), initializing the members when needed.
		/// </summary>
		/// <param name="interfaceX">the fix FileConsoleInterfaces values need to be used here, which are in fact the contents of interfaceX</param>
		/// <returns>the requested interface object</returns>
		public override object GetInterfaceX(string interfaceX)
		{
			//===========================================
			//Logger
			if (interfaceX == LoggerInterfaces.APP_LOGGER.ToString() || interfaceX == "IAppLogger")
			{
				// A logger is made on every request, not cached; when no factory is registered or
				// it returns null, an empty logger is used so callers need no null check.
				IAppLogger logger = (GetInterfaceX(nameof(IAppLoggerFactory)) as IAppLoggerFactory)?.CreateLogger("FileConsole");
				if (logger is null)
				{
					logger = new EmptyAppLogger();
				}
				return logger;
			}
			//CaptureSettings
			//PlaybackFile
			//PlaySpeed
			//Persister
			if (_interfaceDict.ContainsKey(interfaceX))
			{
				// Parts already created, or registered from outside, are returned without starting
				// initialization.
				return _interfaceDict[interfaceX];
			}
            // The data server enumerates through the first name, RawDataSourceBase.Connect the second.
            else if (interfaceX == RawDataSourceInterfaces.IRawDataSourceEnumerator.ToString() || interfaceX == RawDataSourceInterfaces.ENUMERATOR.ToString())
            {
                // The enumerator is created on its own and cached, so asking only for it does not
                // build the other parts.
                _interfaceDict[interfaceX] = new FCRawDataSourceEnumerator();
                return _interfaceDict[interfaceX];
            }

			//If it is not an already inited interface then init them and try again.
			InitializeMembers();

			//Try again
			return base.GetInterfaceX(interfaceX);
		}

		//Callback is from the User (something that implements the interface, and forwarded here)
		//This function sorts out between such callbacks, and adds them as needed.
		//Return TRUE if successfully added, false if not successfully added to the right list inside the "server".
		/// <summary>
		/// This method's callback is from user side (if any class implementing the interface is forwarded).
		/// </summary>
		/// <param name="callback">an object which implements the interface IServerChange</param>
		/// <returns>true if successfully added, false if not</returns>
		public override bool AddCallback(IServerChange callback)
		{
			// Results are OR-ed: a callback that implements several change interfaces is
			// registered with each matching part, and true means at least one part accepted it.
			bool rv = false;

			if (callback is IFileConsoleAccessChange)
			{
				// Each lookup may trigger initialization; if a part is missing or does not
				// implement ISupportServerChange, the cast yields null and the call throws.
				rv |= (GetInterfaceX(FileConsoleInterfaces.FILECONSOLE_ACCESS.ToString()) as ISupportServerChange).AddCallback(callback);
			}
			//CaptureSettings
			if (callback is ICaptureSettingsChange)
			{
				rv |= (GetInterfaceX(FileConsoleInterfaces.CAPTURE_SETTINGS.ToString()) as ISupportServerChange).AddCallback(callback);
			}
			if (callback is IFilePreviewChange)
			{
				rv |= (GetInterfaceX(FileConsoleInterfaces.FILE_PREVIEW.ToString()) as ISupportServerChange).AddCallback(callback);
			}
			//PlaybackFile
			if (callback is IPlaybackFileChange)
			{
				rv |= (GetInterfaceX(FileConsoleInterfaces.PLAYBACK_FILE.ToString()) as ISupportServerChange).AddCallback(callback);
			}

			if (callback is IFrameRateChange)
			{
				rv |= (GetInterfaceX(FileConsoleInterfaces.FRAME_RATE.ToString()) as ISupportServerChange).AddCallback(callback);
			}

			if (callback is IPlaybackRateChange)
			{
				rv |= (GetInterfaceX(FileConsoleInterfaces.PLAYBACK_RATE.ToString()) as ISupportServerChange).AddCallback(callback);
			}

			if(callback is IRawDataSourceChange)
			{
				rv |= (GetInterfaceX(RawDataSourceInterfaces.RawDataSource.ToString()) as ISupportServerChange).AddCallback(callback);
			}

			return rv;
		}

		//Callback is from the User (something that implements the interface, and forwarded here)
		//This function sorts out between such callbacks, and removes them as needed.
		//Return TRUE if successfully removed, false if not found/removed from the right list inside the "server".
		/// <summary>
		/// This method's callback is from user side (if any class implementing the interface is forwarded).
		/// </summary>
		/// <param name="callback">an object which implements the interface IServerChange</param>
		/// <returns>true if successfully removed, false if not</returns>
		public override bool RemoveCallback(IServerChange callback)
		{
			// Same routing as AddCallback; true means at least one part removed the callback.
			bool rv = false;

			if (callback is IFileConsoleAccessChange)
			{
				rv |= (GetInterfaceX(FileConsoleInterfaces.FILECONSOLE_ACCESS.ToString()) as ISupportServerChange).RemoveCallback(callback);
			}
			//CaptureSettings
			if (callback is ICaptureSettingsChange)
			{
				rv |= (GetInterfaceX(FileConsoleInterfaces.CAPTURE_SETTINGS.ToString()) as ISupportServerChange).RemoveCallback(callback);
			}
			if (callback is IFilePreviewChange)
			{
				rv |= (GetInterfaceX(FileConsoleInterfaces.FILE_PREVIEW.ToString()) as ISupportServerChange).RemoveCallback(callback);
			}
			//PlaybackFile
			if (callback is IPlaybackFileChange)
			{
				rv |= (GetInterfaceX(FileConsoleInterfaces.PLAYBACK_FILE.ToString()) as ISupportServerChange).RemoveCallback(callback);
			}

			if (callback is IFrameRateChange)
			{
				rv |= (GetInterfaceX(FileConsoleInterfaces.FRAME_RATE.ToString()) as ISupportServerChange).RemoveCallback(callback);
			}

			if (callback is IPlaybackRateChange)
			{
				rv |= (GetInterfaceX(FileConsoleInterfaces.PLAYBACK_RATE.ToString()) as ISupportServerChange).RemoveCallback(callback);
			}

			if (callback is IRawDataSourceChange)
			{
				rv |= (GetInterfaceX(RawDataSourceInterfaces.RawDataSource.ToString()) as ISupportServerChange).RemoveCallback(callback);
			}

			return rv;
		}

		//Callback is from the User (something that implements the interface, and forwarded here)
		//This function sorts out between these callbacks, and calls their refresh as needed.
		//This function is likely to be used for updating values for a monitor, or initial setup of a user class (WinForm, etc).
		/// <summary>
		/// This method's callback is from user side (if any class implementing the interface is forwarded).
		/// </summary>
		/// <param name="callback">an object which implements the interface IServerChange</param>
		public override void EventRefresh(IServerChange callback)
		{
			// Each matching part pushes its current values to the callback, for example to fill a
			// new view.
			if (callback is IFileConsoleAccessChange)
			{
				(GetInterfaceX(FileConsoleInterfaces.FILECONSOLE_ACCESS.ToString()) as ISupportServerChange).EventRefresh(callback);
			}
			//CaptureSettings
			if (callback is ICaptureSettingsChange)
			{
				(GetInterfaceX(FileConsoleInterfaces.CAPTURE_SETTINGS.ToString()) as ISupportServerChange).EventRefresh(callback);
			}
			if (callback is IFilePreviewChange)
			{
				(GetInterfaceX(FileConsoleInterfaces.FILE_PREVIEW.ToString()) as ISupportServerChange).EventRefresh(callback);
			}
			//PlaybackFile
			if (callback is IPlaybackFileChange)
			{
				(GetInterfaceX(FileConsoleInterfaces.PLAYBACK_FILE.ToString()) as ISupportServerChange).EventRefresh(callback);
			}

			if (callback is IFrameRateChange)
			{
				(GetInterfaceX(FileConsoleInterfaces.FRAME_RATE.ToString()) as ISupportServerChange).EventRefresh(callback);
			}

			if (callback is IPlaybackRateChange)
			{
				(GetInterfaceX(FileConsoleInterfaces.PLAYBACK_RATE.ToString()) as ISupportServerChange).EventRefresh(callback);
			}

			if (callback is IRawDataSourceChange)
			{
				(GetInterfaceX(RawDataSourceInterfaces.RawDataSource.ToString()) as ISupportServerChange).EventRefresh(callback);
			}
		}

		/// <summary>
		/// This method returns the state of the internal variables of all members (used in persist (save) functionality).
		/// </summary>
		/// <returns>a PersistentStateDictionary class consisting of all internal variables for this class</returns>
		public override EvsaLix.Configuration.IPersistentStateDictionary GetState()
		{
			// Keys come from FileConsoleCoreLogicTrunkState and must match those read in SetState.
			var state = new EvsaLix.Configuration.PersistentStateDictionary();

			state.Add(FileConsoleCoreLogicTrunkState.FILECONSOLE_ACCESS.ToString(), (GetInterfaceX(FileConsoleInterfaces.FILECONSOLE_ACCESS.ToString()) as IFileConsoleAccess).GetState());
			state.Add(FileConsoleCoreLogicTrunkState.CAPTURE_SETTINGS.ToString(), (GetInterfaceX(FileConsoleInterfaces.CAPTURE_SETTINGS.ToString()) as ICaptureSettings).GetState());
			state.Add(FileConsoleCoreLogicTrunkState.FILE_PREVIEW.ToString(), (GetInterfaceX(FileConsoleInterfaces.FILE_PREVIEW.ToString()) as IFilePreview).GetState());
			state.Add(FileConsoleCoreLogicTrunkState.PLAYBACK_FILE.ToString(), (GetInterfaceX(FileConsoleInterfaces.PLAYBACK_FILE.ToString()) as IPlaybackFile).GetState());
			state.Add(FileConsoleCoreLogicTrunkState.PLAYBACK_RATE.ToString(), (GetInterfaceX(FileConsoleInterfaces.PLAYBACK_RATE.ToString()) as IPlaybackRate).GetState());
			// Raw data source state is saved under the RAWDATASOURCE key and read back in
			// SetState.
			state.Add(FileConsoleCoreLogicTrunkState.RAWDATASOURCE.ToString(), (GetInterfaceX(RawDataSourceInterfaces.RawDataSource.ToString()) as IPersistent).GetState());

			return state;
		}

		/// <summary>
		/// This method restores the state of the internal variables of all members (used in restore(load) functionality).
		/// </summary>
		public override void SetState(EvsaLix.Configuration.IPersistentStateDictionary nodes)
		{
			// Keys missing from the nodes are skipped, so older or partial settings leave those
			// parts at their current values. The order matches GetState.
			nodes.TryApplyValue(FileConsoleCoreLogicTrunkState.FILECONSOLE_ACCESS.ToString(), v => this.GetInterface<IFileConsoleAccess>(FileConsoleInterfaces.FILECONSOLE_ACCESS.ToString()).SetState(v));
			nodes.TryApplyValue(FileConsoleCoreLogicTrunkState.CAPTURE_SETTINGS.ToString(), v => this.GetInterface<ICaptureSettings>(FileConsoleInterfaces.CAPTURE_SETTINGS.ToString()).SetState(v));
			nodes.TryApplyValue(FileConsoleCoreLogicTrunkState.FILE_PREVIEW.ToString(), v => this.GetInterface<IFilePreview>(FileConsoleInterfaces.FILE_PREVIEW.ToString()).SetState(v));
			nodes.TryApplyValue(FileConsoleCoreLogicTrunkState.PLAYBACK_FILE.ToString(), v => this.GetInterface<IPlaybackFile>(FileConsoleInterfaces.PLAYBACK_FILE.ToString()).SetState(v));
			nodes.TryApplyValue(FileConsoleCoreLogicTrunkState.PLAYBACK_RATE.ToString(), v => this.GetInterface<IPlaybackRate>(FileConsoleInterfaces.PLAYBACK_RATE.ToString()).SetState(v));
			nodes.TryApplyValue(FileConsoleCoreLogicTrunkState.RAWDATASOURCE.ToString(), v => this.GetInterface<IPersistent>(RawDataSourceInterfaces.RawDataSource.ToString()).SetState(v));
		}
	}
}
