using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using EvsaLix.Application;
using Fenreria.Interfaces.Pleora;
using Fenreria.Interfaces.Pyrocam.IV;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Remoting;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using Xunit;

namespace Fenreria.Tests.Pleora
{
    /// <summary>
    /// The camera plug-ins on the GigE camera core, each found by the data server's enumeration while the
    /// PvDotNet stand-in presents its camera, then loaded and connected as the data server's provider does,
    /// behind the licence check that the data source's consumer makes.
    /// </summary>
    public sealed class PleoraPluginTests : IDisposable
    {
        /// <summary>
        /// PVDOTNET_ADDRESS is never set in these tests, so these three are all that Dispose has to
        /// clear.
        /// </summary>
        private static readonly string[] Settings = { "PVDOTNET_VENDOR", "PVDOTNET_MODEL", "PVDOTNET_SERIAL" };
        /// <summary>
        /// Every plug-in beside the data server. A camera that no plug-in recognises must be found
        /// by none of them.
        /// </summary>
        private static readonly string[] Plugins = { "Fenreria.Source.AlliedVision.dll", "Fenreria.Source.Elreno.dll", "Fenreria.Source.Swir.dll", "Fenreria.Source.Pyrocam.IV.dll" };
        private readonly Fenreria.DataServer.DataServer _server = new Fenreria.DataServer.DataServer(new ManualResetEventSlim(), new ConsoleChannel(), ChannelBuilder.Default);
        /// <summary>
        /// Set by Connect. It stays null in a test that never connects, and Dispose allows for
        /// that.
        /// </summary>
        private ICoreLogicTrunk _trunk;

        /// <summary>
        /// The source is disconnected before its trunk is disposed, then the server is disposed.
        /// _trunk is null when no test connected or when Connect failed before loading.
        /// </summary>
        public void Dispose()
        {
            (_trunk?.GetInterfaceX(RawDataSourceInterfaces.RawDataSource.ToString()) as IRawDataSource)?.Disconnect();
            (_trunk as IDisposable)?.Dispose();
            _server.Dispose();
            foreach (var setting in Settings)
            {
                Environment.SetEnvironmentVariable(setting, null);
            }
        }

        [Fact]
        public void AlliedVision_TakesTheCameraAndCountsItsBitsPerPixelFromThePixelFormat()
        {
            var source = Connect("Allied Vision Technologies", "Goldeye G-008", "AV0012345", "Fenreria.Source.AlliedVision.dll");
            // The plug-in reports its own model number, not the model string that the camera
            // presents.
            Assert.Equal("SP1201", source.DataSourceInfo.ModelNumber);

            // The bits per pixel are read from the trunk after the pixel format is set on the
            // camera. This format gives 14.
            source.UseEnumParameter("PixelFormat", p => p.Value = 0x01100025);
            var bitsPerPixel = (IBitsPerPixel)_trunk.GetInterfaceX(RawDataSourceInterfaces.BITSPERPIXEL.ToString());
            Assert.Equal(14, bitsPerPixel.BitsPerPixel);
        }

        [Fact]
        public void AlliedVision_TellsItsListenersWhenTriggerInIsTurnedOnAndWhenOff()
        {
            Connect("Allied Vision Technologies", "Goldeye G-008", "AV0012345", "Fenreria.Source.AlliedVision.dll");
            var trigger = (ITrigger)_trunk.GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString());
            var told = new System.Collections.Generic.List<bool>();
            var router = new TriggerRouter("test");
            router.TriggerInChange += sender => told.Add(((ITrigger)sender).TriggerIn);
            // The callback must be accepted before the two changes, else told stays empty. Each
            // set reaches the router once, in order.
            Assert.True(((ISupportServerChange)trigger).AddCallback(router));

            trigger.TriggerIn = true;
            trigger.TriggerIn = false;

            Assert.Equal(new[] { true, false }, told);
        }

