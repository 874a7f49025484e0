using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using EvsaLix.Application;
using EvsaLix.Results;
using EvsaLix.Results.Translation;
using Fenreria.DataSource;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Frame;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Result.Factory;
using Fenreria.Result.Translator;
using Fenreria.Tests.ResultEngine;
using Fenreria.Tests.Shared;
using Fenreria.TreePattern;
using Fenreria.UI.Client.BeamDisplay;
using Fenreria.UI.Client.Results;
using RingCoreProfiler.Computation.UI.ViewModels;
using RingCoreProfiler.DataSource.UI;
using RingCoreProfiler.Interfaces.ResultEngine;
using RingCoreProfiler.ResultEngine;
using RingCoreProfiler.Shared;
using Xunit;

namespace Fenreria.Tests.RingCore
{
    /// <summary>
    /// The results as the second program's screens reach them: the results provider over a main trunk's ring-core
    /// engine and translator, with the program's result filter (the results and polar views, 049), 018's beam display
    /// adapter over that provider (the 2D beam display's cursor), and the power/energy screen (050) over the engine's
    /// energy monitor and the translator's state.
    /// </summary>
    public class RingCoreResultsTests
    {
        private readonly ResultEngineTests.FrameComputers _frameComputers = new ResultEngineTests.FrameComputers();
        private readonly RingCoreResultEngine _engine;
        private readonly RingCoreResultTranslatorCLT _translator;
        private readonly ResultsProvider _provider;

        public RingCoreResultsTests()
        {
            var dataSourceTrunk = new CoreLogicTrunk();
            dataSourceTrunk.AddInterfaceX(DataSourceInterfaces.SOURCE_SELECT_CONNECT.ToString(), new SourceSelection());
            dataSourceTrunk.AddInterfaceX(DataSourceInterfaces.FRAME_COMPUTER_MANAGER.ToString(), _frameComputers);
            dataSourceTrunk.AddInterfaceX(DataSourceInterfaces.PROCESSOR.ToString(), new ResultEngineTests.Processor());
            dataSourceTrunk.AddInterfaceX(DataSourceInterfaces.START_STOP_SOURCE.ToString(), new ResultsLibrariesTests.RunningSource());
            dataSourceTrunk.AddInterfaceX(DataSourceInterfaces.FRAMEBUFFER.ToString(), new FrameBuffer(null, null));
            _engine = new RingCoreResultEngine(dataSourceTrunk, new ResultFactory(EvsaLixApplication.FindApplicationInfo()));
            _translator = new RingCoreResultTranslatorCLT(_engine);
            var trunk = new CoreLogicTrunk();
            trunk.AddInterfaceX("RESULT_ENGINE", _engine);
            trunk.AddInterfaceX("RESULT_TRANSLATOR", _translator);
            _provider = new ResultsProvider(trunk, new ResultFilter());
        }

        /// <summary>
        /// An 8 bit camera's frame, its counts shifted up to the engine's 32 bits: a ring of radius 25 about (48, 48)
        /// and a core of 255 counts at its centre, as the engine's own test makes it.
        /// </summary>
        private static Fenreria.Shared.Frame RingAndCore(double pixelScale = 0)
        {
            Func<int, int, double> ring = (x, y) => 255 * Math.Exp(-Math.Pow(Math.Sqrt((x - 48) * (x - 48) + (y - 48) * (y - 48)) - 25, 2) / 4.5);
            var core = ResultsLibrariesTests.Spot(48, 48, 2, 255);
            return ResultsLibrariesTests.Build(96, 96, (x, y) => (int)Math.Round(ring(x, y) + core(x, y)) << 23, pixelScale: pixelScale, encoding: Fenreria.Interfaces.DataEncoding.L8);
        }

        [Fact]
        public void TheResultsViewOffersTheRingResultsFirst_AndARowsListenerShowsTheRingsDiameterAfterAFrame()
        {
            var offered = _provider.GetAllResultInfo().Select(r => r.Identifier.Name).ToList();
            Assert.Equal(RingCoreResultNames.RING_FITTED_CENTER_X, offered.First());
            Assert.Contains(RingCoreResultNames.RING_DIAMETER, offered);

            var calculated = 0;
            using (_provider.ResultsCalculated.Subscribe(_ => calculated++))
            using (var diameter = _provider.GetTranslatedListener(new ResultValueIdentifier(RingCoreResultNames.RING_DIAMETER), true))
            using (var ringTotal = _provider.GetTranslatedListener(new ResultValueIdentifier(RingCoreResultNames.RING_TOTAL_PE), true))
            using (var coreTotal = _provider.GetTranslatedListener(new ResultValueIdentifier(RingCoreResultNames.CORE_TOTAL_POWER), true))
            {
                // As the results view enables its rows: the ring's and core's totals move the ring and core apertures.
                diameter.Enable();
                ringTotal.Enable();
                coreTotal.Enable();
                _frameComputers.Compute(RingAndCore());

                Assert.Equal(1, calculated);
                Assert.Equal(50, diameter.Value.Value, 1);
                Assert.Equal(diameter.Value.Value.ToString(((TranslatedResultListener)diameter).Result.Format), diameter.GetFormattedValue());
            }
        }

