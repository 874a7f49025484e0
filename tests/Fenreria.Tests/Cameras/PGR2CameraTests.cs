using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fenreria.Interfaces;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Remoting;
using Fenreria.Shared;
using Fenreria.Source.PGR2;
using Fenreria.Source.PGR2.API;
using FlyCapture2Managed;
using Xunit;

namespace Fenreria.Tests.Cameras
{
    /// <summary>
    /// The PGR2 cameras' plug-in (102, 103) on the FlyCapture2Managed stand-in, whose one camera the
    /// FLYCAPTURE2_* variables present.
    /// </summary>
    public sealed class PGR2CameraTests : IDisposable
    {
        private const string Serial = "15123456";
        private readonly PGRCoreLogicTrunk _trunk = new PGRCoreLogicTrunk();

        public PGR2CameraTests()
        {
            Environment.SetEnvironmentVariable("FLYCAPTURE2_MODEL", "Chameleon3 CM3-U3-28S4M");
            Environment.SetEnvironmentVariable("FLYCAPTURE2_SERIAL", Serial);
        }

        public void Dispose()
        {
            _trunk.Dispose();
            Environment.SetEnvironmentVariable("FLYCAPTURE2_MODEL", null);
            Environment.SetEnvironmentVariable("FLYCAPTURE2_SERIAL", null);
        }

        private IRawDataSource Connect()
        {
            var source = (IRawDataSource)_trunk.GetInterfaceX(RawDataSourceInterfaces.IRawDataSource.ToString());
            // The serial must match FLYCAPTURE2_SERIAL, or Connect fails.
            Assert.True(source.Connect(Serial));
            return source;
        }

        [Fact]
        public void DataServerEnumeration_FindsTheCamera_WhichDeliversAFrameOfTheRegionSet()
        {
            var server = new Fenreria.DataServer.DataServer(new ManualResetEventSlim(), new ConsoleChannel(), ChannelBuilder.Default);
            var camera = Assert.Single(server.EnumerateParentDll(new FileInfo(typeof(PGRCoreLogicTrunk).Assembly.Location)));
            Assert.Equal(("Chameleon3 CM3-U3-28S4M", Serial, "Fenreria.Source.PGR2.dll"), (camera.ModelNumber, camera.SerialNumber, camera.FileName));

            var source = Connect();
            ((IBitsPerPixel)_trunk.GetInterfaceX(RawDataSourceInterfaces.BITSPERPIXEL.ToString())).BitsPerPixel = 8;
            // The bit depth is set before the region, and the frame comes out 200 x 100 in L8 as
            // asserted below.
            Assert.True(source.SetROIFormat(new ROIFormat(200, 100, 40, 20, 1)));
            var frame = CameraFrames.Allocate(source.CurrentFrameFormat);
            var capture = (IRawCapture)_trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_CAPTURE.ToString());
            capture.Start();
            var read = capture.Read(ref frame);
            capture.Stop();

            Assert.True(read);
            Assert.Equal((200, 100, DataEncoding.L8), (frame.Width, frame.Height, frame.BitEncoding));
            // The camera's ramp: each pixel its column plus the frame's number.
            var bytes = CameraFrames.Bytes(frame);
            // The first frame is number 0, so row 0 is 0..199. Row 99 must equal it.
            Assert.Equal(Enumerable.Range(0, 200).Select(i => (byte)i), bytes.Take(200));
            Assert.Equal(bytes.Take(200), bytes.Skip(99 * 200).Take(200));
        }

        [Fact]
        public void AFormatChosenByName_IsItsFormat7Mode_AndKeepsTheBitDepth()
        {
            var source = Connect();
            Assert.Equal(new[] { "640 x 480 1x1", "320 x 240 2x2" }, source.GetSupportedFrameFormats());
            ((IBitsPerPixel)_trunk.GetInterfaceX(RawDataSourceInterfaces.BITSPERPIXEL.ToString())).BitsPerPixel = 12;

            // Matches "320 x 240 2x2" by its name without the binning suffix.
            Assert.True(source.SetFrameFormatByName("320 x 240"));

            var format = source.CurrentFrameFormat;
            Assert.Equal((320, 240, 2, DataEncoding.L16_12), (format.Width, format.Height, format.BinningX, format.BitEncoding));
            Assert.Equal("320 x 240 2x2", source.CurrentFrameFormatName);
            // A name that no mode has is refused with false, not an exception.
            Assert.False(source.SetFrameFormatByName("1024 x 768"));
        }

        [Fact]
        public void AnExposureTheCameraRefuses_IsAPGR2ExceptionCarryingTheSdkError()
        {
            Connect();
            var egb = (IEGB)_trunk.GetInterfaceX(RawDataSourceInterfaces.EGB.ToString());

            var error = Assert.Throws<PGR2Exception>(() => egb.Exposure = 5000);

            Assert.Equal(ErrorType.InvalidParameter, Assert.IsType<FC2Exception>(error.InnerException).Type);
        }

        [Fact]
        public void AfterARefusedExposure_AnotherThreadCanSetOne()
        {
            Connect();
            var egb = (IEGB)_trunk.GetInterfaceX(RawDataSourceInterfaces.EGB.ToString());
            Assert.Throws<PGR2Exception>(() => egb.Exposure = 5000);

            // Exposure writes are serialised by a process-wide mutex, which the refused write must release.
            var write = Task.Run(() => egb.Exposure = 10);

            // The wait is bounded, so a mutex left held fails the test instead of hanging it.
            Assert.True(write.Wait(TimeSpan.FromSeconds(10)));
            // Compared to one decimal place.
            Assert.Equal(10, egb.Exposure, 1);
        }
    }
}
