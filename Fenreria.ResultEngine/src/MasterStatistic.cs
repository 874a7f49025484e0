/*
 * Switches a result statistic on and off according to the data source's running state, the chosen
 * mode and processing progress, and notifies registered listeners of each setting change. The
 * constructor registers with the engine's source start/stop monitor and processor monitor. A
 * source start resets or enables the statistic, and a stop disables it. In Time mode, enabling
 * starts a one-second timer that updates the elapsed time and disables the statistic once the set
 * time has passed. In Frames mode, a capacity-filled signal arms a flag, and the next
 * processing-finished event disables the statistic.
 */
using System;
using System.Timers;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.Shared.Routers.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Configuration;

namespace Fenreria.ResultEngine
{
	public class MasterStatistic : IMasterStatistic, ISupportServerChange, IPersistent
	{
		public MasterStatistic(ISupportGetInterfaceX engine)
		{
			_sssMonitor = engine.GetInterfaceX(ResultEngineInterfaces.SOURCE_START_STOP_MONITOR.ToString()) as ISourceStartStopMonitor;
			if (_sssMonitor == null) throw new InvalidOperationException("Statistic unable to get SourceStartStopMonitor from result engine");
			_sssMonitorChangeRouter = new SourceStartStopMonitorChangeRouter();
			_sssMonitorChangeRouter.StatusChange += _sssMonitorChangeRouter_StatusChange;
			if (!_sssMonitor.AddCallback(_sssMonitorChangeRouter)) throw new InvalidOperationException("Peak unable to register for SourceStartStop events");
			// Pulls the current source status at once, so a source that is already running enables
			// the statistic now rather than at its next status change.
			_sssMonitor.EventRefresh(_sssMonitorChangeRouter); //Init state at load

			_processingChangeRouter = new ResultProcessingChangeRouter();
			_processorMonitor = engine.GetInterfaceX(ResultEngineInterfaces.PROCESSOR_MONITOR.ToString()) as IMonitorProcesses;
			if (_processorMonitor == null) throw new InvalidOperationException("MasterStatistic unable to get ProcessorMonitor");
			_processingChangeRouter.ProcessingFinish += _processingChangeRouter_ProcessingFinish;
			if (!_processorMonitor.AddCallback(_processingChangeRouter)) throw new InvalidOperationException("MasterStatistic unable to register for ProcessorMonitor change events");
		}

		/// <summary>
		/// When the source is running, ResetOnStart gives listeners a reset notice and re-enables
		/// the statistic; otherwise the statistic is only enabled. Any other status disables it.
		/// </summary>
		void _sssMonitorChangeRouter_StatusChange(object sender)
		{
			var sssM = sender as ISourceStartStopMonitor;
			if (sssM == null) throw new ArgumentException("Expecting and ISourceStartStopMonitor here");
			if (sssM.Status == DataSourceStatus.Running)
			{
				if (ResetOnStart) Reset();
				else Enabled = true;
			}
			else Enabled = false;
		}

		public void Reset()
		{
			// Listeners hear the reset first. The off/on toggle then restarts Time mode from zero
			// elapsed and clears a pending Frames-mode disable. If the source is not running, the
			// statistic ends up disabled.
			_callbacks.CallAll(cb => cb.ResetChanged(this));
			Enabled = false;
			Enabled = true;
		}

		public StatisticMode Mode
		{
            get { return _mode; }
			// Re-assigning Capacity applies the new mode's rule: Frames mode takes the frame
			// count, while Continuous and Time take null. The toggle then restarts the statistic,
			// so a Time-mode timer starts or stops to match.
			set
			{
				if (_mode == value) return;
				_mode = value;
				_callbacks.CallAll(cb => cb.ModeChanged(this));
				Capacity = _frameCount;
				Enabled = false;
				Enabled = true;
			}
		}

