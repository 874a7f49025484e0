using System;
using System.IO;
using System.Threading;
using Fenreria.Interfaces;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.SP;
using Fenreria.Remoting;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using Xunit;

namespace Fenreria.Tests.Cameras
{
    /// <summary>
    /// The SP plug-in (114 + 115) as the data server takes it from bin/, on the SPAPIDLL stand-in,
    /// whose one camera (an SP620U) SPAPIDLL_SERIAL presents.
    /// </summary>
    [Collection(CameraSettings.Collection)]
    public sealed class SPCameraTests : IDisposable
    {
        /// <summary>
        /// Camera(Serial) has to match the serial that SPAPIDLL_SERIAL presents, or Connect fails
        /// as in the last test.
        /// </summary>
        private const string Serial = "62001";
        private static readonly string Plugin = Path.Combine(ProgramRunner.BinFolder, "Fenreria.Source.SPCamera.dll");
        private readonly ICoreLogicTrunk _trunk;

        public SPCameraTests()
        {
            // The serial is set before the trunk that loads the plug-in is made.
            Environment.SetEnvironmentVariable("SPAPIDLL_SERIAL", Serial);
            _trunk = CameraSettings.CreateTrunk(Plugin);
        }

        public void Dispose()
        {
            // The API's context is shared by the process: the next test starts without one.
            ((ISPAPI)_trunk.GetInterfaceX("SP_CAMERA_API")).SPCaptureDestroyContext();
            (_trunk as IDisposable)?.Dispose();
            // The serial is cleared after disposal, so the next test in the collection sees a
            // camera only if it sets one.
            Environment.SetEnvironmentVariable("SPAPIDLL_SERIAL", null);
        }

        private IRawDataSource Source => (IRawDataSource)_trunk.GetInterfaceX("RAW_DATA_SOURCE");

        /// <summary>
        /// Mirrors the model, serial and file name that enumeration reports, so a camera can be
        /// connected without a data server.
        /// </summary>
        private static DataSourceInfo Camera(string serial) =>
            new DataSourceInfo(Environment.MachineName, "SP620U", serial, "Fenreria.Source.SPCamera.dll", "SP620U");

        [Fact]
        public void DataServerEnumeration_FindsTheCamera_WhoseCaptureDeliversAFrameOfTheVideoModeSet()
        {
            using var server = new Fenreria.DataServer.DataServer(new ManualResetEventSlim(), new ConsoleChannel(), ChannelBuilder.Default);

            var camera = Assert.Single(server.EnumerateParentDll(new FileInfo(Plugin)));
            Assert.Equal("SP620U", camera.DataSourceName);
            Assert.Equal(Serial, camera.SerialNumber);
            Assert.Equal("Fenreria.Source.SPCamera.dll", camera.FileName);

            Assert.True(Source.Connect(camera));
            Assert.True(Source.SetFrameFormatByName("800X600:1s:12bpp"));
            var pixels = CameraSettings.ReadFrame16(_trunk);

            // The camera's packed 12 bit ramp, unpacked into 800 by 600 pixels of 16 bits.
            Assert.Equal(800, pixels.GetLength(1));
            Assert.Equal(600, pixels.GetLength(0));
            // Along a row, neighbouring pixels differ by one.
            Assert.Equal(pixels[0, 0] + 1, pixels[0, 1]);
            // The ramp rises by one per column and one per row, so the far corner is the first
            // pixel plus 799 + 599 = 1398.
            Assert.Equal(pixels[0, 0] + 799 + 599, pixels[599, 799]);
        }

