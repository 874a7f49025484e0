using System;
using BG.Interfaces;
using BG.ResultEngine;
using EvsaLix.Application;
using EvsaLix.Configuration;
using Fenreria.DataSource;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Result.Factory;
using Fenreria.ResultEngine;
using Fenreria.Shared;
using Fenreria.Shared.ResultEngine;
using Fenreria.Tests.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using RingCoreProfiler.Interfaces.ResultEngine;
using RingCoreProfiler.ResultEngine;
using Xunit;

namespace Fenreria.Tests.ResultEngine
{
    /// <summary>
    /// The result libraries (ResultsLib.*.dll beside the result factory) through the engine as the
    /// main program sets it up, each on a frame built for it; the data source is running.
    /// </summary>
    public class ResultsLibrariesTests
    {
        private readonly ResultEngineTests.FrameComputers _frameComputers = new ResultEngineTests.FrameComputers();
        private readonly CoreLogicTrunk _dataSourceTrunk = new CoreLogicTrunk();
        private readonly BGResultEngineCLT _engine;

        public ResultsLibrariesTests()
        {
            _dataSourceTrunk.AddInterfaceX(DataSourceInterfaces.SOURCE_SELECT_CONNECT.ToString(), new SourceSelection());
            _dataSourceTrunk.AddInterfaceX(DataSourceInterfaces.FRAME_COMPUTER_MANAGER.ToString(), _frameComputers);
            _dataSourceTrunk.AddInterfaceX(DataSourceInterfaces.PROCESSOR.ToString(), new ResultEngineTests.Processor());
            _dataSourceTrunk.AddInterfaceX(DataSourceInterfaces.START_STOP_SOURCE.ToString(), new RunningSource());
            _dataSourceTrunk.AddInterfaceX(DataSourceInterfaces.FRAMEBUFFER.ToString(), new FrameBuffer(null, null));
            _engine = new BGResultEngineCLT(_dataSourceTrunk, new ResultFactory(EvsaLixApplication.FindApplicationInfo()));
        }

        private IResult Listen(string resultName, ResultEngineCLT engine = null)
        {
            var result = (IResult)(engine ?? _engine).GetInterfaceX($"{nameof(ResultEngineInterfaces.RESULT)}.{resultName}");
            Assert.NotNull(result);
            result.AddCallback(new ResultChangeRouter());
            return result;
        }

        /// <summary>
        /// A frame of the given size whose counts the function gives, binned as given.
        /// </summary>
        internal static Frame Build(int width, int height, Func<int, int, double> counts, int binning = 1, double pixelScale = 0, DataEncoding encoding = DataEncoding.S32)
        {
            var frame = new Frame(new RawFrame(width, height, encoding, binning, binning, BinType.Binning))
            {
                HasData = true,
                PixelScaleXum = pixelScale,
                PixelScaleYum = pixelScale,
            };
            for (var y = 0; y < height; y++)
            for (var x = 0; x < width; x++)
            {
                frame.Data[y * width + x] = (int)Math.Round(counts(x, y));
            }

            return frame;
        }

        /// <summary>
        /// A Gaussian spot of the given σ, centred on (cx, cy).
        /// </summary>
        internal static Func<int, int, double> Spot(double cx, double cy, double sigma, double peak = 1000) =>
            (x, y) => peak * Math.Exp(-((x - cx) * (x - cx) + (y - cy) * (y - cy)) / (2 * sigma * sigma));

        [Fact]
        public void Static_the_pixel_pitch_is_the_cameras_pixel_scale_times_its_binning()
        {
            var pitch = Listen(ResultNames.PIXEL_PITCH);

            _frameComputers.Compute(Build(32, 24, Spot(16, 12, 3), binning: 2, pixelScale: 5.5));

            Assert.Equal(11, pitch.Value.Value, 9);
        }

