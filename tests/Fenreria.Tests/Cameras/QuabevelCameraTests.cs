using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Quabevel;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Remoting;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using Xunit;

namespace Fenreria.Tests.Cameras
{
    /// <summary>
    /// The Quabevel plug-in (026 over 046) as the data server takes it from bin/, on the LUCAMAPI
    /// stand-in, whose one camera LUCAMAPI_SERIAL presents (model id 602, a GENCP).
    /// </summary>
    [Collection(CameraSettings.Collection)]
    public sealed class QuabevelCameraTests : IDisposable
    {
        private const string Serial = "30517";
        private static readonly string Plugin = Path.Combine(ProgramRunner.BinFolder, "Fenreria.Source.QuabevelCamera.dll");
        private readonly ICoreLogicTrunk _trunk;

        public QuabevelCameraTests()
        {
            Environment.SetEnvironmentVariable("LUCAMAPI_SERIAL", Serial);
            _trunk = CameraSettings.CreateTrunk(Plugin);
        }

        public void Dispose()
        {
            Source.Disconnect();
            (_trunk as IDisposable)?.Dispose();
            Environment.SetEnvironmentVariable("LUCAMAPI_SERIAL", null);
        }

        private IRawDataSource Source => (IRawDataSource)_trunk.GetInterfaceX("RAW_DATA_SOURCE");

        private void Connect() => Assert.True(Source.Connect(KnownDataSources.CreateQuabevelDataSource(LucamModel.GENCP, Serial)));

        [Fact]
        public void DataServerEnumeration_FindsTheCamera_WhoseCaptureDeliversAFrameOfTheFormatSet()
        {
            using var server = new Fenreria.DataServer.DataServer(new ManualResetEventSlim(), new ConsoleChannel(), ChannelBuilder.Default);

            var camera = Assert.Single(server.EnumerateParentDll(new FileInfo(Plugin)));
            Assert.Equal("GENCP", camera.DataSourceName);
            Assert.Equal(Serial, camera.SerialNumber);
            Assert.Equal("Fenreria.Source.QuabevelCamera.dll", camera.FileName);

            Assert.True(Source.Connect(camera));
            Assert.True(Source.SetFrameFormatByName("320,200,16,8,1,Binning"));
            var pixels = CameraSettings.ReadFrame16(_trunk);

            // 320 by 200 pixels of 12 bits in 16 (the plug-in's format once connected), the stand-in's ramp.
            Assert.Equal(320, pixels.GetLength(1));
            Assert.Equal(200, pixels.GetLength(0));
            Assert.Equal(pixels[0, 0] + 319 + 199, pixels[199, 319]);
        }

        [Fact]
        public void ACameraOfAModelNotKnown_IsNotListed_AndIsNotLeftOpen()
        {
            Environment.SetEnvironmentVariable("LUCAMAPI_CAMERA_ID", "999");
            try
            {
                var enumerator = (IRawDataSourceEnumerator)_trunk.GetInterfaceX("ENUMERATOR");

                Assert.Empty(enumerator.EnumerateDataSources());
                // The enumeration closed the camera it opened, so the API holds nothing to close.
                Assert.False(((IQuabevelAPI)_trunk.GetInterfaceX("LUCAM_CAMERA_API")).LucamCameraClose());
            }
            finally
            {
                Environment.SetEnvironmentVariable("LUCAMAPI_CAMERA_ID", null);
            }
        }

        [Fact]
        public void Binning_TakesOnlyTheModelsModes_KeepingTheFramesSizeInBinnedPixels()
        {
            Connect();
            var binning = (IBinning)_trunk.GetInterfaceX("BINNING");
            Assert.True(Source.SetFrameFormatByName("320,200,0,0,1,Binning"));

            Assert.Equal(new[] { "1x1", "2x2" }, binning.GetSupportedBinning());
            binning.Binning = "4x4";
            Assert.Equal("1x1", binning.Binning);
            binning.Binning = "2x2";

            Assert.Equal("2x2", binning.Binning);
            Assert.StartsWith("320,200,0,0,2,", Source.CurrentFrameFormatName);
            var pixels = CameraSettings.ReadFrame16(_trunk);
            Assert.Equal(320 * 200, pixels.Length);
        }

