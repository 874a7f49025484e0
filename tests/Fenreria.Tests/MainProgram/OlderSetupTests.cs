using EvsaLix.Configuration;
using EvsaLix.Results.Translation;
using Fenreria.Interfaces.Frame;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;
using Fenreria.Result.Translator;
using Fenreria.Tests.Shared;
using Xunit;

namespace Fenreria.Tests.MainProgram
{
    /// <summary>
    /// An older product's computations setup, as the main program's core (004) hands it to the
    /// ComputationsSetupLoader on the BG engine and translator that it made: the old settings
    /// land in the engine's and translator's own parts under their own names.
    /// </summary>
    public class OlderSetupTests
    {
        private readonly MainProgramTrunk _program = new MainProgramTrunk();

        private PersistentStateDictionary OlderSetup(params (string Key, PersistentStateDictionary Value)[] nodes)
        {
            // The three aperture nodes are always present; a test's nodes go on top of them.
            var setup = new PersistentStateDictionary
            {
                ["MANUAL_APERTURE"] = new PersistentStateDictionary(),
                ["AUTO_APERTURE"] = new PersistentStateDictionary(),
                ["BEAM_WIDTH_APERTURE"] = new PersistentStateDictionary(),
            };
            foreach (var node in nodes)
            {
                // A node given by the test replaces a default one with the same key.
                setup[node.Key] = node.Value;
            }

            // Loaded through the engine and translator that the program built, exactly as the core
            // hands them over.
            new ComputationsSetupLoader(_program.Engine, _program.Translator).SetState(setup);
            return setup;
        }

        private T Engine<T>(ResultEngineInterfaces name) => (T)_program.Engine.GetInterfaceX(name.ToString());

        [Fact]
        public void ItsStatisticsWindow_PassFailAndBeamWidthBasis_BecomeTheEnginesModesAndSettings()
        {
            OlderSetup(
                ("MASTER_STATISTIC", new PersistentStateDictionary { ["MODE"] = "CONTINUOUS", ["WINDOW_SIZE"] = "25", ["RESET_ON_START"] = "True" }),
                ("MASTER_PASS_FAIL", new PersistentStateDictionary { ["ActionOnPass"] = "False", ["Beep"] = "True" }),
                ("BEAM_WIDTH_BASIS", new PersistentStateDictionary { ["BASIS"] = "KNIFE_EDGE_ISO" }));

            var statistic = Engine<IMasterStatistic>(ResultEngineInterfaces.MASTER_STATISTIC);
            Assert.Equal(StatisticMode.RunningWindow, statistic.Mode);
            Assert.Equal(25, statistic.FrameCount);
            var passFail = Engine<IMasterPassFail>(ResultEngineInterfaces.MASTER_PASSFAIL);
            // ActionOnPass False means the action fires on a fail.
            Assert.Equal(PassFailActionTrigger.Fail, passFail.ActionTrigger);
            Assert.True(passFail.IsBeepEnabled);
            var basis = Engine<IManageProgrammableSettings>(ResultEngineInterfaces.RESULT_SETTINGS).GetSettings(ProgrammableCalculationNames.BEAM_WIDTH_BASIS.ToString());
            // The older name KNIFE_EDGE_ISO becomes KnifeEdge1684.
            Assert.Equal(BeamWidthBasisType.KnifeEdge1684, basis[BeamWidthBasisSettings.BEAM_WIDTH_TYPE.ToString()]);
        }

        [Fact]
        public void ItsUnitsOriginAndScale_GoToTheTranslator_AndItsCalibrationIsScaledByTheUnitsPrefix()
        {
            var settings = (TranslatorState)_program.Translator.GetInterfaceX(ResultTranslatorInterfaces.STATE.ToString());
            // The translator's state is put back afterwards, so the units and origin set here do
            // not carry into other tests.
            var before = settings.GetState();
            try
            {
                OlderSetup(
                    ("SPATIAL_SETTINGS", new PersistentStateDictionary { ["MODE"] = "CENTER", ["CUSTOM_ORIGIN_PERCENT"] = "0.2,0.3", ["SCALE_ENABLED"] = "True", ["X_SCALE"] = "2.5" }),
                    ("UNIT_TYPE", new PersistentStateDictionary { ["SPATIAL"] = "mm", ["POWER_ENERGY"] = "mJ" }),
                    ("CALIBRATION", new PersistentStateDictionary { ["LAST_NUMBER"] = 4.0, ["MULTIPLIER"] = 2.0 }));

                Assert.Equal(LengthUnits.Millimeters, settings.BeamWidthUnits);
                Assert.Equal(EnergyUnitQuantifier.Milli, settings.PowerEnergyQuantifier);
                var origin = (IOrigin)_program.Translator.GetInterfaceX(ResultTranslatorInterfaces.ORIGIN.ToString());
                Assert.Equal(OriginTypes.CENTER, origin.OriginType);
                Assert.Equal(new System.Windows.Point(0.5, 0.5), origin.OriginPercentageCenter);
                var scale = (IOpticalScale)_program.Translator.GetInterfaceX(ResultTranslatorInterfaces.OPTICAL_SCALE.ToString());
                Assert.True(scale.Enabled);
                Assert.Equal(2.5, scale.ScaleValue);
                var monitor = Engine<IEnergyMonitor>(ResultEngineInterfaces.ENERGY_MONITOR);
                // The calibration multiplier is scaled by the milli prefix: 2.0 × 0.001 = 0.002,
                // compared to 12 places.
                Assert.Equal(0.002, monitor.Multiplier, 12);
                Assert.Equal(EnergySource.INTERPOLATED, monitor.Source);
                Assert.Equal(EnergyMonitorType.Joules, monitor.EMType);
            }
            finally
            {
                settings.SetState(before);
            }
        }
    }
}
