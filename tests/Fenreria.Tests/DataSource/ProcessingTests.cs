using System;
using System.IO;
using System.Linq;
using System.Threading;
using EvsaLix.Application;
using EvsaLix.Configuration;
using Fenreria.DataSource;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using Xunit;

namespace Fenreria.Tests.DataSource
{
    /// <summary>
    /// The processing chain of the main program's data source trunk (033) on small 12 bit frames, as
    /// the data server hands them to the consumer: capture takes each into the frame buffer and the
    /// processor puts every pixel on the 31 bit scale (value &lt;&lt; 19), subtracting the ultracal
    /// baseline or the reference and replacing listed bad pixels on the way.
    /// </summary>
    public sealed class ProcessingTests : IDisposable
    {
        private const int Scale = 19;
        private readonly DataSourceCoreLogicTrunk _trunk = NewTrunk(EvsaLixApplication.FindApplicationInfo());

        public ProcessingTests()
        {
            // Capture is built as the program asks for it; it takes the consumer's frames from then on.
            Assert.NotNull(_trunk.GetInterfaceX("CAPTURE"));
        }

        public void Dispose() => _trunk.Dispose();

        /// <summary> The trunk as the data source manager (086) makes it under the program's main trunk. </summary>
        public static DataSourceCoreLogicTrunk NewTrunk(IApplicationInfo applicationInfo)
        {
            var mainTrunk = new CoreLogicTrunk();
            mainTrunk.AddInterfaceX("APPLICATION_INFO", applicationInfo);
            return new DataSourceCoreLogicTrunk(mainTrunk);
        }

        private IProcessor Processor => _trunk.GetInterface<IProcessor>("PROCESSOR");

        private IFrameBuffer Buffer => _trunk.GetInterface<IFrameBuffer>("FRAMEBUFFER");

        /// <summary> A 5x3 frame of 12 bit pixels in 16 bit words, row by row, as a source sends it. </summary>
        private static RawFrame Raw(params int[] pixels)
        {
            var raw = new RawFrame(5, 3, DataEncoding.L16_12, 1, 1, BinType.None) { Lens = true };
            for (int i = 0; i < pixels.Length; i++)
                raw.Data[i / 2] |= pixels[i] << (16 * (i % 2));
            return raw;
        }

        private IFrame Receive(RawFrame raw)
        {
            _trunk.GetInterface<IConsumer>("CONSUMER").ReceiveData(raw);
            var frame = Buffer.GetFrame(Buffer.CurrentFrameNum);
            Assert.True(frame.HasData);
            return frame;
        }

        [Fact]
        public void UltracalBaseline_IsSubtractedFromEachPixel()
        {
            var baseline = new Frame(Raw()) { HasData = true };
            for (int i = 0; i < 15; i++)
                baseline.Data[i] = (10 + i) << Scale;
            // What the ultracal client does with the data server's finished ultracal frame.
            Buffer.SetSpecialFrame(SpecialFrame.Ultracal, baseline);
            Processor.UltracalSubtractionOn = true;

            var frame = Receive(Raw(Enumerable.Range(0, 15).Select(i => 100 + 2 * i).ToArray()));

            Assert.Equal(Enumerable.Range(0, 15).Select(i => (90 + i) << Scale), frame.Data.Take(15));
        }

        [Fact]
        public void ListedBadPixel_IsReplacedFromItsNeighbours()
        {
            var list = Path.Combine(ProgramRunner.NewTempFolder(), "badpixels.txt");
            File.WriteAllText(list, "2,1\n");
            _trunk.GetInterface<ISWBadPixelCorrection>("BAD_PIXEL_CORRECTION").Read(list);
            Processor.BadPixelCorrection = true;

            // (2,1) is hot; across it the row rises from 90 to 110 and the column is flat at 100, so
            // the flat pair gives its value.
            var frame = Receive(Raw(100, 100, 100, 100, 100,
                                    100, 90, 4000, 110, 100,
                                    100, 100, 100, 100, 100));

            Assert.Equal(100 << Scale, frame.Data[7]);
            Assert.Equal(90 << Scale, frame.Data[6]);
        }

        [Fact]
        public void SummedFrames_AreMarkedSaturated_WhenAPixelOfTheLastOneSaturates()
        {
            Processor.FrameSummingCount = 2;
            var pixels = Enumerable.Repeat(100, 15).ToArray();
            pixels[7] = 4095;

            _trunk.GetInterface<IConsumer>("CONSUMER").ReceiveData(Raw(pixels));
            var frame = Receive(Raw(pixels));

            Assert.True(((IFrameExtended)frame).GetMetadata(FrameMetadataKeys.Saturated));
        }