        [Fact]
        public void APropertyRangeTheCameraRefuses_BecomesALucamAPIException()
        {
            Connect();
            var api = (IQuabevelAPI)_trunk.GetInterfaceX("LUCAM_CAMERA_API");

            var refused = Assert.Throws<LucamAPIException>(() => api.LucamPropertyRange(LucamCameraProperties.LUCAM_PROP_TAP_CONFIGURATION));
            Assert.Contains("failed to aquire the range for: LUCAM_PROP_TAP_CONFIGURATION", refused.Message);
            Assert.Equal(LucamCameraError.LUCAM_PROPERTY_UNSUPPORTED, api.LucamGetLastErrorForCamera());
        }
    }

    /// <summary>
    /// The cameras' user interfaces (101, 116, 120), and the simulated beam and file sources' (097, 098), as
    /// the main program's data source manager (060) loads them: the assembly beside the plug-in, whose name
    /// adds UI to the plug-in's, names under CONTROLS_RIBBON_SOURCE the class it creates on the data source
    /// trunk (no WPF type is touched).
    /// </summary>
    public sealed class CameraUITests
    {
        [Fact]
        public void TheUserInterfacesBesideThePlugins_NameTheirRibbonPanels_UnderTheManagersKey()
        {
            foreach (var plugin in new[] { "Fenreria.Source.QuabevelCamera.dll", "Fenreria.Source.SPCamera.dll", "Fenreria.Source.TalnezoCamera.dll",
                                           "Fenreria.Source.BeamMaker.dll", "Fenreria.Source.FileConsole.dll" })
            {
                var assembly = Assembly.LoadFrom(Path.Combine(ProgramRunner.BinFolder, Path.GetFileNameWithoutExtension(plugin) + ".UI.dll"));

                var named = Assert.Single(assembly.GetCustomAttributes<NamedObjectAttribute>(), a => a.AttributeName == "CONTROLS_RIBBON_SOURCE");
                var type = assembly.GetType(named.ObjectName, true);
                Assert.NotNull(type.GetConstructor(new[] { typeof(ICoreLogicTrunk) }));
            }
        }
    }

    /// <summary>
    /// What the camera tests share: one camera stand-in at a time, named by environment variables;
    /// a plug-in's trunk created from bin/ as the data server's provider creates it; a frame read as
    /// the provider reads it.
    /// </summary>
    public static class CameraSettings
    {
        public const string Collection = "Camera stand-ins";

        public static ICoreLogicTrunk CreateTrunk(string plugin)
        {
            var assembly = Assembly.LoadFrom(plugin);
            return (ICoreLogicTrunk)assembly.CreateInstance(assembly.GetCustomAttribute<NamedObjectAttribute>().ObjectName);
        }

        /// <summary> A frame of the source's current format, captured; its 16 bit pixels by row. </summary>
        public static ushort[,] ReadFrame16(ICoreLogicTrunk trunk)
        {
            var format = ((IRawDataSource)trunk.GetInterfaceX("RAW_DATA_SOURCE")).CurrentFrameFormat;
            IRawFrame frame = new RawFrame(format.Width, format.Height, format.BitEncoding, format.BinningX, format.BinningY, format.BinningType, format.ExtraBufferBytes);
            var capture = (IRawCapture)trunk.GetInterfaceX("RAW_CAPTURE");
            capture.SetSharedBuffers(new[] { frame });
            capture.Start();
            try
            {
                Assert.True(capture.Read(ref frame));
            }
            finally
            {
                capture.Stop();
            }

            var pixels = new ushort[format.Height, format.Width];
            Buffer.BlockCopy(frame.Data, 0, pixels, 0, format.Width * format.Height * sizeof(ushort));
            return pixels;
        }
    }

    [CollectionDefinition(CameraSettings.Collection, DisableParallelization = true)]
    public sealed class CameraCollection
    {
    }
}
