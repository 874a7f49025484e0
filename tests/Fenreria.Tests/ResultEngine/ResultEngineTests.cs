using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BG.ResultEngine;
using EvsaLix.Application;
using EvsaLix.Results.Translation;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Result.Factory;
using Fenreria.Result.Translator;
using Fenreria.ResultEngine;
using Fenreria.Shared;
using Fenreria.Shared.ResultEngine;
using Fenreria.Shared.Routers;
using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.Shared.Routers.ResultEngine;
using Fenreria.Tests.Logging;
using Fenreria.Tests.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using Xunit;

namespace Fenreria.Tests.ResultEngine
{
    /// <summary>
    /// The result engine as the main program sets it up: the BG engine on the data source trunk
    /// with the result factory, which loads the result libraries beside it, and the translator on
    /// the engine. The data source trunk holds what the engine's processors take from it: the
    /// source selection, the frame computers that are handed each frame, and the processor.
    /// </summary>
    public class ResultEngineTests
    {
        private readonly FrameComputers _frameComputers = new FrameComputers();
        private readonly BGResultEngineCLT _engine;
        private readonly ResultTranslatorCLT _translator;

        public ResultEngineTests()
        {
            var dataSourceTrunk = new CoreLogicTrunk();
            dataSourceTrunk.AddInterfaceX(DataSourceInterfaces.SOURCE_SELECT_CONNECT.ToString(), new SourceSelection());
            dataSourceTrunk.AddInterfaceX(DataSourceInterfaces.FRAME_COMPUTER_MANAGER.ToString(), _frameComputers);
            dataSourceTrunk.AddInterfaceX(DataSourceInterfaces.PROCESSOR.ToString(), new Processor());
            _engine = new BGResultEngineCLT(dataSourceTrunk, new ResultFactory(EvsaLixApplication.FindApplicationInfo()));
            _translator = new ResultTranslatorCLT(_engine);
        }

        private IResult Listen(string resultName)
        {
            var result = (IResult)_engine.GetInterfaceX($"{ResultEngineInterfaces.RESULT}.{resultName}");
            result.AddCallback(new ResultChangeRouter());
            return result;
        }

        /// <summary>
        /// A Gaussian beam of σ 4 by 3 pixels, centred on (30, 20) in a 64 by 48 frame.
        /// </summary>
        private static Frame Beam()
        {
            var frame = new Frame(64, 48) { HasData = true };
            for (var y = 0; y < 48; y++)
            for (var x = 0; x < 64; x++)
            {
                frame.Data[y * 64 + x] = (int)Math.Round(1000 * Math.Exp(-(x - 30) * (x - 30) / 32.0 - (y - 20) * (y - 20) / 18.0));
            }

            return frame;
        }

        [Fact]
        public void A_frame_of_a_known_beam_gives_its_centroid_peak_and_width()
        {
            var centroidX = Listen(ResultNames.CENTROID_X);
            var centroidY = Listen(ResultNames.CENTROID_Y);
            var peak = Listen(ResultNames.PEAK);
            var widthX = Listen(ResultNames.D4SIGMA_X);
            var widthY = Listen(ResultNames.D4SIGMA_Y);

            _frameComputers.Compute(Beam());

            Assert.Equal(30, centroidX.Value.Value, 6);
            Assert.Equal(20, centroidY.Value.Value, 6);
            Assert.Equal(1000, peak.Value);
            // D4σ is four σ; the counts are rounded to whole numbers, so it holds to 0.1 %.
            Assert.Equal(16, widthX.Value.Value, 1);
            Assert.Equal(12, widthY.Value.Value, 1);
        }

        [Fact]
        public void A_frame_without_data_clears_the_results_of_the_last_one()
        {
            var centroidX = Listen(ResultNames.CENTROID_X);
            _frameComputers.Compute(Beam());

            _frameComputers.Compute(new Frame(64, 48) { HasData = false });

            Assert.Null(centroidX.Value);
        }

        [Fact]
        public void A_distance_is_shown_in_the_unit_the_user_chose()
        {
            var distance = (ITranslateResults)_translator.GetInterfaceX($"{ResultTranslatorInterfaces.DISTANCE_TRANSLATOR}.zLocation");
            var state = (TranslatorState)_translator.GetInterfaceX(ResultTranslatorInterfaces.STATE.ToString());

            state.DistanceUnits = LengthUnits.Inches;

            Assert.Equal(2, distance.Translate(50.8), 6);
            Assert.Equal("in", distance.Units);
        }

        /// <summary>
        /// An area translator first asked for after the user chose microns gives square microns.
        /// </summary>
        [Fact]
        public void An_area_translator_made_after_the_user_chose_microns_is_in_square_microns()
        {
            var state = (TranslatorState)_translator.GetInterfaceX(ResultTranslatorInterfaces.STATE.ToString());
            state.BeamWidthUnits = LengthUnits.Microns;

            var area = (ITranslateResults)_translator.GetInterfaceX($"{ResultTranslatorInterfaces.FIXED_AREA_TRANSLATOR}.area");

            Assert.Equal("um2", area.Units);
            Assert.Equal(3, area.Translate(3), 9);
        }

