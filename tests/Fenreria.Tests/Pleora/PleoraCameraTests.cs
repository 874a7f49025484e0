/*
 * Exercises the GigE camera core through one PleoraCoreLogicTrunk per test, against the single
 * camera that the PVDOTNET_* environment variables describe. The constructor publishes vendor,
 * model and serial. Each test then either enumerates through a DataServer or connects a
 * PleoraRawDataSource to the shared trunk and reads interfaces back off that trunk. Dispose
 * disposes the trunk and clears every variable, so settings such as an address set by one test do
 * not carry into the next. xUnit makes a new instance for each test, so this setup and teardown
 * run around each one.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Pleora;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Remoting;
using Fenreria.Shared;
using Fenreria.Source.Pleora;
using Fenreria.Source.Pleora.API;
using Xunit;

namespace Fenreria.Tests.Pleora
{
    /// <summary>
    /// The GigE camera core (108, 109) on the PvDotNet stand-in, whose one camera the PVDOTNET_*
    /// variables present, here as a Pyrocam IV.
    /// </summary>
    public sealed class PleoraCameraTests : IDisposable
    {
        private const string Serial = "40123";
        /// <summary>
        /// All four variables Dispose clears; PVDOTNET_ADDRESS is set by only one test, but it is
        /// listed here so it is removed after that test.
        /// </summary>
        private static readonly string[] Settings = { "PVDOTNET_VENDOR", "PVDOTNET_MODEL", "PVDOTNET_SERIAL", "PVDOTNET_ADDRESS" };
        /// <summary>
        /// One trunk per test instance; the sources connect through it and the tests query its
        /// interfaces directly.
        /// </summary>
        private readonly PleoraCoreLogicTrunk _trunk = new PleoraCoreLogicTrunk();

        public PleoraCameraTests()
        {
            Environment.SetEnvironmentVariable("PVDOTNET_VENDOR", "Fenreria");
            Environment.SetEnvironmentVariable("PVDOTNET_MODEL", "Pyrocam IV");
            Environment.SetEnvironmentVariable("PVDOTNET_SERIAL", Serial);
        }

        public void Dispose()
        {
            _trunk.Dispose();
            foreach (var setting in Settings)
            {
                // Passing null deletes the variable from the process environment rather than
                // setting it to an empty value.
                Environment.SetEnvironmentVariable(setting, null);
            }
        }

        [Fact]
        public void DataServerEnumeration_FindsTheCameraAsThePluginThatServesIt()
        {
            using var server = new Fenreria.DataServer.DataServer(new ManualResetEventSlim(), new ConsoleChannel(), ChannelBuilder.Default);

            // The assembly enumerated is the one holding the trunk, yet the entry found names a
            // different file (see the FileName check below).
            var found = server.EnumerateParentDll(new FileInfo(typeof(PleoraCoreLogicTrunk).Assembly.Location));

            // Assert.Single fails on zero or several entries and otherwise returns the one entry.
            var camera = Assert.Single(found);
            Assert.Equal("Pyrocam IV", camera.ModelNumber);
            Assert.Equal(Serial, camera.SerialNumber);
            Assert.Equal("Fenreria.Source.Pyrocam.IV.dll", camera.FileName);
        }

        [Fact]
        public void CameraOutsideTheAdapterSubnet_FoundByTheDataServer_ConnectsAndStartsItsStream()
        {
            // A new camera at an address that the loopback adapter's subnet does not hold: its entry is marked.
            Environment.SetEnvironmentVariable("PVDOTNET_SERIAL", "40124");
            Environment.SetEnvironmentVariable("PVDOTNET_ADDRESS", "10.0.0.5");
            using var server = new Fenreria.DataServer.DataServer(new ManualResetEventSlim(), new ConsoleChannel(), ChannelBuilder.Default);
            var camera = Assert.Single(server.EnumerateParentDll(new FileInfo(typeof(PleoraCoreLogicTrunk).Assembly.Location)));
            // The marked entry's MachineName begins with the camera's address between underscores.
            Assert.StartsWith("_10.0.0.5_", camera.MachineName);

            var source = new PleoraRawDataSource(_trunk);
            Assert.True(source.Connect(camera));
            ((IRawCapture)source).Start();
            // The stream state is read while connected but asserted only after Disconnect, so a
            // failing assertion cannot skip the disconnect.
            var streaming = ((IPleoraStream)_trunk.GetInterfaceX("STREAM")).IsOpen;
            source.Disconnect();

            Assert.True(streaming);
        }

        [Fact]
        public void ConnectedRawDataSource_DeliversAFrameOfTheSizeItsParametersSet()
        {
            var source = new PleoraRawDataSource(_trunk);
            Assert.True(source.Connect(Serial));
            source.UseParameters(p =>
            {
                p.GetIntegerParameter("Width").Value = 64;
                p.GetIntegerParameter("Height").Value = 16;
                p.GetEnumParameter("PixelFormat").Value = (int)PleoraPixelFormat.Mono8;
            });
            // Six frames of 128 by 32, larger than the 64 by 16 image set above, so the bytes the
            // camera does not write can be checked to stay zero.
            var frames = Enumerable.Range(0, 6).Select(_ => (IRawFrame)new RawFrame(128, 32, DataEncoding.L8, 1, 1, BinType.Binning)).ToArray();
            // As the data server's provider (014) captures: shared buffers, start, each buffer unlocked, read.
            IRawCapture capture = source;
            capture.SetSharedBuffers(frames);
            capture.Start();
            for (uint i = 0; i < frames.Length; i++)
            {
                // Every buffer is unlocked before Read, so the capture has free buffers to fill.
                capture.UnlockBuffer(i);
            }

            var frame = frames[0];
            var read = capture.Read(ref frame);
            source.Disconnect();

            Assert.True(read);
            // frame.Data is an int array; it is copied byte for byte, four bytes per element, to
            // compare the packed 8-bit pixels.
            var bytes = new byte[frame.Data.Length * sizeof(int)];
            Buffer.BlockCopy(frame.Data, 0, bytes, 0, bytes.Length);
            // 64 by 16 bytes of the camera's ramp (each byte its column), then what it did not write.
            Assert.Equal(Enumerable.Range(0, 64 * 16).Select(i => (byte)(i % 64)), bytes.Take(64 * 16));
            // Everything past byte 1024 is expected to stay zero. Before that, row r, column c
            // sits at byte 64r+c, whose value is c; for example, byte 65 is row 1, column 1, with
            // value 1.
            Assert.All(bytes.Skip(64 * 16), b => Assert.Equal(0, b));
        }

        [Fact]
        public void CameraRefusals_BecomeTheCoreExceptions()
        {
            var source = new PleoraRawDataSource(_trunk);
            Assert.True(source.Connect(Serial));

            // A value that the camera refuses: its result becomes a PleoraException with the result's text.
            var refused = Assert.Throws<PleoraException>(() => source.UseIntegerParameter("Width", p => p.Value = 100000));
            // The result carried by the exception, wrapped again, still reports failure.
            Assert.False(new PleoraResult(refused.Result).OK);
            Assert.Contains("Width", refused.Message);
            // A parameter that the camera lacks.
            var missing = Assert.Throws<ArgumentException>(() => source.UseFloatParameter("DeviceTemperature", p => p.Value = 1));
            Assert.Equal("DeviceTemperature", missing.ParamName);
        }

        [Fact]
        public void CoreException_KeepsItsResultAcrossSerialization()
        {
            var thrown = new PleoraException("Nothing was received", new PvDotNet.PvResult(PvDotNet.PvResultCode.TIMEOUT, "Nothing was received"));

            var stream = new MemoryStream();
            var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            // The round trip passes only if PleoraException writes its Result into the serialized
            // data and restores it, code and description alike.
            formatter.Serialize(stream, thrown);
            stream.Position = 0;
            var received = (PleoraException)formatter.Deserialize(stream);

            Assert.Equal(PvDotNet.PvResultCode.TIMEOUT, received.Result.Code);
            Assert.Equal("Nothing was received", received.Result.Description);
        }

        [Fact]
        public void SerialPortWrite_WaitingForTheSerialChannel_LeavesTheEngineToTheReadThatHoldsIt()
        {
            // Connecting is what makes the trunk offer the serial port engine below.
            Assert.True(new PleoraRawDataSource(_trunk).Connect(Serial));
            var engine = (IPleoraSerialPortIPEngine)_trunk.GetInterfaceX(PleoraInterfaces.SERIAL_PORT.ToString());

            // A read has taken the serial channel and is about to lock the engine, as Read does, when a write comes in.
            SerialMutex.Wait();
            var writer = new Thread(() => engine.WriteChar(0x10, 'x'));
            writer.Start();
            // 300 ms gives the writer time to reach its wait on the channel.
            Thread.Sleep(300);
            // The engine's monitor can be taken only if the waiting writer did not lock the engine
            // before the channel; otherwise the read would deadlock.
            var free = Monitor.TryEnter(engine, 1000);
            if (free)
            {
                Monitor.Exit(engine);
            }
            SerialMutex.Release();

            // Once the channel is released, the writer must finish within 5 s and its character
            // must read back from register 0x10.
            Assert.True(writer.Join(5000));
            Assert.True(free);
            Assert.Equal('x', engine.ReadChar(0x10));
        }
    }
}