        /// <summary>
        /// The ring's power tolerance and two-root-two-sigma are relative to the ring's total power (056): plain numbers,
        /// which the user's length unit leaves as they are, where the ring's diameter follows the pixel pitch.
        /// </summary>
        [Fact]
        public void TheRingsPowerTolerance_IsAPlainNumber_WhichTheLengthUnitLeavesAsItIs()
        {
            using (var diameter = _provider.GetTranslatedListener(new ResultValueIdentifier(RingCoreResultNames.RING_DIAMETER), true))
            using (var tolerance = _provider.GetTranslatedListener(new ResultValueIdentifier(RingCoreResultNames.RING_POWER_TOLERANCE), true))
            using (var twoRootTwoSigma = _provider.GetTranslatedListener(new ResultValueIdentifier(RingCoreResultNames.RING_POWER_2R2_SIGMA), true))
            {
                diameter.Enable();
                tolerance.Enable();
                twoRootTwoSigma.Enable();
                _frameComputers.Compute(RingAndCore(pixelScale: 5));
                var inPixels = (Diameter: diameter.Value.Value, Tolerance: tolerance.Value.Value, Sigma: twoRootTwoSigma.Value.Value);

                ((TranslatorState)_translator.GetInterfaceX(ResultTranslatorInterfaces.STATE.ToString())).BeamWidthUnits = LengthUnits.Millimeters;

                Assert.Equal(inPixels.Diameter * 5 / 1000, diameter.Value.Value, 9);
                Assert.Equal(inPixels.Tolerance, tolerance.Value.Value);
                Assert.Equal(inPixels.Sigma, twoRootTwoSigma.Value.Value);
            }
        }

        /// <summary>
        /// A heat diffusion simulation that the settings already enable when the ring's power curve is first asked for (as
        /// a saved setup restores them) smooths that curve from the first frame: at the highest diffusivity only the
        /// ring's mean power is left, so the tolerance is 0.
        /// </summary>
        [Fact]
        public void AHeatSimulationEnabledBeforeTheFirstFrame_SmoothsTheRingsPowerCurve()
        {
            var settings = (ICalculationSettingsContainer)_engine.GetInterfaceX(nameof(ResultEngineInterfaces.RESULT_SETTINGS_CONTAINER));
            settings.ChangeSettingValue(RCProgrammableSettings.ThermalDiffusivity, 200.0);
            settings.ChangeSettingValue(RCProgrammableSettings.HeatDiffusionSimEnabled, true);
            using (var tolerance = _provider.GetTranslatedListener(new ResultValueIdentifier(RingCoreResultNames.RING_POWER_TOLERANCE), true))
            {
                tolerance.Enable();
                _frameComputers.Compute(RingAndCore(pixelScale: 5));

                Assert.Equal(0, tolerance.Value.Value, 9);
            }
        }

        /// <summary>
        /// 018's beam display adapter, as the 2D beam display reads the intensity under its cursor: the pixel's value
        /// and, through the translator's intensity translator, its counts.
        /// </summary>
        [Fact]
        public async Task TheCursorsIntensity_IsThePixelsValueInCounts()
        {
            var cursor = (ICursor)_engine.GetInterfaceX(ResultEngineInterfaces.CURSOR.ToString());
            var adapter = new FrameComputerBeamDisplayAdapter(_frameComputers, cursor, _provider);
            await adapter.Subscribe();
            _frameComputers.Compute(RingAndCore());

            var intensity = adapter.GetIntensityAtPosition(new Point(48, 48));
            await adapter.DisposeAsync();

            Assert.Equal(255 << 23, intensity.Value);
            Assert.Equal(255, intensity.TranslatedValue);
            Assert.Equal("cnts", intensity.ValueUnits);
        }

        /// <summary>
        /// The power/energy screen (050): a calibration the user applies makes the monitor's source the calibration,
        /// whose base alone the unit list then offers; Clear Calibration hands the monitor back to its sensor, and
        /// the unit list, which then offers every unit again, selects one.
        /// </summary>
        [Fact]
        public async Task ClearCalibration_HandsTheMonitorBackToItsSensor_AndTheUnitListOffersEveryUnitAgain()
        {
            var monitor = (IEnergyMonitor)_engine.GetInterfaceX(ResultEngineInterfaces.ENERGY_MONITOR.ToString());
            using (var viewModel = new PowerEnergyViewModel(monitor, (ITranslatorState)_translator.GetInterfaceX(ResultTranslatorInterfaces.STATE.ToString())))
            {
                var every = viewModel.UnitTypes.Count;
                // A calibration needs a frame's total.
                _frameComputers.Compute(RingAndCore());
                viewModel.SelectedUnit = viewModel.UnitTypes.First(u => u.Option.UnitBase == EnergyUnitBase.Energy);
                viewModel.PowerEnergyCalibration = 2;

                await viewModel.ApplyCalibrationCommand.Execute();
                Assert.Equal(EnergySource.INTERPOLATED, monitor.Source);
                Assert.True(viewModel.CalibrationApplied);
                Assert.All(viewModel.UnitTypes, u => Assert.Equal(EnergyUnitBase.Energy, u.Option.UnitBase));

                // With no unit selected (a shared prefix that no unit of the list has), applying does nothing.
                viewModel.SelectedUnit = null;
                viewModel.PowerEnergyCalibration = 3;
                await viewModel.ApplyCalibrationCommand.Execute();
                Assert.Equal(2, monitor.Setting);

                await viewModel.ClearCalibrationCommand.Execute();
                Assert.Equal(EnergySource.NONE, monitor.Source);
                Assert.False(viewModel.CalibrationApplied);
                Assert.Equal(every, viewModel.UnitTypes.Count);
                Assert.NotNull(viewModel.SelectedUnit);
            }
        }
    }
}
