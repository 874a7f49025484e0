using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using EvsaLix.Application;
using Fenreria.DataSource;
using Fenreria.Factory.BadPixelFinder;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Applications;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Shared;
using Fenreria.Tests.DataSource;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using Xunit;

namespace Fenreria.Tests.Factory
{
    /// <summary>
    /// The factory's bad pixel finders on the data source's frames: each runs as a frame computer of
    /// the data source trunk's frame computer manager (the capture), as the factory starts them.
    /// </summary>
    public class BadPixelFinderTests
    {
        // Frames wider than high, as most cameras give them.
        private const int Width = 40;
        private const int Height = 30;
        private const int Base = 1000;
        // A hot pixel: far brighter than the rest in every frame.
        private const int Hot = 16 * Width + 16;
        private const int HotValue = 300000000;
        // A stuck pixel: dark in every frame, within every finder's range of the mean.
        private const int Stuck = 3 * Width + 3;

        /// <summary>
        /// Frame k: the planted pixels, and one pixel a little brighter and one a little darker that
        /// move from frame to frame (rows 24 to 28 and 6 to 9, away from the planted ones), as a
        /// camera's noise moves the brightest and darkest of its other pixels.
        /// </summary>
        private static Frame MakeFrame(int k)
        {
            var frame = new Frame(Width, Height) { HasData = true };
            var data = frame.Data;
            for (var i = 0; i < data.Length; i++)
                data[i] = Base;
            data[Hot] = HotValue;
            data[Stuck] = 0;
            data[24 * Width + k % 256] = Base + 100;
            data[6 * Width + k % 128] = Base - 100;
            return frame;
        }

        private static (BadPixelFinderBase finder, IManageFrameComputers capture) Create(Type finderType)
        {
            var program = new CoreLogicTrunk();
            program.AddInterfaceX(ApplicationInterfaces.APPLICATION_INFO.ToString(), EvsaLixApplication.FindApplicationInfo());
            var trunk = new DataSourceCoreLogicTrunk(program);
            var capture = (IManageFrameComputers)trunk.GetInterfaceX(DataSourceInterfaces.FRAME_COMPUTER_MANAGER.ToString());
            return ((BadPixelFinderBase)Activator.CreateInstance(finderType, trunk), capture);
        }

        /// <summary>
        /// Starts the finder with the pixels known bad and hands the capture frames until it
        /// finishes (the capture registers it on a worker thread, so the first frames may pass it by).
        /// </summary>
        private static bool Run(BadPixelFinderBase finder, HashSet<int> known, Action<int> sendFrame, int count)
        {
            var finished = new ManualResetEventSlim();
            finder.Finished += (s, e) => finished.Set();
            finder.Start(known);
            Thread.Sleep(200);
            for (var k = 0; k < count && !finished.IsSet; k++)
                sendFrame(k);
            return finished.IsSet;
        }

        public static IEnumerable<object[]> Finders => new[]
        {
            new object[] { typeof(PercentageMeanPixelFinder), new int[0], new[] { Hot } },
            new object[] { typeof(SummingMeanPixelFinder), new int[0], new[] { Hot } },
            new object[] { typeof(StdDevMeanPixelFinder), new int[0], new[] { Hot } },
            new object[] { typeof(StdDevNeighborsPixelFinder), new int[0], new[] { Hot } },
            new object[] { typeof(ResponseLevelPixelFinder), new int[0], new[] { Hot } },
            // The sticky finder runs after the others, with the hot pixel known, and finds the
            // stuck one, always the darkest of the rest.
            new object[] { typeof(StickyPixelFinder), new[] { Hot }, new[] { Hot, Stuck } },
        };

        [Theory]
        [MemberData(nameof(Finders))]
        public void AFinder_ListsThePixelItsRuleFinds_AndNotTheOthers(Type finderType, int[] known, int[] expected)
        {
            var (finder, capture) = Create(finderType);

            Assert.True(Run(finder, new HashSet<int>(known), k => capture.ComputeFrame(MakeFrame(k)), 200));

            Assert.Equal(expected.OrderBy(i => i), finder.BadIndexes.OrderBy(i => i));
            Assert.False(finder.Finding);
            // As the data source's bad pixel correction lists them: columns from the left, and the
            // rows of a frame with a lens as they are.
            Assert.Equal(expected.Select(i => new Pixel(i % Width, i / Width)).OrderBy(p => p.Y * Width + p.X),
                finder.GetBadPixels().OrderBy(p => p.Y * Width + p.X));
        }

