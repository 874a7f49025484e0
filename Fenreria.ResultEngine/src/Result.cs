/*
 * Holds one named value of a parent calculation, either numeric or an object, together with
 * optional min/max pass-fail limits and per-partition statistics, and tells subscribers when any
 * of them change. Reading Value or OValue first asks the parent to recalculate if it is not
 * current. Writing Value notifies result subscribers unless the parent suppresses events, then
 * recomputes the pass/fail verdict. Pass/fail depends on an engine supplied through
 * SetPartitionName: once a limit exists, the result registers with the engine's master pass-fail
 * service, and that service's enable state comes back through a router into UpdatePassFail. Min
 * and Max are persisted through GetState and SetState.
 */
using System;
using System.Collections.Immutable;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces;
using ResultType = EvsaLix.Results.ResultType;
using System.Globalization;
using EvsaLix.Results;
using EvsaLix.Configuration;
using Fenreria.Shared.Properties;
using System.Linq;
using Fenreria.TreePattern;

namespace Fenreria.ResultEngine
{
    public class Result : IResult, IPersistent
    {
        /// <summary>
        /// Receives enable changes from the master pass-fail service; its EnableChange handler,
        /// wired in the constructor, sets _masterPassFailEnabled.
        /// </summary>
        private readonly MasterPassFailChangeRouter _passFailRouter = new MasterPassFailChangeRouter();
        /// <summary>
        /// Subscribers to value and property changes. Its NotEmpty and Empty events drive
        /// registration with the master pass-fail service and the has-listeners notifications.
        /// </summary>
        private readonly ServerChangeCollection<IResultChange> _resultCallbacks =
            new ServerChangeCollection<IResultChange>();
        /// <summary>
        /// Subscribers told whether this result currently has any result subscribers.
        /// </summary>
        private readonly ServerChangeCollection<IListenerChange> _listenerCallbacks =
            new ServerChangeCollection<IListenerChange>();

        /// <summary>
        /// Null until SetPartitionName runs. Until then NewStatistic throws and
        /// RegisterWithMasterPassFail silently does nothing.
        /// </summary>
        private ISupportInterfaceX _engine;
        /// <summary>
        /// Attached to every statistic this result creates, so that a statistic losing its last
        /// listener reaches WhenStatsListenersChange.
        /// </summary>
        private ListenersRouter _statsListenerRouter = new ListenersRouter();
        private bool _iso;
        private string _isoReference;
        private string _name = String.Empty;
        private IMasterPassFail _masterPassFail;
        private bool _masterPassFailEnabled;
        private bool _maxEnabled;
        private double? _maxPassFail;
        private bool _minEnabled;
        private double? _minPassFail;
        private object _oValue;
        /// <summary>
        /// Reference count behind PassFailEnabled, never below zero.
        /// </summary>
        private int _passFailListeners;
        private PassFail _passed = PassFail.NOT_ENABLED;
        private ResultType _resultType;
        private double? _value;
        /// <summary>
        /// Replaced with a new immutable instance on each add or remove under _statisticsLock, so
        /// the Statistics getter can copy it without taking the lock.
        /// </summary>
        private ImmutableDictionary<string, IStatistic> _statistics = ImmutableDictionary<string, IStatistic>.Empty;
        private readonly object _statisticsLock = new object();

        public bool Displayable { get; private set; } = true;
        public string FailureMessage { get; private set; }
        public string Group { get; set; } = String.Empty;
        public bool StatisticsSupported { get; set; } = true;

        /// <summary>
        /// Throws when parentCalc is null or name is empty. Then wires the router and
        /// callback-collection events that drive pass-fail registration and statistic cleanup.
        /// </summary>
        public Result(ICalculation parentCalc, string name, ResultType type)
        {
            ParentCalculation = parentCalc ?? throw new ArgumentNullException(nameof(parentCalc));
            if (name.Equals(String.Empty))
            {
                throw new ArgumentException("name cannot be empty", nameof(name));
            }
            _name = name;
            _resultType = type;
            _iso = false;
            _passFailRouter.EnableChange += _passFailRouter_EnableChange;
            _resultCallbacks.NotEmpty += WhenFirstCallbackIsAdded;
            _resultCallbacks.Empty += WhenLastCallbackIsRemoved;
            _statsListenerRouter.HasListenersChange += WhenStatsListenersChange;
        }

