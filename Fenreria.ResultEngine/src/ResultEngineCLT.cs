/*
 * Acts as the central lookup and lifetime owner for result-engine objects. Callers ask
 * GetInterfaceX for a dotted name such as a result, partition, aperture or manager; the engine
 * parses the name, resolves partitions through the partition manager and returns a cached or newly
 * built object. Managers are created lazily on first use. Per-partition objects live in immutable
 * dictionaries that are swapped atomically, and calculations are built through the result factory
 * under the calculation locker. A calculation that loses all its listeners is destroyed, and its
 * state is kept in a lock-guarded table so it can be restored later. SetState and GetState save
 * and restore each manager and per-partition item by section, and a drop in partition count
 * removes the items, processors and calculations tied to partitions that no longer exist.
 */
using EvsaLix.Application;
using EvsaLix.Configuration;
using EvsaLix.Diagnostics;
using EvsaLix.Extensions;
using Fenreria.Interfaces.Applications;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Logger;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Interfaces.Setup;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

using Void_Object = Fenreria.Interfaces.Events.Void_Object;

namespace Fenreria.ResultEngine
{
    /// <summary>
    /// Derived engines change behavior by overriding the protected virtual Create factories, the
    /// empty CleanupRemoved hooks and Dispose(bool). The base class keeps the caching, keying,
    /// partition cleanup and persistence logic, so overrides only decide which concrete objects are
    /// built and what extra work runs when they go away.
    /// </summary>
    public class ResultEngineCLT : SingletonRefObject, ISupportInterfaceX, ISupportGetInterfaceX, IPersistent, IDisposable
    {
        /// <summary>
        /// Built once per process from the machine-wide common application data folder plus a fixed
        /// relative folder joined with a backslash. Every constructor call passes it to
        /// Log.Initialize, so all engine instances log to the same location.
        /// </summary>
        public static readonly string LogFileName = string.Concat(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            @"\Fenreria\ResultError");
        /// <summary>
        /// Each Lazy field wraps a factory method that runs on the first read of its matching
        /// property. The Lazy(Func) constructor defaults to thread-safe execution and publication,
        /// so concurrent first reads still build a single instance.
        /// </summary>
        private readonly Lazy<IManageAutoApertures> _autoApertureManager;
        private readonly Lazy<IManageBeamWidthMarkers> _beamWidthMarkerManager;
        private readonly Lazy<ICalculationLocker> _calculationLocker;
        private readonly Lazy<IManageCrosshairs> _crosshairManager;
        /// <summary>
        /// The outer object that supplies the logger factory and application information. It is
        /// also returned unchanged for DATA_SOURCE_TRUNK requests and handed to MasterPassFail on
        /// creation.
        /// </summary>
        private readonly ICoreLogicTrunk _dsTrunk;
        private readonly Lazy<IEnergyMonitor> _energyMonitor;
        private readonly Lazy<IMasterPassFail> _masterPassFail;
        private readonly Lazy<IPartitionManager> _partitionManager;
        private readonly Lazy<IMonitorProcesses> _processorMonitor;
        /// <summary>
        /// Builds calculations by name and maps a result name to the calculation that produces it.
        /// CreateCalculation and the RESULT branch of GetInterfaceX both depend on it.
        /// </summary>
        private readonly IResultFactory _resultFactory;
        /// <summary>
        /// Guards reads and replacement of _calculationState. It is separate from the calculation
        /// locker, which serializes changes to _calculations, so saving or restoring state does not
        /// wait on calculation creation.
        /// </summary>
        private readonly object _calculationStateLock = new object();
        private readonly Lazy<ResultProcessorCollection> _resultProcessorCollection;
        private readonly Lazy<IProgrammableSettingsContainer> _settingsContainer;
        private readonly Lazy<IManageProgrammableSettings> _settingsManager;
        private readonly Lazy<ISourceStartStopMonitor> _sourceStartStopMonitor;
        private readonly Lazy<IManageTTL> _ttlManager;

        /// <summary>
        /// Registered as a callback on every calculation that BuildCalculation makes. Its
        /// HasListenersChange event is how a calculation nobody listens to anymore gets torn down.
        /// </summary>
        private readonly ListenersRouter _calculationListenerRouter;
        /// <summary>
        /// The per-partition dictionaries are immutable and replaced as a whole, either through
        /// ImmutableInterlocked or inside the calculation locker. Readers and enumerators therefore
        /// always see a consistent snapshot without taking a lock.
        /// </summary>
        private ImmutableDictionary<string, IAutoAperture> _autoApertures = ImmutableDictionary.Create<string, IAutoAperture>();
        private ImmutableDictionary<string, IAperture> _beamWidthMarkers = ImmutableDictionary.Create<string, IAperture>();
        /// <summary>
        /// Keyed as calculationName.partition, as built by GetCalculationKey; for example, a
        /// Centroid calculation for partition id 2 is stored under Centroid.2.
        /// </summary>
        private ImmutableDictionary<string, ICalculation> _calculations = ImmutableDictionary.Create<string, ICalculation>();
        /// <summary>
        /// Saved calculation states, using the same keys as _calculations. It also keeps the state
        /// of calculations that were destroyed, so a calculation rebuilt later under the same key
        /// starts from its previous settings.
        /// </summary>
        private IPersistentStateDictionary _calculationState = new PersistentStateDictionary();
        private ImmutableDictionary<string, ICursor> _cursors = ImmutableDictionary.Create<string, ICursor>();
        private ImmutableDictionary<string, IManualAperture> _manualApertures = ImmutableDictionary.Create<string, IManualAperture>();
        private ImmutableDictionary<string, IMasterStatistic> _masterStatistics = ImmutableDictionary.Create<string, IMasterStatistic>();
        private ImmutableDictionary<string, IIndicateOnAxis> _offAxisIndicators = ImmutableDictionary.Create<string, IIndicateOnAxis>();
        /// <summary>
        /// Last partition count seen by NumPartitionsChanged. It starts at zero, so the first
        /// notification only records the count and cleans nothing up.
        /// </summary>
        private int _partitionCount;
        private ImmutableDictionary<string, IPartitionDelta> _partitionDeltas = ImmutableDictionary.Create<string, IPartitionDelta>();
        /// <summary>
        /// Matches the key part of a request such as CROSSHAIR..UNASSIGNED. Splitting on dots gives
        /// an empty second segment and UNASSIGNED, and GetInterfaceX joins them back into
        /// .UNASSIGNED.
        /// </summary>
        private const string NEW_CROSSHAIR_KEY = ".UNASSIGNED";

