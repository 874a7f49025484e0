/*
 * Keeps track of which result-engine partitions are selected for logging and notifies registered
 * listeners whenever that selection changes. The constructor follows a chain from the trunk
 * through the translator and the result engine to the partition manager. It subscribes a router to
 * partition-count changes, then asks for a refresh to fill the list of possible ids. Callers
 * select partitions one at a time with LogPartition or all at once with LogAllPartitions, and only
 * ids in the current possible list are accepted. When partitions disappear, selected ids that are
 * no longer possible are dropped and listeners are told once.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Shared;

using Fenreria.Interfaces.Logger;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.Routers.Result_Engine;

namespace Fenreria.Logger
{
    public class PartitionLogger : IPartitionLogger, ISupportServerChange
    {
        /// <summary>
        /// Possible ids from the partition manager, replaced as a whole on every count change.
        /// </summary>
        private IList<String> _possiblePartitionIds = new List<String>();
        /// <summary>
        /// Selected ids, kept as a subset of _possiblePartitionIds by the check in LogPartition and
        /// the pruning in NumPartitionsChange.
        /// </summary>
        private IList<String> _loggingIds = new List<String>();
        private ServerChangeCollection<IPartitionLoggingChange> _changeCallbacks = new ServerChangeCollection<IPartitionLoggingChange>();

        /// <summary>
        /// Each missing link in the lookup chain throws, so no instance exists without a partition
        /// manager subscription.
        /// </summary>
        public PartitionLogger(ISupportGetInterfaceX trunk)
        {
            var translator = trunk.GetInterfaceX(ResultEngineInterfaces.RESULT_TRANSLATOR.ToString()) as ISupportGetInterfaceX;
            if (translator == null)
            {
                throw new InvalidOperationException("PartitionLogger is unable to get the translator trunk");
            }
            var resultEngine = translator.GetInterfaceX(ResultEngineInterfaces.RESULT_ENGINE.ToString()) as ISupportGetInterfaceX;
            if (resultEngine == null)
            {
                throw new InvalidOperationException("PartitionLogger is unable to get the result engine");
            }
            var partitionMgr = resultEngine.GetInterfaceX(ResultEngineInterfaces.PARTITION_MANAGER.ToString()) as ISupportServerChange;
            if (partitionMgr == null)
            {
                throw new InvalidOperationException("PartitionLogger is unable to find the Partition Manager");
            }
            PartitionsChangeRouter router = new PartitionsChangeRouter();
            if (!partitionMgr.AddCallback(router))
            {
                throw new InvalidOperationException("PartitionLogger is unable to register for Partition Change events");
            }

            // The handler is attached before EventRefresh so that the refresh can reach
            // NumPartitionsChange and fill the possible ids.
            router.NumPartitionsChange += NumPartitionsChange;
            partitionMgr.EventRefresh(router);
        }

        /// <summary>
        /// New partitions are neither auto-selected nor reported. For example, with possible ids
        /// now {A, B} and selected {A, C}, C is dropped and listeners are called once.
        /// </summary>
        private void NumPartitionsChange(Object sender)
        {
            IPartitionManager partitionMgr = sender as IPartitionManager;
            if (sender == null)
            {
                throw new InvalidOperationException("Expecting a IPartitionManager here");
            }
            _possiblePartitionIds = new List<string>();
            foreach (String pid in partitionMgr.PartitionIDs)
            {
                _possiblePartitionIds.Add(pid);
            }

            // Removals are collected first because removing from _loggingIds while iterating over
            // it would throw.
            List<String> toRemove = new List<String>();
            // make sure they are all there
            foreach (String pid in _loggingIds)
            {
                if (!_possiblePartitionIds.Contains(pid))
                {
                    toRemove.Add(pid);
                }
            }
            // remove excess
            bool callCallbacks = false;
            foreach (String rem in toRemove)
            {
                _loggingIds.Remove(rem);
                callCallbacks = true;
            }
            if (callCallbacks)
            {
                _changeCallbacks.CallAll((cb) => { cb.PartitionLoggingChanged(this); });
            }
        }




        #region IPartitionLogger Members

        /// <summary>
        /// Unknown ids are ignored silently. Passing false removes a selected id, and passing true
        /// adds an unselected one; listeners are called only when the list actually changes.
        /// </summary>
        public void LogPartition(string pID, bool OnOff = true)
        {
            if (!_possiblePartitionIds.Contains(pID))
            {
                return;
            }
            bool change = false;
            if (!OnOff)
            {
                change = _loggingIds.Contains(pID);
                _loggingIds.Remove(pID);
            }
            else if (!_loggingIds.Contains(pID))
            {
                _loggingIds.Add(pID);
                change = true;
            }
            if (change)
            {
                _changeCallbacks.CallAll((cb) => { cb.PartitionLoggingChanged(this); });
            }
        }
        /// <summary>
        /// Returns the live list rather than a copy, so callers see later changes and their edits
        /// affect this logger.
        /// </summary>
        public IList<string> LoggingPartitions
        {
            get { return _loggingIds; }
        }

        public bool LogAllPartitions
        {
            // Passing true adds every possible id not already selected, so selecting {A} with
            // possible {A, B} adds B and notifies listeners. Passing false clears the list and
            // notifies only if it was non-empty.
            set
            {// currently, it is either all the partitions or none at all, so this only needs to be a 
                // boolean property.
                bool change = false;
                if (!value)
                {
                    change = (_loggingIds.Count > 0);
                    _loggingIds.Clear();
                }
                else
                {
                    foreach (String pid in _possiblePartitionIds)
                    {
                        if (!_loggingIds.Contains(pid))
                        {
                            _loggingIds.Add(pid);
                            change = true;
                        }
                    }
                }
                if (change)
                {
                    _changeCallbacks.CallAll((cb) => { cb.PartitionLoggingChanged(this); });
                }
            }
        }

        #endregion

        #region ISupportServerChange Members

        public bool AddCallback(IServerChange callback)
        {

            // A callback of another type reaches the collection as null through the as-cast.
            return _changeCallbacks.AddCallback(callback as IPartitionLoggingChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _changeCallbacks.RemoveCallback(callback as IPartitionLoggingChange);
        }

        /// <summary>
        /// Pushes the current state to one listener right away, whether or not it is registered;
        /// other callback types are ignored.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            if (callback is IPartitionLoggingChange)
            {
                IPartitionLoggingChange partitionChange = (IPartitionLoggingChange)callback;
                partitionChange.PartitionLoggingChanged(this);
            }
        }

        #endregion
    }
}
