using System;
using Fenreria.Interfaces.Pleora;
using System.Threading;
using Fenreria.Interfaces.Pyrocam.IV;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.Source.Pleora.API;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Configuration;

namespace Fenreria.Source.Pyrocam.IV
{
	public enum PIVTriggerState
	{
		TRIGGER_MODE,
		TRIGGER_CHOP_SPEED,
		TRIGGER_PRE_TRIGGER
	}

	/// <summary>
	/// Exposes the camera's trigger mode, chopper speed and pre-trigger delay, and pushes the
	/// trigger rate to listeners every 200 ms.
	/// </summary>
	public class PyrocamIVTrigger : SingletonRefObject, IPyrocamTrigger, IPersistent, ISupportServerChange, IDisposable
	{
		private readonly ICoreLogicTrunk _rawDsTrunk;
		private IPleoraRawDataSource _pleoraRawDataSource;
		private readonly ServerChangeCollection<ITriggerChange> _callbacks;
		private readonly ServerChangeCollection<ITriggerRateChange> _rateCallbacks;
		private readonly Timer _triggerRateTimer;
		private bool _disposing;
		private bool _waitingForRate;
		private double _triggerRate;
		/// <summary>
		/// Starts true so the rate timer fires before the first online event arrives.
		/// </summary>
		private bool _isOnline = true;

		public PyrocamIVTrigger(ICoreLogicTrunk trunk)
		{
			_callbacks = new ServerChangeCollection<ITriggerChange>();
			_rateCallbacks = new ServerChangeCollection<ITriggerRateChange>();
			_rawDsTrunk = trunk ?? throw new ArgumentNullException("trunk");

			var onlineRouter = new RawDataSourceRouter("PyrocamIVTrigger");
			onlineRouter.CameraOnlineChange += CameraOnlineChanged;

			PleoraRawDataSource.AddCallback(onlineRouter);
			PleoraRawDataSource.EventRefresh(onlineRouter);

			// Add a timer to update the Trigger rate, can't use callbacks for this
			TimerCallback timerCallback = TriggerRateTimerCallback;
			// Due time 0 means the first tick runs at once, on a thread-pool thread, while
			// construction may still be finishing.
			_triggerRateTimer = new Timer(timerCallback, null, 0, 200);
		}

		public void CameraOnlineChanged(object sender)
		{
			// Called from the router event, so the timer only reads a cached flag rather than
			// querying the source each tick.
			_isOnline = PleoraRawDataSource.IsOnline;
		}

		public PyrocamTriggerModes TriggerMode
		{
			get
			{
				// Check to see if we have to bail, not connected
				if (!PleoraRawDataSource.IsConnected)
					return PyrocamTriggerModes.PULSED;

				// Any raw value other than 0 is read as External.
				return PleoraRawDataSource.UseEnumParameter<PyrocamTriggerModes>("TriggerMethod", p => p.Value == 0 ? PyrocamTriggerModes.PULSED : PyrocamTriggerModes.CHOPPED);
			}

			set
			{
				// Check to see if we have to bail, not connected
				if (!PleoraRawDataSource.IsConnected)
					return;

				// Check to see if we are already in the mode
				if (TriggerMode == value)
					return;

				PleoraRawDataSource.UseEnumParameter<int>("TriggerMethod", p => p.Value = value == PyrocamTriggerModes.PULSED ? 0 : 1);

				_callbacks.CallAll(cb => cb.TriggerTypeChanged(this));
			}
		}

		public PyrocamChopperSpeeds ChopperSpeed
		{
			get
			{
				// Check to see if we have to bail, not connected
				if (!PleoraRawDataSource.IsConnected)
					return default(PyrocamChopperSpeeds);

				// Any raw value other than 0 is read as Fast.
				return PleoraRawDataSource.UseEnumParameter<PyrocamChopperSpeeds>("ChopperSpeed", p => p.Value == 0 ? PyrocamChopperSpeeds.CHOPPER_SPEED_25 : PyrocamChopperSpeeds.CHOPPER_SPEED_50);
			}

			set
			{
				// Check to see if we have to bail, not connected
				if (!PleoraRawDataSource.IsConnected)
					return;

				// Check to see if we are already in the mode
				if (ChopperSpeed == value)
					return;

				PleoraRawDataSource.UseEnumParameter<int>("ChopperSpeed", p => p.Value = value == PyrocamChopperSpeeds.CHOPPER_SPEED_25 ? 0 : 1);

				_callbacks.CallAll(cb => cb.TriggerInChanged(this));
			}
		}

		public double TriggerRate
		{
			get
			{
				// Check to see if we have to bail, tolerate race conditions
				if (_waitingForRate)
					return _triggerRate;

				// Check to see if we have to bail, not connected
				if (!PleoraRawDataSource.IsConnected)
					return 0;

				// Try to get the trigger rate out of the camera
				_waitingForRate = true;

				try
				{
					var triggerPeriod = (int)PleoraRawDataSource.UseIntegerParameter("TriggerPeriod", p => p.Value);
					// A period of 500 uSecs gives 1,000,000 / 500 = 2000 per second; a zero period
					// reports 0 rather than dividing by zero.
					_triggerRate = triggerPeriod==0 ? 0 : 1000000.0 / triggerPeriod;   // TriggerPeriod is in units of uSecs.  Divide by 1,000,000 then invert to get rate.
				}
				catch (PleoraException)
				{
					// This error can be thrown if the camera disconnects while the thread is running
					// Default to external triggering
					_triggerRate = 0;
				}

				// Set the waiting flag back to false
				_waitingForRate = false;
				return _triggerRate;
			}
		}

