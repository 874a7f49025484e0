using System;
using System.IO;
using System.Linq;
using System.Threading;
using Fenreria.Interfaces;
using Fenreria.Interfaces.PGRCamera;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Remoting;
using Fenreria.Shared;
using Fenreria.Source.PGRCamera;
using Xunit;

namespace Fenreria.Tests.Cameras
{
    /// <summary>
    /// The PGR cameras' plug-in (105, 106) on the stand-in of the FlyCapture C libraries (stubs/FlyCapture),
    /// whose one camera the PGRFLYCAPTURE_* variables present: by default a Grasshopper with the 640 x 480
    /// sensor (GRAS03) on an S800 bus.
    /// </summary>
    public sealed class PGRCameraTests : IDisposable
    {
        private const string Serial = "7110042";
        private readonly PGRCoreLogicTrunk _trunk = new PGRCoreLogicTrunk();

        public PGRCameraTests()
        {
            Environment.SetEnvironmentVariable("PGRFLYCAPTURE_SERIAL", Serial);
        }

        public void Dispose()
        {
            _trunk.Dispose();
            Environment.SetEnvironmentVariable("PGRFLYCAPTURE_SERIAL", null);
        }

        private IRawDataSource Connect()
        {
            // This plug-in registers the source as RAW_DATA_SOURCE, where PGR2's uses
            // IRawDataSource.
            var source = (IRawDataSource)_trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString());
            Assert.True(source.Connect(Serial));
            return source;
        }

        [Fact]
        public void DataServerEnumeration_FindsTheCamera_WhichDeliversAFrameOfTheRegionSet()
        {
            var server = new Fenreria.DataServer.DataServer(new ManualResetEventSlim(), new ConsoleChannel(), ChannelBuilder.Default);
            var camera = Assert.Single(server.EnumerateParentDll(new FileInfo(typeof(PGRCoreLogicTrunk).Assembly.Location)));
            Assert.Equal(("GRAS03", Serial, "Fenreria.Source.PGRCamera.dll"), (camera.ModelNumber, camera.SerialNumber, camera.FileName));

            var source = Connect();
            // The region is accepted only after the CustomROI format is chosen.
            Assert.True(source.SetFrameFormatByName("CustomROI"));
            Assert.True(source.SetROIFormat(new ROIFormat(200, 100, 40, 20, 1)));
            // Two buffers of the current 200 x 100 format, handed to the capture as the data
            // server does.
            var frames = Enumerable.Range(0, 2).Select(_ => CameraFrames.Allocate(source.CurrentFrameFormat)).ToArray();
            // As the data server's provider (014) captures: shared buffers, start, read.
            var capture = (IRawCapture)_trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_CAPTURE.ToString());
            capture.SetSharedBuffers(frames);
            capture.Start();
            // The read fills the first shared buffer.
            var frame = frames[0];
            var read = capture.Read(ref frame);
            capture.Stop();

            Assert.True(read);
            Assert.Equal((200, 100, 12), (frame.Width, frame.Height, frame.BitsPerPixel));
            // The camera's ramp of its 12 bit converter in 16 bit words: each pixel its column plus the frame's number.
            var pixels = new ushort[200 * 100];
            // Two bytes a pixel: 200 x 100 pixels take 40000 bytes.
            Buffer.BlockCopy(frame.Data, 0, pixels, 0, pixels.Length * 2);
            Assert.Equal(Enumerable.Range(0, 200).Select(i => (ushort)i), pixels.Take(200));
            Assert.Equal(pixels.Take(200), pixels.Skip(99 * 200).Take(200));
        }

        [Fact]
        public void TheFrameRatesOffered_AreThoseWhosePacketsTheBusCarries_AndTheFastestIsChosen()
        {
            var source = Connect();
            var frameRate = (IPGRFrameRate)_trunk.GetInterfaceX(RawDataSourceInterfaces.FRAMERATE.ToString());
            // 640 x 480 pixels of 16 bits at 60 fps would take 4608 bytes a cycle, more than S800's 4096.
            Assert.Equal(new[] { "640 x 480 1x1 Binning" }, source.GetSupportedFrameFormats());
            Assert.Equal(new[] { 1.875, 3.75, 7.5, 15, 30 }, frameRate.GetSupportedFrameRates());
            // The fastest rate that the bus allows is the one chosen.
            Assert.Equal(30, frameRate.FrameRate);

            // Eight bit pixels (the Y8 mode) halve the packets.
            ((IBitsPerPixel)_trunk.GetInterfaceX(RawDataSourceInterfaces.BITSPERPIXEL.ToString())).BitsPerPixel = 8;
            Assert.Equal(DataEncoding.L8, source.CurrentFrameFormat.BitEncoding);
            Assert.Equal(new[] { 1.875, 3.75, 7.5, 15, 30, 60 }, frameRate.GetSupportedFrameRates());
        }

        [Fact]
        public void ABinnedRegion_PutsTheCameraInItsBinnedFormat7Mode()
        {
            var source = Connect();
            Assert.True(source.SetFrameFormatByName("CustomROI"));
            // Binning 2 halves the region: 200 x 120 becomes 100 x 60 in Format7 mode 1.
            Assert.True(source.SetROIFormat(new ROIFormat(200, 120, 40, 20, 2)));

            var api = (IPGRAPI)_trunk.GetInterfaceX(PGRInterfaces.PGR_CAMERA_API.ToString());
            api.Fc2GetFormat7Configuration(Serial, out var settings, out _, out _);
            Assert.Equal((1, 100u, 60u), (settings.mode, settings.width, settings.height));
        }

        [Fact]
        public void TheTriggerOptionsSaved_AreRestored()
        {
            Connect();
            var trigger = (IPGRTrigger)_trunk.GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString());
            trigger.PreTrigger = true;
            trigger.PhotodiodeAccessory = true;
            // The state is taken while both options are on, then both are cleared, so only
            // SetState can turn them back on.
            var state = trigger.GetState();
            trigger.PreTrigger = false;
            trigger.PhotodiodeAccessory = false;

            trigger.SetState(state);

            Assert.Equal((true, true), (trigger.PreTrigger, trigger.PhotodiodeAccessory));
        }

        [Fact]
        public void AStartThatTheLibraryRefuses_IsTheSourcesExceptionNamingTheError()
        {
            Connect();
            var capture = (IRawCapture)_trunk.GetInterfaceX(RawDataSourceInterfaces.RawCapture.ToString());

            // Without shared buffers there is no capture context for the library to start.
            var error = Assert.Throws<Exception>(() => capture.Start());

            // The message is the method's name followed by the library's error code name.
            Assert.Equal("PGRRawDataSource::Start - " + FlyCaptureError.FLYCAPTURE_INVALID_CONTEXT, error.Message);
        }
    }
}