		/// <summary>
		/// Any previous timer is torn down first, so only one timer runs at a time.
		/// </summary>
		private void StartTimeMode()
		{
			//Might not know when to stop
			StopTimeMode();
			ElapsedTime = new TimeSpan(0L);
			_startTime = DateTime.Now;
			_timer = new Timer();
			_timer.Elapsed += _timer_Elapsed;
			_timer.Interval = 1000; //milliseconds
			_timer.Start();
		}

		/// <summary>
		/// With no synchronizing object set, System.Timers.Timer raises Elapsed on a thread-pool
		/// thread, so listeners may be notified from that thread. The null check ignores a tick
		/// that arrives after the timer was cleared.
		/// </summary>
		private void _timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			if (_timer == null) return;
			ElapsedTime = (DateTime.Now - _startTime);
			// For example, with Time set to one minute, the tick at about 60 s makes the elapsed
			// time reach 60 s, which stops the timer and disables the statistic.
			if (_elapsedTime >= _time)
			{ //Stop while we are ahead
				StopTimeMode();
				Enabled = false;
			}
		}

		void StopTimeMode()
		{
			if (_timer != null)
			{
				_timer.Elapsed -= _timer_Elapsed;
				_timer.Stop();
				_timer.Dispose();
				_timer = null;
				_elapsedTime = new TimeSpan(0L);
				_callbacks.CallAll(cb => cb.ElapsedTimeChanged(this));
			}
		}

		public bool Enabled
        {
			get { return _enabled; }
			set {
				if (_enabled == value) return;
				// Enabling is silently ignored while the source is not running, but disabling
				// always goes through. Any accepted change clears the pending Frames-mode disable.
				if (value && _sssMonitor.Status != DataSourceStatus.Running) return; //Ignore if no data source
				_enabled = value;
				disableWhenProcessingFinished = false;
				_callbacks.CallAll(cb => cb.EnableChanged(this));

				// Enabling in Time mode starts the timer. Every other accepted change, either a
				// disable or an enable in another mode, stops any running timer, which resets the
				// elapsed time to zero.
				if (_enabled && _mode == StatisticMode.Time)
				{
					StartTimeMode();
				}
				else StopTimeMode();
			}
		}

		public int FrameCount
		{
			get { return _frameCount; }
			set {
				if (_frameCount == value) return;
				_frameCount = value;
				_callbacks.CallAll(cb => cb.FrameCountChanged(this));
				Capacity = _frameCount;
			}
		}

		public int? Capacity
		{
			get { return _capacity; }
			set {
				// In Continuous and Time modes the capacity is always null, whatever
				// value is given.
				if (_mode == StatisticMode.Continuous || _mode == StatisticMode.Time) value = null;
				if (value == _capacity) return;
				_capacity = value;
				_callbacks.CallAll(cb => cb.CapacityChanged(this));
			}
		}

		public bool AddCallback(IServerChange callback)
		{
            return _callbacks.AddCallback(callback as IMasterStatisticChange);
		}

		public bool RemoveCallback(IServerChange callback)
		{
            return _callbacks.RemoveCallback(callback as IMasterStatisticChange);
		}

		/// <summary>
		/// Pushes every current setting to one listener, such as a newly added one. A callback that
		/// is not an IMasterStatisticChange is ignored.
		/// </summary>
		public void EventRefresh(IServerChange callback)
		{
			var cb = callback as IMasterStatisticChange;
			if (cb == null) return;
			cb.EnableChanged(this);
			cb.FrameCountChanged(this);
			cb.CapacityChanged(this);
			cb.ResetOnStartChanged(this);
			cb.TimeChanged(this);
			cb.ElapsedTimeChanged(this);
			cb.ModeChanged(this);
		}

		public TimeSpan Time
		{
			get { return _time; }
			set {
				if (_time == value) return;
				_time = value;
				_callbacks.CallAll(cb => cb.TimeChanged(this));
			}
		}

		public TimeSpan ElapsedTime
		{
			get { return _elapsedTime; }
			set
			{
				if (_elapsedTime == value) return;
				_elapsedTime = value;
				_callbacks.CallAll(cb => cb.ElapsedTimeChanged(this));
			}
		}