		/// <summary>
		/// Resolved lazily because the raw data source may not exist when this object is built;
		/// throws while it still cannot be found.
		/// </summary>
		private IPleoraRawDataSource PleoraRawDataSource
		{
			get
			{
				if (_pleoraRawDataSource == null)
					_pleoraRawDataSource = (IPleoraRawDataSource)_rawDsTrunk.GetInterfaceX("RAW_DATA_SOURCE");

				// Check to see if we could not resolve
				if (_pleoraRawDataSource == null)
					throw new InvalidOperationException("Unable to find the PleoraRawDataSource");

				return _pleoraRawDataSource;
			}
		}

		#region "IPersistent"

		/// <summary>
		/// Keys are the PIVTriggerState names so SetState can find them again.
		/// </summary>
		public IPersistentStateDictionary GetState()
		{
			// Create the returning dictionary
			return new PersistentStateDictionary
			{
				{PIVTriggerState.TRIGGER_MODE.ToString(), TriggerMode},
				{PIVTriggerState.TRIGGER_CHOP_SPEED.ToString(), ChopperSpeed},
				{PIVTriggerState.TRIGGER_PRE_TRIGGER.ToString(), PreTrigger}
			};
		}

		/// <summary>
		/// Each value is restored on its own, so a missing key or bad cast skips only that setting.
		/// Mode is set before chopper speed and pre-trigger.
		/// </summary>
		public void SetState(IPersistentStateDictionary nodes)
		{
			if (nodes is null)
				return;

			try
			{
				TriggerMode = (PyrocamTriggerModes)nodes[PIVTriggerState.TRIGGER_MODE.ToString()];
			}
			catch
			{
				// ignored
			}

			try
			{
				ChopperSpeed = (PyrocamChopperSpeeds)nodes[PIVTriggerState.TRIGGER_CHOP_SPEED.ToString()];
			}
			catch
			{
				// ignored
			}

			try
			{
				PreTrigger = (int)nodes[PIVTriggerState.TRIGGER_PRE_TRIGGER.ToString()];
			}
			catch
			{
				// ignored
			}
		}

		#endregion

		#region "ISupportServerChange"

		public bool AddCallback(IServerChange callback)
		{
			var ret = _callbacks.AddCallback(callback as ITriggerChange);
			// Non-short-circuit OR so a callback implementing both interfaces is registered in
			// both collections.
			ret |= _rateCallbacks.AddCallback(callback as ITriggerRateChange);
			return ret;
		}

		public void EventRefresh(IServerChange callback)
		{
			// Only trigger-change listeners get a refresh; rate listeners get their update on the
			// next timer tick.
			var triggerChange = callback as ITriggerChange;

			// Check to see if we have to bail, bad object
			if (triggerChange is null)
				return;

			// Event everything
			triggerChange.TriggerInChanged(this);
			triggerChange.TriggerTypeChanged(this);
		}

		public bool RemoveCallback(IServerChange callback)
		{
			var ret = _callbacks.RemoveCallback(callback as ITriggerChange);
			ret |= _rateCallbacks.RemoveCallback(callback as ITriggerRateChange);

			return ret;
		}

		#endregion

		/// <summary>
		/// Fires on every tick while online, whether or not the rate changed.
		/// </summary>
		public void TriggerRateTimerCallback(object state)
		{
			// Check to see if we have to bail, disposing
			if (_disposing)
				return;

			if (!_isOnline)
				return;

			// Fire the updated callbacks
			_rateCallbacks.CallAll(cb => cb.TriggerRateChanged(this));
		}

		#region "IDisposeable"

		// Implemented to dispose of the trigger rate timer
		public void Dispose()
		{
			// Import to set the disposing flag up front (if the process hasn't run yet we need to close it out)
			_disposing = true;

			// Dispose of the timer
			_triggerRateTimer?.Dispose();
		}

		#endregion

		#region "PreTrigger Delay"

		public int PreTrigger
		{
			get
			{
				if (!PleoraRawDataSource.IsConnected)
					return 0;

				return (int)PleoraRawDataSource.UseIntegerParameter("PreTrigger", p => p.Value);
			}
			set
			{
				if (!PleoraRawDataSource.IsConnected)
					return;

				// Do some limit checking
				value = Math.Min((int)PleoraRawDataSource.UseIntegerParameter("PreTrigger", p => p.Max), value);
				value = Math.Max((int)PleoraRawDataSource.UseIntegerParameter("PreTrigger", p => p.Min), value);

				if (value == PleoraRawDataSource.UseIntegerParameter("PreTrigger", p => p.Value))
					return;

				PleoraRawDataSource.UseIntegerParameter("PreTrigger", p => p.Value = value);

				_callbacks.CallAll(cb => cb.TriggerInChanged(this));
			}
		}

		public void PreTriggerRange(out int min, out int max, out int incr)
		{
			min = 0;
			max = 0;
			incr = 0;

			if (!PleoraRawDataSource.IsConnected)
				return;

			// Uses the cached rate from the last read; at 3 per second or below the minimum stays
			// 0 instead of the camera's minimum.
			if(_triggerRate > 3)
				min = (int)PleoraRawDataSource.UseIntegerParameter("PreTrigger", p => p.Min);

			max = (int)PleoraRawDataSource.UseIntegerParameter("PreTrigger", p => p.Max);
			incr = (int)PleoraRawDataSource.UseIntegerParameter("PreTrigger", p => p.Incr);
		}

		public bool SuspendTriggerRate { get; set; }

		#endregion
	}
}