        /// <summary>
        /// A finder on the frames that the consumer takes from a source with a lens and from one
        /// without (whose rows the processor flips): it lists the hot pixel where the sensor has it,
        /// and the processor's correction, given that list, replaces it and not its mirror image.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TheProcessor_CorrectsThePixelsThatAFinderListed_OfAFrameWithALensOrWithout(bool lens)
        {
            using (var trunk = ProcessingTests.NewTrunk(EvsaLixApplication.FindApplicationInfo()))
            {
                Assert.NotNull(trunk.GetInterfaceX("CAPTURE"));
                var consumer = trunk.GetInterface<IConsumer>("CONSUMER");
                // 12 bit pixels of 1000, and 4000 on the sensor's row 5, column 16.
                RawFrame Raw()
                {
                    var raw = new RawFrame(Width, Height, DataEncoding.L16_12, 1, 1, BinType.None) { Lens = lens };
                    for (var i = 0; i < Width * Height; i++)
                        raw.Data[i / 2] |= (i == 5 * Width + 16 ? 4000 : 1000) << (16 * (i % 2));
                    return raw;
                }
                var finder = new ResponseLevelPixelFinder(trunk);

                Assert.True(Run(finder, new HashSet<int>(), k => consumer.ReceiveData(Raw()), 100));
                Assert.Equal(new[] { new Pixel(16, 5) }, finder.GetBadPixels());

                var list = Path.Combine(ProgramRunner.NewTempFolder(), "badpixels.txt");
                File.WriteAllLines(list, finder.GetBadPixels().Select(p => $"{p.X},{p.Y}"));
                trunk.GetInterface<ISWBadPixelCorrection>("BAD_PIXEL_CORRECTION").Read(list);
                trunk.GetInterface<IProcessor>("PROCESSOR").BadPixelCorrection = true;
                consumer.ReceiveData(Raw());

                var buffer = trunk.GetInterface<IFrameBuffer>("FRAMEBUFFER");
                Assert.Equal(1000 << 19, buffer.GetFrame(buffer.CurrentFrameNum).Data.Max());
            }
        }

        /// <summary>
        /// The pixels known bad stay out of the frame's σ, so a pixel 300 above its neighbours (far
        /// over 16 σ of the rest) is found beside them.
        /// </summary>
        [Fact]
        public void TheNeighboursFinder_GivenKnownBadPixels_StillFindsAWarmPixel()
        {
            var (finder, capture) = Create(typeof(StdDevNeighborsPixelFinder));
            const int warm = 10 * Width + 30;
            Frame Warm(int k)
            {
                var frame = MakeFrame(k);
                frame.Data[warm] = Base + 300;
                return frame;
            }

            Assert.True(Run(finder, new HashSet<int> { Hot, Stuck }, k => capture.ComputeFrame(Warm(k)), 200));

            Assert.Equal(new[] { Stuck, warm, Hot }, finder.BadIndexes.OrderBy(i => i));
        }

        [Fact]
        public void TheResponseLevelFinder_CorrectsAFoundPixelWithTheMedianOfItsBlock()
        {
            var (finder, capture) = Create(typeof(ResponseLevelPixelFinder));
            var responseLevel = (ResponseLevelPixelFinder)finder;
            // An 8 by 8 frame of four 4 by 4 blocks, each holding 100 to 115, with a hot pixel
            // in place of 105 in the first.
            Frame MakeSmallFrame(int k)
            {
                var frame = new Frame(8, 8) { HasData = true };
                for (var i = 0; i < 64; i++)
                    frame.Data[i] = 100 + (i / 8 % 4) * 4 + i % 4;
                frame.Data[9] = 1000000;
                return frame;
            }

            Assert.True(Run(finder, new HashSet<int>(), k => capture.ComputeFrame(MakeSmallFrame(k)), 100));

            Assert.Contains(9, finder.BadIndexes);
            // Sixteen values: the median is the mean of the eighth and ninth, 108 and 109 with the
            // hot pixel, 107 and 108 without, taken whole.
            Assert.Equal(108, responseLevel.CorrectedFrame[9]);
            Assert.Equal(108, responseLevel.SectionMedian[0]);
            Assert.Equal(107, responseLevel.SectionMedian[63]);
        }

        [Fact]
        public void AFinder_CountsOnlyFramesWithData_AndEndsWithNothingFoundWhenTheFrameSizeChanges()
        {
            var (finder, capture) = Create(typeof(PercentageMeanPixelFinder));
            Frame Empty(int k)
            {
                var frame = MakeFrame(k);
                frame.HasData = false;
                return frame;
            }

            // Twenty frames without data and fifteen with: too few for its sixteen.
            Assert.False(Run(finder, new HashSet<int>(), k => capture.ComputeFrame(k < 20 ? Empty(k) : MakeFrame(k)), 35));
            Assert.True(finder.Finding);
            Assert.Empty(finder.BadIndexes);

            capture.ComputeFrame(new Frame(8, 8) { HasData = true });

            Assert.False(finder.Finding);
            Assert.Equal(finder.MaxProgress, finder.Progress);
            Assert.Empty(finder.BadIndexes);
        }
    }
}
