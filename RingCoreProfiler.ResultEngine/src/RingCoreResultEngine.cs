/*
 * Result engine for the ring-core profiler. At construction it creates three named partitions, the
 * core and ring apertures and four calculation settings. GetInterfaceX then hands out these and
 * other ring-core services by name. Lookups of the form RESULT.<name> are first rewritten by the
 * partition info provider, so each result resolves in the partition that owns it. Processors for
 * the core and ring-core partitions are created once and reused, and cursors are cached per
 * partition. The constructor order matters, because the ring aperture's constructor already calls
 * back into GetInterfaceX for its settings.
 */
using RingCoreProfiler.Interfaces;
using RingCoreProfiler.Interfaces.ResultEngine;
using RingCoreProfiler.Shared;
using EvsaLix.Configuration;
using EvsaLix.Results;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Result.Translator;
using Fenreria.Shared.Routers;
using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Immutable;

namespace RingCoreProfiler.ResultEngine
{
    public class RingCoreResultEngine : Fenreria.ResultEngine.ResultEngineCLT
    {
        private CoreAperture _coreAperture;
        private RingAperture _ringAperture;
        private CoreResultProcessor _coreResultsProcessor;
        private RingCoreResultProcessor _ringCoreResultsProcessor;
        /// <summary>
        /// Created on the first request through GetInterfaceX and also registered with the base
        /// class through AddInterfaceX.
        /// </summary>
        private RingCoreApertureSettings _autoRingCoreApertureSettings;
        private CrossSection _crossSection;
        private RingCoreResultPartitionInfoProvider _ringCoreResultPartitionInfoProvider;

        /// <summary>
        /// Cursors keyed by partition. Each add replaces the whole dictionary, since it is
        /// immutable.
        /// </summary>
        private ImmutableDictionary<string, ICursor> _cursors = ImmutableDictionary.Create<string, ICursor>();

        public RingCoreResultEngine(ICoreLogicTrunk dsTrunk, IResultFactory resultFactory)
            : base(dsTrunk, resultFactory)
        {
            // Partitions are created before the apertures and processors that look them up; the
            // returned partitions are discarded.
            _ = PartitionManager.GetOrCreatePartition(PartitionNames.FULL_FRAME_NAME);
            _ = PartitionManager.GetOrCreatePartition(RingCoreResultPartitionInfoProvider.CORE_PARTITION_NAME);
            _ = PartitionManager.GetOrCreatePartition(RingCoreResultPartitionInfoProvider.RING_CORE_PARTITION_NAME);

            _coreAperture = new CoreAperture(this);
            // The ring aperture's constructor asks this engine for RING_CORE_APERTURE_SETTINGS,
            // and that request creates the settings object here.
            _ringAperture = new RingAperture(this);
            ConfigureSettings();
        }

        protected override IResultProcessor CreateResultProcessor(string partitionId, IPartition partition)
        {
            switch (partitionId)
            {
                case PartitionIds.CoreRegionOfInterest:
                    // Each processor is built on its first request and the same instance is
                    // returned afterwards, even if a later call passes a different partition.
                    return _coreResultsProcessor ?? (_coreResultsProcessor = new CoreResultProcessor(this, CalculationLocker, partition));
                case PartitionIds.RingCoreRegion:
                    return _ringCoreResultsProcessor ?? (_ringCoreResultsProcessor = new RingCoreResultProcessor(this, CalculationLocker, partition));
                default:
                    return base.CreateResultProcessor(partitionId, partition);
            }
        }

