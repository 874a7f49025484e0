using System;
using System.IO;
using System.Linq;
using System.Threading;
using Fenreria.Interfaces;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.Vimba;
using Fenreria.Remoting;
using Fenreria.Shared;
using Fenreria.Source.Vimba;
using Xunit;

namespace Fenreria.Tests.Cameras
{
    /// <summary>
    /// The Vimba cameras' plug-in (038) on the stand-in of the Vimba SDK's C library (stubs/VimbaC), whose one
    /// GigE camera (a GT5120, the SP504S) the VIMBA_* variables present.
    /// </summary>
    public sealed class VimbaCameraTests : IDisposable
    {
        private readonly VimbaCoreLogicTrunk _trunk = new VimbaCoreLogicTrunk();

        public void Dispose()
        {
            _trunk.Dispose();
        }

        private IRawDataSource Connect()
        {
            var camera = Assert.Single(((IRawDataSourceEnumerator)_trunk.GetInterfaceX(RawDataSourceInterfaces.ENUMERATOR.ToString())).EnumerateDataSources());
            var source = (IRawDataSource)_trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString());
            Assert.True(source.Connect(camera));
            return source;
        }

        [Fact]
        public void DataServerEnumeration_FindsTheCamera_WhichDeliversAFrameOfTheRegionSet()
        {
            var server = new Fenreria.DataServer.DataServer(new ManualResetEventSlim(), new ConsoleChannel(), ChannelBuilder.Default);
            var camera = Assert.Single(server.EnumerateParentDll(new FileInfo(typeof(VimbaCoreLogicTrunk).Assembly.Location)));
            Assert.Equal(("SP504S", "06178", "Fenreria.Source.Vimba.dll"), (camera.ModelNumber, camera.SerialNumber, camera.FileName));

            var source = Connect();
            // The SP504S starts binned 2 by 2 with 10 bit pixels.
            Assert.Equal((2560, 2560, 2, DataEncoding.L16_10), (source.CurrentFrameFormat.Width, source.CurrentFrameFormat.Height, source.CurrentFrameFormat.BinningX, source.CurrentFrameFormat.BitEncoding));
            Assert.True(source.SetROIFormat(new ROIFormat(200, 100, 40, 20, 1)));
            var frames = Enumerable.Range(0, 3).Select(_ => CameraFrames.Allocate(source.CurrentFrameFormat)).ToArray();
            // As the data server's provider (014) captures: shared buffers, start, read.
            var capture = (IRawCapture)_trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_CAPTURE.ToString());
            capture.SetSharedBuffers(frames);
            capture.Start();
            var frame = frames[0];
            var read = capture.Read(ref frame);
            capture.Stop();

            Assert.True(read);
            Assert.Equal((200, 100, 10), (frame.Width, frame.Height, frame.BitsPerPixel));
            // The camera's ramp of 10 bit pixels in 16 bit words: each its column plus the frame's number.
            var pixels = new ushort[200 * 100];
            Buffer.BlockCopy(frame.Data, 0, pixels, 0, pixels.Length * 2);
            var first = pixels[0];
            Assert.Equal(Enumerable.Range(first, 200).Select(i => (ushort)i), pixels.Take(200));
            Assert.Equal(pixels.Take(200), pixels.Skip(99 * 200).Take(200));
        }

        [Fact]
        public void Binning_IsSquarePowersOfTwo_UpTo2x2OnTheSP504S_AndBinsTheRegionInTheCamerasSteps()
        {
            var source = Connect();
            var binning = (IBinning)_trunk.GetInterfaceX(RawDataSourceInterfaces.BINNING.ToString());
            // The camera bins up to 4 fold; the SP504S is kept to 2 by 2.
            Assert.Equal(new[] { "1x1", "2x2" }, binning.GetSupportedBinning());

            // 1000 x 800 sensor pixels at (104, 40), binned: 500 x 400 at (52, 20), in the camera's steps of 8 columns and 4 rows.
            Assert.True(source.SetROIFormat(new ROIFormat(1000, 800, 104, 40, 2)));
            var format = source.CurrentFrameFormat;
            Assert.Equal((504, 400, 48, 20, 2, 2), (format.Width, format.Height, format.OffsetX, format.OffsetY, format.BinningX, format.BinningY));
            Assert.Equal("2x2", binning.Binning);

            binning.Binning = "4x4";
            Assert.Equal("2x2", binning.Binning);
        }

        [Fact]
        public void AFeatureValueTheCameraRefuses_IsAVMBExceptionNamingTheSdkError()
        {
            Connect();
            var api = (IVimbaAPI)_trunk.GetInterfaceX(VimbaInterfaces.API.ToString());

            var error = Assert.Throws<VMBException>(() => api.SetVimbaEnum(VimbaFeature.PixelFormat, "Mono16"));

            Assert.Equal("VmbFeatureEnumSet(PixelFormat = Mono16) failed: VmbErrorInvalidValue (-11)", error.Message);
            Assert.Equal("Mono10", api.GetVimbaEnum(VimbaFeature.PixelFormat));
        }
    }
}
