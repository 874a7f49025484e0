using System;
using System.Linq;
using EvsaLix.Configuration;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Mivelin.PowerMeter.EA1
{
	/// <summary>
	/// EA1 power meter configuration
	/// </summary>
	public class EA1Config : SingletonRefObject, IPowerMeterConfig, ISupportServerChange, IPersistent
	{
		#region Private Members

		private ICoreLogicTrunk _ea1Trunk;
		private IEA1PowerMeter _ea1PowerMeter;
		private string[] _availableWavelengths;
		private string[] _availableRanges;
		private bool waveLengthInitialized;
		private bool rangesInitialized;
		private readonly ServerChangeCollection<IPowerMeterChange> _powerMeterChangeCallbacks = new ServerChangeCollection<IPowerMeterChange>();

		#endregion

		#region Ctor
		public EA1Config(ICoreLogicTrunk eA1Trunk)
		{
			_ea1Trunk = eA1Trunk ?? throw new ArgumentNullException(nameof(eA1Trunk));
			// The trunk key is MIVELIN_EA1, not POWERMETER_CONFIG: the connected meter, which
			// EA1SelectConnect registers there. Construction fails unless a meter is connected.
			_ea1PowerMeter = _ea1Trunk.GetInterfaceX(MivelinPowerMeterInterfaces.MIVELIN_EA1.ToString()) as IEA1PowerMeter;
			if (_ea1PowerMeter == null)
				throw new InvalidOperationException("EA1Config is unable to get the EA1PowerMeter from the trunk");
		}
		#endregion

		#region IPowerMeterConfig Implementation

		/// <summary>
		/// Gets a string array with the ranges the power meter supports.
		/// </summary>
		public string[] AvailableRanges
		{
			get
			{
				// Re-reads the device list on every call and caches the raw array, nulls and
				// empties included, for the Range setter's membership check.
				_availableRanges = _ea1PowerMeter.AvailableRanges;
				if (_availableRanges == null)
					return new string[0];

				// Null and empty entries are dropped from the returned copy only; the cached array
				// keeps them.
				return _availableRanges.Where(a => !String.IsNullOrEmpty(a)).ToArray();
			}
		}

		/// <summary>
		/// Gets or sets the range of the power meter in mw (rounded to decimal value i.e. 1mw).
		/// If second value is set - there is a range change and generate Range Change event The
		/// value must be one of the strings on the AvailableRanges list. Otherwise no action.
		/// </summary>
		public string Range
		{
			get
			{
				// Ensures _availableRanges is loaded once before the device range is read.
				InitRanges();
				return _ea1PowerMeter.Range;
			}

			set
			{
				InitRanges();
				// A value that is empty, not in the cached list, or equal to the current range is
				// ignored, so listeners hear only real changes.
				if (!String.IsNullOrEmpty(value) && _availableRanges != null && _availableRanges.Contains(value) && value != Range)
				{
					_ea1PowerMeter.Range = value;
					// Listeners are called after the device has been updated, so they read the new
					// range.
					_powerMeterChangeCallbacks.CallAll(cb => cb.RangeChange(this));
				}
			}
		}

		/// <summary>
		/// Get a string array with the current available wavelength to configure to
		/// </summary>
		public string[] AvailableWaveLengths
		{
			get
			{
				// As with AvailableRanges, a null array from the device yields an empty list.
				_availableWavelengths = _ea1PowerMeter.AvailableWaveLengths;
				waveLengthInitialized = true;
				if (_availableWavelengths == null)
					return new string[0];
				return _availableWavelengths.Where(a => !String.IsNullOrEmpty(a)).ToArray();
			}
		}

		/// <summary>
		/// Get/Set the wavelength of the power meter in NM (rounded to the nearest 100) 
		/// The value must be one of the strings on the wavelengths list 
		/// Returns the wavelength the power meter is configured to
		/// </summary>
		public string WaveLength
		{
			get
			{
				InitWaveLengths();
				return _ea1PowerMeter.WaveLength;

			}

			set
			{
				InitWaveLengths();
				// When wavelengths are not discrete, any non-empty value is passed to the device
				// without checking it against the list.
				if (!String.IsNullOrEmpty(value) && ((_availableWavelengths != null && _availableWavelengths.Contains(value)) || !WavelengthsAreDiscrete) && value != WaveLength)
				{
					_ea1PowerMeter.WaveLength = value;
					_powerMeterChangeCallbacks.CallAll(cb => cb.WavelengthChange(this));
				}
			}
		}

		/// <summary>
		/// Returns true if the wavelengths were set to a discrete set of values by the
		/// device. This also indicates that the wavelengths that were returned in 
		/// the wavelength list are discrete values that the device accepts.If this field returns False
		/// the software that uses the power meter can allow the user to enter any wavelength in range.
		/// </summary>
		public bool WavelengthsAreDiscrete
		{
			get { return _ea1PowerMeter.WavelengthsAreDiscrete; }
		}

		/// <summary>
		/// Gets Wavelength range
		/// </summary>
		public int MinWavelength
		{
			get { return _ea1PowerMeter.MinWavelength; }
		}

		public int MaxWavelength
		{
			get { return _ea1PowerMeter.MaxWavelength; }
		}

		public int KeepAlive
		{
			get { return _ea1PowerMeter.KeepAlive; }
			set { _ea1PowerMeter.KeepAlive = value; }
		}

		#endregion

		#region ISupportServerChange Members

		/// <summary>
		/// Add a Callback function to the PowerMeterConfig to enable receiving the change configuration
		/// event.
		/// </summary>
		/// <param name="callback">Pointer to callback instance to add.</param>
		/// <returns>True if callback was properly added, otherwise false.</returns>
		public bool AddCallback(IServerChange callback)
		{
			return _powerMeterChangeCallbacks.AddCallback(callback as IPowerMeterChange);
		}

		/// <summary>
		/// Remove a Callback function from the PowerMeterConfig to block receiving the 
		/// change configuration event.
		/// </summary>
		/// <param name="callback">Pointer to callback instance to remove.</param>
		/// <returns>True if callback was properly removed, otherwise false.</returns>
		public bool RemoveCallback(IServerChange callback)
		{
			return _powerMeterChangeCallbacks.RemoveCallback(callback as IPowerMeterChange);
		}

		/// <summary>
		/// Refresh all the registration callbacks.
		/// </summary>
		/// <param name="callback">Pointer to the callback instance that should receive an event now.</param>
		public void EventRefresh(IServerChange callback)
		{
			IPowerMeterChange c = callback as IPowerMeterChange;
			if (c == null) return;
			// Sends both events so a newly registered listener can read the current range and
			// wavelength at once.
			c.RangeChange(this);
			c.WavelengthChange(this);
		}

		#endregion

		#region IPersistent Members

		/// <summary>
		/// Gets the state of the power meter config - PowerMeterConfigurationState. RANGE and WAVELENGTH_VALUE  
		/// </summary>
		/// <returns>State of the power meter config</returns>
		public IPersistentStateDictionary GetState()
		{
			// Reading Range and WaveLength here also loads the cached lists if they are not loaded
			// yet.
			return new PersistentStateDictionary
			{
				{ PowerMeterConfigurationState.RANGE.ToString(), Range},
				{ PowerMeterConfigurationState.WAVELENGTH.ToString(), WaveLength}
			};
		}

		/// <summary>
		/// Sets the state of the power meter config - PowerMeterConfigurationState. RANGE and WAVELENGTH_VALUE  
		/// </summary>
		/// <param name="state">State of the power meter config</param>
		public void SetState(IPersistentStateDictionary state)
		{
			if (state == null) return;

			// Range is restored before wavelength; each setter skips missing, unknown or unchanged
			// values, so a partial state leaves the other setting as it is.
			if (state.ContainsKey(PowerMeterConfigurationState.RANGE.ToString()))
				Range = (string)state[PowerMeterConfigurationState.RANGE.ToString()];

			if (state.ContainsKey(PowerMeterConfigurationState.WAVELENGTH.ToString()))
				WaveLength = (string)state[PowerMeterConfigurationState.WAVELENGTH.ToString()];
		}

		#endregion

		#region Private Methods

		private void InitWaveLengths()
		{
			// Loads the list only once; later calls to AvailableWaveLengths still refresh it.
			if (waveLengthInitialized) return;
			string[] temp = AvailableWaveLengths;
			waveLengthInitialized = true;
		}

		private void InitRanges()
		{
			// Only the side effect of the AvailableRanges getter, filling _availableRanges, is
			// wanted here.
			if (rangesInitialized) return;
			string[] temp = AvailableRanges;
			rangesInitialized = true;
		}
		#endregion
	}
}
