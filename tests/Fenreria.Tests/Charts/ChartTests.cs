using System;
using System.Linq;
using EvsaLix.Configuration;
using EvsaLix.Results.Translation;
using Fenreria.Charts;
using Fenreria.Interfaces.Charts;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.PositionalStability;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Result.Translator;
using Fenreria.Tests.ResultEngine;
using Fenreria.Tests.Shared;
using Xunit;

namespace Fenreria.Tests.Charts
{
    public class ChartTests
    {
        /// <summary>
        /// A strip chart of two results, made by the chart engine as the charts manager (083) asks
        /// it: its saved state holds each series under the result it plots, where the manager
        /// looks for them, and a chart restored from it plots the same results in their order.
        /// </summary>
        [Fact]
        public void A_charts_series_are_saved_under_their_results_and_restored_in_order()
        {
            var engine = new ChartEngineCLT(new MainProgramTrunk());
            var chart = engine.CreateChart("RESULT.CentroidX", "Centroid X");
            chart.AddSeries("RESULT.CentroidX");
            chart.AddSeries("RESULT.CentroidY");

            var state = chart.GetState();

            var series = (IPersistentStateDictionary)state[ChartStateNames.SERIES_LIST.ToString()];
            Assert.Equal("RESULT.CentroidY", ((IPersistentStateDictionary)series["RESULT.CentroidY"])[ChartSeriesStateNames.RESULT_INTERFACE.ToString()]);
            var restored = engine.CreateChart("RESULT.CentroidX", "Centroid X");
            restored.SetState(state);
            Assert.Equal(new[] { "RESULT.CentroidX", "RESULT.CentroidY" }, restored.SeriesList.Select(s => s.ResultInterface));
        }

        /// <summary>
        /// The chart engine's settings as the charts manager (083) saves them with the program's,
        /// before any histogram was opened: an engine restored from them has the charts master's
        /// sample size.
        /// </summary>
        [Fact]
        public void The_chart_engines_settings_are_saved_and_restored_before_any_histogram_is_opened()
        {
            var program = new MainProgramTrunk();
            var engine = new ChartEngineCLT(program);
            engine.AddInterfaceX(nameof(DataSourceInterfaces.DATA_SOURCE_TRUNK), program.DataSourceTrunk);
            ((IChartsMaster)engine.GetInterfaceX(ChartsInterfaces.CHARTS_MASTER.ToString())).SampleSize = 50;

            var state = engine.GetState();

            var restored = new ChartEngineCLT(program);
            restored.AddInterfaceX(nameof(DataSourceInterfaces.DATA_SOURCE_TRUNK), program.DataSourceTrunk);
            restored.SetState(state);
            Assert.Equal(50, ((IChartsMaster)restored.GetInterfaceX(ChartsInterfaces.CHARTS_MASTER.ToString())).SampleSize);
        }

        /// <summary>
        /// The positional stability chart's results, which it takes from the translator: the spread
        /// of the centroids of a spot that moves 2 pixels of 5 µm right and 1 down a frame, its D4σ
        /// width along the motion in the unit the user chose for widths, and the motion's
        /// orientation in degrees.
        /// </summary>
        [Fact]
        public void The_positional_stabilitys_results_are_the_translated_results_in_the_users_units()
        {
            var program = new MainProgramTrunk();
            // The chart engine as the charts manager (083) makes it.
            var engine = new ChartEngineCLT(program);
            engine.AddInterfaceX(nameof(DataSourceInterfaces.DATA_SOURCE_TRUNK), program.DataSourceTrunk);
            engine.AddInterfaceX(nameof(ResultEngineInterfaces.RESULT_ENGINE), program.Engine);
            engine.AddInterfaceX(nameof(ResultEngineInterfaces.RESULT_TRANSLATOR), program.Translator);
            var stability = (IPositionalStability)engine.GetInterfaceX(ChartsInterfaces.POSITIONAL_STABILITY.ToString());
            stability.Enabled = true;

            // The calculation takes the chart's sample size with the first frame, and samples the
            // five after it.
            for (var i = 0; i < 6; i++)
            {
                program.FrameComputers.Compute(ResultsLibrariesTests.Build(64, 64, ResultsLibrariesTests.Spot(20 + 2 * i, 20 + i, 3), pixelScale: 5));
            }

            var pixels = (double)stability.Results["PositionalStabilityD4SigmaX"];
            ((TranslatorState)program.Translator.GetInterfaceX(ResultTranslatorInterfaces.STATE.ToString())).BeamWidthUnits = LengthUnits.Millimeters;
            var results = stability.Results;
            Assert.Equal(5, results["PositionalStabilitySampleCount"]);
            // The samples lie √5 pixels apart along the motion: their sample variance is 12.5.
            Assert.Equal(4 * Math.Sqrt(12.5), pixels, 6);
            Assert.Equal(pixels * 5 / 1000, (double)results["PositionalStabilityD4SigmaX"], 9);
            Assert.Equal("mm", results["BEAM_WIDTH_UNITS"]);
            Assert.Equal(Math.Atan(0.5) * 180 / Math.PI, Math.Abs((double)results["PositionalStabilityOrientation"]), 6);
        }
    }
}