        /// <summary>
        /// Runs when a statistic's has-listeners state changes. Senders that are not statistics are
        /// ignored. When the inner value is false, meaning no listeners remain, the statistic is
        /// detached from the router and disposed if it is disposable; it is not removed from
        /// _statistics.
        /// </summary>
        private void WhenStatsListenersChange(object sender, ServerChangeEventArgs<ServerChangeEventArgs<bool>> e)
        {
            if (!(sender is IStatistic stat))
            {
                return;
            }

            lock (_statisticsLock)
            {
                if (!e.Value.Value)
                {
                    stat.RemoveCallbackSafe(_statsListenerRouter);
                    if (stat is IDisposable disposable)
                    {
                        disposable.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Fires when the last result callback leaves. It drops the master pass-fail registration
        /// and tells listener callbacks that no listeners remain.
        /// </summary>
        private void WhenLastCallbackIsRemoved(object sender, EventArgs e)
        {
            UnRegisterWithMasterPassFail();
            _listenerCallbacks.CallAll(cb => cb.HandleHasListenersChange(this, false));
        }

        /// <summary>
        /// Fires when the first result callback arrives. Registration only happens if a limit is
        /// set and an engine is assigned.
        /// </summary>
        private void WhenFirstCallbackIsAdded(object sender, EventArgs e)
        {
            RegisterWithMasterPassFail();
            _listenerCallbacks.CallAll(cb => cb.HandleHasListenersChange(this, true));
        }

        public ICalculation ParentCalculation { get; }

        /// <summary>
        /// Unlinks every statistic from its master and drops the pass-fail registration, then
        /// clears both callback sets. Statistics themselves are not disposed here.
        /// </summary>
        public void Dispose()
        {
            foreach (IStatistic stat in Statistics.Values)
            {
                stat.MasterStat = null;
            }

            UnRegisterWithMasterPassFail();
            _resultCallbacks.Clear();
            _listenerCallbacks.Clear();
        }

        /// <summary>
        /// Applies the values through the Min and Max setters, so registration, the verdict and
        /// MinChanged/MaxChanged all run as for a normal assignment.
        /// </summary>
        public void SetState(IPersistentStateDictionary nodes)
        {
            nodes.TryApplyValue<double?>("MIN", min => Min = min);
            nodes.TryApplyValue<double?>("MAX", max => Max = max);
        }

        public IPersistentStateDictionary GetState()
        {
            return new PersistentStateDictionary
            {
                ["MIN"] = _minPassFail,
                ["MAX"] = _maxPassFail
            };
        }

        public string Name
        {
            get => _name;
            set
            {
                // Assigning the same name raises no NameChanged.
                if (value == _name)
                {
                    return;
                }
                _name = value;
                _resultCallbacks.CallAll(cb => cb.NameChanged(this));
            }
        }

        public IStatistic NewStatistic()
        {
            // Uses the "FULL_FRAME" partition.
            return NewStatistic("FULL_FRAME");
        }

        /// <summary>
        /// Returns null when statistics are unsupported. Asking for an existing partition returns
        /// the stored statistic without linking it to a master again. A new statistic is added
        /// under the lock and linked to its master after the lock is released.
        /// </summary>
        public IStatistic NewStatistic(string partitionName)
        {
            if (!StatisticsSupported)
            {
                return null;
            }

            if (_engine == null)
            {
                throw new InvalidOperationException(@"The engine has not been assigned to the result yet.");
            }

            IStatistic stat = null;
            lock (_statisticsLock)
            {
                if (!_statistics.ContainsKey(partitionName))
                {
                    stat = new Statistic(this, _engine, 100) { Name = partitionName };
                    stat.AddCallback(_statsListenerRouter);
                    _statistics = _statistics.Add(partitionName, stat);
                }
                else
                {
                    return _statistics[partitionName];
                }
            }

            RegisterWithMasterStatistic(partitionName, stat);
            return stat;
        }

        public Dictionary<string, IStatistic> Statistics
        {
            // Returns a fresh copy on each call, so changing the returned dictionary does not
            // affect this result.
            get => _statistics.Select(kvp => kvp).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }

        /// <summary>
        /// An unknown name is a no-op. The removed statistic is neither disposed nor unlinked from
        /// its master.
        /// </summary>
        public void RemoveStat(string name)
        {
            lock (_statisticsLock)
            {
                if (_statistics.ContainsKey(name))
                {
                    _statistics = _statistics.Remove(name);
                }
            }
        }

        /// <summary>
        /// Reading the value triggers SafeCalculate on the parent when it is stale, so the first
        /// read after inputs change pays for the recalculation.
        /// </summary>
        public double? Value
        {
            get
            {
                if (!ParentCalculation.IsCurrent)
                {
                    ParentCalculation.SafeCalculate();
                }
                return _value;
            }
            set
            {
                // No equality check here: every assignment notifies subscribers and recomputes
                // pass/fail. UpdatePassFail runs even when result events are suppressed.
                _value = value;
                if (!ParentCalculation.SupressResultEvents)
                {
                    foreach (IResultChange subscriber in _resultCallbacks.GetCallbacks())
                    {
                        subscriber.ResultChanged(_value);
                    }
                }
                UpdatePassFail();
            }
        }

        /// <summary>
        /// Object form of the result, used by EventRefresh for Text results. Unlike Value, setting
        /// it does not recompute pass/fail.
        /// </summary>
        public object OValue
        {
            get
            {
                if (!ParentCalculation.IsCurrent)
                {
                    ParentCalculation.SafeCalculate();
                }
                return _oValue;
            }
            set
            {
                _oValue = value;
                if (!ParentCalculation.SupressResultEvents)
                {
                    foreach (IResultChange subscriber in _resultCallbacks.GetCallbacks())
                    {
                        subscriber.ResultChanged(_oValue);
                    }
                }
            }
        }

        public ResultType ResultType
        {
            get => _resultType;
            set
            {
                if (value == _resultType)
                {
                    return;
                }
                _resultType = value;
                _resultCallbacks.CallAll(cb => cb.TypeChanged(this));
            }
        }

        /// <summary>
        /// Setting a number enables the lower limit and registers for pass-fail. Setting null
        /// unregisters only when Max is also null. For example, with Max null, Min 5 registers and
        /// a later null unregisters.
        /// </summary>
        public double? Min
        {
            get => _minPassFail;
            set
            {
                if (Nullable.Equals(_minPassFail, value))
                {
                    return;
                }
                _minPassFail = value;
                _minEnabled = _minPassFail != null;
                if (_minEnabled)
                {
                    RegisterWithMasterPassFail();
                }
                else
                {
                    // _minEnabled is already false in this branch, so this effectively tests only
                    // the max limit.
                    if (!_maxEnabled && !_minEnabled)
                    {
                        UnRegisterWithMasterPassFail();
                    }
                }
                UpdatePassFail();
                _resultCallbacks.CallAll(cb => cb.MinChanged(this));
            }
        }

        /// <summary>
        /// Mirrors Min for the upper limit.
        /// </summary>
        public double? Max
        {
            get => _maxPassFail;
            set
            {
                if (Nullable.Equals(_maxPassFail, value))
                {
                    return;
                }
                _maxPassFail = value;
                _maxEnabled = _maxPassFail != null;
                if (_maxEnabled)
                {
                    RegisterWithMasterPassFail();
                }
                else
                {
                    if (!_maxEnabled && !_minEnabled)
                    {
                        UnRegisterWithMasterPassFail();
                    }
                }
                UpdatePassFail();
                _resultCallbacks.CallAll(cb => cb.MaxChanged(this));
            }
        }

        public PassFail Passed
        {
            get => _passed;
            // Also written by UpdatePassFail; raises PassedChanged only on an actual change.
            set
            {
                if (_passed == value)
                {
                    return;
                }
                _passed = value;
                _resultCallbacks.CallAll(cb => cb.PassedChanged(this));
            }
        }

        /// <summary>
        /// The non-short-circuit | makes both adds run, so a callback implementing both interfaces
        /// lands in both sets. The result is true if either set accepted it.
        /// </summary>
        public bool AddCallback(IServerChange callback)
        {
            var resultCb = callback as IResultChange;
            var listenerCb = callback as IListenerChange;
            return _resultCallbacks.AddCallback(resultCb) | _listenerCallbacks.AddCallback(listenerCb);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            var resultCb = callback as IResultChange;
            var listenerCb = callback as IListenerChange;
            // Same non-short-circuit pattern, so the callback is removed from both sets.
            bool removed = _resultCallbacks.RemoveCallback(resultCb) | _listenerCallbacks.RemoveCallback(listenerCb);
            if (removed)
            {
                ResultTrace.Source.Information(() => ResultTrace.GetResultTrace("Callback removed", this));
            }

            return removed;
        }

        /// <summary>
        /// Replays the full current state to one subscriber. Text results always send OValue; other
        /// types send Value only when it has one. Callbacks that only implement IListenerChange get
        /// nothing.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            var cb = callback as IResultChange;
            if (cb == null)
            {
                return;
            }

            cb.NameChanged(this);
            cb.IsoChanged(this);
            cb.TypeChanged(this);
            cb.MinChanged(this);
            cb.MaxChanged(this);
            cb.PassedChanged(this);
            if (_resultType == ResultType.Text)
            {
                cb.ResultChanged(_oValue);
            }
            else
            {
                if (_value.HasValue) cb.ResultChanged(_value.Value);
            }
        }

        /// <summary>
        /// Stores the engine. If the engine exposes a calculation locker, both callback sets are
        /// synchronized with it. Pass-fail registration is not attempted here; it happens on the
        /// next limit change or first callback.
        /// </summary>
        public virtual void SetPartitionName(ISupportInterfaceX engine, string partition)
        {
            _engine = engine;
            if (engine.TryGetInterface("CALCULATION_LOCKER", out ICalculationLocker locker))
            {
                _listenerCallbacks.SynchronizeWith(locker.LockCalculation);
                _resultCallbacks.SynchronizeWith(locker.LockCalculation);
            }
        }

        /// <summary>
        /// Counts result callbacks only, not listener callbacks.
        /// </summary>
        public int CallbackCount => _resultCallbacks.Count;

        public bool ISO
        {
            get => _iso;
            set
            {
                if (_iso == value)
                {
                    return;
                }

                _iso = value;
                // ISO and ISOReference notify subscribers even when the parent suppresses result
                // events.
                foreach (IResultChange subscriber in _resultCallbacks.GetCallbacks())
                {
                    subscriber.IsoChanged(this);
                }
            }
        }

        public string ISOReference
        {
            get => _isoReference;
            set
            {
                if (_isoReference == value)
                {
                    return;
                }

                _isoReference = value;
                foreach (IResultChange subscriber in _resultCallbacks.GetCallbacks())
                {
                    subscriber.IsoChanged(this);
                }
            }
        }

        public void Hide()
        {
            Displayable = false;
        }

        public bool IsDead => ParentCalculation.IsDead;

        /// <summary>
        /// Counted rather than a flag: true increments and false decrements, floored at zero. true,
        /// true, false leaves a count of 1, so pass-fail stays enabled. Changing it does not
        /// recompute the verdict until the next UpdatePassFail.
        /// </summary>
        public bool PassFailEnabled
        {
            get => _passFailListeners != 0;
            set
            {
                _passFailListeners += value ? 1 : -1;
                _passFailListeners = Math.Max(_passFailListeners, 0);
            }
        }

        /// <summary>
        /// Checks in order: listeners, master enable and a set limit, then a value. The minimum is
        /// tested before the maximum, so a min failure wins.
        /// </summary>
        protected virtual (PassFail passed, string failureMessage) GetPassed()
        {
            if (!PassFailEnabled)
            {
                return (PassFail.NOT_ENABLED, String.Empty);
            }

            if ((!_masterPassFailEnabled) || ((!_minEnabled) && (!_maxEnabled)))
            {
                return (PassFail.NOT_ENABLED, String.Empty);
            }
            if (_value == null)
            {
                return (PassFail.INCONCLUSIVE, String.Empty);
            }

            bool minFailed;
            bool maxFailed;

            // Percent results invert the comparisons. With Min 10, a value of 12 fails the min
            // check. For other types, Min 10, Max 20 and value 25 fail on max, with a message
            // formatted with 20.
            if (ResultType == ResultType.Percent)
            {
                minFailed = _minEnabled && (_value > _minPassFail);
                maxFailed = _maxEnabled && (_value < _maxPassFail);
            }
            else
            {
                minFailed = _minEnabled && (_value < _minPassFail);
                maxFailed = _maxEnabled && (_value > _maxPassFail);
            }

            if (minFailed)
            {
                var message = string.Format(
                    CultureInfo.CurrentCulture,
                    SharedResources.ResultPassFailLessThanFailureMessageFormat,
                    _minPassFail);

                return (PassFail.FAILED, message);

            }

            if (maxFailed)
            {
                var message = string.Format(
                    CultureInfo.CurrentCulture,
                    SharedResources.ResultPassFailGreaterThanFailureMessageFormat,
                    _maxPassFail);
                return (PassFail.FAILED, message);
            }

            return (PassFail.PASSED, String.Empty);
        }

        private void _passFailRouter_EnableChange(object sender)
        {
            // A sender that is not an IMasterPassFail counts as disabled.
            _masterPassFailEnabled = sender is IMasterPassFail masterPassFail && masterPassFail.Enabled;
            UpdatePassFail();
        }

        /// <summary>
        /// FailureMessage is set before Passed so that PassedChanged subscribers read the message
        /// that matches the new verdict.
        /// </summary>
        protected void UpdatePassFail()
        {
            var (passed, failureMessage) = GetPassed();
            FailureMessage = failureMessage;
            Passed = passed;
        }

        /// <summary>
        /// Registers at most once and only with an engine and at least one limit. Throws if the
        /// engine has no master pass-fail service. The final EventRefresh immediately pushes the
        /// service's current enable state into _masterPassFailEnabled.
        /// </summary>
        private void RegisterWithMasterPassFail()
        {
            if (_masterPassFail != null)
            {
                return;
            }
            if (_engine == null)
            {
                return;
            }
            if (!_maxEnabled && !_minEnabled)
            {
                return;
            }
            _masterPassFail = _engine.GetInterfaceX("MASTER_PASSFAIL") as IMasterPassFail;
            if (_masterPassFail == null)
            {
                throw new InvalidOperationException(@"Result failed to get MasterPassFail");
            }

            _masterPassFail.RegisterResult(this);
            _masterPassFail.AddCallback(_passFailRouter);
            _masterPassFail.EventRefresh(_passFailRouter);
        }

        private void RegisterWithMasterStatistic(string partitionName, IStatistic statistic)
        {
            // Looks up the master by the MASTER_STATISTIC name, a dot and the partition name. A
            // missing master throws, leaving the statistic already stored.
            var master = (IMasterStatistic) _engine.GetInterfaceX($"{ResultEngineInterfaces.MASTER_STATISTIC}.{partitionName}")
                         ?? throw new InvalidOperationException(@"Result is unable to find the master stat in the ResultEngine");

            statistic.MasterStat = master;
        }

        private void UnRegisterWithMasterPassFail()
        {
            if (_masterPassFail == null)
            {
                return;
            }
            _masterPassFail.UnregisterResult(this);
            _masterPassFail.RemoveCallback(_passFailRouter);
            // Clearing the reference lets RegisterWithMasterPassFail register again later.
            _masterPassFail = null;
        }
    }
}