        public ResultEngineCLT(ICoreLogicTrunk dsTrunk, IResultFactory resultFactory)
        {
            // Either dependency missing stops construction, because logger lookups, application
            // info, calculation creation and result-name mapping all go through one of these two
            // objects.
            if (resultFactory == null || dsTrunk == null)
            {
                throw new InvalidOperationException(
                    "The result Engine requires a ResultFactoryCLT and a DataSourceCLT for construction");
            }

            _resultFactory = resultFactory;
            _dsTrunk = dsTrunk;

            // Only delegates are stored here. No manager is built until its property is first
            // read, so construction touches neither the trunk nor the factory beyond keeping the
            // references.
            _settingsContainer = new Lazy<IProgrammableSettingsContainer>(CreateProgrammableSettingsContainer);
            _settingsManager = new Lazy<IManageProgrammableSettings>(CreateProgrammableSettingsManager);
            _resultProcessorCollection = new Lazy<ResultProcessorCollection>(CreateResultProcessorCollection);
            _partitionManager = new Lazy<IPartitionManager>(CreatePartitionManager);
            _crosshairManager = new Lazy<IManageCrosshairs>(CreateCrosshairManager);
            _autoApertureManager = new Lazy<IManageAutoApertures>(CreateAutoApertureManager);
            _beamWidthMarkerManager = new Lazy<IManageBeamWidthMarkers>(CreateBeamWidthMarkerManager);
            _energyMonitor = new Lazy<IEnergyMonitor>(CreateEnergyMonitor);
            _masterPassFail = new Lazy<IMasterPassFail>(CreateMasterPassFail);
            _processorMonitor = new Lazy<IMonitorProcesses>(CreateProcessorMonitor);
            _sourceStartStopMonitor = new Lazy<ISourceStartStopMonitor>(CreateSourceStartStopMonitor);
            _ttlManager = new Lazy<IManageTTL>(CreateTtlManager);
            // The locker has no virtual factory method, so derived engines cannot replace it,
            // unlike the other managers.
            _calculationLocker = new Lazy<ICalculationLocker>(() => new CalculationLocker());
            _calculationListenerRouter = new ListenersRouter();
            // Subscribing before any calculation exists means every calculation later registered
            // with this router reports listener changes back to this engine from the start.
            _calculationListenerRouter.HasListenersChange += WhenCalculationListenersChange;
            Log.Initialize(LogFileName);
        }

        /// <summary>
        /// The sender is the calculation whose listeners changed; any other sender type is ignored.
        /// An inner value of false means the calculation reports no listeners, which starts a
        /// removal that rechecks callback counts under the calculation lock.
        /// </summary>
        private void WhenCalculationListenersChange(object sender, ServerChangeEventArgs<ServerChangeEventArgs<bool>> e)
        {
            var calculation = sender as ICalculation;
            if (calculation == null)
            {
                return;
            }

            // Only the change to no listeners matters. Gaining listeners needs no action because
            // the calculation is already cached and connected to its processor.
            if (e.Value.Value == false)
            {
                RemoveCalculationIfOffline(calculation);
            }
        }


        /// <summary>
        /// Each protected property forces its Lazy on first read. Touching a property from
        /// SetState, GetState or GetInterfaceX is therefore enough to create that manager, even
        /// when the caller only wanted to save or restore it.
        /// </summary>
        protected IManageTTL TtlManager
        {
            get { return _ttlManager.Value; }
        }

        protected ISourceStartStopMonitor SourceStartStopMonitor
        {
            get { return _sourceStartStopMonitor.Value; }
        }

        protected IMonitorProcesses ProcessorMonitor
        {
            get { return _processorMonitor.Value; }
        }

        protected IMasterPassFail MasterPassFail
        {
            get { return _masterPassFail.Value; }
        }

        protected IEnergyMonitor EnergyMonitor
        {
            get { return _energyMonitor.Value; }
        }

        protected IManageBeamWidthMarkers BeamWidthMarkerManager
        {
            get { return _beamWidthMarkerManager.Value; }
        }

        protected IManageAutoApertures AutoApertureManager
        {
            get { return _autoApertureManager.Value; }
        }

        protected IProgrammableSettingsContainer SettingsContainer
        {
            get { return _settingsContainer.Value; }
        }

        protected IManageProgrammableSettings ProgrammableSettingsManager
        {
            get { return _settingsManager.Value; }
        }

        protected IPartitionManager PartitionManager
        {
            get { return _partitionManager.Value; }
        }

        /// <summary>
        /// Reading this builds the collection. That in turn reads the settings container and
        /// settings manager through GetInterfaceX, and the container asks the trunk for a logger,
        /// so the first access here can reach all the way to the trunk.
        /// </summary>
        private ResultProcessorCollection ResultProcessors
        {
            get { return _resultProcessorCollection.Value; }
        }

        protected IManageCrosshairs CrosshairManager
        {
            get { return _crosshairManager.Value; }
        }

        protected ICalculationLocker CalculationLocker
        {
            get { return _calculationLocker.Value; }
        }


        #region IPersistent implementation

