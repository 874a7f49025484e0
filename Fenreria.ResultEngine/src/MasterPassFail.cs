/*
 * Decides whether a processing run passed by checking every registered result, and when the run
 * finishes it fires the configured actions: a TTL pulse, a beep, or stopping frame acquisition. A
 * ResultProcessingChangeRouter is attached to the process monitor only while Enabled is true. The
 * router's start and finish events reset and then consume a cached pass flag, so the verdict is
 * computed once per run, on the first read of Passed. Setting changes notify IMasterPassFailChange
 * subscribers and round-trip through GetState and SetState.
 */
using EvsaLix.Configuration;
using EvsaLix.Results;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.Shared.Routers.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading;

using Fenreria.Interfaces.DataSource;
using System.Runtime.InteropServices;

namespace Fenreria.ResultEngine
{
	public class Beeper
	{
		// Console.Beep sounds the same tone (Kernel32's Beep on Windows) and has a sound of its own
		// where Kernel32 isn't there (Mono).
		public static bool Beep(uint frequency, uint duration)
		{
			// Always returns true; frequency in hertz and duration in milliseconds are cast to int
			// for Console.Beep.
			Console.Beep((int)frequency, (int)duration);
			return true;
		}
	}


	public class MasterPassFail : IMasterPassFail, ISupportServerChange, IPersistent
	{
		private bool _enabled = false;
		private PassFailActionTrigger _actionTrigger = PassFailActionTrigger.Pass;
		private bool _isBeepEnabled = false;
		private bool _isStopEnabled = false;
		private IMonitorProcesses _processMonitor;
		private ICoreLogicTrunk _dataSourceTrunk;
		private ISupportInterfaceX _resultEngine;
		private IManageTTL _ttlManager;
		/// <summary>
		/// Cleared by ProcessingStarted, so Passed recomputes on its first read in each run.
		/// </summary>
		private bool _passFailCalculated;
		private ResultProcessingChangeRouter processingRouter = new ResultProcessingChangeRouter();
		private ServerChangeCollection<IMasterPassFailChange> _callbacks =
			new ServerChangeCollection<IMasterPassFailChange>("C:\\agent-2\\_work\\426\\s\\Common\\Source\\Fenreria.ResultsEngine\\MasterPassFail.cs");

		private List<IResult> _results = new List<IResult>();
		/// <summary>
		/// The cached verdict, meaningful only while _passFailCalculated is true.
		/// </summary>
		private bool _runPassed = true;

		public MasterPassFail(ICoreLogicTrunk dataSourceTrunk, ISupportInterfaceX resultEngine)
		{
			_dataSourceTrunk = dataSourceTrunk;
			_resultEngine = resultEngine;
			_processMonitor = resultEngine.GetInterfaceX(ResultEngineInterfaces.PROCESSOR_MONITOR.ToString()) as IMonitorProcesses;
			// Construction fails with InvalidOperationException when the result engine offers no
			// process monitor.
			if (_processMonitor == null)
			{
				throw new InvalidOperationException("MasterPassFail failed to get the processMonitor from the resultEngine");
			}
			// Handlers are wired once here; the router only receives events while Enabled has
			// attached it to the monitor.
			processingRouter.ProcessingFinish += ProcessingFinished;
			processingRouter.ProcessingStart += ProcessingStarted;
			_ttlManager = resultEngine.GetInterfaceX(ResultEngineInterfaces.TTL_MANAGER.ToString()) as IManageTTL;
		}

		private void ProcessingStarted(object sender)
		{
			_passFailCalculated = false;
		}

		public bool Enabled
		{
			get { return _enabled; }
			set
			{
				// Only real changes reach the monitor, so this setter never adds the router twice
				// in a row.
				if (_enabled == value) return;
				_enabled = value;
				if (_enabled)
					_processMonitor.AddCallback(processingRouter);
				else
					_processMonitor.RemoveCallback(processingRouter);
				_callbacks.CallAll(cb => cb.EnableChanged(this));
			}
		}

		public PassFailActionTrigger ActionTrigger
		{
			get { return _actionTrigger; }
			set
			{
				// Unlike Enabled, this setter and the beep and stop setters notify on every
				// assignment, even when the value is unchanged.
				_actionTrigger = value;

				_callbacks.CallAll(cb => cb.ActionTriggerChanged(this));
			}
		}


		public bool IsTTLEnabled
		{
			// No field backs this property; its value is the open or closed state of the TTL
			// manager.
			get => _ttlManager.IsOpen();
			set
			{
				// Subscribers are notified only if open/closed actually flips.
				bool wasOpen = IsTTLEnabled;
				if (value)
				{ _ttlManager.Initialize(); }
				else
				{ _ttlManager.Close(); }
				if (wasOpen != IsTTLEnabled)
				_callbacks.CallAll(cb => cb.IsTTLEnabledChanged(this));
			}
		}

		public bool IsBeepEnabled
		{ get { return _isBeepEnabled; } 
			set 
			{ 
				_isBeepEnabled = value;
				_callbacks.CallAll(cb => cb.IsBeepEnabledChanged(this));
			} 
		}

		public bool IsStopEnabled
		{
			get
			{ return _isStopEnabled; }
			set
			{
				_isStopEnabled = value;
				_callbacks.CallAll(cb => cb.IsStopEnabledChanged(this));
			}
		}

		public bool AddCallback(IServerChange callback)
		{
			return _callbacks.AddCallback(callback as IMasterPassFailChange);
		}

