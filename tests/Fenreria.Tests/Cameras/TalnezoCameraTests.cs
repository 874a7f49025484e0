using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Remoting;
using Fenreria.TreePattern.Interfaces;
using Xunit;

namespace Fenreria.Tests.Cameras
{
    /// <summary>
    /// The Talnezo plug-in (119 over 122's XCamera) as the data server takes it from bin/, on the
    /// Xeneth stand-in, whose one camera (an XEVA-USB, 320 by 256 pixels of 12 bits) XENETH_SERIAL
    /// presents. The plug-in's own API is reached as the trunk holds it, by its members' names.
    /// </summary>
    [Collection(CameraSettings.Collection)]
    public sealed class TalnezoCameraTests : IDisposable
    {
        private const string Serial = "12345";
        private static readonly string Plugin = Path.Combine(ProgramRunner.BinFolder, "Fenreria.Source.TalnezoCamera.dll");
        private readonly ICoreLogicTrunk _trunk;

        public TalnezoCameraTests()
        {
            Environment.SetEnvironmentVariable("XENETH_SERIAL", Serial);
            _trunk = CameraSettings.CreateTrunk(Plugin);
        }

        public void Dispose()
        {
            // Disconnect comes before the trunk is disposed, since Source is looked up through the
            // trunk.
            Source.Disconnect();
            (_trunk as IDisposable)?.Dispose();
            Environment.SetEnvironmentVariable("XENETH_SERIAL", null);
        }

        private IRawDataSource Source => (IRawDataSource)_trunk.GetInterfaceX("RAW_DATA_SOURCE");

        private object Call(string method, params object[] arguments)
        {
            var api = _trunk.GetInterfaceX("TALNEZO_API");
            try
            {
                // The method is found by name only: a missing name yields null and a
                // NullReferenceException, and an overloaded name makes GetMethod throw.
                return api.GetType().GetMethod(method).Invoke(api, arguments);
            }
            catch (TargetInvocationException e)
            {
                // Unwrapping lets callers see the plug-in's own exception; throwing it this way
                // replaces its stack trace.
                throw e.InnerException;
            }
        }

        private void Connect()
        {
            // The data server builds the DataSourceInfo that Connect takes, just as the
            // enumeration test checks.
            using var server = new Fenreria.DataServer.DataServer(new ManualResetEventSlim(), new ConsoleChannel(), ChannelBuilder.Default);
            var camera = Assert.Single(server.EnumerateParentDll(new FileInfo(Plugin)));
            Assert.True(Source.Connect(camera));
        }

        [Fact]
        public void DataServerEnumeration_FindsTheCamera_WhoseCaptureDeliversAFullFrame()
        {
            using var server = new Fenreria.DataServer.DataServer(new ManualResetEventSlim(), new ConsoleChannel(), ChannelBuilder.Default);

            var camera = Assert.Single(server.EnumerateParentDll(new FileInfo(Plugin)));
            Assert.Equal("TalneZo-XEVA", camera.DataSourceName);
            Assert.Equal(Serial, camera.SerialNumber);
            Assert.Equal("Fenreria.Source.TalnezoCamera.dll", camera.FileName);

            Assert.True(Source.Connect(camera));
            var pixels = CameraSettings.ReadFrame16(_trunk);

            Assert.Equal(320, pixels.GetLength(1));
            Assert.Equal(256, pixels.GetLength(0));
            // Far corner: the first pixel plus 319 + 255 = 574.
            Assert.Equal(pixels[0, 0] + 319 + 255, pixels[255, 319]);
        }

        [Fact]
        public void AnExposureInMilliseconds_IsTheCamerasIntegrationTimeInMicroseconds_ReadBackByName()
        {
            Connect();
            var egb = (IEGB)_trunk.GetInterfaceX("EGB");

            egb.Exposure = 2.5;

            // 2.5 ms is 2500 µs; the reply comes boxed as uint, so the expected value must be a
            // uint too.
            Assert.Equal(2500u, Call("GetIntegrationTime"));
            Assert.Equal(2.5, egb.Exposure);
        }

        [Fact]
        public void TriggerInTurnedOnAgainAfterAReconnect_PutsTheCameraBackOnItsTrigger()
        {
            Connect();
            var trigger = (ITrigger)_trunk.GetInterfaceX("TRIGGER");
            trigger.TriggerIn = true;
            Source.Disconnect();

            // Connecting puts the camera back into continuous capture.
            Connect();
            // After the reconnect the trigger reads off, so it must be turned on again.
            Assert.False(trigger.TriggerIn);
            trigger.TriggerIn = true;

            Assert.True(trigger.TriggerIn);
        }

        [Fact]
        public void ACalibrationPackThatIsNotThere_FailsWithTheSDKsMessage()
        {
            Connect();

            // The folder is new and empty, so the pack cannot be there.
            var failed = Assert.ThrowsAny<Exception>(() => Call("LoadCalibrationPack", Path.Combine(ProgramRunner.NewTempFolder(), "missing.xca")));

            // The type is checked by name because the plug-in's API is reached here only through
            // reflection.
            Assert.Equal("TalnezoCameraException", failed.GetType().Name);
            Assert.Equal("File or data not found.", failed.Message);
        }
    }
}