        /// <summary>
        /// Restores each section only when its key is present. Each section runs in its own try
        /// block, so one failing section still lets the rest run. Sections are handled in a fixed
        /// order: partition state comes before auto aperture and beam-width state, and the
        /// calculation table is replaced before live calculations read from it.
        /// </summary>
        public virtual void SetState(IPersistentStateDictionary nodes)
        {
            if (nodes.ContainsKey(ResultPersistentState.CURSOR.ToString()))
            {
                // Only an existing full-frame cursor is restored. No cursor is created here,
                // unlike the master statistic and the apertures below, which are created on demand
                // before their state is applied.
                try
                {
                    ICursor cursor;
                    // Don't kill the graphical engine if they aren't using the cursors
                    if (_cursors.TryGetValue(MasterFrameName.FULL_FRAME.ToString(), out cursor))
                    {
                        (cursor as IPersistent)?.SetState(
                            nodes[ResultPersistentState.CURSOR.ToString()] as IPersistentStateDictionary);
                    }
                }
                catch
                {
                }
            }

            if (nodes.ContainsKey(ResultPersistentState.MASTER_STATISTIC.ToString()))
            {
                try
                {
                    // With no master statistics yet, a bare MASTER_STATISTIC request creates one
                    // under the default FULL_FRAME key, so the lookup that follows can find
                    // something to restore into.
                    if (!_masterStatistics.Any())
                    {
                        GetInterfaceX(ResultEngineInterfaces.MASTER_STATISTIC.ToString());
                    }

                    IMasterStatistic masterStatistic;
                    // Not all the graphical engine needs these.  Simulator and Settings Tool don't
                    // don't blow up if they aren't using this.
                    if (_masterStatistics.TryGetValue(MasterFrameName.FULL_FRAME.ToString(), out masterStatistic))
                    {
                        (masterStatistic as IPersistent)?.SetState(
                            nodes[ResultPersistentState.MASTER_STATISTIC.ToString()] as IPersistentStateDictionary);
                    }
                }
                catch
                {
                }
            }


            // Reading MasterPassFail creates it if it does not exist yet, so this section always
            // applies to an instance, whether or not anything requested it earlier.
            if (nodes.ContainsKey(ResultPersistentState.MASTER_PASSFAIL.ToString()))
            {
                try
                {
                    (MasterPassFail as IPersistent)?.SetState(
                        nodes[ResultPersistentState.MASTER_PASSFAIL.ToString()] as IPersistentStateDictionary);
                }
                catch
                {
                }
            }

            if (nodes.ContainsKey(ResultPersistentState.MANUAL_APERTURE.ToString()))
            {
                try
                {
                    // Same pattern as the master statistic: a bare request creates the full-frame
                    // manual aperture so the saved state has an object to go into.
                    if (!_manualApertures.Any())
                    {
                        GetInterfaceX(ResultEngineInterfaces.MANUAL_APERTURE.ToString());
                    }

                    IManualAperture manualAperture;
                    // Not all the graphical engine needs these.  Simulator and Settings Tool don't
                    // don't blow up if they aren't using this.
                    if (_manualApertures.TryGetValue(MasterFrameName.FULL_FRAME.ToString(), out manualAperture))
                    {
                        (manualAperture as IPersistent)?.SetState(
                            nodes[ResultPersistentState.MANUAL_APERTURE.ToString()] as IPersistentStateDictionary);
                    }
                }
                catch
                {
                }
            }

            if (nodes.ContainsKey(ResultPersistentState.PARTITION_MANAGER.ToString()))
            {
                try
                {
                    // Temporarily suspend notifications when delta and ref waves are restored so the delta
                    // calculations are only checked if the key value actually changes. 
                    var suspendable = PartitionManager as IPersistentDelay;
                    if (suspendable != null)
                    {
                        suspendable.SuspendNotifications = true;
                    }

                    (PartitionManager as IPersistent)?.SetState(
                        nodes[ResultPersistentState.PARTITION_MANAGER.ToString()] as IPersistentStateDictionary);

                    if (suspendable != null)
                    {
                        suspendable.SuspendNotifications = false;
                    }
                }
                catch
                {
                }
            }

            if (nodes.ContainsKey(ResultPersistentState.AUTO_APERTURE.ToString()))
            {
                try
                {
                    // A bare AUTO_APERTURE request resolves the FULL_FRAME partition without
                    // creating it. If that partition exists, an aperture is built for its id;
                    // otherwise nothing is created.
                    if (!_autoApertures.Any())
                    {
                        GetInterfaceX(ResultEngineInterfaces.AUTO_APERTURE.ToString());
                    }

                    // State goes to the manager's current aperture, which need not be the one just
                    // created by the request above.
                    if (AutoApertureManager.CurrentAutoAperture is IPersistent current)
                    {
                        current.SetState(nodes[ResultPersistentState.AUTO_APERTURE.ToString()] as
                                         IPersistentStateDictionary);
                    }
                }
                catch
                {
                }
            }

            if (nodes.ContainsKey(ResultPersistentState.BEAM_WIDTH_APERTURE.ToString()))
            {
                try
                {
                    // Same on-demand creation as for auto apertures. The saved state then goes to
                    // the manager's current marker rather than to a dictionary entry.
                    if (!_beamWidthMarkers.Any())
                    {
                        GetInterfaceX(ResultEngineInterfaces.BEAM_WIDTH_APERTURE.ToString());
                    }

                    if (BeamWidthMarkerManager.CurrentBeamWidthMarker is IPersistent current)
                    {
                        current.SetState(nodes[ResultPersistentState.BEAM_WIDTH_APERTURE.ToString()] as
                                         IPersistentStateDictionary);
                    }
                }
                catch
                {
                }
            }

            if (nodes.ContainsKey(ResultPersistentState.ENERGY_MONITOR.ToString()))
            {
                try
                {
                    (EnergyMonitor as IPersistent)?.SetState(
                        nodes[ResultPersistentState.ENERGY_MONITOR.ToString()] as IPersistentStateDictionary);
                }
                catch
                {
                }
            }

            if (nodes.ContainsKey(ResultPersistentState.CROSSHAIR_MANAGER.ToString()))
            {
                try
                {
                    (CrosshairManager as IPersistent).SetState(
                        nodes[ResultPersistentState.CROSSHAIR_MANAGER.ToString()] as IPersistentStateDictionary);
                }
                catch
                {
                }
            }

            if (nodes.ContainsKey(ResultPersistentState.CALCULATIONS.ToString()))
            {
                try
                {
                    // Prevent access to _calculationState while starting to change it.
                    lock (_calculationStateLock)
                    {
                        // A missing value, or one that is not a state dictionary, becomes an empty
                        // table, so later lookups and GetState never see a null table.
                        _calculationState = nodes[ResultPersistentState.CALCULATIONS.ToString()] as
                                            IPersistentStateDictionary ?? new PersistentStateDictionary();
                    }

                    // This is the wrong approach.  The save state should just work on object already created and
                    // should not use the GetInterface call.  The state restoration call will restore the ones
                    // being used after the objects are created.
                    foreach (var calculation in _calculations)
                    {
                        // Only calculations already alive get their state now. Calculations
                        // created later pick up their entry from this table when
                        // PrepareCalculation runs for them.
                        if (TryGetCalculationState(
                                calculation.Key,
                                out IPersistentStateDictionary calculationState))
                        {
                            (calculation.Value as IPersistent)?.SetState(calculationState);
                        }
                    }
                }
                catch
                {
                }
            }

            if (nodes.ContainsKey(ResultPersistentState.PROGRAMMABLE_SETTINGS_MANAGER.ToString()))
            {
                try
                {
                    (ProgrammableSettingsManager as IPersistent)?.SetState(
                        nodes[ResultPersistentState.PROGRAMMABLE_SETTINGS_MANAGER.ToString()] as IPersistentStateDictionary);
                }
                catch
                {
                }
            }

            if (nodes.ContainsKey(ResultPersistentState.PROGRAMMABLE_SETTINGS_CONTAINER.ToString()))
            {
                try
                {
                    (SettingsContainer as IPersistent)?.SetState(nodes[
                                                              ResultPersistentState
                                                                .PROGRAMMABLE_SETTINGS_CONTAINER.ToString()] as
                                                          IPersistentStateDictionary);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Builds a fresh dictionary on each call. Reading the lazy properties here creates the
        /// settings manager, settings container, crosshair manager, partition manager, master
        /// pass/fail and energy monitor if they did not exist. Per-partition items are saved only
        /// when they already exist: the cursor, master statistic and manual aperture for the full
        /// frame, and the auto aperture and beam-width marker for the active partition id.
        /// </summary>
        public virtual IPersistentStateDictionary GetState()
        {
            var result = new PersistentStateDictionary();
            result.Add(
                ResultPersistentState.PROGRAMMABLE_SETTINGS_MANAGER.ToString(),
                (ProgrammableSettingsManager as IPersistent)?.GetState());
            result.Add(
                ResultPersistentState.PROGRAMMABLE_SETTINGS_CONTAINER.ToString(),
                (SettingsContainer as IPersistent).GetState());
            result.Add(
                ResultPersistentState.CROSSHAIR_MANAGER.ToString(),
                (CrosshairManager as IPersistent).GetState());

            if (_cursors.TryGetValue(MasterFrameName.FULL_FRAME.ToString(), out ICursor cursor))
            {
                result.Add(ResultPersistentState.CURSOR.ToString(), (cursor as IPersistent)?.GetState());
            }

            if (_masterStatistics.TryGetValue(
                    MasterFrameName.FULL_FRAME.ToString(),
                    out IMasterStatistic masterStatistic))
            {
                result.Add(
                    ResultPersistentState.MASTER_STATISTIC.ToString(),
                    (masterStatistic as IPersistent)?.GetState());
            }

            if (_manualApertures.TryGetValue(MasterFrameName.FULL_FRAME.ToString(), out IManualAperture manualAperture))
            {
                result.Add(
                    ResultPersistentState.MANUAL_APERTURE.ToString(),
                    (manualAperture as IPersistent)?.GetState());
            }

            result.Add(ResultPersistentState.PARTITION_MANAGER.ToString(), (PartitionManager as IPersistent)?.GetState());

            // Keyed by PartitionManager.ActiveID, so only the active partition's aperture is
            // saved. SetState later restores it into the manager's current aperture.
            if (_autoApertures.TryGetValue(PartitionManager.ActiveID, out IAutoAperture autoAperture))
            {
                result.Add(ResultPersistentState.AUTO_APERTURE.ToString(), (autoAperture as IPersistent)?.GetState());
            }

            if (_beamWidthMarkers.ContainsKey(PartitionManager.ActiveID))
            {
                result.Add(
                    ResultPersistentState.BEAM_WIDTH_APERTURE.ToString(),
                    (_beamWidthMarkers[PartitionManager.ActiveID] as IPersistent)?.GetState());
            }

            result.Add(
                ResultPersistentState.MASTER_PASSFAIL.ToString(),
                (MasterPassFail as IPersistent)?.GetState());
            result.Add(
                ResultPersistentState.ENERGY_MONITOR.ToString(),
                (EnergyMonitor as IPersistent)?.GetState());

            // Do a cast to IPersistent instead of using Get LogicIdentityX
            // because we want to avoid creating calculation objects that don't exist
            lock (_calculationStateLock)
            {
                // Calculation state is written when the table has entries or calculations are
                // alive, so a session with no calculations at all saves no calculation section.
                if (_calculationState.Keys.Count > 0 || _calculations.Count > 0)
                {
                    // Live calculations overwrite their own entries in the shared table, while
                    // entries left by destroyed calculations stay. For example, a table holding
                    // Centroid.1 plus a live Power.2 saves both entries.
                    foreach (var kvp in _calculations)
                    {
                        // The calculation GetState might be null, but that's ok
                        // since then RestoreState will handle that.
                        _calculationState[kvp.Key] =
                            (kvp.Value as IPersistent)?.GetState() ?? new PersistentStateDictionary();
                    }

                    // The section holds the engine's own table instance rather than a copy, so
                    // later writes to _calculationState, for example from DestroyCalculation, are
                    // visible through this result.
                    result[ResultPersistentState.CALCULATIONS.ToString()] = _calculationState;
                }

                return result;
            }
        }

        /// <summary>
        /// Does nothing. Callers cannot register objects here; every object comes from
        /// GetInterfaceX.
        /// </summary>
        public virtual void AddInterfaceX(string interfaceX, object o)
        {
        }

        /// <summary>
        /// Resolves a name in two stages. A few fixed names are matched whole first. The rest are
        /// split on dots: the first segment is parsed as a ResultEngineInterfaces member and the
        /// remaining segments give the partition and object key. For example, CURSOR.Left gives key
        /// and requestedPartition Left, while AUTO_APERTURE alone falls back to FULL_FRAME for
        /// both.
        /// </summary>
        public virtual object GetInterfaceX(string interfaceX)
        {
            ResultTrace.Source.Verbose(() => $"Interface with name {interfaceX} requested");

            switch (interfaceX)
            {
                // These names are matched before any splitting or enum parsing, and each is
                // answered by asking the trunk directly.
                case var x when x == LoggerInterfaces.APP_LOGGER_FACTORY.ToString():
                    return this._dsTrunk.GetInterfaceX(LoggerInterfaces.APP_LOGGER_FACTORY.ToString()) as
                        IAppLoggerFactory;

                // Accepts the enum name or the literal IAppLogger. A missing factory or a null
                // logger falls back to an EmptyAppLogger, so callers such as
                // CreateProgrammableSettingsContainer get a logger object either way.
                case var x when x == LoggerInterfaces.APP_LOGGER.ToString() || x == "IAppLogger":
                    var factory =
                        this._dsTrunk.GetInterfaceX(LoggerInterfaces.APP_LOGGER_FACTORY.ToString()) as IAppLoggerFactory;
                    var logger = factory != null ? factory.CreateLogger("ResultEngine") : null;
                    return logger ?? new EmptyAppLogger();

                case var x when x == ApplicationInterfaces.APPLICATION_INFO.ToString():
                    return this._dsTrunk
                        .GetInterface<IApplicationInfo>(ApplicationInterfaces.APPLICATION_INFO.ToString());

                // A new instance is built on every request; it is not cached.
                case var x when x == ResultEngineInterfaces.LEGACY_ORIENTATION.ToString():
                    return new OrientationLegacyCalculation();
            }

            // An empty name returns null instead of reaching the split and the enum parse below.
            if (interfaceX == string.Empty)
            {
                return null;
            }

            var parts = interfaceX.Split('.');
            // Enum.TryParse with no ignore-case flag is case-sensitive, so cursor.Left fails and
            // throws here. TryParse also accepts numeric text for the first segment.
            if (!Enum.TryParse(parts[0], out ResultEngineInterfaces resultInterface))
            {
                throw new InvalidOperationException($"ResultEngine objects must come from the names in ResultEngineInterfaces: {parts[0]}");
            }

            // Without a second segment, the key is FULL_FRAME. requestedPartition keeps only the
            // second segment while key gains every later segment, so CROSSHAIR.A.B gives
            // requestedPartition A and key A.B.
            var key = parts.Length > 1 ? parts[1] : MasterFrameName.FULL_FRAME.ToString();

            var requestedPartition = key;
            for (var i = 2; i < parts.Length; i++)
            {
                key = key + "." + parts[i];
            }

            switch (resultInterface)
            {
                // Expects RESULT.resultName with an optional partition as the third segment. The
                // partition here comes from parts[2], because the shared requestedPartition held
                // the result name.
                case ResultEngineInterfaces.RESULT:
                    {
                        var resultName = parts[1];

                        // A result name the factory does not map to a calculation yields null, and
                        // nothing is created.
                        var calculationName = _resultFactory.GetCalculationName(resultName);
                        if (calculationName == null)
                        {
                            return null;
                        }

                        requestedPartition = parts.Length > 2 ? parts[2] : MasterFrameName.FULL_FRAME.ToString();

                        ResultTrace.Source.Verbose(
                            () => $"Result with name {resultName} for partition with name or id {requestedPartition} requested.");

                        Fenreria.Interfaces.ResultEngine.ICalculation calculation = null;
                        var newCalculationCreated = false;
                        var originalPartition = requestedPartition;
                        var actualPartition = requestedPartition;
                        // The fast path finds a calculation already cached under the partition id.
                        // It also finds one cached under the partition name, which
                        // TryFindExistingCalculation moves to the id key before returning.
                        if (!TryFindExistingCalculation(calculationName, requestedPartition, out calculation))
                        {
                            (originalPartition, actualPartition) = GetPartitionInfo(requestedPartition, true);

                            // GetPartitionInfo with creation enabled splits the request into the
                            // partition's name and id. Only the id goes into the cache key, so
                            // requests by name and by id share one calculation.
                            var calculationKey = GetCalculationKey(calculationName, actualPartition);

                            // The cache is checked again inside the lock because another caller
                            // may have built the same calculation between the fast path and here.
                            // Only the caller that actually stores a new calculation sets
                            // newCalculationCreated.
                            _calculationLocker.Value.LockCalculation(() =>
                                {
                                    if (!_calculations.TryGetValue(calculationKey, out calculation) || calculation == null)
                                    {
                                        calculation = BuildCalculation(calculationName, actualPartition);

                                        if (calculation != null)
                                        {
                                            // SetItem produces a new dictionary that replaces the
                                            // field, so anyone enumerating the previous dictionary
                                            // is unaffected.
                                            _calculations = _calculations.SetItem(calculationKey, calculation);

                                            newCalculationCreated = true;
                                        }
                                    }
                                }
                            );
                        }

                        if (calculation == null)
                        {
                            return null;
                        }

                        // Preparation runs outside the locker and only for the caller that built
                        // the calculation. State restore, off-axis notification and processor
                        // hookup therefore happen once per cached calculation.
                        if (newCalculationCreated)
                        {
                            PrepareCalculation(calculation, actualPartition, originalPartition);
                        }

                        // Returns the named IResult from the calculation, or null when the
                        // calculation does not expose that result name.
                        return GetResultFromCalculation(calculation, resultName);
                    }

                case ResultEngineInterfaces.RESULT_PROCESSOR:
                    {
                        // Goes through PARTITION, which creates the partition when missing. The
                        // processor is then keyed by the partition id even when the caller asked
                        // by name.
                        var id = this.GetInterface<IPartition>($"{ResultEngineInterfaces.PARTITION}.{requestedPartition}");
                        var partitionId = PartitionManager.IDOf(id);
                        return ResultProcessors.GetOrAddProcessor(partitionId, id);
                    }

                case ResultEngineInterfaces.MASTER_STATISTIC:
                    // Keyed by the raw key text, not by a resolved partition id. Under contention,
                    // ImmutableInterlocked.GetOrAdd can run the factory more than once, but only
                    // one result is stored and returned.
                    return ImmutableInterlocked.GetOrAdd(ref _masterStatistics, key, currKey => new MasterStatistic(this));

                case ResultEngineInterfaces.MASTER_PASSFAIL:
                    return this.MasterPassFail;

                case ResultEngineInterfaces.RESULT_FACTORY:
                    return _resultFactory;

                case ResultEngineInterfaces.OFF_AXIS_INDICATOR:
                    // Item2 is the partition id, and this lookup does not create a partition. An
                    // unknown partition yields null and no indicator. Requests by name and by id
                    // share one indicator because both resolve to the same id.
                    var statisticsAndIndicationIndex = GetPartitionInfo(requestedPartition).Item2;
                    if (statisticsAndIndicationIndex == null)
                    {
                        return null;
                    }

                    return ImmutableInterlocked.GetOrAdd(
                        ref _offAxisIndicators,
                        statisticsAndIndicationIndex,
                        d => CreateOnAxisIndicatorInternal(statisticsAndIndicationIndex));

                case ResultEngineInterfaces.PARTITION:
                    return this.PartitionManager.GetOrCreatePartition(requestedPartition);

                case ResultEngineInterfaces.PROCESSOR_MONITOR:
                    return this.ProcessorMonitor;

                case ResultEngineInterfaces.DATA_SOURCE_TRUNK:
                    return _dsTrunk;

                case ResultEngineInterfaces.RESULT_SETTINGS:
                    return this.ProgrammableSettingsManager;

                case ResultEngineInterfaces.RESULT_SETTINGS_CONTAINER:
                    return SettingsContainer;

                case ResultEngineInterfaces.ENERGY_MONITOR:
                    return this.EnergyMonitor;

                case ResultEngineInterfaces.CURSOR:
                    // Same id-keyed pattern as the off-axis indicator. CreateCursorInternal then
                    // attaches the resolved partition to the new cursor.
                    var partitionKey = GetPartitionInfo(requestedPartition).Item2;
                    if (partitionKey == null)
                    {
                        return null;
                    }

                    return ImmutableInterlocked.GetOrAdd(
                        ref _cursors,
                        partitionKey,
                        x => CreateCursorInternal(partitionKey));

                case ResultEngineInterfaces.CROSSHAIR:
                    // Cursors are little strange in that they can be created without calling
                    // GetInterfaceX.  When paired with SetState, the result of GetInterfaceX is
                    // ignored and the one coming into SetState is used.  SetState needs an initialized
                    // factory instance to function correctly, so rather than refactoring everything
                    // around ICursor, the get calls to create one needs to come through the factory
                    // as well.
                    if (key == NEW_CROSSHAIR_KEY)
                    {
                        // Returns a new crosshair on each request. It is not stored in the manager
                        // or cached here.
                        return new Crosshair(this);
                    }

                    // Any other key, including segments after the first dot, is passed whole to
                    // the crosshair manager.
                    return this.CrosshairManager.GetCrosshair(key);

                case ResultEngineInterfaces.AUTO_APERTURE:
                    // Keyed by partition id without creating the partition. An unknown partition
                    // gives null and no aperture.
                    var autoApertureKey = GetPartitionInfo(requestedPartition).Item2;
                    if (autoApertureKey == null)
                    {
                        return null;
                    }

                    return ImmutableInterlocked.GetOrAdd(
                        ref _autoApertures, autoApertureKey, x => CreateAutoApertureInternal(autoApertureKey));

                case ResultEngineInterfaces.AUTO_APERTURE_MANAGER:
                    return this.AutoApertureManager;

                case ResultEngineInterfaces.MANUAL_APERTURE:
                    // Same id-keyed pattern as the auto aperture, so name and id requests share
                    // one manual aperture.
                    var manualPartitionKey = GetPartitionInfo(requestedPartition).Item2;
                    if (manualPartitionKey == null)
                    {
                        return null;
                    }

                    return ImmutableInterlocked.GetOrAdd(
                        ref _manualApertures, manualPartitionKey, x => CreateManualApertureInternal(manualPartitionKey));

                case ResultEngineInterfaces.BEAM_WIDTH_APERTURE:
                    // Same id-keyed pattern again. CreateBeamWidthAperture receives the id but
                    // builds the aperture without it.
                    var beamWidthApertureKey = GetPartitionInfo(requestedPartition).Item2;
                    if (beamWidthApertureKey == null)
                    {
                        return null;
                    }

                    return ImmutableInterlocked.GetOrAdd(
                        ref _beamWidthMarkers, beamWidthApertureKey, x => CreateBeamWidthApertureInternal(beamWidthApertureKey));

                case ResultEngineInterfaces.BEAM_WIDTH_MARKER_MANAGER:
                    return this.BeamWidthMarkerManager;

                case ResultEngineInterfaces.TTL_MANAGER:
                    return TtlManager;

                case ResultEngineInterfaces.PARTITION_MANAGER:
                    return this.PartitionManager;

                case ResultEngineInterfaces.CROSSHAIR_MANAGER:
                    return this.CrosshairManager;

                case ResultEngineInterfaces.PARTITION_DELTA:
                    // Keyed by the raw key, like the master statistic. The PARTITION_DELTA_RESULT
                    // lookup below only finds deltas created through this branch.
                    return ImmutableInterlocked.GetOrAdd(ref _partitionDeltas, key, id => CreatePartitionDeltaInternal(key));

                case ResultEngineInterfaces.PARTITION_DELTA_RESULT:
                    {
                        // Expects PARTITION_DELTA_RESULT.deltaKey.resultName. It reads existing
                        // deltas only and never creates one, so asking before the delta exists
                        // gives null.
                        var id = parts[1];
                        if (!_partitionDeltas.TryGetValue(id, out IPartitionDelta pd))
                        {
                            return null;
                        }

                        var resultName = parts[2];
                        // A result name the delta does not hold gives null.
                        return pd.Results.ContainsKey(resultName) ? pd.Results[resultName] : null;
                    }

                case ResultEngineInterfaces.SOURCE_START_STOP_MONITOR:
                    return this.SourceStartStopMonitor;

                case ResultEngineInterfaces.CALCULATION_LOCKER:
                    return _calculationLocker.Value;
            }

            // Reached by ResultEngineInterfaces members that the switch does not handle.
            throw new InvalidOperationException(
                "ResultEngine objects must come from the names in ResultEngineInterfaces");
        }

        #endregion // IPersistent implementation

        /// <summary>
        /// Empty hooks for derived engines. CleanupPartitionKeyedItem or DestroyCalculation calls
        /// them just before the item is disposed, so overrides still see a live object.
        /// </summary>
        protected virtual void CleanupRemovedAutoAperture(IAutoAperture autoAperture)
        {
        }

        protected virtual void CleanupRemovedBeamWidthMarker(IAperture beamWidthMarker)
        {
        }

        protected virtual void CleanupRemovedCalculation(ICalculation calculation)
        {
        }

        protected virtual void CleanupRemovedCursor(ICursor cursor)
        {
        }

        protected virtual void CleanupRemovedManualAperture(IManualAperture manualAperture)
        {
        }

        protected virtual void CleanupRemovedMasterStatistic(IMasterStatistic masterStatistic)
        {
        }

        protected virtual void CleanupRemovedOffAxisIndicator(IIndicateOnAxis indicator)
        {
        }

        /// <summary>
        /// Matching is exact and case-sensitive on three result names. Any one of them makes the
        /// calculation notify the off-axis indicator when it is created and again when it is
        /// destroyed.
        /// </summary>
        protected virtual bool ContainsOffAxisResults(ICalculation calculation)
        {
            return calculation.Results.Keys.Any(
                key => key.Equals("orientation") || key.Equals("ellipticity") || key.Equals("eccentricity"));
        }

        protected virtual IAutoAperture CreateAutoAperture(string partitionId)
        {
            return new AutoApertureEnhanced(this, partitionId);
        }

        protected virtual IManageAutoApertures CreateAutoApertureManager()
        {
            return new AutoApertureManager(this);
        }

        /// <summary>
        /// The partitionId argument is not used; the aperture is built from this engine alone.
        /// </summary>
        protected virtual BeamWidthAperture CreateBeamWidthAperture(string partitionId)
        {
            return new BeamWidthAperture(this);
        }

        protected virtual IManageBeamWidthMarkers CreateBeamWidthMarkerManager()
        {
            return new BeamWidthMarkerManager(this);
        }

        /// <summary>
        /// Asks the result factory by calculation name. Anything that is not an ICalculation
        /// becomes null, which BuildCalculation logs and passes back to GetInterfaceX.
        /// </summary>
        protected virtual ICalculation CreateCalculation(string calculationName)
        {
            return this._resultFactory.GetInterfaceX(calculationName) as ICalculation;
        }

        protected virtual IManageCrosshairs CreateCrosshairManager()
        {
            return new CrosshairManager(this);
        }

        protected virtual ICursor CreateCursor(string partitionId)
        {
            return new Cursor(this);
        }

        protected virtual IEnergyMonitor CreateEnergyMonitor()
        {
            return new EnergyMonitor(this);
        }

        protected virtual IManualAperture CreateManualAperture(string partitionId)
        {
            return new ManualAperture();
        }

        protected virtual IMasterPassFail CreateMasterPassFail()
        {
            return new MasterPassFail(_dsTrunk, this);
        }

        protected virtual IIndicateOnAxis CreateOnAxisIndicator(string partitionId)
        {
            return new OnAxisIndicator(this.CalculationLocker);
        }

        protected virtual PartitionDelta CreatePartitionDelta(string partitionId)
        {
            return new PartitionDelta(this, partitionId);
        }

        /// <summary>
        /// The partition-count router is attached when the manager is created. Partition removal
        /// cleanup is therefore wired up once PartitionManager has been read, which
        /// GetPartitionInfo and GetState both do.
        /// </summary>
        protected virtual IPartitionManager CreatePartitionManager()
        {
            var manager = new PartitionManager(this);
            var partitionsChangeRouter = new PartitionsChangeRouter();
            partitionsChangeRouter.NumPartitionsChange += NumPartitionsChanged;
            manager.AddCallback(partitionsChangeRouter);
            return manager;
        }

        protected virtual IMonitorProcesses CreateProcessorMonitor()
        {
            return new ProcessorMonitor();
        }

        /// <summary>
        /// Reaches back into GetInterfaceX for a logger, which in turn asks the trunk, so creating
        /// the container depends on the trunk already being usable.
        /// </summary>
        protected virtual ProgrammableSettingsContainer CreateProgrammableSettingsContainer()
        {
            return new ProgrammableSettingsContainer(
                GetInterfaceX(LoggerInterfaces.APP_LOGGER.ToString()) as IAppLogger);
        }

        protected virtual IManageProgrammableSettings CreateProgrammableSettingsManager()
        {
            return new ProgrammableSettingsManager(_resultFactory);
        }

        /// <summary>
        /// Handed to ResultProcessorCollection as a delegate, so an override here changes the
        /// processors the collection builds for each partition.
        /// </summary>
        protected virtual IResultProcessor CreateResultProcessor(string partitionId, IPartition partition)
        {
            return new ResultProcessor(this, this.CalculationLocker, partition);
        }

        protected virtual ISourceStartStopMonitor CreateSourceStartStopMonitor()
        {
            return new SourceStartStopMonitor(this);
        }

        protected virtual IManageTTL CreateTtlManager()
        {
            return new TTLManager();
        }

        /// <summary>
        /// A null from the factory is logged and returned, so GetInterfaceX returns null without
        /// caching anything. A built calculation gets this engine and its partition id, and is
        /// registered with the listener router before the caller caches it.
        /// </summary>
        private ICalculation BuildCalculation(string calculationName, string partitionId)
        {
            var calculation = CreateCalculation(calculationName);
            if (calculation == null)
            {
                ResultTrace.Source.Error(
                    () =>
                    $"The result factory could not create an instance of the {calculationName} calculation for partition with id {partitionId}");
                return null;
            }

            calculation.SetPartitionName(this, partitionId);
            calculation.AddCallback(_calculationListenerRouter);
            return calculation;
        }

        /// <summary>
        /// Joins name and partition with a dot and uses FULL_FRAME for a null or empty partition.
        /// Centroid with null gives Centroid.FULL_FRAME, and Centroid with 2 gives Centroid.2.
        /// </summary>
        protected string GetCalculationKey(string calculationName, string partition)
        {
            return $"{calculationName}.{(string.IsNullOrEmpty(partition) ? MasterFrameName.FULL_FRAME.ToString() : partition)}";
        }

        protected string GetPartitionId(IPartition partition)
        {
            return this.PartitionManager.IDOf(partition);
        }

        /// <summary>
        /// Returns the resolved partition as (name, id), or (input, null) when lookup finds
        /// nothing. Only createIfMissing true can add a partition. Callers that key items by Item2
        /// treat null as a missing partition and return null.
        /// </summary>
        protected (string, string) GetPartitionInfo(string partitionNameOrId, bool createIfMissing = false)
        {
            var partition = createIfMissing
                                ? this.PartitionManager.GetOrCreatePartition(partitionNameOrId)
                                : this.PartitionManager.GetPartition(partitionNameOrId);

            if (partition == null)
            {
                return (partitionNameOrId, null);
            }

            var id = this.GetPartitionId(partition);
            var name = this.GetPartitionName(partition);
            // Logs only when the caller passed something other than the id, such as a partition
            // name that was resolved to a different id.
            ResultTrace.Source.InformationIf(
                partitionNameOrId != id,
                () => $"Actual partition id is {id}");
            return (name, id);
        }

        protected string GetPartitionName(IPartition partition)
        {
            return this.PartitionManager.NameOf(partition);
        }

        protected virtual IResult GetResultFromCalculation(ICalculation calculation, string resultName)
        {
            // A null calculation and a missing result name both yield null.
            if (calculation == null)
            {
                return null;
            }

            if (calculation.Results.TryGetValue(resultName, out IResult result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Cleanup runs only when the count drops; growth just updates _partitionCount. Each result
        /// processor whose key is no longer among the manager's partition ids marks that partition
        /// as removed.
        /// </summary>
        protected virtual void NumPartitionsChanged(object sender)
        {
            var sendAsPM = sender as IPartitionManager;

            if (sendAsPM == null)
            {
                throw new InvalidOperationException("Expecting a Partition Manager here");
            }

            // If the number of partitions is decreasing, we need to take some steps to clean up things
            if (sendAsPM.NumPartitions < _partitionCount)
            {
                List<string> removedIDs = new List<string>();

                // The first pass disposes per-partition items and processors but only collects
                // ids, so the processor collection is not changed while it is being enumerated.
                foreach (var processor in ResultProcessors)
                {
                    var partitionId = processor.Key;

                    if (!sendAsPM.PartitionIDs.Contains(partitionId))
                    {
                        var resultProcessor = processor.Value;

                        // Clean up partition keyed items for the removed partition
                        CleanupPartitionKeyedItem(ref _autoApertures, partitionId, CleanupRemovedAutoAperture);
                        // Each call removes the partition's entry atomically, runs the matching
                        // cleanup hook and disposes the item. Entries keyed by anything other than
                        // the partition id stay in place.
                        CleanupPartitionKeyedItem(ref _manualApertures, partitionId, CleanupRemovedManualAperture);
                        CleanupPartitionKeyedItem(ref _beamWidthMarkers, partitionId, CleanupRemovedBeamWidthMarker);
                        CleanupPartitionKeyedItem(
                            ref _masterStatistics,
                            partitionId,
                            CleanupRemovedMasterStatistic);
                        CleanupPartitionKeyedItem(
                            ref _offAxisIndicators,
                            partitionId,
                            CleanupRemovedOffAxisIndicator);
                        CleanupPartitionKeyedItem(ref _cursors, partitionId, CleanupRemovedCursor);
                        // The processor is disposed here, but it is removed from the collection
                        // only in the second pass.
                        resultProcessor.TryDispose();

                        removedIDs.Add(partitionId);
                    }
                }

                // Another pass after the result processors are disconnected
                // so that any of the PartitionIDNotFoundExceptions that
                // can be created when calculation results are leftover.
                _calculationLocker.Value.LockCalculation(() =>
                    {
                        // Inside the calculation lock, each matching calculation is removed from
                        // the cache before DestroyCalculation saves its state and disposes it. The
                        // processor entry for the partition is removed last.
                        foreach (var partitionId in removedIDs)
                        {
                            var calculationKeys = FindCalculations(partitionId);
                            foreach (var calculationKey in calculationKeys)
                            {
                                if (_calculations.TryGetValue(calculationKey, out ICalculation calculation))
                                {
                                    _calculations = _calculations.Remove(calculationKey);
                                    DestroyCalculation(calculation, calculation.Name, calculation.PartitionName);
                                }
                            }

                            ResultProcessors.RemoveProcessor(partitionId);
                        }
                    }
                );
            }


            // Recorded after any cleanup, so the next notification compares against this count.
            _partitionCount = sendAsPM.NumPartitions;
        }

        /// <summary>
        /// Holds the calculation lock while it resolves the partition, so a lookup and any re-key
        /// are atomic with respect to creation and removal. Example: a Centroid calculation cached
        /// as Centroid.Left, where partition Left now resolves to id 2, is moved to Centroid.2 and
        /// returned.
        /// </summary>
        protected bool TryFindExistingCalculation(
            string calculationName,
            string requestedPartition,
            out ICalculation calculation)
        {
            ICalculation localCalcuation = null;
            bool foundCalculation = false;

            _calculationLocker.Value.LockCalculation(() =>
                {
                    // Look for calculations being re-keyed for a new partition.  The reasoning is that if
                    // the rename on a partition happens, then the persisted calculations will be using the
                    // old key in their state, but they should still be usable in the new context.  If they
                    // get renamed in place it is a new issue for every persistence save operation.

                    // Code calling this should pass in the pre-processed requestedPartition that has been
                    // extracted from the GetInterface key.  That result is what this function creates and
                    // caches the calculation under.
                    (var originalPartition, var currPartition) = GetPartitionInfo(requestedPartition, true);
                    // The id key is tried first. The name key is only a fallback for calculations
                    // cached before their partition resolved to an id.
                    var currKey = GetCalculationKey(calculationName, currPartition);
                    if ((_calculations.TryGetValue(currKey, out localCalcuation)) && (localCalcuation != null))
                    {
                        foundCalculation = true;
                    }
                    else
                    {
                        var origKey = GetCalculationKey(calculationName, originalPartition);
                        if ((_calculations.TryGetValue(origKey, out localCalcuation)) && (localCalcuation != null))
                        {
                            _calculations = _calculations.Remove(origKey);
                            _calculations = _calculations.Add(currKey, localCalcuation);
                            foundCalculation = true;
                        }
                        else
                        {
                            localCalcuation = null;
                            foundCalculation = false;
                        }
                    }
                }
            );

            // The results are copied out after the lock call returns, because C# does not allow
            // out parameters to be used inside a lambda.
            calculation = localCalcuation;
            return foundCalculation;
        }

        #region create and destroy internals

        /// <summary>
        /// Removes an item atomically so only one caller receives it, then runs the derived hook
        /// and disposes the item. A key that is absent does nothing.
        /// </summary>
        private void CleanupPartitionKeyedItem<T>(
            ref ImmutableDictionary<string, T> items,
            string itemKey,
            Action<T> cleanup)
        {
            if (ImmutableInterlocked.TryRemove(ref items, itemKey, out T itemToCleanup))
            {
                cleanup(itemToCleanup);
                itemToCleanup?.TryDispose();
            }
        }

        private IAutoAperture CreateAutoApertureInternal(string partitionId)
        {
            ResultTrace.Source.Information(
                () => $"Creating a new auto aperture for partition with id {partitionId}");
            return this.CreateAutoAperture(partitionId);
        }

        private BeamWidthAperture CreateBeamWidthApertureInternal(string partitionId)
        {
            ResultTrace.Source.Information(
                () => $"Creating a new beam width aperture for partition with id {partitionId}");
            return this.CreateBeamWidthAperture(partitionId);
        }

        /// <summary>
        /// The partition is fetched through PARTITION, which creates it if missing. It is assigned
        /// after construction because CreateCursor builds the cursor without a partition.
        /// </summary>
        private ICursor CreateCursorInternal(string partitionId)
        {
            var cursor = this.CreateCursor(partitionId);
            cursor.Partition = this.GetInterface<IPartition>(
                $"{ResultEngineInterfaces.PARTITION}.{partitionId}");

            return cursor;
        }

        private IManualAperture CreateManualApertureInternal(string partitionId)
        {
            ResultTrace.Source.Information(
                () => $"Creating a new manual aperture for partition with id {partitionId}");
            return this.CreateManualAperture(partitionId);
        }

        private IIndicateOnAxis CreateOnAxisIndicatorInternal(string partitionId)
        {
            ResultTrace.Source.Information(
                () => $"Creating a new on/off axis indicator for partition with id {partitionId}");
            return this.CreateOnAxisIndicator(partitionId);
        }

        private PartitionDelta CreatePartitionDeltaInternal(string partitionId)
        {
            ResultTrace.Source.Information(
                () => $"Creating a new partition delta for partition with id {partitionId}");
            return this.CreatePartitionDelta(partitionId);
        }

        /// <summary>
        /// Gets the settings container and settings manager through GetInterfaceX first, then
        /// passes CreateResultProcessor as the factory, so an override of that method is what the
        /// collection uses.
        /// </summary>
        private ResultProcessorCollection CreateResultProcessorCollection()
        {
            var settings = this.GetInterface<IProgrammableSettingsContainer>(
                ResultEngineInterfaces.RESULT_SETTINGS_CONTAINER.ToString());

            var manager = this.GetInterface<IManageProgrammableSettings>(
                ResultEngineInterfaces.RESULT_SETTINGS.ToString());

            var collection = new ResultProcessorCollection(settings, manager, this.CreateResultProcessor);

            return collection;
        }

        /// <summary>
        /// Steps in order: notify the off-axis indicator, detach the calculation from its
        /// partition's processor so it gets no more data, save its state into the shared table, run
        /// the derived hook, then dispose it. The state saved here is what PrepareCalculation
        /// restores if the same key is requested again.
        /// </summary>
        private void DestroyCalculation(ICalculation calculation, string calculationName, string partitionName)
        {
            if (ContainsOffAxisResults(calculation))
            {
                ResultTrace.Source.Information(
                    () =>
                    $"The {calculationName} calculation contains off axis results; will notify the on/off axis indicator");
                // The indicator lookup does not create a partition; a null result skips the
                // notification.
                this.GetInterface<IIndicateOnAxis>(
                        $"{ResultEngineInterfaces.OFF_AXIS_INDICATOR}.{partitionName}")
                   ?.OffAxisResultRemoved();
            }

            if (ResultProcessors.TryGetProcessor(partitionName, out IResultProcessor processor))
            {
                processor.RemoveCallback(calculation);
            }

            var calculationKey = GetCalculationKey(calculationName, partitionName);
            lock (_calculationStateLock)
            {
                // Adds a new entry or overwrites an existing one. The entry can hold null when the
                // calculation is not IPersistent.
                if (!_calculationState.ContainsKey(calculationKey))
                {
                    _calculationState.Add(calculationKey, (calculation as IPersistent)?.GetState());
                }
                else
                {
                    _calculationState[calculationKey] = (calculation as IPersistent)?.GetState();
                }
            }

            // Allow any cleanup calls from derived engines to happen
            CleanupRemovedCalculation(calculation);
            calculation.TryDispose();
        }

        // For handles the case where a partition id matches a calculation key on the left side,
        // but the partition id also appears somewhere embedded in the key as a search of the 
        // calculation Dependent results.
        private List<string> FindCalculations(string id)
        {
            List<string> result = new List<string>();
            foreach (var kvp in _calculations)
            {
                var key = kvp.Key;
                var parts = key.Split(new char[] { '.' });

                // Example: key Centroid.2 splits into Centroid and 2, which matches id 2 directly.
                // A key Delta.5 whose dependent results include Power.2 matches through the
                // substring search instead.
                if (parts[1].Equals(id))
                {
                    result.Add(key);
                }
                else
                {
                    bool found = kvp.Value.DependentResults.Keys.Any(k => k.Contains($".{id}"));
                    if (found)
                    {
                        result.Add(key);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Called only by the caller that created the calculation, outside the calculation lock.
        /// Saved state is looked up first under the id key and then under the name key, so state
        /// saved under either key is applied. Registering with the partition's result processor
        /// comes last, so the state is in place before the processor starts calling back.
        /// </summary>
        private void PrepareCalculation(ICalculation calculation, string partitionId, string partitionName)
        {
            ResultTrace.Source.Information(
                () => ResultTrace.GetCalculationTrace("Created new calculation", calculation, true));

            // If this calculation is one that needs to let the off axis indicator know about being created, do it
            if (ContainsOffAxisResults(calculation))
            {
                ResultTrace.Source.Information(
                    () =>
                    $"The {calculation.Name} calculation contains off axis results; will notify the on/off axis indicator");
                // The indicator lookup uses the partition id and does not create a partition; a
                // null result skips the notice.
                this.GetInterface<IIndicateOnAxis>(
                        $"{ResultEngineInterfaces.OFF_AXIS_INDICATOR}.{partitionId}")
                   ?.OffAxisResultCreated();
            }

            // Restore any state that may have been previously persisted
            var calculationKey = GetCalculationKey(calculation.Name, partitionId);
            if (this.TryGetCalculationState(calculationKey, out IPersistentStateDictionary calculationState) ||
                this.TryGetCalculationState(
                    GetCalculationKey(calculation.Name, partitionName),
                    out calculationState))
            {
                ResultTrace.Source.Information(
                    () =>
                    $"Restoring state to the {calculation.Name} calculation for partition with id {partitionId}");
                (calculation as IPersistent)?.SetState(calculationState);
            }

            // Ask the result processor to tell the listen when it gets new data
            this.GetInterface<IResultProcessor>(
                    $"{ResultEngineInterfaces.RESULT_PROCESSOR}.{partitionId}")
               .AddCallback(calculation);
        }

        /// <summary>
        /// The key is computed before locking. Inside the lock, the calculation is destroyed only
        /// if none of its results has callbacks left, which also covers a listener added between
        /// the event and the lock.
        /// </summary>
        private void RemoveCalculationIfOffline(ICalculation calculation)
        {
            var key = GetCalculationKey(calculation.Name, calculation.PartitionName);

            _calculationLocker.Value.LockCalculation(() =>
                {
                    if (calculation.Results.Any(r => r.Value.CallbackCount > 0) == false)
                    {
                        ResultTrace.Source.Information(
                            () => ResultTrace.GetCalculationTrace("Destroying calculation", calculation, false));
                        DestroyCalculation(calculation, calculation.Name, calculation.PartitionName);
                        // Removed from the cache after DestroyCalculation has saved its state into
                        // the shared table.
                        _calculations = _calculations.Remove(key);
                    }
                    else
                    {
                        ResultTrace.Source.Information(
                            () => ResultTrace.GetCalculationTrace("Listeners still attached to calculation", calculation, false));
                    }
                }
            );
        }

        /// <summary>
        /// Reads under the state lock so a concurrent SetState that swaps the table is never seen
        /// halfway through the change.
        /// </summary>
        private bool TryGetCalculationState<T>(string key, out T value)
        {
            lock (_calculationStateLock)
            {
                return _calculationState.TryGetValue(key, out value);
            }
        }
        #endregion // internal create and destroy methods

        #region Dispose support

        // Virtual to allow ResultEngineTNT to have specific circumstances
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Calls the virtual Dispose(true) and suppresses finalization. The base Dispose(bool) does
        /// nothing, so releasing owned managers is left to derived engines.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion // Disposable support
    }
}
