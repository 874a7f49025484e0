using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using EvsaLix.Results.Translation;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.PowerMeter;
using Fenreria.TreePattern.Interfaces;
using Xunit;

namespace Fenreria.Tests.PowerMeter
{
    /// <summary>
    /// The power meters as the program joins them: the power meter trunk that the data source (033)
    /// creates, its enumerator over the driver libraries beside it and its selector. The EA-1 meter is
    /// the stand-in (stubs/EA1) on loopback, where EA1_DISCOVERY_ADDRESS points the driver. Its culture
    /// case sets the culture of every new thread, so the class runs alone, as the camera stand-ins do.
    /// </summary>
    [Collection(Cameras.CameraSettings.Collection)]
    public sealed class EA1PowerMeterTests : IDisposable
    {
        private readonly PowerMeterCoreLogicTrunk _trunk = new PowerMeterCoreLogicTrunk();
        private Process _meter;

        static EA1PowerMeterTests()
        {
            Environment.SetEnvironmentVariable("EA1_DISCOVERY_ADDRESS", "127.0.0.1");
        }

        private void StartMeter(string serial)
        {
            var exe = Path.Combine(AppContext.BaseDirectory, "EA1.exe");
            _meter = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {serial}")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            Assert.StartsWith("EA-1 " + serial + " answering", _meter.StandardOutput.ReadLine());
        }

        private void StopMeter()
        {
            _meter.StandardInput.Close();
            if (!_meter.WaitForExit(10000))
                _meter.Kill();
            _meter.WaitForExit();
        }

        public void Dispose()
        {
            if (_meter != null && !_meter.HasExited)
                StopMeter();
            _meter?.Dispose();
        }

        /// <summary> The driver broadcasts every 10 s while no meter is connected. </summary>
        private static T WaitFor<T>(Func<T> probe)
        {
            T found = default(T);
            Assert.True(SpinWait.SpinUntil(() => (found = probe()) != null, TimeSpan.FromSeconds(30)), "nothing came");
            return found;
        }

        private IPMInfo FindMeter(string serial)
        {
            var enumerator = (IPowerMeterEnumerator2)_trunk.GetInterfaceX(PowerMeterInterfaces.POWERMETER_ENUMERATOR.ToString());
            return WaitFor(() => enumerator.EnumeratePowerMeters().FirstOrDefault(m => m.SerialNumber == serial));
        }

        private IPowerMeterSelectConnect Selector =>
            (IPowerMeterSelectConnect)_trunk.GetInterfaceX(PowerMeterInterfaces.POWERMETER_SELECT_CONNECT.ToString());

        [Fact]
        public void TheEnumeratorFindsTheEA1_AndTheConnectedMeterReportsWhatItReads()
        {
            StartMeter("100001");

            var found = FindMeter("100001");
            Assert.Equal("EA-1", found.ModelNumber);
            Assert.Equal("Mivelin.PowerMeter.EA1.dll", found.FileName);

            Selector.SelectPowerMeter(found);
            var meter = Selector.SelectedPowerMeter;
            Assert.Same(meter, _trunk.GetInterfaceX(PowerMeterInterfaces.POWERMETER.ToString()));
            Assert.Equal(found, Selector.SelectedPowerMeterInfo);

            // The driver polls $SP; the stand-in reads a ramp in steps of 1 mW.
            var reading = WaitFor(() => meter.PowerMeterReading(DateTime.Now) is var watts && watts > 0 ? (double?)watts : null).Value;
            Assert.Equal(Math.Round(reading * 1000), reading * 1000, 6);
            Assert.Equal(EnergyUnitBase.Power, meter.PowerMeterUnitBase);

            Selector.Disconnect();
            Assert.Null(Selector.SelectedPowerMeter);
        }

        /// <summary>
        /// On a machine whose decimal separator is a comma the meter's replies ("1.000E-003") still read in watts, and the
        /// driver's start in the AUTO range, the first of the meter's ranges, is what the range reads.
        /// </summary>
        [Fact]
        public void UnderACommaDecimalCulture_TheMeterReadsWatts_AndItsAutoRangeIsReported()
        {
            var culture = CultureInfo.DefaultThreadCurrentCulture;
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            try
            {
                StartMeter("100003");
                var found = FindMeter("100003");
                Selector.SelectPowerMeter(found);
                var meter = Selector.SelectedPowerMeter;
                var config = (IPowerMeterConfig)((ICoreLogicTrunk)_trunk.GetInterfaceX(found.FileName))
                    .GetInterfaceX(PowerMeterInterfaces.POWERMETER_CONFIG.ToString());

                Assert.Equal("AUTO", config.Range);
                // The ramp starts at 1 mW and climbs 1 mW a poll; read with a comma separator its k mW were k W.
                var reading = WaitFor(() => meter.PowerMeterReading(DateTime.Now) is var watts && watts > 0 ? (double?)watts : null).Value;
                Assert.InRange(reading, 0.001, 0.5);
                Selector.Disconnect();
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = culture;
            }
        }

        [Fact]
        public void AMeterThatNoLongerAnswers_IsNotConnected()
        {
            StartMeter("100002");
            var found = FindMeter("100002");
            StopMeter();

            var error = Assert.Throws<PowerMeterUnavailableException>(() => Selector.SelectPowerMeter(found));

            Assert.StartsWith("Failed to connect to EA-1", error.Message);
            Assert.Null(Selector.SelectedPowerMeter);
            Assert.Null(_trunk.GetInterfaceX(PowerMeterInterfaces.POWERMETER.ToString()));
        }
    }
}