        [Fact]
        public void BadPixelCorrection_SavedOn_IsOnAgainAfterTheSettingsAreRestored()
        {
            var list = Path.Combine(ProgramRunner.NewTempFolder(), "badpixels.txt");
            File.WriteAllText(list, "2,1\n");
            _trunk.GetInterface<ISWBadPixelCorrection>("BAD_PIXEL_CORRECTION").Read(list);
            Processor.BadPixelCorrection = true;
            var saved = ((IPersistent)Processor).GetState();
            Processor.BadPixelCorrection = false;

            ((IPersistent)Processor).SetState(saved);

            Assert.True(Processor.BadPixelCorrection);
        }

        [Fact]
        public void BloomingCorrection_RestoredOnThenSwitchedOff_StaysOffWhenTheNextSourceSetsItsLimits()
        {
            var blooming = _trunk.GetInterface<IBloomingCorrection>("BLOOMING_CORRECTION");
            blooming.WavelengthLimits = (400, 1100);
            blooming.SetState(new PersistentStateDictionary { ["WAVELENGTH"] = 633, ["ENABLED"] = true });
            Assert.True(blooming.Enabled);
            blooming.Enabled = false;

            blooming.WavelengthLimits = (400, 1000);

            Assert.False(blooming.Enabled);
        }

        [Fact]
        public void ReferenceOfTheCurrentFrame_IsSubtractedFromLaterFrames()
        {
            var first = Receive(Raw(Enumerable.Repeat(100, 15).ToArray()));
            Assert.True(SpinWait.SpinUntil(() => Buffer.LastDistributedFrame == first, TimeSpan.FromSeconds(10)));
            _trunk.GetInterface<IReferenceSubtract>("REFERENCE_SUBTRACT").Subtract = ReferenceSubtraction.Current;
            Processor.ReferenceSubtractionOn = true;

            // The buffer has one frame: the next one is captured into the slot that the reference came from.
            var frame = Receive(Raw(Enumerable.Range(0, 15).Select(i => 100 + i).ToArray()));

            Assert.Same(first, frame);
            Assert.Equal(Enumerable.Range(0, 15).Select(i => i << Scale), frame.Data.Take(15));
        }

        /// <summary>
        /// With frame priority on and the source running, capture leaves the results computers to one
        /// background pass at a time; a pass whose computer throws on a frame lets later frames through.
        /// </summary>
        [Fact]
        public void PriorityPass_WhoseResultsComputerThrows_LetsTheNextFramesThrough()
        {
            var source = new RunningSource();
            var capture = new Fenreria.DataSource.Capture(source, Buffer, Processor, _trunk.GetInterface<IConsumer>("CONSUMER"),
                                      _trunk.GetInterface<IUltracalNotification>("ULTRACAL_CLIENT")) { FramePriority = true };
            source.Report();
            var computer = new FailingOnceComputer();
            ((IManageFrameComputersImmediate)capture).AddFrameComputerImmediate(computer);
            var frame = new Frame(Raw(Enumerable.Repeat(100, 15).ToArray())) { HasData = true };

            Assert.True(SpinWait.SpinUntil(() =>
            {
                capture.ComputeFrame(frame);
                return computer.Computed > 1;
            }, TimeSpan.FromSeconds(10)));
        }

        /// <summary> The data source's start and stop, reporting that it runs. </summary>
        private sealed class RunningSource : ISourceStartStop
        {
            private IServerChange _callback;

            public DataSourceStatus Status => DataSourceStatus.Running;
            public Exception Exception => null;
            public void Start() { }
            public void Stop() { }
            public void Report() => ((ISourceStartStopChange)_callback).SourceStatusChanged(this);

            public bool AddCallback(IServerChange callback)
            {
                _callback = callback;
                return true;
            }

            public bool RemoveCallback(IServerChange callback) => true;
            public void EventRefresh(IServerChange callback) { }
        }

        /// <summary> A results computer whose first computation fails. </summary>
        private sealed class FailingOnceComputer : IFrameComputer
        {
            private int _computed;

            public int Computed => _computed;
            public FrameComputingPriority ComputingPriority => FrameComputingPriority.RESULT;
            public string UniqueKey { get; } = Guid.NewGuid().ToString();
            public void ReceiveFrame(IFrame frame) { }

            public void ComputeFrame()
            {
                if (Interlocked.Increment(ref _computed) == 1)
                    throw new InvalidOperationException("No result for this frame");
            }
        }
    }
}