        [Fact]
        public void ExposureAndGain_GoToTheCamerasSteps_ExposureBelowItsTopStep_GainNotUnder2dB1()
        {
            Assert.True(Source.Connect(Camera(Serial)));
            var egb = (IEGB)_trunk.GetInterfaceX("EGB");

            // The camera's shutter runs 1 to 20000 steps of 0.05 ms; its top step is kept out.
            egb.GetExposureRange(out var min, out var max, out _, out var units);
            // 1 step of 0.05 ms is 0.05 ms; the top step, 20000, would be 1000 ms, so the maximum
            // is 19999 * 0.05 = 999.95 ms.
            Assert.Equal(0.05, min, 6);
            Assert.Equal(999.95, max, 6);
            Assert.Equal("ms", units);
            egb.Exposure = 12.34;
            // 12.34 / 0.05 = 246.8 rounds to step 247, which is 12.35 ms.
            Assert.Equal(12.35, egb.Exposure, 6);
            egb.Exposure = 5000;
            // A value above the range is clamped to the highest step kept, not refused.
            Assert.Equal(999.95, egb.Exposure, 6);

            // Its gain runs from 0 dB in steps of 0.1 dB, but the plug-in goes no lower than 2.1 dB.
            egb.GetGainRange(out var gainMin, out _, out _, out _);
            Assert.Equal(2.1, gainMin, 6);
            egb.Gain = 5.04;
            // 5.04 dB rounds to the 0.1 dB step 5.0; a value under 2.1 dB is raised to 2.1 dB.
            Assert.Equal(5.0, egb.Gain, 6);
            egb.Gain = 0;
            Assert.Equal(2.1, egb.Gain, 6);
        }

        [Fact]
        public void TheCapturePanelsLensAndGamma_ReachTheCamerasFrames_ThroughTheSourceThatTheTrunkNamesIRawDataSource()
        {
            Assert.True(Source.Connect(Camera(Serial)));
            // The capture panel (116) sets them on the source that the trunk gives under this name.
            var panelSource = (IRawDataSource)_trunk.GetInterfaceX(RawDataSourceInterfaces.IRawDataSource.ToString());
            panelSource.Lens = true;
            panelSource.Gamma = 2.5;

            var frame = CameraFrames.Allocate(Source.CurrentFrameFormat);
            var capture = (IRawCapture)_trunk.GetInterfaceX("RAW_CAPTURE");
            // The same frame is handed in as the shared buffer before Start and then read into.
            capture.SetSharedBuffers(new[] { frame });
            capture.Start();
            var read = capture.Read(ref frame);
            capture.Stop();

            Assert.True(read);
            Assert.Equal((true, 2.5), (frame.Lens, frame.Gamma));
        }

        [Fact]
        public void ADepthNotInTheSupportedList_LeavesTheCamerasFormatAsItWas()
        {
            Assert.True(Source.Connect(Camera(Serial)));
            Assert.True(Source.SetFrameFormatByName("800X600:1s:12bpp"));
            var bitsPerPixel = (IBitsPerPixel)_trunk.GetInterfaceX("BITS_PER_PIXEL");
            Assert.DoesNotContain(16, bitsPerPixel.GetSupportedBitsPerPixel());

            // The setter refuses without throwing; only the unchanged format shows the refusal.
            bitsPerPixel.BitsPerPixel = 16;

            Assert.Equal((800, 600, 12), (Source.CurrentFrameFormat.Width, Source.CurrentFrameFormat.Height, Source.CurrentFrameFormat.BitsPerPixel));
        }

        [Fact]
        public void ACustomRegionThatTheCameraRejects_IsRefused_AndARunningCameraRunsOn()
        {
            Assert.True(Source.Connect(Camera(Serial)));
            var capture = (IRawCapture)_trunk.GetInterfaceX("RAW_CAPTURE");
            // Capture runs while the region is offered, so the check below is that the refusal
            // leaves it running.
            capture.Start();

            // Wider than the camera's 1600 pixel sensor.
            Assert.False(Source.AddCustomFrameFormat(new RawFrame(2000, 600, DataEncoding.L16_12)));

            Assert.True(((ISPAPI)_trunk.GetInterfaceX("SP_CAMERA_API")).SPCaptureCameraStarted());
            capture.Stop();
        }

        [Fact]
        public void ACameraNotOnTheBus_FailsToConnect_WithTheAPIsError()
        {
            // A serial the bus does not present makes Connect throw the API's exception instead of
            // returning false.
            var refused = Assert.Throws<SPAPIException>(() => Source.Connect(Camera("99999")));

            Assert.Equal("Failed call to \"SPCaptureInitialize()\" returned SP_CAPTURE_COULD_NOT_OPEN_DEVICE_HANDLE", refused.Message);
        }
    }
}
