/*
 * Maintains, for every ordered pair of non-full-frame partitions, a result holding how far one
 * dependent result differs between the two partitions: the absolute difference for numeric values
 * and the Euclidean distance for points. Nothing is subscribed until the first listener registers.
 * From then on, each partition-count change rebuilds the tracked ids, acquires or releases
 * per-partition dependent results, and adds or drops delta results, while each processing-finish
 * event recomputes every delta. When the last listener leaves, both subscriptions are dropped and
 * every dependent result is released.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Collections.Immutable;
using EvsaLix.Diagnostics;
using EvsaLix.Extensions;
using EvsaLix.Results;
using Fenreria.Interfaces;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.Shared.Routers.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using ResultEngineInterfaces = Fenreria.Interfaces.ResultEngine.ResultEngineInterfaces;


namespace Fenreria.ResultEngine {

    /// <summary>
    /// Compares the results between two partitions.
    /// </summary>
    public class PartitionDelta : Calculation, IPartitionDelta
    {
        #region Fields

        private readonly IPartitionManager _partitionManager;
        /// <summary>
        /// Listeners of this calculation; the step from zero to one listener and back to zero
        /// drives the subscribe and teardown handlers wired in the constructor.
        /// </summary>
        private readonly ServerChangeCollection<IPartitionDeltaChange> _callbacks = new ServerChangeCollection<IPartitionDeltaChange>();
        private readonly PartitionsChangeRouter _partitionsChangeRouter;
        private readonly ResultProcessingChangeRouter _processingRouter;
        private readonly IMonitorProcesses _processMonitor;

        /// <summary>
        /// Type of the most recently acquired dependent result; it selects the point or numeric
        /// path in Calculate and the ResultType given to newly created delta results.
        /// </summary>
        private ResultType _dependentResultType;
        /// <summary>
        /// Copied whole from the partition manager on each count change and cleared on teardown, so
        /// it can hold the full-frame id, which the update methods skip.
        /// </summary>
        private ImmutableList<string> _partitionIds = ImmutableList.Create<string>();
        /// <summary>
        /// Serializes Calculate, the partition-change handler and teardown over the ids, the
        /// dependent results and the delta results.
        /// </summary>
        private readonly Object _calculateLock = new object();
        /// <summary>
        /// Published together with the ids in the partition-change handler.
        /// </summary>
        private IList<string> _partitionNames = new List<string>();
        #endregion


        /// <summary>Initializes a new instance of the PartitionDeltaCalculation class.</summary>
        /// <param name="resultEngine">The resultEngine that is managing this calculation.</param>
        /// <param name="dependentResultName">The base result on which this comparison is based.</param>
        /// <exception cref="InvalidOperationException">resultEngine doesn't contain the needed interface.</exception>
        public PartitionDelta(ISupportInterfaceX resultEngine, string dependentResultName)
        {
            _engine = resultEngine;
            DependentResultName = dependentResultName;
            // Both services are fetched from the engine by name, and a missing one fails
            // construction at once rather than on the first event.
            _partitionManager = (IPartitionManager)resultEngine.GetInterfaceX(ResultEngineInterfaces.PARTITION_MANAGER.ToString());
            if (_partitionManager == null)
                throw new InvalidOperationException("PartitionDeltaCalculation was unable to get the partitionManager");


            // The routers are created here but are attached to their sources only when a listener
            // registers.
            _partitionsChangeRouter = new PartitionsChangeRouter();
            _partitionsChangeRouter.NumPartitionsChange += _partitionsChangeRouter_NumPartitionsChange;

            _processMonitor = resultEngine.GetInterfaceX(ResultEngineInterfaces.PROCESSOR_MONITOR.ToString()) as IMonitorProcesses;
            if (_processMonitor == null)
                throw new InvalidOperationException(
                    "MasterPassFail failed to get the processMonitor from the resultEngine");

            _processingRouter = new ResultProcessingChangeRouter();
            _processingRouter.ProcessingFinish += processingRouter_ProcessingFinish;

            // First listener: each router is attached and then refreshed, so the current partition
            // set and processing state reach it without waiting for the next change.
            _callbacks.NotEmpty += delegate
            {
                _partitionManager.AddCallback(_partitionsChangeRouter);
                _partitionManager.EventRefresh(_partitionsChangeRouter);
                _processMonitor.AddCallback(_processingRouter);
                _processMonitor.EventRefresh(_processingRouter);
            };

            // When the last listener leaves, events are unsubscribed before dependent results are
            // released, so no partition event can re-acquire them afterwards.
            _callbacks.Empty += delegate
            {
                _partitionManager.RemoveCallback(_partitionsChangeRouter);
                _processMonitor.RemoveCallback(_processingRouter);
                lock (_calculateLock)
                {
                    _partitionIds = _partitionIds.Clear();
                    ReleaseAllDependentResults();
                }
            };
        }

#region Properties
        
        /// <summary>
        /// Returns a copy, so callers cannot alter the list published by the partition-change
        /// handler.
        /// </summary>
        public IList<string> PartitionNames
        {
            get { return new List<string>(_partitionNames); }
            private set { _partitionNames = value; }
        }
        /// <summary>The Result that everything is based on.</summary>
        /// <value>The name of the result.</value>
        protected string DependentResultName { get; set; }

#endregion

#region Methods


        /// <summary>Calculates the differences between the partitions.</summary>
        public override void Calculate()
        {
            // Held for the whole pass, so a partition change cannot swap ids or release dependents
            // midway; a POINT dependent takes the distance path and any other type takes the
            // numeric path.
            lock (_calculateLock)
            {
                if (_dependentResultType == ResultType.POINT)
                {
                    CalculatePointDifferences(_partitionIds);
                }
                else
                {
                    CalculateDifferences(_partitionIds);
                }
            }
        }


        /// <summary>
        /// Gets the delta key used to index the PartitionDelta result.
        /// </summary>
        /// <param name="partition1">The partition1.</param>
        /// <param name="partition2">The partition2.</param>
        public string GetDeltaKey(string partition1, string partition2)
        {
            // Keys are ordered: "P1" and "P2" give "P1-P2", while the reverse call gives "P2-P1",
            // and UpdateOutputResults creates both.
            return partition1 + "-" + partition2;
        }

        /// <summary>
        /// Left empty; teardown is done by the _callbacks.Empty handler instead.
        /// </summary>
        public override void CallbackRemoved()
        {
        }


        /// <summary>The optimal ResultType.</summary>
        /// <value>The type of the result.</value>
        public ResultType ResultType
        {
            get
            {
                // Only numeric and point dependents produce a delta result type; every other
                // dependent type yields NONE.
                switch (_dependentResultType)
                {
                    case ResultType.DOUBLE:
                    case ResultType.INTEGER:
                    case ResultType.POINT:
                        return ResultType.DELTA_RESULT;
                    default:
                        return ResultType.NONE;
                }
            }
        }


        #region Callback methods

        public override bool AddCallback(IServerChange callback)
        {
            // The non-short-circuit | registers the callback with both collections even when the
            // first accepts it, and reports true if either did.
            return _callbacks.AddCallback(callback as IPartitionDeltaChange) | base.AddCallback(callback);
        }

        public override bool RemoveCallback(IServerChange callback)
        {
            // Same as AddCallback: both removals always run, and the result is true if either
            // succeeded.
            return _callbacks.RemoveCallback(callback as IPartitionDeltaChange) | base.RemoveCallback(callback);
        }

        /// <summary>
        /// After the base refresh, a partition-delta listener is also told the result count at
        /// once, so it can read the current delta keys.
        /// </summary>
        public override void EventRefresh(IServerChange callback)
        {
            base.EventRefresh(callback);
            var cb = callback as IPartitionDeltaChange;
            if (cb != null)
                cb.NumResultsChanged(this);
        }

#endregion


        /// <summary>
        /// Runs on each partition-count change: rebuilds the tracked ids from the manager, brings
        /// dependent and delta results in line with them, then notifies listeners.
        /// </summary>
        private void _partitionsChangeRouter_NumPartitionsChange(object sender)
        {
            IList<string> n = null;
            // The swap runs under the calculate lock, so Calculate never reads ids whose dependent
            // results are being acquired or released; the names are published with the ids.
            lock (_calculateLock)
            {
                // Dependents are updated before outputs because UpdateDependentResults sets
                // _dependentResultType, which ResultType reads when UpdateOutputResults creates
                // new delta results.
                ImmutableInterlocked.Update(ref _partitionIds, list =>
                {
                    var partitions = list.Clear().AddRange(_partitionManager.PartitionIDs);
                    UpdateDependentResults(partitions);
                    UpdateOutputResults(partitions);
                    n = _partitionManager.GetPartitionNames();
                    return partitions;
                });
                PartitionNames = n;
            }
            // Listeners are notified after the lock is released, so their handlers do not run
            // while it is held.
            _callbacks.CallAll(cb => cb.NumResultsChanged(this));
        }


        /// <summary>
        /// Visits every ordered pair, self-pairs included, but updates only pairs that have a delta
        /// result; self-pairs and full-frame pairs never get one, so their dependents are never
        /// looked up. Example: values 5 and 3 give 2 in both "P1-P2" and "P2-P1", and if either
        /// value is missing the delta becomes null.
        /// </summary>
        private void CalculateDifferences(IList<string> partitionIds)
        {
            foreach (var partition1 in partitionIds)
            {
                foreach (var partition2 in partitionIds)
                {
                    var deltaKey = GetDeltaKey(partition1, partition2);
                    if (_results.ContainsKey(deltaKey))
                    {
                        var deltaResult = _results[deltaKey];
                        // These lookups throw KeyNotFoundException unless each paired partition
                        // has a dependent under GetDependentResultKey, which
                        // UpdateDependentResults provides for every non-full-frame id.
                        var dependentResult1 = _dependentResults[GetDependentResultKey(partition1)];
                        var dependentResult2 = _dependentResults[GetDependentResultKey(partition2)];
                        if (dependentResult1.Value.HasValue && dependentResult2.Value.HasValue)
                        {
                            deltaResult.Value = Math.Abs(dependentResult1.Value.Value - dependentResult2.Value.Value);
                        }
                        else
                        {
                            deltaResult.Value = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same traversal as CalculateDifferences, but it computes the Euclidean distance between
        /// two points: (0,0) and (3,4) give sqrt(9 + 16) = 5. A dependent whose object value is not
        /// a Point, including null, sets the delta to null.
        /// </summary>
        private void CalculatePointDifferences(IList<string> partitionIds)
        {
            foreach (var partition1 in partitionIds)
            {
                foreach (var partition2 in partitionIds)
                {
                    var deltaKey = GetDeltaKey(partition1, partition2);
                    if (_results.ContainsKey(deltaKey))
                    {
                        var deltaResult = _results[deltaKey];
                        var dependentResult1 = _dependentResults[GetDependentResultKey(partition1)];
                        var dependentResult2 = _dependentResults[GetDependentResultKey(partition2)];

                        if (dependentResult1.OValue is Point && dependentResult2.OValue is Point)
                        {
                            Point p1 = (Point)dependentResult1.OValue;
                            Point p2 = (Point)dependentResult2.OValue;

                            deltaResult.Value = Math.Sqrt(Math.Pow(p1.X - p2.X, 2) + Math.Pow(p1.Y - p2.Y, 2));
                        }
                        else
                        {
                            deltaResult.Value = null;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Gets the dependent result key.
        /// </summary>
        /// <param name="partitionId">The partition id.</param>
        private string GetDependentResultKey(string partitionId)
        {
            // Joins the RESULT interface name, the dependent result name and the partition id with
            // dots; the calculate methods look dependents up by this key.
            return ResultEngineInterfaces.RESULT.ToString() + "."
                    + DependentResultName + "."
                    + partitionId;
        }

        /// <summary>
        /// Every finished processing pass triggers a full recomputation of all deltas.
        /// </summary>
        private void processingRouter_ProcessingFinish(object sender)
        {
            Calculate();
        }


        /// <summary>
        /// Starts from all held keys and strikes each one still needed, so the keys that remain
        /// belong to vanished partitions and are released at the end. Only ids that have no held
        /// dependent cause an acquisition, so _dependentResultType changes only when a new
        /// dependent is acquired.
        /// </summary>
        private void UpdateDependentResults(IList<string> partitionIds)
        {
            var oldDependentResults = new List<string>(_dependentResults.Keys);
            foreach (var partitionId in partitionIds)
            {
                // The full frame gets no dependent result and therefore no deltas.
                if (partitionId != MasterFrameName.FULL_FRAME.ToString())
                {
                    var key = GetDependentResultKey(partitionId);
                    if (oldDependentResults.Contains(key))
                        oldDependentResults.Remove(key);

                    if (_dependentResults.ContainsKey(key))
                        continue;

                    // The calculate methods find this result through GetDependentResultKey, so the
                    // acquisition must land under that key.
                    var result = this.GetDependentResult(DependentResultName, partitionId);
                    _dependentResultType = result.ResultType;
                }
            }

            foreach (var key in oldDependentResults)
            {
                ReleaseDependentResult(_dependentResults[key]);
            }
        }


        /// <summary>
        /// Adds both directions for every pair of distinct non-full-frame partitions and removes
        /// delta results whose pair no longer exists. Example: the full-frame id, P1 and P2 yield
        /// "P1-P2" and "P2-P1"; if P2 later disappears, both keys remain in the leftovers and are
        /// removed.
        /// </summary>
        private void UpdateOutputResults(IList<string> partitionIds)
        {
            var oldResults = new List<string>(_results.Keys);
            for (var i = 0; i < partitionIds.Count; i++)
            {
                for (var j = 0; j < partitionIds.Count; j++)
                {
                    if (i == j)
                        continue;

                    var p1 = partitionIds[i];
                    var p2 = partitionIds[j];

                    if (p1 == MasterFrameName.FULL_FRAME.ToString() || p2 == MasterFrameName.FULL_FRAME.ToString())
                        continue;

                    var deltaKey = GetDeltaKey(p1, p2);
                    var reverseDeltaKey = GetDeltaKey(p2, p1);
                    // Both directions are struck from the leftovers together, and a pair is
                    // skipped if either direction already exists, so the mirrored visit (j, i)
                    // adds nothing.
                    if (oldResults.Contains(deltaKey))
                        oldResults.Remove(deltaKey);
                    if (oldResults.Contains(reverseDeltaKey))
                        oldResults.Remove(reverseDeltaKey);

                    if (_results.ContainsKey(deltaKey) || _results.ContainsKey(reverseDeltaKey))
                        continue;

                    var result = AddResult(deltaKey, ResultType);
                    result.SetPartitionName(_engine, ""); // Cal Results don't appear properly in the Openset path if there is not a partition name set
                    result = AddResult(reverseDeltaKey, ResultType);
                    result.SetPartitionName(_engine, "");
                }
            }

            // Leftover keys are removed from _results directly.
            foreach (var deltaKey in oldResults)
            {
                _results.Remove(deltaKey);
            }
        }
#endregion
    }
}
