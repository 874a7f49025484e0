using System;
using System.Collections.Generic;
using System.Linq;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using EvsaLix.Configuration;
using EvsaLix.Results;
using Fenreria.Shared;
using Fenreria.Shared.ResultEngine;
using Fenreria.Shared.Routers;
using Fenreria.TreePattern.Interfaces;

using System.Collections.Immutable;

namespace Fenreria.ResultEngine
{
    /// <summary>
    /// Base class for analytics that operate on the frame data and produce results.
    /// </summary>
    public abstract class Calculation : IPersistent, ICalculation
    {
        #region Fields

        /// <summary>
        /// server interface
        /// </summary>
        protected ISupportInterfaceX _engine;

        /// <summary>
        /// line collection
        /// </summary>
        protected ILineCollection _lines;

        /// <summary>
        /// Dependent result change collection.
        /// </summary>
        private readonly ResultChangeRouter _router;

        /// <summary>
        /// Collection of results this calculation depends on.
        /// </summary>
        protected ImmutableDictionary<string, IResult> _dependentResults;

        /// <summary>
        /// Set once a calculation throws; SafeCalculate then skips every later frame and results
        /// keep the error marker.
        /// </summary>
        protected bool _isDead;

        private readonly ListenersRouter _resultListenersRouter;

        /// <summary>
        /// Null until the first listener change, so the first notification always fires whatever
        /// the count.
        /// </summary>
        private bool? _lastHasListenersValue;

        /// <summary>
        /// Locks Calculation to ensure avoid changes while perfoming syncing operations
        /// </summary>
        private ICalculationLocker _locker;

        #endregion

        /// <summary>
        /// Written into every result's OValue when Calculate throws, with the type forced to
        /// StructValue.
        /// </summary>
        public const string CALCULATE_ERROR = "Calculate Exception";

        /// <summary>
        /// All results should implement this method which is called when new data arrives.
        /// </summary>
        public abstract void Calculate();

        /// <summary>
        /// Callbacks told when this calculation gains or loses its first result listener.
        /// </summary>
        readonly ServerChangeCollection<IListenerChange> _listenerCallbacks = new();

        protected Dictionary<string, IResult> _results = new Dictionary<string, IResult>();

        /// <summary>
        /// False while fresh frame data is waiting to be calculated; true when there is nothing new
        /// or the last calculation finished.
        /// </summary>
        protected bool _upToDate = true;

        public string Name { get; set; } = string.Empty;

        public string UniqueKey { get; } = Guid.NewGuid().ToString();

        #region Construction

        protected Calculation()
        {
            PartitionName = "FULL_FRAME";
            _router = new ResultChangeRouter();
            _dependentResults = ImmutableDictionary.Create<string, IResult>();
            // Results added later take this group unless they override it.
            DefaultGroup = GetType().FullName!;
            _resultListenersRouter = new ListenersRouter();
            // Any result's listener count change routes here, so a single handler covers all
            // results.
            _resultListenersRouter.HasListenersChange += WhenResultListenerStatusChanges;
        }

        private void WhenResultListenerStatusChanges(object? sender, EventArgs e)
        {
            // A locker may not exist yet if SetPartitionName has not run; a local one keeps the
            // check-and-set atomic.
            _locker ??= new CalculationLocker();

            _locker.LockCalculation(() =>
            {
                var hasListeners = HasAnyListeners();
                // Only a real transition (none to some, some to none) is passed on; repeat counts
                // are dropped.
                if (_lastHasListenersValue == hasListeners)
                {
                    return;
                }

                _lastHasListenersValue = hasListeners;
                _listenerCallbacks.CallAll(cb => cb.HandleHasListenersChange(this, hasListeners));
            });
        }

