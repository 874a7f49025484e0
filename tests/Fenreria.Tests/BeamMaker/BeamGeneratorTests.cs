using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Fenreria.Interfaces;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using Xunit;

namespace Fenreria.Tests.BeamMaker
{
    /// <summary>
    /// The simulated beam source (021 + 029) as the data server takes it: loaded from bin/, where it
    /// is built, its trunk created from the class that the plug-in names; frames read through its raw
    /// capture as the data server's provider reads them. Noise is off, so a frame is the beam alone.
    /// </summary>
    public sealed class BeamGeneratorTests
    {
        private readonly ICoreLogicTrunk _trunk = CreateTrunk();

        public BeamGeneratorTests()
        {
            Get<INoise>("NOISE").NoiseType = NoiseDistribution.None;
        }

        /// <summary> What the data server does with a source plug-in it finds beside it. </summary>
        public static ICoreLogicTrunk CreateTrunk()
        {
            var plugin = Assembly.LoadFrom(Path.Combine(ProgramRunner.BinFolder, "Fenreria.Source.BeamMaker.dll"));
            return (ICoreLogicTrunk)plugin.CreateInstance(plugin.GetCustomAttribute<NamedObjectAttribute>().ObjectName);
        }

        private T Get<T>(string name) => (T)_trunk.GetInterfaceX(name);

        private IRawDataSource Source => Get<IRawDataSource>("RAW_DATA_SOURCE");

        /// <summary> A frame of the source's format, filled by its capture; its 16 bit pixels by row. </summary>
        private ushort[,] ReadFrame()
        {
            var format = Source.CurrentFrameFormat;
            IRawFrame frame = new RawFrame(format.Width, format.Height, format.BitEncoding, 1, 1, format.BinningType, format.ExtraBufferBytes);
            Assert.True(Get<IRawCapture>("RAW_CAPTURE").Read(ref frame));
            var pixels = new ushort[format.Height, format.Width];
            Buffer.BlockCopy(frame.Data, 0, pixels, 0, format.Width * format.Height * sizeof(ushort));
            return pixels;
        }

        private static (int Column, int Row) Brightest(ushort[,] pixels)
        {
            var all = from row in Enumerable.Range(0, pixels.GetLength(0))
                      from column in Enumerable.Range(0, pixels.GetLength(1))
                      select (column, row);
            return all.OrderByDescending(p => pixels[p.row, p.column]).First();
        }

        [Fact]
        public void AGaussianPlacedAtAPixel_PeaksThere_WithTheSecondMomentWidthOfItsSettings()
        {
            var beamMaker = Get<IBeamMaker>("BEAMMAKER");
            var hermite = Get<IHermite>("HERMITE");
            hermite.MTerms = 0;
            hermite.NTerms = 0;
            // 250 x 250 pixels of 1 µm: the centre 40% across, 30% up from the bottom row (the beam
            // maker counts its height upwards), a beam 50 µm wide and 30 µm high.
            Assert.Equal("250X250:1b:12bpp", Source.CurrentFrameFormatName);
            beamMaker.XLoc = 0.4;
            beamMaker.YLoc = 0.3;
            beamMaker.BeamWidthX = 50;
            beamMaker.BeamWidthY = 30;

            var pixels = ReadFrame();

            Assert.Equal((100, 249 - 75), Brightest(pixels));
            Assert.Equal(0.95 * 4096, pixels[174, 100], 0);
            // The second moment width (four standard deviations) along each axis.
            double sum = 0, x = 0, y = 0, xx = 0, yy = 0;
            for (var row = 0; row < 250; row++)
                for (var column = 0; column < 250; column++)
                {
                    double value = pixels[row, column];
                    sum += value;
                    x += value * column;
                    y += value * row;
                    xx += value * column * column;
                    yy += value * row * row;
                }
            Assert.Equal(50, 4 * Math.Sqrt(xx / sum - x * x / sum / sum), 0);
            Assert.Equal(30, 4 * Math.Sqrt(yy / sum - y * y / sum / sum), 0);
        }