        /// <summary>
        /// 012's ellipticity, which the second program's results view shows, republishes the base library's, from the
        /// principal axes of the beam's second moments.
        /// </summary>
        [Fact]
        public void Static_the_ellipticity_is_the_ratio_of_the_beams_principal_widths()
        {
            var ellipticity = Listen("ellipticity");
            var eccentricity = Listen(ResultNames.ECCENTRICITY);
            var orientation = Listen(ResultNames.ORIENTATION);

            // σ 6 along an axis 30° from x, σ 3 across it.
            var angle = Math.PI / 6;
            _frameComputers.Compute(Build(64, 64, (x, y) =>
            {
                var along = (x - 32) * Math.Cos(angle) + (y - 32) * Math.Sin(angle);
                var across = (y - 32) * Math.Cos(angle) - (x - 32) * Math.Sin(angle);
                return 1000 * Math.Exp(-along * along / 72 - across * across / 18);
            }));

            Assert.Equal(0.5, ellipticity.Value.Value, 2);
            Assert.Equal(Math.Sqrt(0.75), eccentricity.Value.Value, 2);
            Assert.Equal(angle, orientation.Value.Value, 2);
        }

        [Fact]
        public void PositionalStability_gives_the_mean_and_spread_of_the_centroids_of_frames_that_move()
        {
            var meanX = Listen(PositionalStabilityResultNames.POSITIONAL_STABILITY_CENTROID_MEAN_X);
            var widthX = Listen(PositionalStabilityResultNames.POSITIONAL_STABILITY_D4_SIGMA_X);
            var count = Listen(PositionalStabilityResultNames.POSITIONAL_STABILITY_SAMPLE_COUNT);

            // The frame after the settings that the calculation takes at start is not sampled; then the spot moves along
            // x by 2 pixels a frame: centroids 20, 22, 24, 26, 28.
            for (var i = -1; i < 5; i++)
            {
                _frameComputers.Compute(Build(64, 32, Spot(20 + 2 * i, 16, 3)));
            }

            Assert.Equal(5, count.Value);
            Assert.Equal(24, meanX.Value.Value, 6);
            // The sample variance of 20..28 in steps of 2 is 10; along the axis of the motion D4σ is 4√10.
            Assert.Equal(4 * Math.Sqrt(10), widthX.Value.Value, 6);
        }

        /// <summary>
        /// With a window of three samples, the oldest sample leaves a pixel that another pixel ties at the peak: the
        /// peak stays with that other pixel.
        /// </summary>
        [Fact]
        public void PositionalStability_keeps_the_peak_of_a_tied_pixel_when_the_oldest_sample_is_dropped()
        {
            var peak = Listen(PositionalStabilityResultNames.POSITIONAL_STABILITY_PEAK);
            var count = Listen(PositionalStabilityResultNames.POSITIONAL_STABILITY_SAMPLE_COUNT);
            var settings = (IManageProgrammableSettings)_engine.GetInterfaceX(ResultEngineInterfaces.RESULT_SETTINGS.ToString());
            settings.AddSettings(ProgrammableCalculationNames.POSITIONAL_STABILITY.ToString(), new PersistentStateDictionary
            {
                [PositionalStabilitySettings.SAMPLE_SIZE.ToString()] = 3,
                [PositionalStabilitySettings.USE_SAMPLE_SIZE.ToString()] = true,
            });

            // The frame after the settings change is not sampled; then centroids on pixels 30, 20, 30 and 20. The last
            // brings 20 to two samples beside 30's two, and dropping the oldest leaves 30 one and 20 two.
            foreach (var x in new[] { 20, 30, 20, 30, 20 })
            {
                _frameComputers.Compute(Build(64, 32, Spot(x, 16, 3)));
            }

            Assert.Equal(3, count.Value);
            Assert.Equal(2, peak.Value);
        }