        /// <summary>
        /// A library's result read from the translator as the results window (094) reads it: the D4σ
        /// width of a beam 16 pixels of 5 µm wide, in pixels until the user picks millimetres.
        /// </summary>
        [Fact]
        public void A_library_width_read_through_the_translator_is_in_the_unit_the_user_chose()
        {
            var program = new MainProgramTrunk();
            var width = (ITranslatedResult)program.Translator.GetInterfaceX(
                $"{ResultTranslatorInterfaces.RESULT}.{ResultNames.D4SIGMA_X}.{nameof(MasterFrameName.FULL_FRAME)}.{ResultNames.DISPLAYED}");
            width.AddCallback(new TranslatedResultChangeRouter());

            program.FrameComputers.Compute(ResultsLibrariesTests.Build(64, 48, ResultsLibrariesTests.Spot(32, 24, 4), pixelScale: 5));

            var pixels = width.Value.Value;
            Assert.Equal(16, pixels, 1);
            ((TranslatorState)program.Translator.GetInterfaceX(ResultTranslatorInterfaces.STATE.ToString())).BeamWidthUnits = LengthUnits.Millimeters;
            Assert.Equal("mm", width.Units);
            Assert.Equal(pixels * 5 / 1000, width.Value.Value, 9);
        }

        /// <summary>
        /// The results tab's statistics menu (094) sends the engine's master statistic the mode that
        /// each item's Tag numbers: each is one of the engine's modes, and Off, whose item the menu
        /// shows first, is the engine's own, under which no frame count bounds the statistics.
        /// </summary>
        [Fact]
        public void The_statistics_menu_sends_the_engines_modes_and_Off_bounds_the_statistics_by_no_frame_count()
        {
            var statistic = (IMasterStatistic)new MainProgramTrunk().Engine.GetInterfaceX(ResultEngineInterfaces.MASTER_STATISTIC.ToString());
            var menu = XDocument.Load(Path.Combine(ProgramRunner.RepositoryRoot, "Fenreria.Result.UI", "src", "Statistics.xaml"));
            var modes = menu.Descendants().Where(item => item.Attribute("Tag") != null)
                .ToDictionary(item => (string)item.Attribute("Header"), item => (StatisticMode)int.Parse((string)item.Attribute("Tag")));

            Assert.All(modes.Values, mode => Assert.True(Enum.IsDefined(typeof(StatisticMode), mode), mode.ToString()));
            Assert.Equal(statistic.Mode, modes["Off"]);
            statistic.Mode = modes["Fixed Frame Count"];
            Assert.Equal(statistic.FrameCount, statistic.Capacity);
            statistic.Mode = modes["Off"];
            Assert.Null(statistic.Capacity);
        }

        /// <summary>
        /// One result read from the translator by two listeners, as the results window and the
        /// results log (or the automation's SpatialResults and then its Result) read it: each is
        /// told of the value of the next frame.
        /// </summary>
        [Fact]
        public void A_result_read_through_the_translator_by_two_listeners_tells_both_of_its_value()
        {
            var program = new MainProgramTrunk();
            var centroid = (ITranslatedResult)program.Translator.GetInterfaceX(
                $"{ResultTranslatorInterfaces.RESULT}.{ResultNames.CENTROID_X}.{nameof(MasterFrameName.FULL_FRAME)}.{ResultNames.DISPLAYED}");
            var heard = new List<double?>[] { new List<double?>(), new List<double?>() };
            foreach (var values in heard)
            {
                var router = new TranslatedResultChangeRouter();
                router.ResultChange += values.Add;
                Assert.True(centroid.AddCallback(router));
            }

            program.FrameComputers.Compute(ResultsLibrariesTests.Build(64, 48, ResultsLibrariesTests.Spot(20, 24, 4)));

            Assert.All(heard, values => Assert.Equal(20, values[values.Count - 1].Value, 1));
        }