        [Fact]
        public void ALaguerreMode_IsDarkWhereTheGaussianPeaks_AndBrightestOnARingAroundIt()
        {
            var beamMaker = Get<IBeamMaker>("BEAMMAKER");
            beamMaker.BeamType = GeneratorType.Laguerre;
            var laguerre = Get<ILaguerre>("LAGUERRE");
            laguerre.PTerms = 0;
            laguerre.LTerms = 1;
            beamMaker.BeamWidthX = 50;

            var pixels = ReadFrame();

            // Centred in the frame (column 125, row 124), where a Gaussian would peak.
            Assert.Equal(0, pixels[124, 125]);
            var (column, row) = Brightest(pixels);
            // The ring of a first order Laguerre mode: its width over 2√2 from the centre.
            var radius = Math.Sqrt((column - 125) * (column - 125) + (row - 124) * (row - 124));
            Assert.InRange(radius, 50 / Math.Sqrt(8) - 1, 50 / Math.Sqrt(8) + 1);
            Assert.InRange(pixels[row, column], 0.9 * 0.95 * 4096, 0.95 * 4096);
        }

        [Fact]
        public void ACustomFormatNarrowerThanFourPixels_IsRefused_AndSomethingElseThanAFrameThrows()
        {
            var formats = Source.GetSupportedFrameFormats();

            Assert.False(Source.AddCustomFrameFormat(new RawFrame(2, 100, DataEncoding.L16_12, 1, 1, BinType.Binning)));
            Assert.Throws<ArgumentException>(() => Source.AddCustomFrameFormat("640x480"));

            Assert.Equal(formats, Source.GetSupportedFrameFormats());
        }

        [Fact]
        public void TwoLaguerreBeams_EachGetTheirOwnModeTypeBack_WhenSelectedInTurn()
        {
            var beamMaker = Get<IBeamMaker>("BEAMMAKER");
            var laguerre = Get<ILaguerre>("LAGUERRE");
            beamMaker.BeamType = GeneratorType.Laguerre;
            laguerre.ModeType = LModeType.Laguerre;
            beamMaker.BeamSelect = 1;
            beamMaker.BeamType = GeneratorType.Laguerre;
            laguerre.ModeType = LModeType.SinSqrCosSqr;

            beamMaker.BeamSelect = 0;

            Assert.Equal(LModeType.Laguerre, laguerre.ModeType);
        }

        /// <summary>
        /// The data server hands the source its EGB server, whose ultracal notices reach the beam
        /// maker: the beam is dark while a calibration runs and comes back as it was after it.
        /// </summary>
        [Fact]
        public void Ultracal_DarkensTheBeamWhileItRuns_AndPutsItsIntensityBack_ANoticeOfNoneRunningLeavesItAlone()
        {
            var beamMaker = Get<IBeamMaker>("BEAMMAKER");
            beamMaker.BeamIntensityScale = 0.8;
            var egb = new EgbServer();
            _trunk.AddInterfaceX("EGB_SERVER", egb);

            egb.Notify(inProcess: false);
            Assert.Equal(0.8, beamMaker.BeamIntensityScale);
            egb.Notify(inProcess: true);
            egb.Notify(inProcess: true);
            Assert.Equal(0, beamMaker.BeamIntensityScale);
            egb.Notify(inProcess: false);
            Assert.Equal(0.8, beamMaker.BeamIntensityScale);
        }

        /// <summary>
        /// A client's callback that listens for the video trigger, the lens and the gamma at once is
        /// brought up to date on all three when it asks the source for a refresh.
        /// </summary>
        [Fact]
        public void ARefresh_BringsACallbackUpToDateOnTheTriggerTheLensAndTheGamma()
        {
            var callback = new SourceCallback();

            Source.EventRefresh(callback);

            Assert.Equal(new[] { "VideoTrigger", "Lens", "Enabled", "Gamma" }, callback.Heard);
        }

        private sealed class SourceCallback : IVideoTriggerChange, ILensChange, IGammaChange
        {
            public readonly List<string> Heard = new List<string>();

            public string UniqueKey { get; } = Guid.NewGuid().ToString();
            public void VideoTriggerChanged(object sender) => Heard.Add("VideoTrigger");
            public void LensChanged(object sender) => Heard.Add("Lens");
            public void EnabledChanged(object sender) => Heard.Add("Enabled");
            public void GammaChanged(object sender) => Heard.Add("Gamma");
        }

        private sealed class EgbServer : IUltracalNotification
        {
            private IUltracalChange _callback;

            public bool UltracalInProcess { get; private set; }
            public int PercentAveraged => 0;
            public double SNR => 0;
            public IFrame UltracalFrame => null;

            public void Notify(bool inProcess)
            {
                UltracalInProcess = inProcess;
                _callback.StatusChange(this);
            }

            public bool AddCallback(IServerChange callback) => (_callback = callback as IUltracalChange) != null;
            public bool RemoveCallback(IServerChange callback) => true;
            public void EventRefresh(IServerChange callback) { }
        }
    }
}