        /// <summary>
        /// Settings without the sample-size keys keep the window of three samples set before them.
        /// </summary>
        [Fact]
        public void PositionalStability_keeps_its_window_when_the_settings_lack_the_sample_size()
        {
            var count = Listen(PositionalStabilityResultNames.POSITIONAL_STABILITY_SAMPLE_COUNT);
            var settings = (IManageProgrammableSettings)_engine.GetInterfaceX(ResultEngineInterfaces.RESULT_SETTINGS.ToString());
            settings.AddSettings(ProgrammableCalculationNames.POSITIONAL_STABILITY.ToString(), new PersistentStateDictionary
            {
                [PositionalStabilitySettings.SAMPLE_SIZE.ToString()] = 3,
                [PositionalStabilitySettings.USE_SAMPLE_SIZE.ToString()] = true,
            });
            settings.AddSettings(ProgrammableCalculationNames.POSITIONAL_STABILITY.ToString(), new PersistentStateDictionary());

            for (var i = 0; i < 5; i++)
            {
                _frameComputers.Compute(Build(64, 32, Spot(20 + 2 * i, 16, 3)));
            }

            Assert.Equal(3, count.Value);
        }

        /// <summary>
        /// A map load whose settings hold no frame is refused, and the centroids of the next
        /// frames are still sampled.
        /// </summary>
        [Fact]
        public void PositionalStability_goes_on_sampling_after_a_map_load_without_a_frame_is_refused()
        {
            var count = Listen(PositionalStabilityResultNames.POSITIONAL_STABILITY_SAMPLE_COUNT);
            var settings = (IManageProgrammableSettings)_engine.GetInterfaceX(ResultEngineInterfaces.RESULT_SETTINGS.ToString());

            Assert.Throws<InvalidOperationException>(() => settings.AddSettings(ProgrammableCalculationNames.POSITIONAL_STABILITY_LOAD.ToString(), new PersistentStateDictionary()));
            // The first frame, after the settings that the calculation takes at start, is not sampled.
            for (var i = -1; i < 3; i++)
            {
                _frameComputers.Compute(Build(64, 32, Spot(20 + 2 * i, 16, 3)));
            }

            Assert.Equal(3, count.Value);
        }

        [Fact]
        public void Histogram_counts_the_pixels_in_buckets_of_128_levels()
        {
            var histogram = Listen(HistorgramResultNames.HISTOGRAM);

            // An 8 bit camera's frame, its counts scaled up to the engine's 32 bits as the data
            // source normalizes them: 96 pixels at level 50 and 64 at level 200.
            var frame = Build(16, 10, (x, y) => (y < 6 ? 50 : 200) << 23, encoding: DataEncoding.L8);
            _frameComputers.Compute(frame);

            var counts = (IHistogram)histogram.OValue;
            Assert.Equal(160, counts.SampleSize);
            // Levels 0 to 127 fall in the first bucket, 128 to 255 in the next.
            Assert.Equal(96, counts[1]);
            Assert.Equal(64, counts[2]);
        }

        /// <summary>
        /// The histogram result counts its lines again (a binning change recalculates the frame it has) without a new
        /// InitForLines: the counts are the frame's, not added to the last ones.
        /// </summary>
        [Fact]
        public void Histogram_counted_twice_from_the_same_lines_holds_the_frames_counts_once()
        {
            var frame = Build(16, 10, (x, y) => (y < 6 ? 50 : 200) << 23, encoding: DataEncoding.L8);
            var histogram = new Histogram { BinsPerBucket = 128 };
            histogram.InitForLines(frame);
            var lines = new LineCollection(frame) { Data = frame.Data };

            histogram.Set(lines);
            histogram.Set(lines);

            Assert.Equal(160, histogram.SampleSize);
            Assert.Equal(96, histogram[1]);
            Assert.Equal(64, histogram[2]);
        }

        [Fact]
        public void OneD_the_D4Sigma_of_the_profile_along_the_cursors_horizontal_line()
        {
            var width = Listen(ResultNames.D4SIGMA_1D_X);
            // The beam display's cursor, which the 1D results follow; it starts at the frame's centre.
            Assert.NotNull(_engine.GetInterfaceX(ResultEngineInterfaces.CURSOR.ToString()));

            _frameComputers.Compute(Build(64, 48, Spot(32, 24, 4)));

            // Along the row through the spot's centre the profile is a Gaussian of σ 4: D4σ is 16.
            Assert.Equal(16, width.Value.Value, 1);
        }