        /// <summary>
        /// A power/energy result read from the translator: the top hat's effective power, all of a
        /// square beam that the user says carries 2 W, in the prefix the user chose.
        /// </summary>
        [Fact]
        public void A_library_power_read_through_the_translator_is_in_the_calibrated_unit_the_user_chose()
        {
            var program = new MainProgramTrunk();
            var power = (ITranslatedResult)program.Translator.GetInterfaceX(
                $"{ResultTranslatorInterfaces.RESULT}.topHatEffective_PE_.{nameof(MasterFrameName.FULL_FRAME)}.{ResultNames.DISPLAYED}");
            power.AddCallback(new TranslatedResultChangeRouter());
            var beam = ResultsLibrariesTests.Build(40, 40, (x, y) => x >= 10 && x < 30 && y >= 10 && y < 30 ? 1000 : 0);
            program.FrameComputers.Compute(beam);

            ((IEnergyMonitor)program.Engine.GetInterfaceX(ResultEngineInterfaces.ENERGY_MONITOR.ToString())).SetUserSettings(2, EnergyUnitBase.Power, EnergyUnitQuantifier.None);
            ((TranslatorState)program.Translator.GetInterfaceX(ResultTranslatorInterfaces.STATE.ToString())).PowerEnergyQuantifier = EnergyUnitQuantifier.Milli;
            program.FrameComputers.Compute(beam);

            Assert.Equal("mW", power.Units);
            Assert.Equal(2000, power.Value.Value, 6);
        }

        /// <summary>
        /// The processor monitor, which PartitionDelta and MasterPassFail wait on: when the one
        /// processor that has not finished the frame leaves it, the frame ends and its listeners
        /// are told so.
        /// </summary>
        [Fact]
        public void The_processor_monitor_tells_of_the_frames_end_when_its_last_unfinished_processor_leaves()
        {
            var monitor = new ProcessorMonitor();
            var first = new Announcer();
            var second = new Announcer();
            monitor.Register(first);
            monitor.Register(second);
            var heard = new List<string>();
            var router = new ResultProcessingChangeRouter();
            router.ProcessingStart += _ => heard.Add("start");
            router.ProcessingFinish += _ => heard.Add("finish");
            monitor.AddCallback(router);
            var frame = new DateTime(2020, 1, 1);

            first.Callback.ProcessingStarted(frame);
            first.Callback.ProcessingFinished(frame);
            second.Callback.ProcessingStarted(frame);
            monitor.UnRegister(second);

            Assert.False(monitor.Processing);
            Assert.Equal(new[] { "start", "finish" }, heard);
        }

        /// <summary>
        /// The source monitor holds a stop back while a frame is processed: a start that comes
        /// before the frame ends is told at once, and the frame's end then tells of no stop.
        /// </summary>
        [Fact]
        public void A_source_stopped_and_started_again_while_a_frame_is_processed_stays_running()
        {
            var monitor = new ProcessorMonitor();
            var processor = new Announcer();
            monitor.Register(processor);
            var source = new TestSource();
            source.Start();
            var dataSourceTrunk = new CoreLogicTrunk();
            dataSourceTrunk.AddInterfaceX(DataSourceInterfaces.START_STOP_SOURCE.ToString(), source);
            var engine = new CoreLogicTrunk();
            engine.AddInterfaceX(ResultEngineInterfaces.DATA_SOURCE_TRUNK.ToString(), dataSourceTrunk);
            engine.AddInterfaceX(ResultEngineInterfaces.PROCESSOR_MONITOR.ToString(), monitor);
            var sourceMonitor = new SourceStartStopMonitor(engine);
            sourceMonitor.AddCallback(new SourceStartStopMonitorChangeRouter());
            var frame = new DateTime(2020, 1, 1);

            processor.Callback.ProcessingStarted(frame);
            source.Stop();
            source.Start();
            processor.Callback.ProcessingFinished(frame);

            Assert.Equal(DataSourceStatus.Running, sourceMonitor.Status);
        }

        /// <summary>
        /// A result processor as the monitor sees it: it keeps the monitor's callback to tell it of
        /// a frame's start and end.
        /// </summary>
        private sealed class Announcer : ISupportServerChange
        {
            public IResultProcessingChange Callback { get; private set; }

            public bool AddCallback(IServerChange callback)
            {
                Callback = (IResultProcessingChange)callback;
                return true;
            }

            public bool RemoveCallback(IServerChange callback) => true;

            public void EventRefresh(IServerChange callback)
            {
            }
        }

        /// <summary>
        /// The data source's frame processor, which tells of a changed offset angle (not here).
        /// </summary>
        internal sealed class Processor : ISupportServerChange
        {
            public bool AddCallback(IServerChange callback) => true;

            public bool RemoveCallback(IServerChange callback) => true;

            public void EventRefresh(IServerChange callback)
            {
            }
        }

        /// <summary>
        /// The data source trunk's frame computers as the engine's result processors use them:
        /// a processor adds itself when its first calculation arrives, and is handed each frame.
        /// </summary>
        internal sealed class FrameComputers : IManageFrameComputersImmediate
        {
            private readonly List<IFrameComputer> _computers = new List<IFrameComputer>();

            public void AddFrameComputerImmediate(IFrameComputer computer) => _computers.Add(computer);

            public void RemoveFrameComputerImmediate(IFrameComputer computer) => _computers.Remove(computer);

            public void Compute(IFrame frame)
            {
                foreach (var computer in _computers.ToArray())
                {
                    computer.ReceiveFrame(frame);
                    computer.ComputeFrame();
                }
            }
        }
    }
}