        [Fact]
        public void Elreno_TakesTheCameraAndBinsAFrameFormatOfHalfItsWidth()
        {
            var source = Connect("Elreno", "EL1600", "EL0067", "Fenreria.Source.Elreno.dll");

            // The frame setter picks the binning that a format of 800 pixels across calls for.
            Assert.True(source.SetFrameFormatByName("800,600,0,0"));
            // 800 across out of the 1600-wide full format calls for 2x2. The binning name, the
            // camera's BinningMode and the frame format's BinningX all agree.
            var binning = (IBinning)_trunk.GetInterfaceX(RawDataSourceInterfaces.BINNING.ToString());
            Assert.Equal("2x2", binning.Binning);
            Assert.Equal(2, source.UseEnumParameter("BinningMode", p => p.Value));
            Assert.Equal(2, source.CurrentFrameFormat.BinningX);
        }

        [Fact]
        public void Elreno_CentresAFormatNamedWithoutOffsets_AndStillOffersEachFormatOnceBinned()
        {
            var source = Connect("Elreno", "EL1600", "EL0067", "Fenreria.Source.Elreno.dll");

            // Width and height alone, as the Elreno's ribbon names a format: 400 at 4x4 covers 1600 of the 2048 across.
            Assert.True(source.SetFrameFormatByName("400,300"));

            // The offsets centre the binned area: (2048 - 400 * 4) / 2 = 224 across and (2048 -
            // 300 * 4) / 2 = 424 down.
            Assert.Equal((224, 424), (source.CurrentFrameFormat.OffsetX, source.CurrentFrameFormat.OffsetY));
            // Each binning's format is listed once, with zero offsets, the one just set included.
            Assert.Equal(new[] { "1600,1200,0,0", "800,600,0,0", "532,400,0,0", "400,300,0,0" }, source.GetSupportedFrameFormats());
        }

        [Fact]
        public void Swir_TakesTheCameraAndHoldsItsExposureInItsRange()
        {
            var source = Connect("SWIR Vision Systems", "Acuros CQD 640", "SW0042", "Fenreria.Source.Swir.dll");
            Assert.Equal("SP301Q", source.DataSourceInfo.ModelNumber);

            var egb = (IEGB)_trunk.GetInterfaceX(RawDataSourceInterfaces.EGB.ToString());
            // The range is in milliseconds: 0.01 to 200 in steps of 0.01.
            egb.GetExposureRange(out var min, out var max, out var increment, out var units);
            Assert.Equal((0.01, 200.0, 0.01, "ms"), (min, max, increment, units));
            // A longer exposure is held at the range's end, which the camera takes in microseconds.
            egb.Exposure = 500;
            // 500 ms is held at 200, and the camera's ExposureTime then reads 200 * 1000 = 200000
            // microseconds.
            Assert.Equal(200, egb.Exposure, 3);
            Assert.Equal(200000, source.UseFloatParameter("ExposureTime", p => p.Value), 1);
        }

        [Fact]
        public void PyrocamIV_TakesTheCameraAndParsesTheFactoryRecordItWroteOverTheSerialPort()
        {
            Connect("Fenreria", "Pyrocam IV", "40077", "Fenreria.Source.Pyrocam.IV.dll");
            var info = (IPyrocamIVInfo)_trunk.GetInterfaceX(Source.Pyrocam.IV.PIVDataSourceInterfaces.CAMERA_INFO.ToString());
            // A camera that never had a record written reads as NULL.
            Assert.Equal(PIVModelNames.NULL, info.ModelName);

            // The record goes to the camera's flash and comes back through the IP engine's register commands.
            info.ModelName = PIVModelNames.PYIV_C;
            info.DetectorGrade = PIVDetectorGrades.B;
            Assert.True(info.WriteInfo());
            // Reading back from flash replaces what was set, so the asserts below see the parsed
            // record, including the format that follows from the model name.
            info.ForceReadFromFlash();

            Assert.Equal("320 x 320", info.Format);
            Assert.Equal(PIVDetectorGrades.B, info.DetectorGrade);
            // Licence slots that the record leaves empty read as '?'.
            Assert.Equal("????????????????", new string(info.Licenses));
        }