        [Fact]
        public void TopHat_flatness_is_the_mean_of_the_pixels_above_the_clip_level_over_the_peak()
        {
            var flatness = Listen(ResultNames.FLATNESS_FACTOR);
            // The user clips at half the peak, as the power/energy dialog sets it.
            var settings = (IManageProgrammableSettings)_engine.GetInterfaceX(ResultEngineInterfaces.RESULT_SETTINGS.ToString());
            settings.AddSettings(BGProgrammableCalculationNames.THRESHOLDPERCENTENERGY.ToString(), new PersistentStateDictionary
            {
                [ThresholdPowerEnergySettings.USE_PERCENT.ToString()] = true,
                [ThresholdPowerEnergySettings.PERCENT_CLIP.ToString()] = 0.5,
                [ThresholdPowerEnergySettings.ENERGY_CLIP.ToString()] = 0.0,
            });

            // A 20 pixel square top whose columns are 1000 and 800 counts, in an edge of 300 that
            // lies under the clip level.
            _frameComputers.Compute(Build(40, 40, (x, y) =>
                x >= 10 && x < 30 && y >= 10 && y < 30 ? (x % 2 == 0 ? 1000 : 800) :
                x >= 8 && x < 32 && y >= 8 && y < 32 ? 300 : 0));

            Assert.Equal(0.9, flatness.Value.Value, 9);
        }

        [Fact]
        public void Gaussian_fit_gives_the_1_over_e2_widths_of_a_Gaussian_beam()
        {
            var widthX = Listen(ResultNames.DG_X);
            var widthY = Listen(ResultNames.DG_Y);

            // σ 4 by 3 pixels: the 1/e² widths of the fitted Gaussian are 4σ, 16 by 12.
            _frameComputers.Compute(Build(64, 48, (x, y) => 1000 * Math.Exp(-(x - 30) * (x - 30) / 32.0 - (y - 20) * (y - 20) / 18.0)));

            Assert.Equal(16, widthX.Value.Value, 1);
            Assert.Equal(12, widthY.Value.Value, 1);
        }

        /// <summary>
        /// Off axis (once the ellipticity is asked for) the fit turns with the beam's orientation. At 45° its axes lie
        /// along and across the beam whichever way it turns them.
        /// </summary>
        [Fact]
        public void Gaussian_fit_off_axis_gives_the_1_over_e2_widths_along_and_across_a_turned_beam()
        {
            var widthX = Listen(ResultNames.DG_X);
            var widthY = Listen(ResultNames.DG_Y);
            Listen("ellipticity");

            // σ 5 along an axis 45° from x, σ 3 across it: the 1/e² widths are 20 and 12.
            var angle = Math.PI / 4;
            _frameComputers.Compute(Build(64, 64, (x, y) =>
            {
                var along = (x - 32) * Math.Cos(angle) + (y - 32) * Math.Sin(angle);
                var across = (y - 32) * Math.Cos(angle) - (x - 32) * Math.Sin(angle);
                return 1000 * Math.Exp(-along * along / 50 - across * across / 18);
            }));

            Assert.Equal(12, Math.Min(widthX.Value.Value, widthY.Value.Value), 1);
            Assert.Equal(20, Math.Max(widthX.Value.Value, widthY.Value.Value), 1);
        }

