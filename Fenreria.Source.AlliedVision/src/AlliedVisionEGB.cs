/*
 * Exposure, gain and black level settings for an Allied Vision camera, reached through the Pleora
 * raw data source. The constructor takes the raw data source and a model number from the trunk,
 * then fills each value's range and starting value; model number 1201 gets its own exposure and
 * gain limits. The Exposure and Gain setters clamp to those ranges, write to the camera through a
 * named parameter, and notify registered IEGBChange callbacks only when the stored value moved.
 * GetState and SetState carry the three values under EGBState keys.
 */
using EvsaLix.Configuration;
using System;
using Fenreria.Interfaces.AlliedVision;
using Fenreria.Interfaces.Pleora;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.AlliedVision
{
	public class AlliedVisionEGB : SingletonRefObject, IEGB, ISupportServerChange, IPersistent
	{
		/// <summary>
		/// Listeners added through AddCallback, notified by the Exposure and Gain setters and
		/// replayed in full by EventRefresh.
		/// </summary>
		readonly ServerChangeCollection<IEGBChange> _egbCallbackList = new ServerChangeCollection<IEGBChange>();
		readonly PropertyFloatStruct _exposure = new PropertyFloatStruct();
		readonly PropertyIntStruct _gain = new PropertyIntStruct();
		readonly PropertyIntStruct _blackLevel = new PropertyIntStruct();

		IPleoraRawDataSource _pleoraRawDataSource;
		int _modelNumber;

		public AlliedVisionEGB(ISupportGetInterfaceX alliedVisionCoreLogicTrunk)
		{
			if (null == alliedVisionCoreLogicTrunk) throw new ArgumentNullException(nameof(alliedVisionCoreLogicTrunk));

			_pleoraRawDataSource = alliedVisionCoreLogicTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as IPleoraRawDataSource ??
				throw new ArgumentNullException("alliedVisionCoreLogicTrunk missing IPleoraRawDataSource");

			// MODEL_NUMBER must resolve to a boxed int; unboxing null or another type throws, so
			// construction fails.
			_modelNumber = (int)alliedVisionCoreLogicTrunk.GetInterfaceX(AlliedVisionInterfaces.MODEL_NUMBER.ToString());

			InitEGBValues();
		}

		void InitEGBValues()
		{
			// The range is filled first so the clamps in the setters have limits; the camera's
			// current exposure is then copied in as-is, without clamping or callbacks.
			GetExposureRange();
			WithExposure(p => { _exposure.value = p.Value; });

			GetGainRange();
			// Goes through the Gain setter, so the value is clamped and written to the camera when
			// connected.
			Gain = _gain.min;

			GetBlacklevelRange();
		}

		public double Exposure
		{
			get { return _exposure.value; }
			set
			{
				// While disconnected the stored value stays as it was and no callback fires.
				if (!_pleoraRawDataSource.IsConnected) return;
				double originalValue = _exposure.value;

				// For model 1201 a request of 20000 becomes 10000 and a request of 100 becomes
				// 150.
				_exposure.value = (float)(Math.Max(Math.Min(value, _exposure.max), _exposure.min));

				WithExposure(p => { p.Value = _exposure.value; });

				// Callbacks fire only when the clamped value moved by more than 1e-6, so setting
				// the same value again stays silent.
				if (Math.Abs(_exposure.value - originalValue) > .000001)
					_egbCallbackList.CallAll(cb => cb.ExposureChanged(this));
			}
		}

		public void GetExposureRange(out double min, out double max, out double increment, out string units)
		{
			min = _exposure.min;
			max = _exposure.max;
			increment = _exposure.increment;
			units = _exposure.units;
		}

		void GetExposureRange()
		{
			// When disconnected the range fields keep whatever they held, and the Exposure clamp
			// uses that earlier range.
			if (!_pleoraRawDataSource.IsConnected) return;

			_exposure.units = "µs";
			_exposure.increment = 1;
			_exposure.min = _modelNumber == 1201 ? 150 : 10;
			_exposure.max = _modelNumber == 1201 ? 10000 : 50000;

		}

		/// <summary>
		/// All Exposure property gets and sets should be called inside of WithExposure 
		/// as that holds the critcal section to keep the property from updating while
		/// it's being referenced.
		/// </summary>
		/// <param name="action"></param>
		void WithExposure(Action<IPleoraFloatParameter> action)
		{
			_pleoraRawDataSource.UseFloatParameter("ExposureTime", action);
		}

		public double Gain
		{
			get { return _gain.value; }
			set
			{
				if (!_pleoraRawDataSource.IsConnected) return;
				var originalValue = _gain.value;

				// Because GetGainRange sets min equal to max, every request collapses to one
				// value: setting 5 on model 1201 stores 1, and on any other model stores 0.
				_gain.value = (int)(Math.Max(Math.Min(value, _gain.max), _gain.min));

				WithGain(p => { p.Value = _gain.value; });

				if (_gain.value != originalValue)
					_egbCallbackList.CallAll(cb => cb.GainChanged(this));
			}
		}

		public void GetGainRange(out double min, out double max, out double increment, out string units)
		{
			min = _gain.min;
			max = _gain.max;
			increment = _gain.increment;
			units = _gain.units;
		}

		public void GetGainRange()
		{
			_gain.min = _gain.max = _modelNumber == 1201 ? 1 : 0;
			_gain.increment = 1;
			_gain.units = "dB";
		}

		/// <summary>
		/// All Gain property gets and sets should be called inside of WithGain. 
		/// as that holds the critcal section to keep the property from updating while
		/// it's being referenced.
		/// </summary>
		/// <param name="action"></param>
		void WithGain(Action<IPleoraEnumParameter> action)
		{
			_pleoraRawDataSource.UseEnumParameter("SensorGain", action);
		}

		public int Blacklevel
		{
			get { return _blackLevel.value; }
			// Clamped to 0..255 from GetBlacklevelRange; this setter writes no camera parameter
			// and raises no callback.
			set { _blackLevel.value = Math.Min(_blackLevel.max, Math.Max(value, _blackLevel.min)); }
		}

		public void GetBlacklevelRange(out int min, out int max)
		{
			min = _blackLevel.min;
			max = _blackLevel.max;
		}

		public void GetBlacklevelRange()
		{
			_blackLevel.min = 0;
			_blackLevel.max = 255;
		}

		/// <summary>
		/// Register a callback
		/// </summary>
		/// <param name="callback"></param>
		/// <returns></returns>
		public bool AddCallback(IServerChange callback)
		{
			return _egbCallbackList.AddCallback(callback as IEGBChange);
		}

		/// <summary>
		/// Unregister a callback
		/// </summary>
		/// <param name="callback"></param>
		/// <returns></returns>
		public bool RemoveCallback(IServerChange callback)
		{
			return _egbCallbackList.RemoveCallback(callback as IEGBChange);
		}

		/// <summary>
		/// Notify specified callback of all values
		/// </summary>
		/// <param name="callback"></param>
		public void EventRefresh(IServerChange callback)
		{
			// Callbacks that do not implement IEGBChange are ignored.
			if (!(callback is IEGBChange cb)) return;
			cb.BlacklevelChanged(this);
			cb.ExposureChanged(this);
			cb.ExposureRangeChanged(this);
			cb.GainChanged(this);
		}

		/// <summary>
		/// Get serialized settings
		/// </summary>
		/// <returns></returns>
		public IPersistentStateDictionary GetState()
		{
			return new PersistentStateDictionary
			{
				[EGBState.EXPOSURE.ToString()] = Exposure,
				[EGBState.GAIN.ToString()] = Gain,
				[EGBState.BLACK_LEVEL.ToString()] = Blacklevel
			};
		}

		/// <summary>
		/// Set serialized settings
		/// </summary>
		/// <param name="nodes"></param>
		public void SetState(IPersistentStateDictionary nodes)
		{
			// A null dictionary changes nothing; keys that are absent are skipped one by one.
			if (null == nodes) return;

			// Restored exposure and gain pass through their setters, so they are clamped, written
			// to the camera, may fire callbacks, and are dropped while disconnected.
			if (nodes.ContainsKey(EGBState.EXPOSURE.ToString())) Exposure = (double)nodes[EGBState.EXPOSURE.ToString()];
			if (nodes.ContainsKey(EGBState.GAIN.ToString())) Gain = (double)nodes[EGBState.GAIN.ToString()];
			if (nodes.ContainsKey(EGBState.BLACK_LEVEL.ToString())) Blacklevel = (int)nodes[EGBState.BLACK_LEVEL.ToString()];
		}
	}
}