        [Fact]
        public void PyrocamIV_KeepsAFactoryRecordLoadedFromAFileUntilItIsWritten()
        {
            Connect("Fenreria", "Pyrocam IV", "40077", "Fenreria.Source.Pyrocam.IV.dll");
            var info = (IPyrocamIVInfo)_trunk.GetInterfaceX(Source.Pyrocam.IV.PIVDataSourceInterfaces.CAMERA_INFO.ToString());
            // GetTempFileName creates the file, and finally deletes it whatever the asserts do.
            var file = Path.GetTempFileName();
            try
            {
                info.ModelName = PIVModelNames.PYIV_P;
                Assert.True(info.WriteInfo(file));
                // The flash read in between means the model asserted below comes from the file,
                // not from the setter.
                info.ForceReadFromFlash();

                info.ReadInfo(file);
                Assert.Equal(PIVModelNames.PYIV_P, info.ModelName);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void PyrocamIV_EndsTheBadPixelListBeforeAPixelWhoseRowIsOffTheSensor()
        {
            Connect("Fenreria", "Pyrocam IV", "40077", "Fenreria.Source.Pyrocam.IV.dll");
            var correction = (IBadPixelCorrection)_trunk.GetInterfaceX(RawDataSourceInterfaces.BAD_PIXEL_CORRECTION.ToString());

            // Row 400 is off the sensor. The list ends before that pixel, so only (5, 6) remains.
            correction.PixelList = new System.Collections.Generic.List<Fenreria.Interfaces.IPixel> { new Pixel(5, 6), new Pixel(7, 400) };

            var pixel = Assert.Single(correction.PixelList);
            Assert.Equal((5, 6), (pixel.X, pixel.Y));
        }

        [Fact]
        public void UnrecognisedModel_IsTakenByNoPlugin()
        {
            // A model that no plug-in recognises, so none of the plug-ins lists it.
            Present("Stand-in", "GigE camera", "100001");

            Assert.Empty(Plugins.SelectMany(plugin => _server.EnumerateParentDll(Beside(plugin))));
        }

        private void Present(string vendor, string model, string serial)
        {
            Environment.SetEnvironmentVariable("PVDOTNET_VENDOR", vendor);
            Environment.SetEnvironmentVariable("PVDOTNET_MODEL", model);
            Environment.SetEnvironmentVariable("PVDOTNET_SERIAL", serial);
        }

        /// <summary>
        /// Enumerates the plug-in with the stand-in presenting that camera, and connects the raw data source of
        /// the trunk that the found source's file names, created as the provider (014) creates it.
        /// </summary>
        private IPleoraRawDataSource Connect(string vendor, string model, string serial, string plugin)
        {
            Present(vendor, model, serial);
            // Exactly one camera is presented, and the plug-in must name itself as that camera's
            // file.
            var info = Assert.Single(_server.EnumerateParentDll(Beside(plugin)));
            Assert.Equal(plugin, info.FileName);

            var assembly = Assembly.LoadFrom(Beside(info.FileName).FullName);
            // The trunk type is the one that the assembly's NamedObjectAttribute names, created by
            // reflection as the provider creates it.
            _trunk = (ICoreLogicTrunk)assembly.CreateInstance(assembly.GetCustomAttribute<NamedObjectAttribute>().ObjectName);
            var source = (IPleoraRawDataSource)_trunk.GetInterfaceX(RawDataSourceInterfaces.RawDataSource.ToString());
            Assert.True(source.Connect(info));
            // The consumer (033) checks the licence under this name; the stand-in's camera holds none.
            var licence = (IRawDataSourceLicense)_trunk.GetInterfaceX(RawDataSourceInterfaces.LICENSING.ToString());
            // The camera connects even though it holds no licence; the check only reports false.
            Assert.False(licence.IsLicensed(ApplicationTypes.BeamGage));
            return source;
        }

        private static FileInfo Beside(string plugin)
        {
            // Plug-ins are looked up in the data server assembly's folder.
            return new FileInfo(Path.Combine(Path.GetDirectoryName(typeof(Fenreria.DataServer.DataServer).Assembly.Location), plugin));
        }
    }
}
