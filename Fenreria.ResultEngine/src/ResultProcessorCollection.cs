using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.Routers;
using Fenreria.Shared.Routers.ResultEngine;
using EvsaLix.Extensions;
using Fenreria.Shared.Routers.Result_Engine;

namespace Fenreria.ResultEngine
{
    /// <summary>
    /// Thread-safe container for holding result processors partitioned by their ids.
    /// ResultProcessorCollection sole purpose is to make sure that Result Processor is one and only one per partition.
    /// Clients of this class only hold references to result processors so existing processors will stay alive as long 
    /// as needed even if ResultProcessorCollection is disposed.
    /// </summary>
    public sealed class ResultProcessorCollection : IEnumerable<KeyValuePair<string, IResultProcessor>>, IDisposable
    {
        /// <summary>
        /// Setting container holding UPA sharing settings from UPA properties.
        /// </summary>
        private readonly IProgrammableSettingsContainer _settingsContainer;

        /// <summary>
        /// Programmable setting container holding legacy settings from XML configuration file. This container is considered obsolete.
        /// </summary>
        private readonly IManageProgrammableSettings _legacySettings;
        
        private readonly ProgrammableCalculationChangeRouter _legacySettingsRouter = new ProgrammableCalculationChangeRouter();
        private readonly ProgrammableSettingChangeRouter _settingContainerRouter = new ProgrammableSettingChangeRouter();

        /// <summary>
        /// Function that builds result processors from partition ids.
        /// </summary>
        private readonly Func<string, IPartition, IResultProcessor> _processorBuilder;

        /// <summary>
        /// Synchronization object for processor dictionary manipulation (adding and removing partitions)
        /// </summary>
        private readonly object _locker = new object();

        /// <summary>
        /// Dictionary of result processors keyed by partition ids. Public interface treats this as a immutable dictionary.
        /// This design allows lockless GetEnumerator implementation because result processors use this collection
        /// for their construction as well and also to enumerator settings distribution.
        /// </summary>
        private IImmutableDictionary<string, IResultProcessor> _processors;


        /// <summary>
        /// Constructs result processor container
        /// </summary>
        /// <param name="settingsContainer">provides shared settings from post processing properties</param>
        /// <param name="legacySettings">obsolete result calculations settings</param>
        /// <param name="processorBuilder">result processors builder function</param>
        public ResultProcessorCollection(IProgrammableSettingsContainer settingsContainer, IManageProgrammableSettings legacySettings, Func<string, IPartition, IResultProcessor> processorBuilder)
        {
            // Starts empty so GetEnumerator and lookups never see a null dictionary, even if a
            // settings container raises a change during registration below.
            _processors = ImmutableDictionary<string, IResultProcessor>.Empty;

            // Legacy registration comes first; if the second registration fails the constructor
            // throws and the first callback stays registered, because Dispose can never run on an
            // object that was not constructed.
            if (!legacySettings.AddCallback(_legacySettingsRouter))
            {
                throw new InvalidOperationException("ResultProcessor is unable to register for programmable settings changes");
            }
            // Both routers feed the same handler, so a change from either settings source
            // invalidates the calculations of every processor.
            _legacySettingsRouter.SettingsDistribute += SettingsDistributed;

            if (!settingsContainer.AddCallback(_settingContainerRouter))
            {
                throw new InvalidOperationException("ResultProcessor is unable to register for programmable settings changes");
            }
            _settingContainerRouter.SettingDistributedChange += SettingsDistributed;

            // Fields are assigned after registration; a callback raised before this point only
            // walks the processor dictionary and needs none of them.
            _settingsContainer = settingsContainer;
            _legacySettings = legacySettings;
            _processorBuilder = processorBuilder;
        }

        /// <summary>
        /// Returns the enumerator of the result processors dictionary KeyValuePair
        /// </summary>
        public IEnumerator<KeyValuePair<string, IResultProcessor>> GetEnumerator()
        {
            // Enumerates a snapshot of the immutable dictionary with no lock, so processors added
            // or removed during enumeration are not seen and the enumeration never fails because
            // of them.
            return _processors.GetEnumerator();
        }

        /// <summary>
        /// Returns the enumerator of the result processors dictionary KeyValuePair
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Make it thread safe by using double checking.
        /// Also dispose built instance if there was a race in this method invocation because somebody could add this instance
        /// </summary>
        public IResultProcessor GetOrAddProcessor(string partitionId, IPartition partition)
        {
            // Lock-free fast path: an existing processor is returned without taking the lock.
            IResultProcessor result;
            if (!_processors.TryGetValue(partitionId, out result))
            {
                // The builder runs outside the lock, so a slow or reentrant builder never blocks
                // other partitions; two racing callers may therefore both build a processor for
                // the same id.
                result = _processorBuilder(partitionId, partition);

                lock (_locker)
                {
                    // Second check under the lock keeps exactly one processor per partition id;
                    // the first caller to reach the lock wins.
                    if (!_processors.ContainsKey(partitionId))
                    {
                        _processors = _processors.Add(partitionId, result);
                    }
                    else
                    {
                        // The losing caller discards its own instance and returns the one already
                        // stored, so all callers share one processor.
                        result.TryDispose();
                        result = _processors[partitionId];
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Thread safe way for removing result processors
        /// </summary>
        public void RemoveProcessor(string partitionId)
        {
            lock (_locker)
            {
                // Removing an unknown id is a no-op. The removed processor is not disposed here;
                // clients that hold it keep using it.
                if (_processors.ContainsKey(partitionId))
                {
                    _processors = _processors.Remove(partitionId);
                }
            }
        }

        /// <summary>
        /// Returns result processor instance only if it exists, otherwise returns null reference.
        /// </summary>
        public bool TryGetProcessor(string partitionId, out IResultProcessor resultProcessor)
        {
            // Lock-free read of the current snapshot; resultProcessor is the type's default (null)
            // when the id is absent.
            return _processors.TryGetValue(partitionId, out resultProcessor);
        }

        /// <summary>
        /// Calls invalidation on all result processors that are ICalculationInvalidatable
        /// </summary>
        private void SettingsDistributed()
        {
            // Runs on the settings callback thread over a snapshot, so processors added meanwhile
            // miss this invalidation; processors that are not ICalculationInvalidatable are
            // skipped.
            foreach (var invalidatable in this.Select(p => p.Value).OfType<ICalculationInvalidatable>())
            {
                invalidatable.InvalidateCalculations();
            }
        }

        /// <summary>
        /// Only unregisters the settings callbacks; processors are neither disposed nor removed, so
        /// clients that hold them keep them alive.
        /// </summary>
        public void Dispose()
        {
            _legacySettings.RemoveCallbackSafe(_legacySettingsRouter);
            _settingsContainer.RemoveCallbackSafe(_settingContainerRouter);
        }
    }
}