        public override object GetInterfaceX(string interfaceX)
        {
            // The key splits into up to three dot-separated tokens: type, partition and number.
            // The partition defaults to FULL_FRAME and the number to "0". For example,
            // CURSOR.RingCorePartition gives type CURSOR and partition RingCorePartition.
            var paramTokens = interfaceX.Split('.');
            var coreTypeString = paramTokens[0];
            var partitionString = paramTokens.Length > 1 ? paramTokens[1] : nameof(MasterFrameName.FULL_FRAME);
            var numberingString = paramTokens.Length > 2 ? paramTokens[2] : "0";

            if (coreTypeString == nameof(ResultEngineInterfaces.RESULT))
            {
                var resultPartitionInfoProvider = GetInterfaceX(nameof(RingCoreInterfaces.RESULT_PARTITION_INFO_PROVIDER))
                    as IRingCoreResultPartitionInfoProvider;

                // The rewritten key is what reaches the base lookup. coreTypeString was taken
                // earlier, so the checks below still use the original type token. For example,
                // RESULT.RingTotal becomes RESULT.RingTotal.<ring-core partition id>.
                interfaceX = resultPartitionInfoProvider.CoerceResultPartitionInfo(interfaceX);
            }

            if (coreTypeString == nameof(RingCoreInterfaces.RING_CORE_APERTURE_SETTINGS))
            {
                if (_autoRingCoreApertureSettings == null)
                {
                    if (_autoRingCoreApertureSettings == null)
                    {
                        _autoRingCoreApertureSettings = new RingCoreApertureSettings();
                    }
                    AddInterfaceX(nameof(RingCoreInterfaces.RING_CORE_APERTURE_SETTINGS), _autoRingCoreApertureSettings);
                }

                return _autoRingCoreApertureSettings;
            }

            if (coreTypeString == nameof(RingCoreInterfaces.CORE_APERTURE))
            {
                return _coreAperture;
            }
            if (coreTypeString == nameof(RingCoreInterfaces.RING_APERTURE))
            {
                return _ringAperture;
            }
            if (coreTypeString == nameof(RingCoreInterfaces.CROSS_SECTION))
            {
                if (_crossSection == null)
                {
                    _crossSection = new CrossSection(this);
                }

                return _crossSection;
            }
            // Cursor lookups never create a partition; an unknown partition returns null instead
            // of a cursor.
            if (coreTypeString == Fenreria.Interfaces.ResultEngine.ResultEngineInterfaces.CURSOR.ToString())
            {
                var resolvedPartition = GetPartitionInfo(partitionString, createIfMissing: false).Item2;
                if (resolvedPartition != null)
                    return CreateCursorInternal(resolvedPartition);

                return null;
            }
            if (coreTypeString == nameof(RingCoreInterfaces.RESULT_PARTITION_INFO_PROVIDER))
            {
                if (_ringCoreResultPartitionInfoProvider == null)
                {
                    _ringCoreResultPartitionInfoProvider = new RingCoreResultPartitionInfoProvider(this);
                }

                return _ringCoreResultPartitionInfoProvider;
            }

            return base.GetInterfaceX(interfaceX);
        }

        private void ConfigureSettings()
        {
            // Construction fails if the base engine has no programmable settings container to
            // register with.
            if (!(GetInterfaceX(nameof(ResultEngineInterfaces.RESULT_SETTINGS_CONTAINER)) is IProgrammableSettingsContainer settingsContainer))
            {
                throw new InvalidOperationException("RingCoreResultEngine is unable to find the ProgrammableSettingsContainer");
            }

            // Registers four settings: travel speed, thermal diffusivity and aperture gamma as
            // doubles, and the heat diffusion simulation as a boolean that starts false.
            settingsContainer.RegisterSetting(CalculationSetting.Create<double>(RCProgrammableSettings.TravelSpeed,
                new DoubleSettingValueDefinition(25.0, 0.1, 1000.0)));
            settingsContainer.RegisterSetting(CalculationSetting.Create<double>(RCProgrammableSettings.ThermalDiffusivity,
                new DoubleSettingValueDefinition(0.0, 0, 200)));
            settingsContainer.RegisterSetting(CalculationSetting.Create<bool>(RCProgrammableSettings.HeatDiffusionSimEnabled,
                new BooleanSettingValueDefinition(false)));
            settingsContainer.RegisterSetting(CalculationSetting.Create<double>(RCProgrammableSettings.ApertureGamma,
                new DoubleSettingValueDefinition(0.0, -2.0, 2.0)));
        }

        private ICursor CreateCursorInternal(string partition)
        {
            // Returns the cached cursor if there is one. Otherwise it creates a cursor, attaches
            // the PARTITION.<partition> interface to it and caches it, so repeated requests share
            // one cursor per partition.
            if (_cursors.ContainsKey(partition))
                return _cursors[partition];

            var cursor = CreateCursor(partition);

            cursor.Partition = this.GetInterface<IPartition>($"{ResultEngineInterfaces.PARTITION}.{partition}");
            _cursors = _cursors.Add(partition, cursor);

            return cursor;
        }
    }
}
