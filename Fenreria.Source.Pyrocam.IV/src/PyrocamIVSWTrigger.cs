/*
 * Exposes the camera's trigger source and software trigger rate by reading and writing parameters
 * on the raw data source found in the trunk, and tells registered callbacks when either changes.
 * The data source is looked up on first use and cached. While it is not connected, the getters
 * return false or 0 and the setters do nothing. The device stores the rate as a period in
 * microseconds, which is converted to and from hertz here.
 */
using System;
using Fenreria.Interfaces.Pleora;
using Fenreria.Interfaces.Pyrocam.IV;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.Pyrocam.IV
{
	public class PyrocamIVSWTrigger : SingletonRefObject, IPyrocamIVSWTrigger, ISupportServerChange
	{
		#region Members
		/// <summary>
		/// Enum values written to and compared with the "TriggerSrc" parameter.
		/// </summary>
		private const int HARDWARE = 0;
		private const int SOFTWARE = 1;

		private ICoreLogicTrunk _rawDSTrunk;
		private IPleoraRawDataSource _ds;
		#endregion

		private readonly ServerChangeCollection<ISWTriggerChange> _callbackImp = new ServerChangeCollection<ISWTriggerChange>();

		#region Constructor
		public PyrocamIVSWTrigger(ICoreLogicTrunk trunk)
		{
			if (trunk == null)
				throw new ArgumentNullException("trunk");
			_rawDSTrunk = trunk;
		}
		#endregion

		#region IPyrocamIVSWTrigger
		public bool SWTrigger
		{
			get
			{
				return DS.IsConnected ? DS.UseEnumParameter("TriggerSrc", p => { return (p.Value == SOFTWARE); }) : false;
			}
			set
			{
				if (!DS.IsConnected)
					return;

				// Skipping an unchanged value keeps callbacks from firing when nothing changed.
				if (value == SWTrigger)
					return;

				DS.UseEnumParameter("TriggerSrc", p => { return p.Value = value ? SOFTWARE : HARDWARE; });
				_callbackImp.CallAll(cb => cb.SWTriggerEnabledChanged(this));
			}
		}

		public double Rate
		{
			get
			{
				// convert to hertz
				if (!DS.IsConnected || DS.UseIntegerParameter("SWTriggerPeriod", p => p.Value) == 0)
					return 0;

				// Example: a period of 40000 µs gives 1000000 / 40000 = 25.0 Hz, rounded to one
				// decimal.
				return Math.Round(1000000.0 / DS.UseIntegerParameter("SWTriggerPeriod", p => p.Value), 1);
			}
			set
			{
				if (!DS.IsConnected)
					return;

				double min, max, incr;
				RateRange(out min, out max, out incr);
				// A request outside the device range becomes the nearest limit before it is
				// compared with the current Rate. It is then stored as a truncated period, so 30
				// Hz becomes 33333 µs.
				value = Math.Min(value, max);
				value = Math.Max(value, min);

				// Only update and call back if the value has changed
				if (value == Rate)
					return;

				// Convert to microseconds
				DS.UseIntegerParameter("SWTriggerPeriod", p => p.Value = (int)(1000000.0 / value));
				_callbackImp.CallAll(cb => cb.SWTriggerRateChanged(this));
			}
		}

		public void RateRange(out double min, out double max, out double incr)
		{
			min = max = incr = 0;
			if (!DS.IsConnected)
				return;

			// The minimum rate comes from the longest allowed period and the maximum from the
			// shortest. Each division is done in integers before the result is stored as a double.
			incr = 0.1;

			// Convert from microseconds to Hertz
			min = 1000000 / DS.UseIntegerParameter("SWTriggerPeriod", p => p.Max);
			max = 1000000 / DS.UseIntegerParameter("SWTriggerPeriod", p => p.Min);
		}
		#endregion

		#region Accessors
		private IPleoraRawDataSource DS
		{
			get
			{
				// The data source is cached after the first successful lookup. If it is still
				// missing, the getter throws.
				if (_ds == null)
					_ds = (IPleoraRawDataSource)_rawDSTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString());

				if (_ds == null)
					throw new InvalidOperationException("Unable to find the PleaoraRawDataSource");

				return _ds;
			}
		}
		#endregion

		#region ISupportServerChange
		public bool AddCallback(IServerChange callback)
		{
			// A callback that isn't an ISWTriggerChange is passed on as null.
			return _callbackImp.AddCallback(callback as ISWTriggerChange);
		}

		public void EventRefresh(IServerChange callback)
		{
			var cb = callback as ISWTriggerChange;
			if (cb == null)
				return;

			// Sends both current states to this one callback only.
			cb.SWTriggerEnabledChanged(this);
			cb.SWTriggerRateChanged(this);
		}

		public bool RemoveCallback(IServerChange callback)
		{
			return _callbackImp.RemoveCallback(callback as ISWTriggerChange);
		}
		#endregion
	}
}