        /// <summary>
        /// The default group of results for this scan pattern.  This can be overwritten by the results and we use
        /// this to track which groups need to be reset or added to if back end is doing cross calc fiters.
        /// </summary>
        /// <value>
        /// The default group.
        /// </value>
        public string DefaultGroup { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Called each time that data arrives.
        /// </summary>
        /// <param name="frame">The frame.</param>
        public virtual void ReceiveData(IFrame frame, ILineCollection lines)
        {
            // Frames without data leave the lines with null Data, which Calculation2D treats as
            // nothing to calculate.
            var data = frame.HasData ? frame.Data : null;
            _lines = lines;
            if (_lines != null)
                _lines.Data = data;
            // No data means nothing is pending, so the calculation counts as current.
            _upToDate = data == null;
        }

        /// <summary>
        /// Called each time that data arrives.
        /// Sub classes should override Calculate()
        /// </summary>
        public virtual void SafeCalculate()
        {
            try
            {
                // A dead calculation never runs again and its results are left as errors.
                if (_isDead) return;
                if (ValidDependentResults() == false)
                {
                    // Missing inputs blank the results instead of leaving stale values from an
                    // earlier frame.
                    ClearResultValues();
                    return;
                }

                Calculate();

                // Reached only when Calculate returns normally; an exception leaves _upToDate
                // unchanged.
                EndCalculation();
            }
            catch (Exception e)
            {
                HandleCalculateException(e);
            }
        }

        protected virtual bool ValidDependentResults()
        {
            foreach (var result in _dependentResults.Values)
            {
                if (result.IsDead) return false;
                // Struct-valued results carry their value in OValue, others in Value; either being
                // null counts as not ready. An empty dependency set is always valid.
                if (result.ResultType == ResultType.StructValue && result.OValue == null ||
                    result.ResultType != ResultType.StructValue && result.Value == null)
                    return false;
            }

            return true;
        }

        #region Listeners

        /// <summary>
        /// Adds the callback.
        /// </summary>
        /// <param name="serverChange">The Callback.</param>
        /// <returns>true if the callback was added.</returns>
        public virtual bool AddCallback(IServerChange serverChange)
        {
            // A callback of another type becomes null here and its outcome depends on the
            // collection.
            return _listenerCallbacks.AddCallback(serverChange as IListenerChange);
        }

        /// <summary>
        /// Removes the callback.
        /// </summary>
        /// <param name="serverChange">The Callback.</param>
        /// <returns>true if the callback was removed.</returns>
        public virtual bool RemoveCallback(IServerChange serverChange)
        {
            return _listenerCallbacks.RemoveCallback(serverChange as IListenerChange);
        }

        /// <summary>
        /// Forces a refresh signal to be sent to the callback.
        /// </summary>
        /// <param name="serverChange">The Callback.</param>
        public virtual void EventRefresh(IServerChange serverChange)
        {
            if (serverChange is IListenerChange callback)
                callback.HandleHasListenersChange(this, HasAnyListeners());
        }

        #endregion

        protected void HandleCalculateException(Exception e)
        {
            // Marked dead before logging so no later frame retries a failing algorithm.
            _isDead = true;
            // Something is wrong all results related to this algorithm are bad.
            Log.WriteLine("Calculation exception, Name: " + Name + ": " + e.Message);
            Log.WriteLine(e.ToString());
            foreach (var r in _results.Values)
            {
                // The type is switched so readers look at OValue, which holds the error text.
                r.ResultType = ResultType.StructValue;
                r.OValue = CALCULATE_ERROR;
            }
        }

        protected virtual void EndCalculation()
        {
            _upToDate = true;
        }

        #region Properties

        /// <summary>
        /// Gets the name of the partition.
        /// </summary>
        /// <value>
        /// The name of the partition or Engine if it is not a partitioned result.
        /// </value>
        public string PartitionName { get; private set; }

        public IReadOnlyDictionary<string, IResult> DependentResults => _dependentResults;

        #endregion Properties

        public void SetPartitionName(ISupportInterfaceX engine)
        {
            SetPartitionName(engine, "FULL_FRAME");
        }

        public virtual void SetPartitionName(ISupportInterfaceX engine, string partitionName)
        {
            PartitionName = partitionName;
            _engine = engine;

            // A shared engine locker is preferred so listener callbacks and other synchronised
            // work share one lock; otherwise a private one is used.
            if (!_engine.TryGetInterface(nameof(ResultEngineInterfaces.CALCULATION_LOCKER), out _locker))
            {
                _locker = new CalculationLocker();
            }

            // Listener callbacks are invoked under the locker from here on.
            _listenerCallbacks.SynchronizeWith(_locker.LockCalculation);

            // Dependencies are resolved only once the engine is known, because lookups go through
            // _engine.
            InitializeDependentResults();
            foreach (var result in Results.Values)
                result.SetPartitionName(engine, partitionName);
        }

        public virtual void Dispose()
        {
            // Statistics are unregistered before dependencies are released, then listeners are
            // dropped.
            UnregisterStatistic();
            ReleaseAllDependentResults();
            _listenerCallbacks.Clear();
        }

        #endregion Methods

        #region Results

        /// <summary>
        /// A collection of names for each result this calculation generates.
        /// Each calculation can have any number of result enabling it to generate
        /// multiple results use a single source of data.
        /// </summary>
        public Dictionary<string, IResult> Results => _results;

        /// <summary>
        /// Adds a result to this calculation.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public IResult AddResult(string name, ResultType type)
        {
            return AddResult(name, () => CreateResult(name, type));
        }

        protected virtual IResult CreateResult(string name, ResultType type)
        {
            return new Result(this, name, type);
        }

        protected IResult AddResult(string name, Func<IResult> resultCreator)
        {
            // Adding an existing name is a no-op and returns the first result; resultCreator is
            // not invoked.
            if (!_results.ContainsKey(name))
            {
                var result = resultCreator.Invoke();
                result.Group = DefaultGroup;
                // Hooks the result so listener count changes reach
                // WhenResultListenerStatusChanges.
                result.AddCallback(_resultListenersRouter);
                _results[name] = result;
            }

            return _results[name];
        }

        #endregion

        #region CallBack count

        /// <summary>
        /// Gets a value indicating whether this instance is current.
        /// </summary>
        /// <value><c>true</c> if this instance is current; otherwise, <c>false</c>.</value>
        public bool IsCurrent => _upToDate;

        public virtual void CallbackRemoved()
        {
        }

        private bool HasAnyListeners() { return Results.Values.Any(r => r.CallbackCount > 0); }

        #endregion

        #region Dependent Results

        /// <summary>
        /// Call this method to intialize results this result is dependent upon.  
        /// This can be done in the constructor or if the back end changes the calc type
        /// in the calc status factor
        /// 
        /// NOTE: You cannot depend upon results in the base calculation dependent partition this will not
        /// behave as expected.
        /// </summary>
        public virtual void InitializeDependentResults()
        {
        }

        protected IResult GetDependentResult(string resultName)
        {
            return GetDependentResult(resultName, PartitionName);
        }

        protected IResult GetDependentResult(string resultName, string partition)
        {
            try
            {
                var pName = partition;
                // Without a partition manager the name is used directly as the key part.
                IPartitionManager? partitionManager = _engine.GetInterfaceX(ResultEngineInterfaces.PARTITION_MANAGER.ToString()) as IPartitionManager;
                if (partitionManager != null)
                {
                    pName = partitionManager.NameToID(partition);
                    // An unknown partition name falls back to the raw name instead of an empty key
                    // part.
                    pName = !string.IsNullOrEmpty(pName) ? pName : partition;
                }

                // Key shape is RESULT.resultName.partition, e.g. "RESULT.Width.FULL_FRAME" for the
                // default partition.
                var key = string.Format("{0}.{1}.{2}", ResultEngineInterfaces.RESULT,
                    resultName,
                    pName);
                lock (_dependentResultsLock)
                {
                    // Repeat requests return the cached result without adding a second callback.
                    if (_dependentResults.TryGetValue(key, out var result)) return result;

                    // The cast throws for a missing or wrong interface; the catch below turns that
                    // into a logged null.
                    result = (IResult)_engine.GetInterfaceX(key);

                    if (result.AddCallback(_router) == false)
                        throw new InvalidOperationException("Calculation was unable to add callback to result");

                    // The dictionary is replaced, not mutated, so readers of DependentResults keep
                    // a consistent snapshot.
                    _dependentResults = _dependentResults.Add(key, result);

                    return result;
                }
            }
            catch (Exception e)
            {
                Log.WriteLine("Failed to get dependent result. Name: " + resultName + "." + partition + " Msg: " +
                              e.Message);
                // Callers must handle null; a failed lookup never throws.
                return null;
            }
        }

        readonly object _dependentResultsLock = new();

        protected void ReleaseAllDependentResults()
        {
            List<IResult> results;
            lock (_dependentResultsLock)
            {
                results = _dependentResults.Values.ToList();
                // The set is emptied before callbacks are removed, so a concurrent lookup
                // re-registers afresh.
                _dependentResults = _dependentResults.Clear();
                // ToList captured results; release outside lock so callbacks don't block GetDependentResult
            }

            results.ForEach(r => r.RemoveCallbackSafe(_router));
        }

        protected void ReleaseDependentResult(IResult result)
        {
            // The callback is removed outside the lock, before the entry is dropped.
            result.RemoveCallback(_router);
            lock (_dependentResultsLock)
            {
                // Found by reference; an untracked result leaves the dictionary unchanged.
                var key = _dependentResults.Where(v => v.Value == result).Select(v => v.Key).FirstOrDefault();
                if (key != null)
                    _dependentResults = _dependentResults.Remove(key);
            }
        }

        protected void ReleaseDependentResult(string resultName, string partitionId)
        {
            // partitionId is used as given, with no name-to-ID mapping unlike GetDependentResult.
            var key = string.Format("{0}.{1}.{2}", ResultEngineInterfaces.RESULT,
                resultName,
                partitionId);
            lock (_dependentResultsLock)
            {
                if (_dependentResults.TryGetValue(key, out var result))
                {
                    if (result.RemoveCallbackSafe(_router) == false)
                        throw new InvalidOperationException("Calculation was unable to remove callback from result");

                    _dependentResults = _dependentResults.Remove(key);
                }
            }
        }

        #endregion

        #region SupressResultEvents

        /// <summary>
        /// Gets a value indicating whether [supress result events].
        /// This should be set to true if an instance is being created
        /// and not being used for results.  This prevents results from
        /// registering which sends the change event and wakens the
        /// system.
        /// </summary>
        /// <value><c>true</c> if [supress result events]; otherwise, <c>false</c>.</value>
        public bool SupressResultEvents { get; set; }

        #endregion

        public bool IsDead => _isDead;

        public virtual void ClearResultValues()
        {
            foreach (var result in _results.Values)
            {
                result.Value = null;
                result.OValue = null;
            }
        }

        protected virtual void UnregisterStatistic()
        {
        }

        public virtual void SetState(IPersistentStateDictionary nodes)
        {
            // A state with no Results node leaves current values untouched.
            if (!nodes.ContainsKey("Results"))
                return;

            IPersistentStateDictionary resultsNode =
                nodes["Results"] as IPersistentStateDictionary;
            foreach (var key in resultsNode.Keys)
            {
                // Saved results unknown to this calculation are ignored.
                if (Results.ContainsKey(key))
                    (Results[key] as IPersistent)?.SetState(resultsNode[key] as IPersistentStateDictionary);
            }
        }

        public virtual IPersistentStateDictionary GetState()
        {
            PersistentStateDictionary states = new PersistentStateDictionary();
            PersistentStateDictionary results = new PersistentStateDictionary();
            foreach (var r in Results)
                results.Add(r.Key, (r.Value as IPersistent).GetState());

            states.Add("Results", results);
            return states;
        }
    }
}
