using System;
using System.Collections.Generic;
using System.Linq;

using EvsaLix.Application;
using EvsaLix.Diagnostics;

using Fenreria.Interfaces;
using Fenreria.Interfaces.Applications;
using Fenreria.Interfaces.Factory;
using Fenreria.Interfaces.Frame;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.DataSource
{
	/// <summary>
	/// Help provide consistent implementation of Data Source services
	/// </summary>
	public abstract class RawDataSourceBase : SingletonRefObject, IRawDataSource, IFactoryLicense, IRawDataSourceLicenseKey, IDisposable
	{
		#region private/protected Members
		private const string SALT = "<LICENSE_SALT>";

		protected Interfaces.DataSource.IDSInfo _currentDSInfo;

		protected ICoreLogicTrunk _dsTrunk;

		protected IAppLogger _logger;

		protected int _videoTriggerLevel;

		protected ServerChangeCollection<IVideoTriggerChange> _vidTriggerCallbacks = new ServerChangeCollection<IVideoTriggerChange>();

		protected bool _isOnline = true;

		protected bool _lens;

		protected bool _lensState;

		protected bool _lensEnabled = true;

		protected ServerChangeCollection<ILensChange> _lensCallbacks = new ServerChangeCollection<ILensChange>();

		protected double _gamma = 1;

		protected ServerChangeCollection<IGammaChange> _gammaCallbacks = new ServerChangeCollection<IGammaChange>();

        protected IPowerMeter _powerMeter = null;

        protected IApplicationInfo ApplicationInfo => _dsTrunk.GetInterface<IApplicationInfo>(ApplicationInterfaces.APPLICATION_INFO.ToString());
        

		#endregion

		#region Construction/Initialization (Template)

		protected RawDataSourceBase(ICoreLogicTrunk trunk)
		{
			_dsTrunk = trunk ?? throw new InvalidOperationException("Valid trunk object required to create the DataSource");
			_logger = trunk.GetInterfaceX(nameof(IAppLogger)) as IAppLogger;

			// Sources that do not support a power meter never register, so _powerMeter stays null
			// and frames report no reading.
			if (!SupportsPowerMeter) return;

			///We need to register for powermeter_selectconnect changes because the current one may be disconnected when the DS is constructed
			IPowerMeterSelectConnect pmSelect = _dsTrunk.GetInterfaceX(PowerMeterInterfaces.POWERMETER_SELECT_CONNECT.ToString()) as IPowerMeterSelectConnect;
			if (pmSelect == null)
				throw new InvalidOperationException("No PowerMeterSelectConnect found in the trunk");

			var pmRouter = new PowerMeterChangeRouter();
			pmRouter.PMChanged += pmRouter_PMChanged;

			if (!pmSelect.AddCallback(pmRouter))
				throw new InvalidOperationException("RawDataSource is unable to register for Power Meter change events");

			// The immediate refresh sets _powerMeter now, not just on the next change, because a
			// meter may already be selected when the source is built.
			pmSelect.EventRefresh(pmRouter);
		}

		void pmRouter_PMChanged(object sender)
		{
			// The meter is fetched from the trunk on every change notification. It may be null if
			// none is connected.
			_powerMeter = (IPowerMeter)_dsTrunk.GetInterfaceX(PowerMeterInterfaces.POWERMETER.ToString());
		}

		#endregion

		#region Implementation of IRawDataSource
		/// <summary>
		/// Connect to Data Source at "Top Level" (called by ToplevelRawDataSource.Connect)
		/// </summary>
		/// <param name="dsInfo"></param>
		/// <returns>True if the connection succeeds</returns>
		public virtual bool Connect(Interfaces.DataSource.IDSInfo dsInfo)
		{
			return Connect(dsInfo.SerialNumber);
		}
		/// <summary>
		/// Connect at the "inner" level.  You are already talking to DS Xxx, make that one the one we are currently talking to
		/// </summary>
		/// <param name="serialNumber"></param>
		/// <returns></returns>
		public virtual bool Connect(string serialNumber)
		{
			IRawDataSourceEnumerator rdsEnum = _dsTrunk.GetInterfaceX(RawDataSourceInterfaces.ENUMERATOR.ToString()) as IRawDataSourceEnumerator;
			IList<Interfaces.DataSource.IDSInfo> list = rdsEnum.EnumerateDataSources();
			// Each entry is cast to DataSourceInfo, so the enumerator's items must be of that
			// type.
			foreach (Shared.DataSourceInfo info in list)
			{
				if (info.SerialNumber == serialNumber)
				{
					_currentDSInfo = info;
					return true;
				}
			}
			// If no serial number matches, the previously connected info is kept.
			return false;
		}

		/// <summary>
		/// Data Source teardown
		/// </summary>
		public virtual void Disconnect()
		{
		}

		/// <summary>
		/// Not Supported for this DataSource
		/// </summary>
		/// <param name="frameFormatMetric"></param>
		/// <returns></returns>
		public virtual bool AddCustomFrameFormat(Object frameFormatMetric)
		{
			throw new InvalidOperationException("The selected DS does not support custom frame formats");
		}
		/// <summary>
		/// Not Supported for this Data Source
		/// </summary>
		/// <param name="strFormatName"></param>
		/// <returns></returns>
		public virtual bool RemoveFrameFormatByName(string strFormatName)
		{
			throw new InvalidOperationException("The selected DS does not support removal of frame formats");
		}

		/// <summary>
		/// Off line Data Sources can open files and recall frames from those files, update from memory buffers etc.
		/// An online device connects to a GRABBER/camera then starts a frame grabbing thread to fill memory buffers
		/// </summary>
		public virtual bool IsOnline
		{
			get { return _isOnline; }
		}
		/// <summary>
		/// APPLIES TO GEN II TECHINOLOGY ONLY
		/// Set the current Lens state
		/// </summary>
		public virtual bool Lens
		{
			get { return _lens; }
			set
			{
				// If not Lens Enabled, do nothing
				if (LensEnabled == false)
					return;
				// Do nothing if there is no change
				if (_lens == value)
					return;
				// Set the new lens value
				_lens = value;
				// Notify everyone of the change
				_lensCallbacks.CallAll(i => i.LensChanged(this));
			}
		}

        /// <summary>
        /// APPLIES TO GEN II TECHINOLOGY ONLY
        /// Enables or disables usage of the lens.
        /// If disabled, it won't be possible to set lens to "true" and lens state update notifications will not be made.
        /// </summary>
		public virtual bool LensEnabled
		{
			get { return _lensEnabled; }
            set
            {
				// set value if not already set
                if (_lensEnabled != value)
                {
					// If disabling, save the lens state and set lens to "false"
                    if (value == false)
                    {
                        _lensState	= Lens;        // saving lens state
                        Lens		= false;    // switching off the lens
                    }

                    // Order matters when enabling. The flag is set before restoring Lens, so the
                    // setter accepts true again.
                    _lensEnabled = value;

					// If enabling while lens was enabled before,
					// switch lens back "on" using its old state
                    if (_lensEnabled && _lensState)
                    {
                        Lens = true;                // switch it back to previous state "on"
                    }

                    // notifying about the change
                    _lensCallbacks.CallAll(i => i.EnabledChanged(this));
                }
            }
		}

		/// <summary>
		/// APPLIES TO GEN II ONLY
		/// Set the current Image Display Gamma
		/// </summary>
		public virtual double Gamma
		{
			get { return _gamma; }
			set
			{
				// sanity check
				if (value < 1)
					value = 1;
				if (value > 10)
					value = 10;

				// set value
				_gamma = value;
				// notify
				_gammaCallbacks.CallAll(i => i.GammaChanged(this));
			}
		}

		/// <summary>
		/// Does the data source support video trigger?
		/// </summary>
		public virtual bool SupportsVideoTrigger
		{
			get { return true; }
		}

		/// <summary>
		/// The current video trigger.  Must raise any appropriate events
		/// </summary>
		public virtual int VideoTriggerLevel
		{
			get { return _videoTriggerLevel; }
			set
			{
				// Listeners are notified only on a real change.
				if (_videoTriggerLevel == value)
					return;
				_videoTriggerLevel = value;
				_vidTriggerCallbacks.CallAll(i => i.VideoTriggerChanged(this));
			}
		}

		/// <summary>
		/// Return true if the marshaller supports the ultracal behavior updates for BeamGage
		/// </summary>
		public virtual bool SupportsUltracal
		{
			get { return true; }
		}
		/// <summary>
		/// Can the DS support auto gain/exposure?
		/// </summary>
		public virtual bool SupportsAutoExposure
		{
			get { return false; }
		}
		/// <summary>
		/// Does the datasource allow us to create a custom frame format?
		/// </summary>
		public virtual bool SupportsCustomFrameFormat
		{
			get { return false; }
		}
		/// <summary>
		/// Does the Data Source support ROIs in any format?
		/// </summary>
		public virtual bool ModelSupportsROI
		{
			get { return true; }
		}

		/// <summary>
		/// Will modifying the binning also modify the ROI offsets. This defaults to false.
		/// </summary>
		public virtual bool BinningAffectsROIOffsets
		{
			get { return false; }
		}

		/// <summary>
		/// Determines if this Data Source supports Power Meter or not
		/// </summary>
		public virtual bool SupportsPowerMeter
		{
			get { return true; }
		}

		/// <summary>
		/// Initiate any internal calibration routines with a data source
		/// </summary>
		/// <returns>Returns True if no errors after calibration completes</returns>
		public virtual bool CalibrateCamera()
		{
			return false;
		}

		public abstract System.Collections.Generic.IList<string> GetSupportedFrameFormats();
		public abstract bool SetFrameFormatByName(string strFormatName);

		public abstract IRawFrameFormat CurrentFrameFormat { get; }
		public abstract string CurrentFrameFormatName { get; }
		public abstract Interfaces.DataSource.IDSInfo DataSourceInfo { get; }

		#endregion

		#region string <-> Framesize extension

		protected virtual string FrameFormatToString(IRawFrameFormat fs)
		{
			return fs.Width + "," + fs.Height + "," + fs.OffsetX + "," + fs.OffsetY;
		}

		/// <param name="str">Four int values seperated by commas</param>
		/// <param name="format">This will be changed with the new WxHxXxY</param>
		/// <returns>TRUE if the value has changed</returns>
		protected virtual bool StringToFrameFormat(string str, IRawFrameFormat format)
		{
			bool change = false;
			// Missing trailing values are padded with -1. For example, "640,480" becomes
			// "640,480,-1,-1".
			var numbers = str.Split(',');
			// append ",-1" until we have 4 values. Widtx,Height -> Width,Height,OffsetomX,OffsetY   
			while (numbers.Length < 4)
			{
				str += ",-1";
				numbers = str.Split(',');
			}

			// verify all ints are valid
			foreach (string s in numbers)
			{
				try
				{
					int.Parse(s);
				}
				catch (System.FormatException)
				{
					return false;
				}
			}

			// Fields beyond the fourth are parsed but match no case, so they are ignored.
			for (int i = 0; i < numbers.Length; i++)
			{
				bool subChange = false;
				string oldStr = numbers[i];
				int val = int.Parse(numbers[i]);
				switch (i)
				{
					case 0:
						// Width is compared as text. For example, "0640" against a width of 640
						// counts as a change even though the value is equal.
						subChange = format.Width.ToString() != oldStr;
						if (subChange)
							format.Width = val;
						break;
					case 1:
						subChange = format.Height != val;
						if (subChange)
							format.Height = val;
						break;
					case 2:
						subChange = format.OffsetX != val;
						if (subChange)
							format.OffsetX = val;
						break;
					case 3:
						subChange = format.OffsetY != val;
						if (subChange)
							format.OffsetY = val;
						break;
				}
				change |= subChange;
			}
			return change;
		}
		#endregion

		#region IServerChange implementation of our callback collections.
		/// <summary>
		/// Add a callback to be notified of changes to VideoTrigger, lens and gamma implementing the respective interfaces
		/// </summary>
		/// <param name="callback"></param>
		/// <returns>
		/// True if for the callback is added to at least one collection
		/// </returns>
		public virtual bool AddCallback(IServerChange callback)
		{
			// A callback that does not implement one of the interfaces is cast to null for that
			// collection. The result is true if at least one collection took the callback.
			bool success = _vidTriggerCallbacks.AddCallback(callback as IVideoTriggerChange);
			success |= _lensCallbacks.AddCallback(callback as ILensChange);
			success |= _gammaCallbacks.AddCallback(callback as IGammaChange);
			return success;
		}

		/// <summary>
		/// Removes the callback from the collection
		/// </summary>
		/// <param name="callback"></param>
		public virtual bool RemoveCallback(IServerChange callback)
		{
			bool success = _vidTriggerCallbacks.RemoveCallback(callback as IVideoTriggerChange);
			success |= _lensCallbacks.RemoveCallback(callback as ILensChange);
			success |= _gammaCallbacks.RemoveCallback(callback as IGammaChange);
			return success;
		}

		/// <summary>
		/// Remote Clients call Server to initialize state.  The Server raises an initial event to this callback
		/// </summary>
		/// <param name="callback"></param>
		public virtual void EventRefresh(IServerChange callback)
		{
			if (callback is IVideoTriggerChange)
			{
				((IVideoTriggerChange)callback).VideoTriggerChanged(this);
			}

			if (callback is ILensChange)
			{
				((ILensChange)callback).LensChanged(this);
				((ILensChange)callback).EnabledChanged(this);
			}

			if (callback is IGammaChange)
				((IGammaChange)callback).GammaChanged(this);
		}
		#endregion

		#region IFactoryLicense members

        /// <summary>
        /// To support licensing for EvsaLix
        /// </summary>
        /// <param name="applicationType">Indicates which product we are validating a license for</param>
        /// <returns>True if IApplicationInfo.ApplicationType is currently supported by this device</returns>
        public virtual bool IsLicensed(ApplicationTypes applicationType)
        {
            char[] chars = LicenseChars;
            // A demo key is recognised by 'D' in the first slot. It is checked before product
            // characters, so a demo key grants every application type while its period is valid.
            if (chars[0] == 'D')
            {
                if (ValidateDemoDate)
                    return true;

                // Demo license has expired, erase it.
                LicenseChars = new char[] { '?', '?', '?', '?', '?', '?', '?', '?' };
                return false;
            }

            foreach (var licenseChar in chars)
            {
                // Characters are tested slot by slot. One higher-tier character ('P' or 'E') in
                // slot 0 also satisfies BeamGage and BeamOn.
                switch (applicationType)
                {
                    case ApplicationTypes.BeamGage:
                        switch (licenseChar)
                        {
                            case 'L':
                            case 'S':
                            case 'P':
                            case 'E':
                                return true;
                        }
                        break;
                    case ApplicationTypes.BeamOn:
                        switch (licenseChar)
                        {
                            case 'P':
                            case 'E':
                            case 'S':
                                return true;
                        }
                        break;
                    case ApplicationTypes.WinCamD:
                    case ApplicationTypes.M2:
                        switch (licenseChar)
                        {
                            case 'P':
                            case 'E':
                                return true;
                        }
                        break;
                    case ApplicationTypes.WincamSLT:
                        switch (licenseChar)
                        {
                            case 'W':
                                return true;
                        }
                        break;
                    case ApplicationTypes.AppNanoScan:
                        switch (licenseChar)
                        {
                            case '2':
                                return true;
                        }
                        break;
                    case ApplicationTypes.AppPulsar:
                        switch (licenseChar)
                        {
                            case 'Q':
                                return true;
                        }
                        break;
                    case ApplicationTypes.AppMicroScan:
                        switch (licenseChar)
                        {
                            case 'N':
                                return true;
                        }
                        break;
                    case ApplicationTypes.AppFemtoScan:
                        switch (licenseChar)
                        {
                            case 'X':
                                return true;
                        }
                        break;
                    case ApplicationTypes.Monitors_Plugin:
                        // Monitors_Plugin is granted on any non-demo license, including one that
                        // is all '?'.
                        return true;
                }
            }

            return false;
        }

		/// <summary>
		/// Identifies the device for licensing: data source name followed by serial number
		/// </summary>
		public virtual string LicenseString
		{
			get
			{
				// This placeholder is used before any successful Connect.
				if (_currentDSInfo == null)
					return "UNKNOWN000000";
				return _currentDSInfo.DataSourceName + _currentDSInfo.SerialNumber;
			}
		}

		/// <summary>
		/// License this device from a key entered by the user. The key is either a product key or a demo key.
		/// </summary>
		/// <param name="licenseKey"></param>
		/// <param name="userMessage"></param>
		/// <returns></returns>
		public virtual bool LicenseThisDataSource(string licenseKey, out string userMessage)
		{
			if (!KeyLengthValid(licenseKey))
				return FailedToLicense(Properties.Resources.InvalidLicenseKey, out userMessage);

			// The device code depends on model number, serial number and the salt. A key therefore
			// only validates on the device it was issued for.
			string deviceCode = Cryptography.ComputeLicense(DataSourceInfo.ModelNumber + DataSourceInfo.SerialNumber + SALT);
			List<ApplicationTypes> licensedApps = new List<ApplicationTypes>();
			foreach (ApplicationTypes appType in Enum.GetValues(typeof(ApplicationTypes)))
			{
				switch (appType)
				{
					// These types are never tried as product keys, so a key cannot license them
					// directly.
					case ApplicationTypes.Unknown:
					case ApplicationTypes.Monitors_Plugin:
						break;
					default:
						if (Cryptography.DeviceUserID(deviceCode, licenseKey, appType))
							licensedApps.Add(appType);
						break;
				}
			}

			// Product keys are tried first. Only when no application matches is the same key read
			// as a demo key.
			if (!licensedApps.IsEmpty())
				return LicenseThisDataSource(licensedApps, out userMessage);

			// Not a product key, try a demo key
			DemoPeriod demoPeriod = Cryptography.GetDemoPeriod(deviceCode, licenseKey);
			DateTime endDate;
			if (!Cryptography.ValidateDemoDate(demoPeriod, out endDate))
				return FailedToLicense(Properties.Resources.InvalidLicenseKey, out userMessage);

			return LicenseThisDataSource(endDate, out userMessage);
		}

		private bool FailedToLicense(string failMessage, out string userMessage)
		{
			userMessage = failMessage;
			return false;
		}

		/// <summary>
		/// Check a key against this device for the running application without applying it
		/// </summary>
		/// <param name="licenseKey"></param>
		/// <returns>True if the key is a valid demo key or a valid key for the running application</returns>
		public bool KeyIsValid(string licenseKey)
		{
			if (!KeyLengthValid(licenseKey))
				return false;

			ApplicationTypes appType = ApplicationInfo.ApplicationType;
			string deviceCode = Cryptography.ComputeLicense(DataSourceInfo.ModelNumber + DataSourceInfo.SerialNumber + SALT);
			// A key that cannot be read as a demo period throws inside GetDemoPeriod. That is
			// treated as "not a demo key" and falls through to the product check.
			try
			{
				DemoPeriod demoPeriod = Cryptography.GetDemoPeriod(deviceCode, licenseKey);
				DateTime endDate;
				if (Cryptography.ValidateDemoDate(demoPeriod, out endDate))
					return true;
			}
			catch
			{
				// Not demo
			}
			// Only the running application's type is checked, unlike LicenseThisDataSource, which
			// tries every type.
			return Cryptography.DeviceUserID(deviceCode, licenseKey, appType);
		}

		private bool KeyLengthValid(string licenseKey)
		{
			// Keys must be exactly eight characters, the same as the stored license slots.
			return !string.IsNullOrEmpty(licenseKey) && licenseKey.Length == 8;
		}

		/// <summary>
		/// Support multiple licensed ApplicationTypes
		/// </summary>
		/// <param name="applicationTypes"></param>
		/// <param name="userMessage"></param>
		/// <returns></returns>
		public virtual bool LicenseThisDataSource(List<ApplicationTypes> applicationTypes, out string userMessage)
		{
			char[] chars = new char[] { '?', '?', '?', '?', '?', '?', '?', '?' };

			if (applicationTypes.Contains(ApplicationTypes.Unknown))
			{
				userMessage = Properties.Resources.NoLicenseProvided;
				return false;
			}

			int licenseIndex = -1;
			char licenseCharacter = '?';

			// This must run before the slots are filled. Otherwise several slot-0 types would
			// overwrite each other in list order.
			CleanBGApps(applicationTypes);

			foreach (ApplicationTypes appType in applicationTypes)
			{
				if (appType == ApplicationTypes.Monitors_Plugin)
					continue;

				switch (appType)
				{
					case ApplicationTypes.BeamOn:
					case ApplicationTypes.WinCamD:
					case ApplicationTypes.BeamGage:
						licenseIndex = 0;
						switch (appType)
						{
							case ApplicationTypes.BeamGage:
								licenseCharacter = 'L';
								break;
							case ApplicationTypes.BeamOn:
								licenseCharacter = 'S';
								break;
							case ApplicationTypes.WinCamD:
								licenseCharacter = 'P';
								break;
						}
						break;
					case ApplicationTypes.AppNanoScan:
						licenseIndex = 1;
						licenseCharacter = '2';
						break;
					case ApplicationTypes.WincamSLT:
						licenseIndex = 2;
						licenseCharacter = 'W';
						break;
					case ApplicationTypes.AppMicroScan:
						licenseIndex = 3;
						licenseCharacter = 'N';
						break;
					case ApplicationTypes.AppPulsar:
						licenseIndex = 4;
						licenseCharacter = 'Q';
						break;
					case ApplicationTypes.AppFemtoScan:
						licenseIndex = 5;
						licenseCharacter = 'X';
						break;
					default:
						throw new InvalidOperationException($"Unknown application type: \"{appType}\"");
					case ApplicationTypes.Unknown:
						break;
				}
				// Each product family owns one of the eight slots. BeamGage, BeamOn and WinCamD
				// share slot 0, so only one of them can be recorded.
				chars[licenseIndex] = licenseCharacter;
			}

			LicenseChars = chars;

			userMessage = LicensingResultString;
			// The result is checked against the first remaining type in the list. CleanBGApps may
			// have removed entries and appended its chosen type at the end.
			return IsLicensed(applicationTypes[0]);
		}

		// Remove the license
		public void RemoveLicense()
		{
			LicenseChars = new char[] { '?', '?', '?', '?', '?', '?', '?', '?' };
		}

		// If several licenses of the index 0 group are passed, only keep the most powerful one
		private void CleanBGApps(List<ApplicationTypes> applicationTypes)
		{
			// A single entry is left untouched, even if it is a slot-0 type.
			if (applicationTypes.Count == 1)
				return;

			ApplicationTypes newAppType = ApplicationTypes.Unknown;
			List<ApplicationTypes> toRemove = new List<ApplicationTypes>();
			foreach (ApplicationTypes appType in applicationTypes)
			{
				switch (appType)
				{
					case ApplicationTypes.WinCamD:
						toRemove.Add(appType);
						newAppType = appType;
						break;
					case ApplicationTypes.BeamOn:
						toRemove.Add(appType);
						if (newAppType != ApplicationTypes.WinCamD)
							newAppType = appType;
						break;
					case ApplicationTypes.BeamGage:
						toRemove.Add(appType);
						if (newAppType != ApplicationTypes.WinCamD
							&& newAppType != ApplicationTypes.BeamOn)
							newAppType = appType;
						break;
				}
			}

			// Remove those we found
			foreach (var remove in toRemove)
			{
				applicationTypes.Remove(remove);
			}

			// Add back the most powerful found
			applicationTypes.Add(newAppType);
		}

		/// <summary>
		/// To support licensing for EvsaLix
		/// </summary>
		/// <param name="endDate"></param>
		/// <param name="userMessage"></param>
		/// <returns></returns>
		public virtual bool LicenseThisDataSource(DateTime endDate, out string userMessage)
		{
			// month,year,months until the end date
			DateTime current = DateTime.Now;
			char month = (char)('0' + current.Month);
			if (current.Month > 9)
				month = (char)('A' + current.Month - 10);
			char year = (char)('0' + (current.Year - 2010));
			if (current.Year - 2010 > 9)
				year = (char)('A' + current.Year - 2020);
			// The difference counts whole calendar months. The day of the month is ignored.
			int diff = (endDate.Year * 12 + endDate.Month) - (current.Year * 12 + current.Month);

			char final = (char)('0' + diff);
			if (diff > 9)
				final = (char)('A' + diff - 10);
			LicenseChars = new char[] { 'D', month, year, final, 'D', month, year, final };

			userMessage = LicensingResultString;
			return IsLicensed(ApplicationTypes.Unknown);
		}

		/// <summary>
		/// Derived sources must override this storage. The base class throws, so every licensing
		/// member fails on a source that does not override it.
		/// </summary>
		protected virtual char[] LicenseChars
		{
			get { throw new InvalidOperationException("Licensing not implemented for this DataSource"); }
			set { throw new InvalidOperationException("Licensing not implemented for this DataSource"); }
		}

		protected virtual IDemoPeriod DemoLicensePeriod
		{
			get
			{
				// Any failure building the period, or a non-'D' first slot, yields a default
				// DemoPeriod instead of an exception.
				char[] chars = LicenseChars;
				DemoPeriod demoLicense = new DemoPeriod();
				try
				{
					if (chars[0] == 'D')
					{
						demoLicense = new DemoPeriod(chars[1], chars[2], chars[3]);
					}
				}
				catch
				{
					// Not demo
				}
				return demoLicense;
			}
			set { throw new InvalidOperationException("Licensing not implemented for this DataSource"); }
		}

		public bool HasDemoLicense
		{
			get
			{
				// This getter has the same side effect as IsLicensed: an expired demo license is
				// erased when read.
				char[] chars = LicenseChars;
				if (chars[0] == 'D')
				{
					if (ValidateDemoDate)
						return true;

					// Demo license has expired, erase it.
					LicenseChars = new char[] { '?', '?', '?', '?', '?', '?', '?', '?' };
				}
				return false;
			}
		}

		protected virtual string LicensingResultString
		{
			get { return string.Empty; }
		}
		#endregion

		#region Implementation of IFactoryLicense

		public char[] FactoryLicense
		{
			get { return LicenseChars; }
		}

		public IDemoPeriod FactoryDemoLicense
		{
			get
			{
				return DemoLicensePeriod;
			}
		}
		#endregion

		#region License Checking
		protected virtual bool ValidateDemoDate
		{
			get
			{
				DateTime endDate;
				return Cryptography.ValidateDemoDate(DemoLicensePeriod, out endDate);
			}
		}
		#endregion


		#region CheckVideoTrigger [unsafe]
		/// <summary>
		/// Used by OnNewGrabXxx methods of DS to ckeck rawFrame.SkipNewData or rawFrame.AfterRoi
		/// to determine if this frame actually makes it to the frame buffer
		/// </summary>
		/// <param name="rawFrame">The frame to inspect for trigger</param>
		protected virtual unsafe void CheckVideoTrigger(ref IRawFrame rawFrame)
		{
			// on or off?
			rawFrame.SkipNewData = _videoTriggerLevel != 0;
			if (!rawFrame.SkipNewData)
				return;

			// this is the int size of a row
			int frameStride = rawFrame.Width;
			int nTotalPictureSize = rawFrame.FrameIntSize;
			// FrameIntSize counts int32 words for the whole frame, so dividing by Height gives the
			// int32 words per row. That is not the pixel width.
			int nRows = nTotalPictureSize / rawFrame.Height;

			///nRows is the number of int32 per row.

			// this is a pointer to the beginning of line 0
			int* pbyData1 = (int*)(void*)MemoryMap.GetMemoryPointer(rawFrame, FileMapAccessType.AllAccess);

			// this is a pointer to 2 lines from the end
			int* pBottomOfFile = pbyData1 + nTotalPictureSize - nRows * 2;
			int* pbyData1b = null, pEndOfRow = null;
			// By default every second row is sampled. For U8 the stride is one row.
			int strideFactor = frameStride * 2;

			//default 32 bit data values
			int stepInt = 3;
			int stepPointFactor = 2;
			uint mask = 0xF000F000;

			pbyData1b = pbyData1 + strideFactor;

			switch (rawFrame.BitEncoding)
			{
				case DataEncoding.L8:
					stepPointFactor = 1;
					strideFactor = frameStride; ///don't need to multiple 2 here.
					stepInt = 2;
					pbyData1b = pbyData1 + strideFactor; ///restore to correct pointer
					mask = 0xF0F0F0F0;
					break;
				case DataEncoding.L16_10:
					pbyData1b = pbyData1 + strideFactor; ///restore to correct pointer
					mask = 0x03C003C0;
					break;
				case DataEncoding.L16_12:
					mask = 0x0F000F00;
					break;
				case DataEncoding.L16_14:
					mask = 0x3C003C00;
					break;
				case DataEncoding.S16:
					mask = 0x78007800;
					break;
				case DataEncoding.ColorMono12:
				case DataEncoding.L12:
				case DataEncoding.L16:
					mask = 0xF000F000;
					break;
				default:
					// Encodings not listed throw instead of passing frames through. A new encoding
					// needs its own mask here.
					throw new NotImplementedException("We have not implemented the trigger for data encoding: " + rawFrame.BitEncoding.ToString());
			}

			/// only look at the top 4 bits.
			/// if the 4 bits sum to 0, then no bits were set 
			int trigVal = ((int)mask << (_videoTriggerLevel - 1)) & (int)mask;

			while (pbyData1b < pBottomOfFile)
			{
				pbyData1 = pbyData1b + stepPointFactor;
				pEndOfRow = pbyData1b + nRows;
				while (pbyData1 < pEndOfRow)
				{
					int value = *pbyData1;
					// In UInt16 data, a set top bit in one packed half clears that half before the
					// test. If both top bits are set, the word counts as zero.
					if (rawFrame.BitEncoding == DataEncoding.S16)
					{
						long test = value & 0x80008000;
						switch (test)
						{
							case 0x00008000: //32768
								value &= 0x7FFF0000;
								break;
							case 0x80000000: //2147483648 -- NEVER SHOULD HAPPEN
								value &= 0x00007FFF;
								break;
							case 0x80008000: //2147516416 -- NEVER SHOULD HAPPEN  
								value = 0;
								break;
						}
					}
					rawFrame.SkipNewData = (value & trigVal) == 0;
					// The first sample that hits the trigger bits accepts the frame and ends the
					// scan.
					if (!rawFrame.SkipNewData)
						return;
					pbyData1 += stepInt;
				}
				pbyData1b += strideFactor;
			}
		}
		#endregion

		#region CheckPowerMeter
		protected virtual void CheckPowerMeter(ref IRawFrame frame)
		{
			// The status starts as unavailable, so it is correct when no meter is attached.
			frame.Energy.Status = EnergySource.NONE;
			if (_powerMeter == null)
				return;
			try
			{
				// The status is set to available before the reads. Any exception from the meter
				// resets it, which can leave partial values in the frame.
				frame.Energy.Status = EnergySource.POWER_METER;
                _powerMeter.GetData();
                frame.Energy.Beam = _powerMeter.PowerMeterReading(frame.TimeStamp);
                frame.Energy.UnitQuantifier = _powerMeter.PowerMeterUnitQuantifier;
                frame.Energy.UnitBase = _powerMeter.PowerMeterUnitBase;
            }
			catch
			{
				frame.Energy.Status = EnergySource.NONE;
			}
		}
		#endregion

		#region Not fully supported, but required for Framework Compliance -- UNSUPPORTED FOR GEN I AND II TECHNOLOGIES
		public virtual bool SetROIFormat(Interfaces.DataSource.IROIFormat format)
		{
			throw new InvalidOperationException("This Data Source does not support Custom ROI");
		}
		#endregion

		#region IDisposable
		public void Dispose()
		{
			Dispose(true);
            GC.SuppressFinalize(this);
        }

		/// <summary>
		/// Override this when you need to do work during DS shutdown
		/// </summary>
		/// <param name="disposing"></param>
		protected virtual void Dispose(bool disposing)
		{
			// Disposing disconnects the source. Overrides that do their own cleanup should still
			// call this base method.
			if (disposing)
				Disconnect();
		}
		#endregion
	}
}
