using System;
using EvsaLix.Application;
using EvsaLix.Diagnostics;
using RingCoreProfiler.Interfaces.DataSource;
using Fenreria.DataSource;
using Fenreria.Interfaces;
using Fenreria.Interfaces.ConsoleService;
using Fenreria.Interfaces.DataSource;
using Fenreria.Remoting;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace RingCoreProfiler.DataSource
{
    /// <summary>
    /// The data source CLT modifies behavior for RingCore measurements, such as acquisition.
    /// 
    /// Currently, the DS module is required by RingCore Profiler when simulating an instrument
    /// because only the FrameFactory can create simulated images. The DS does not perform
    /// real acquisition. Also, the DataModule does not support datasource change because analysis
    /// is a snapshot action only (no live mode) that operates on a selected frame.
    /// </summary>
    public class RingCoreDataSourceCLT : DataSourceCoreLogicTrunk, IDisposable
    {
        // fields ---------------------------------------------------------

        private readonly AppLoggerFactoryWrapper _logger;

        /// <summary>
        /// All three are created lazily inside GetInterfaceX and stay null until their interface is
        /// first requested.
        /// </summary>
        private IRemotingChannel? _channel;
        private RingCoreSimulator? _ringCoreSimulator;
        private IBloomingCorrection? _bloomingCorrection;

        // ctors -----------------------------------------------------------
        public RingCoreDataSourceCLT(
           ISupportGetInterfaceX mainTrunk,
           AppLoggerFactoryWrapper logger)
           : base(mainTrunk)
        {
            // The message string is passed as the parameter-name argument of
            // ArgumentNullException, so it appears where the parameter name would.
            _logger = logger
                ?? throw new ArgumentNullException(
                    $"{nameof(RingCoreDataSourceCLT)} received a null {nameof(logger)}");

            // ::hack:: RingCore does not use the frame packet proceesors and this resolves issues with reading of the RingCore analysis earlier 
            // than expected triggering a false error about missing image (issue was timing sensitive, could not repro through debugging). 
            (GetInterfaceX(IF.CAPTURE) as IManageFrameComputers)!.FramePriority = false;
        }

        /// <summary>
        /// Only the finder, simulator and blooming correction are specialised here; every other key
        /// falls through to the base trunk.
        /// </summary>
        public override object GetInterfaceX(string interfaceX)
        {
            // Once an interface is in _interfaceDict the branches below are skipped, so the finder
            // and channel are built at most once.
            if (_interfaceDict.ContainsKey(interfaceX) == false)
            {
                if (interfaceX == IF.DATA_SOURCE_FINDER)
                {
                    // The finder is registered before the channel is built, so the nested
                    // GetInterfaceX call for the channel builder does not re-enter this branch.
                    AddInterfaceX(IF.DATA_SOURCE_FINDER,
                        new RingCoreDataSourceFinder(
                            new DataSourceFinderProxy(
                                ConsoleChannel.Default,
                                EvsaLixApplication.FindApplicationInfo()),
                            _logger.CreateLogger<FilteringDataSourceFinder>())
                    );

                    // The channel is kept only in a field and is not added to _interfaceDict.
                    _channel = (GetInterfaceX(IF.CHANNEL_BUILDER) as IChannelBuilder)!.BuildChannel("RingCoreAnalyzer");
                }
                else if (interfaceX == IF.RINGCORESIMULATOR)
                {
                    // The simulator is cached in a field rather than _interfaceDict, so each
                    // request returns this same instance and registers its data source callback
                    // only once.
                    return _ringCoreSimulator ?? (_ringCoreSimulator = new RingCoreSimulator(this));
                }
                else if (interfaceX == IF.BLOOMING_CORRECTION)
                {
                    // Cached like the simulator, so the 1064 default is applied once and later
                    // wavelength changes are not overwritten by a fresh instance.
                    return _bloomingCorrection ?? (_bloomingCorrection = new RingCoreBloomingCorrection());
                }
            }

            // For the simulator and blooming keys the code has already returned, so this line only
            // serves registered entries and base interfaces.
            return _interfaceDict.ContainsKey(interfaceX) ? _interfaceDict[interfaceX] : base.GetInterfaceX(interfaceX);
        }
    }
}