		public bool ResetOnStart
		{
			get { return _resetOnStart; }
			set {
				if (_resetOnStart == value) return;
				_resetOnStart = value;
				_callbacks.CallAll(cb => cb.ResetOnStartChanged(this));
			}
		}

		/// <summary>
		/// Only Frames mode reacts here. Instead of disabling at once, the disable is deferred to
		/// the next ProcessingFinish event.
		/// </summary>
		public void StatisticCapacityFilled()
		{
			if (_mode == StatisticMode.Frames)
				disableWhenProcessingFinished = true;
		}

		void _processingChangeRouter_ProcessingFinish(object sender)
		{
			if (disableWhenProcessingFinished)
			{
				Enabled = false;
				disableWhenProcessingFinished = false;
			}
		}

		/// <summary>
		/// Each value is applied in its own try block, so a missing or mistyped entry is skipped
		/// without affecting the others. TIME is read as milliseconds; for example, 90000.0 becomes
		/// 90000 × 10000 ticks, which is 90 s.
		/// </summary>
		public void SetState(IPersistentStateDictionary nodes)
		{
			try
			{
				if (nodes.ContainsKey(MasterStatisticStateNames.MODE.ToString())) Mode = (StatisticMode)nodes[MasterStatisticStateNames.MODE.ToString()];
			}
			catch { }
			try
			{
				if (nodes.ContainsKey(MasterStatisticStateNames.FRAME_COUNT.ToString())) FrameCount = (int)nodes[MasterStatisticStateNames.FRAME_COUNT.ToString()];
			}
			catch { }
			try
			{
				if (nodes.ContainsKey(MasterStatisticStateNames.TIME.ToString()))
				{
					var ms = (double)nodes[MasterStatisticStateNames.TIME.ToString()];
					long nTicks = (TimeSpan.TicksPerMillisecond * Convert.ToInt64(ms));
					Time = new TimeSpan(nTicks);
				}
			}
			catch { }
			try
			{
				if (nodes.ContainsKey(MasterStatisticStateNames.RESET_ON_START.ToString())) ResetOnStart = (bool)nodes[MasterStatisticStateNames.RESET_ON_START.ToString()];
			}
			catch { }
			Reset(); //State load equates to a statistic reset
		}

		/// <summary>
		/// Time is written as total milliseconds, the form SetState reads back. The enabled state,
		/// capacity and elapsed time are not saved.
		/// </summary>
		public IPersistentStateDictionary GetState()
		{
			var result = new PersistentStateDictionary();
            result.Add(MasterStatisticStateNames.MODE.ToString(), _mode);
            result.Add(MasterStatisticStateNames.FRAME_COUNT.ToString(), _frameCount);
			result.Add(MasterStatisticStateNames.TIME.ToString(), _time.TotalMilliseconds);
			result.Add(MasterStatisticStateNames.RESET_ON_START.ToString(), _resetOnStart);
			return result;
		}

		bool _enabled = false;
        StatisticMode _mode = StatisticMode.Continuous;
		int _frameCount = 100;
		TimeSpan _time = new TimeSpan(hours: 0, minutes: 1, seconds: 0);
		int? _capacity;
		TimeSpan _elapsedTime = new TimeSpan(hours: 0, minutes: 1, seconds: 0);
		DateTime _startTime;
		Timer _timer;
		ServerChangeCollection<IMasterStatisticChange> _callbacks = new ServerChangeCollection<IMasterStatisticChange>();

		bool _resetOnStart;
		/// <summary>
		/// Set by StatisticCapacityFilled in Frames mode and consumed by the next ProcessingFinish;
		/// any accepted Enabled change clears it.
		/// </summary>
		bool disableWhenProcessingFinished;
		ISourceStartStopMonitor _sssMonitor;
		SourceStartStopMonitorChangeRouter _sssMonitorChangeRouter;
		readonly IMonitorProcesses _processorMonitor;
		readonly ResultProcessingChangeRouter _processingChangeRouter;
	}
}