		public bool RemoveCallback(IServerChange callback)
		{
			return _callbacks.RemoveCallback(callback as IMasterPassFailChange);
		}

		public void EventRefresh(IServerChange callback)
		{
			// Replays all five setting notifications to one subscriber so it can sync.
			callback.TryAs<IMasterPassFailChange>(cb =>
			{
				cb.EnableChanged(this);
				cb.ActionTriggerChanged(this);
				cb.IsTTLEnabledChanged(this);
				cb.IsBeepEnabledChanged(this);
				cb.IsStopEnabledChanged(this);
			});
		}

		public void RegisterResult(IResult result)
		{
			lock (_results)
			{
				_results.Add(result);
				// The first result to arrive (count 0 → 1) switches pass/fail on; removing results
				// never switches it off.
				if (_results.Count == 1)
					Enabled = true;
			}
		}

		public void UnregisterResult(IResult result)
		{
			lock (_results)
			{
				_results.Remove(result);
			}
		}

		public bool Passed
		{ get 
			{
				// The verdict is calculated once per run and reused until ProcessingStarted clears
				// the flag.
				if (!_passFailCalculated)
				{
					_runPassed = CheckRun();
					_passFailCalculated = true;
				}
				return _runPassed;
			} 
		}

		void ProcessingFinished(object sender)
		{
			if (!Enabled) return;
			switch (ActionTrigger)
			{
				// Pass acts only on a passing run, and Fail only on a failing one.
				case PassFailActionTrigger.Pass:
					if (Passed)
						doActions();
					break;
				case PassFailActionTrigger.Fail:
					if (!Passed)
						doActions();
					break;
			}
		}

		private bool CheckRun()
		{
			lock (_results)
			{
				// An empty list passes, and only PassFail.FAILED counts against the run, so any
				// other result state is treated as passing.
				foreach (IResult result in _results)
				{
					if (result.Passed == PassFail.FAILED)
						return false;
				}
				return true;
			}
		}

		private void doActions()
		{
			// With no registered results no action runs, even though Passed would report true.
			if (_results.Count == 0) return;
			if (IsTTLEnabled)
			{
				// The TTL pulse runs on its own thread so the finish handler does not wait for it;
				// if the manager is closed after the pulse, subscribers are told IsTTLEnabled
				// changed.
				new System.Threading.Thread(delegate()
				{
					_ttlManager.Pulse();
					if (!_ttlManager.IsOpen())
						_callbacks.CallAll(cb => cb.IsTTLEnabledChanged(this));

				}).Start();
			}
			if (IsBeepEnabled)
			{
				// The 1000 Hz, 100 ms beep also gets its own thread so its duration does not hold
				// up the handler.
				new System.Threading.Thread(delegate()
				{
					Beeper.Beep(1000, 100);
				}).Start();
			}
			if (IsStopEnabled)
			{
				// The frame computer manager is looked up each time, and stopping is skipped if
				// the data source trunk has none.
				IManageFrameComputers frameComputer = _dataSourceTrunk.GetInterfaceX(DataSourceInterfaces.FRAME_COMPUTER_MANAGER.ToString()) as IManageFrameComputers;
				if (frameComputer != null)
					frameComputer.StopFrames();
			}
		}

		public void SetState(IPersistentStateDictionary nodes)
		{
			// Each key is optional and each read is wrapped, so a missing or mistyped entry leaves
			// that setting unchanged while the rest still load.
			if (nodes.ContainsKey(PassFailStateNames.ACTION_ON_PASS.ToString()))
			{
				try
				{
					ActionTrigger = (PassFailActionTrigger)nodes[PassFailStateNames.ACTION_ON_PASS.ToString()];
				}
				catch { }
			}
			if (nodes.ContainsKey(PassFailStateNames.BEEP.ToString()))
			{
				try
				{
					IsBeepEnabled = (bool)nodes[PassFailStateNames.BEEP.ToString()];
				}
				catch { }
			}
			if (nodes.ContainsKey(PassFailStateNames.STOP.ToString()))
			{
				try
				{
					IsStopEnabled = (bool)nodes[PassFailStateNames.STOP.ToString()];
				}
				catch { }
			}
			if (nodes.ContainsKey(PassFailStateNames.TTL.ToString()))
			{
				try
				{
					IsTTLEnabled = (bool)nodes[PassFailStateNames.TTL.ToString()];
				}
				catch { }
			}
			// Enabled is applied last, so the router is attached only after the trigger and action
			// settings are in place.
			if (nodes.ContainsKey(PassFailStateNames.ENABLED.ToString()))
			{
				try
				{
					Enabled = (bool)nodes[PassFailStateNames.ENABLED.ToString()];
				}
				catch { }
			}

		}

		public IPersistentStateDictionary GetState()
		{
			IPersistentStateDictionary state = new PersistentStateDictionary();
			state.Add(PassFailStateNames.ACTION_ON_PASS.ToString(), _actionTrigger);
			state.Add(PassFailStateNames.BEEP.ToString(), IsBeepEnabled);
			state.Add(PassFailStateNames.ENABLED.ToString(), Enabled);
			state.Add(PassFailStateNames.STOP.ToString(), IsStopEnabled);
			// The TTL value is read live from the TTL manager rather than from a field.
			state.Add(PassFailStateNames.TTL.ToString(), IsTTLEnabled);
			return state;
		}

	}
}
