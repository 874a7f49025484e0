/*
 * Tests the Pyrocam III plug-in's trunk and raw data source end to end. Each test sets
 * PYROCAM3_SERIAL, connects through Connect and reads frames with ReadFrame, which starts and
 * stops the capture around a single read. The tests cover enumeration by the data server and by
 * the trunk, the frame's size and pixel ramp, calibration and bad pixel correction, gain and
 * exposure events, reconnecting during a capture, and the error from a closed camera. Dispose
 * clears the variable so no later test sees this test's camera.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Pyrocam.III;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Remoting;
using Fenreria.Shared;
using Fenreria.Source.Pyrocam.III;
using Xunit;

namespace Fenreria.Tests.Cameras
{
    /// <summary>
    /// The Pyrocam III's plug-in (111, 058) on its device's stand-in (stubs/PyrocamIIIDevice), whose one
    /// camera PYROCAM3_SERIAL names; each test names a camera of its own, fresh from power-up.
    /// </summary>
    public sealed class PyrocamIIICameraTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets a trunk of its own, which
        /// Dispose releases.
        /// </summary>
        private readonly PyrocamIIICoreLogicTrunk _trunk = new PyrocamIIICoreLogicTrunk();

        public void Dispose()
        {
            _trunk.Dispose();
            Environment.SetEnvironmentVariable("PYROCAM3_SERIAL", null);
        }

        private PyrocamIIIRawDataSource Connect(string serial)
        {
            // The variable must be set before the source connects, since it names the one camera
            // the device presents; an Assert fails the test if that serial does not connect.
            Environment.SetEnvironmentVariable("PYROCAM3_SERIAL", serial);
            var source = (PyrocamIIIRawDataSource)_trunk.GetInterfaceX(RawDataSourceInterfaces.IRawDataSource.ToString());
            Assert.True(source.Connect(serial));
            return source;
        }

        private static IRawFrame ReadFrame(IRawCapture capture, IRawFrameFormat format)
        {
            // The frame is sized from the format passed in, so callers pass the source's current
            // format after any change to it.
            var frame = CameraFrames.Allocate(format);
            capture.Start();
            // Read takes the frame by ref, and the frame returned is whatever Read leaves in that
            // reference.
            Assert.True(capture.Read(ref frame));
            // Stopping after each read lets the next ReadFrame start the capture again.
            capture.Stop();
            return frame;
        }

        [Fact]
        public void DataServerEnumeration_FindsTheCamera_WhichDeliversItsFrame()
        {
            // Enumeration finds the camera through this variable, so it is set before the data
            // server looks at the plug-in's assembly.
            Environment.SetEnvironmentVariable("PYROCAM3_SERIAL", "3105");
            var server = new Fenreria.DataServer.DataServer(new ManualResetEventSlim(), new ConsoleChannel(), ChannelBuilder.Default);
            var camera = Assert.Single(server.EnumerateParentDll(new FileInfo(typeof(PyrocamIIICoreLogicTrunk).Assembly.Location)));
            Assert.Equal(("Pyrocam_III_HR", "3105", "Fenreria.Source.Pyrocam.III.dll"), (camera.ModelNumber, camera.SerialNumber, camera.FileName));

            var source = Connect("3105");
            var frame = ReadFrame((IRawCapture)_trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_CAPTURE.ToString()), source.CurrentFrameFormat);

            // 14 bits per pixel are held in 16 bit words, so the copy below takes 124 × 124 × 2
            // bytes.
            Assert.Equal((124, 124, 14), (frame.Width, frame.Height, frame.BitsPerPixel));
            // The camera's ramp of 16 bit pixels: each its column plus the frame's number.
            var pixels = new ushort[124 * 124];
            Buffer.BlockCopy(frame.Data, 0, pixels, 0, pixels.Length * 2);
            // The first row runs 0 to 123, so the frame's number added to the ramp is 0 for this
            // frame.
            Assert.Equal(Enumerable.Range(0, 124).Select(i => (ushort)i), pixels.Take(124));
            // Row 123 repeats row 0, so every row carries the same ramp.
            Assert.Equal(pixels.Take(124), pixels.Skip(123 * 124).Take(124));
            Assert.Equal(50, frame.FrameRate);
        }

        [Fact]
        public void EnumeratingThroughTheTrunk_LeavesItsConnectedCameraDelivering()
        {
            var source = Connect("3109");
            var enumerator = (IRawDataSourceEnumerator)_trunk.GetInterfaceX(RawDataSourceInterfaces.IRawDataSourceEnumerator.ToString());
            // Enumerating while the camera is connected lists only that camera.
            Assert.Equal("3109", Assert.Single(enumerator.EnumerateDataSources()).SerialNumber);

            var frame = ReadFrame(source, source.CurrentFrameFormat);

            Assert.Equal((124, 124), (frame.Width, frame.Height));
        }

        [Fact]
        public void Calibrating_LeavesValidFrames_WhichTheCameraThenCorrects()
        {
            var source = Connect("3106");
            var capture = (IRawCapture)source;
            Assert.False(source.BadPixValid);
            Assert.False(source.GainCorrectionValid);

            Assert.True(source.CalibrateCamera());
            // The valid flags are checked after a frame is read, while correction itself stays off
            // until it is set.
            ReadFrame(capture, source.CurrentFrameFormat);
            Assert.True(source.BadPixValid);
            Assert.True(source.GainCorrectionValid);
            Assert.False(source.BadPixCorrection);

            source.SetBadPixCorrection(true);
            var corrected = ReadFrame(capture, source.CurrentFrameFormat);
            Assert.Equal(ProcessingStatus.NotDone, corrected.Ultracaled);
            // 16 << 17 is 2,097,152.
            Assert.Equal(16 << 17, corrected.SubtractionOffset);

            // Chopper frames have a calibration of their own, which this camera has not made.
            source.TriggerMethod = PyrocamConsoleStructTriggerMethod.CHOPPER;
            // A frame is read under the new trigger before the flag is checked.
            ReadFrame(capture, source.CurrentFrameFormat);
            Assert.False(source.BadPixValid);
        }

        /// <summary>
        /// A listener for gain and exposure changes, such as 059's gain and exposure bar registers (its start waits for
        /// both), is handed both on its refresh.
        /// </summary>
        [Fact]
        public void AGainAndExposureListener_IsHandedBothOnItsRefresh()
        {
            var source = Connect("3108");
            var router = new EGBRouter("test");
            object gainFrom = null, exposureFrom = null;
            router.GainChange += sender => gainFrom = sender;
            router.ExposureChange += sender => exposureFrom = sender;

            // The router must be registered before EventRefresh, which hands it the source's
            // current gain and exposure.
            Assert.True(_trunk.AddCallback(router));
            _trunk.EventRefresh(router);

            // Assert.Same checks identity: the connected source itself is the sender of both
            // events.
            Assert.Same(source, gainFrom);
            Assert.Same(source, exposureFrom);
        }

        [Fact]
        public void ACameraDisconnectedWhileCapturing_CapturesAgainOnceReconnectedAndStarted()
        {
            var source = Connect("3110");
            var capture = (IRawCapture)source;
            // The capture is still running when the camera disconnects, and ReadFrame starts it
            // again after the reconnect.
            capture.Start();
            source.Disconnect();

            Assert.True(source.Connect("3110"));
            var frame = ReadFrame(capture, source.CurrentFrameFormat);

            Assert.Equal((124, 124), (frame.Width, frame.Height));
        }

        [Fact]
        public void ADeviceCallOnAClosedCamera_IsAPyrocamIIIExceptionCarryingTheWin32Error()
        {
            var source = Connect("3107");
            source.Disconnect();

            // Status is a property, so the device call happens when it is read inside the lambda.
            var error = Assert.Throws<PyrocamIIIException>(() => source.Status);

            Assert.Equal(6, Assert.IsType<Win32Exception>(error.InnerException).NativeErrorCode);
        }
    }
}
