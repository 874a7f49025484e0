/*
 * Describes the Mivelin Power Meter series for the installer list. It runs PowerMeterSetup.exe
 * from the PowerMeter folder, targets x64 only, and passes version 3.93 to CameraSeries. The entry
 * shows the Starbright image and the PowerMeter detail text. It overrides no install behaviour, so
 * all installation steps come from the base class.
 */
using System;
using System.Windows;
using DriverManager.Properties;
using Microsoft.Deployment.WindowsInstaller;
using Serilog;

namespace DriverManager
{
    public class PowerMeter : CameraSeries
    {
        private const string POWER_METER_SETUP_EXE = "PowerMeterSetup.exe";
        private const string RELATIVE_PATH = "PowerMeter";
        private const PlatformBitness BITNESS = PlatformBitness.x64;
        private const string DISPLAYNAME = "Mivelin Power Meter";
        private static readonly Version VERSION = new Version("3.93");
        private readonly string BASETEXT = Resources.PowerMeterDetailText;

        public PowerMeter(MainWindow window) : base(window, VERSION) { }
        public override string DisplayName
        {
            get { return DISPLAYNAME; }
        }
        public override string BaseText
        {
            get { return BASETEXT; }
        }

        public override PlatformBitness SupportedPlatformBitness
        {
            get { return PlatformBitness.x64; }
        }

        public override string RelativePath
        {
            get { return RELATIVE_PATH; }
        }

        public override string InstallationEntry
        {
            get { return POWER_METER_SETUP_EXE; }
        }

        protected override Uri GetImageUri()
        {
            // This is a relative WPF pack path into the DriverManager assembly's resources.
            return new Uri("/DriverManager;component/Resources/Images/Starbright.png", UriKind.Relative);
        }
    }
}