        [Fact]
        public void Divergence_from_two_planes_is_the_full_angle_of_the_widths_growth_over_their_separation()
        {
            var divergenceX = Listen(ResultNames.DIVERGENCE_X);
            var beamWidthX = Listen(ResultNames.BEAM_WIDTH_X);

            // At the first plane the beam is 8 pixels of 5 µm wide (σ 2); the user keeps that width.
            _frameComputers.Compute(Build(64, 48, Spot(32, 24, 2), pixelScale: 5));
            var firstWidth = beamWidthX.Value.Value * 5;
            var settings = (IManageProgrammableSettings)_engine.GetInterfaceX(ResultEngineInterfaces.RESULT_SETTINGS.ToString());
            settings.AddSettings(BGProgrammableCalculationNames.DIVERGENCE.ToString(), new PersistentStateDictionary
            {
                [DivergenceSettings.DIVERGENCE_METHOD.ToString()] = DivergenceMethod.FarField2Point,
                [DivergenceSettings.FIRST_POINT_X.ToString()] = firstWidth,
                [DivergenceSettings.FIRST_POINT_Y.ToString()] = firstWidth,
                [DivergenceSettings.FIRST_POINT_D.ToString()] = firstWidth,
                [DivergenceSettings.SEPARATION_DISTANCE.ToString()] = 1000.0,
                [DivergenceSettings.FOCAL_LENGTH.ToString()] = 1000.0,
                [DivergenceSettings.DETECTOR_DISTANCE.ToString()] = 1000.0,
            });

            // 1000 µm further on it is 16 pixels wide (σ 4): it grew by 40 µm, 20 µm a side.
            _frameComputers.Compute(Build(64, 48, Spot(32, 24, 4), pixelScale: 5));

            var secondWidth = beamWidthX.Value.Value * 5;
            Assert.Equal(2 * Math.Atan((secondWidth - firstWidth) / 2 / 1000), divergenceX.Value.Value, 9);
            // The counts are whole numbers, so the widths hold to 0.1 %.
            Assert.Equal(2 * Math.Atan(20 / 1000.0), divergenceX.Value.Value, 3);
        }

        [Fact]
        public void RingCore_the_second_programs_engine_gives_the_rings_diameter_about_its_fitted_centre_apart_from_the_core()
        {
            var engine = new RingCoreResultEngine(_dataSourceTrunk, new ResultFactory(EvsaLixApplication.FindApplicationInfo()));
            var diameter = Listen(RingCoreResultNames.RING_DIAMETER, engine);
            var centreX = Listen(RingCoreResultNames.RING_FITTED_CENTER_X, engine);
            var centreY = Listen(RingCoreResultNames.RING_FITTED_CENTER_Y, engine);
            // As the program's results window keeps them: the ring's total (ring-core partition) and the core's
            // (core partition), whose processors move the ring and core apertures with each frame.
            Listen(RingCoreResultNames.RING_TOTAL_PE, engine);
            Listen(RingCoreResultNames.CORE_TOTAL_POWER, engine);

            // A ring of radius 25 about (48, 48), 1.5 pixels σ across, and a core of σ 2 at its centre, their 8 bit
            // levels scaled up as the data source normalizes them. With the core counted, the mean diameter would
            // be some 35 pixels.
            Func<int, int, double> ring = (x, y) => 255 * Math.Exp(-Math.Pow(Math.Sqrt((x - 48) * (x - 48) + (y - 48) * (y - 48)) - 25, 2) / 4.5);
            var core = Spot(48, 48, 2, 255);
            var frame = Build(96, 96, (x, y) => (int)Math.Round(ring(x, y) + core(x, y)) << 23, encoding: DataEncoding.L8);
            _frameComputers.Compute(frame);

            Assert.Equal(48, centreX.Value.Value, 1);
            Assert.Equal(48, centreY.Value.Value, 1);
            Assert.Equal(50, diameter.Value.Value, 1);
        }

        /// <summary>
        /// The data source's start and stop, running.
        /// </summary>
        internal sealed class RunningSource : ISourceStartStop
        {
            public DataSourceStatus Status => DataSourceStatus.Running;
            public Exception Exception => null;
            public void Start() { }
            public void Stop() { }
            public bool AddCallback(IServerChange callback) => true;
            public bool RemoveCallback(IServerChange callback) => true;
            public void EventRefresh(IServerChange callback) { }
        }
    }
}
