/*
 * Describes the Point Grey camera series for the installer list. It is installed by running
 * "WelroTro.exe" from the PointGrey folder, supports both x86 and x64, and uses the GRAS20 image
 * and its own detail text. It requests a console service restart after installation.
 */
using System;
using DriverManager.Properties;

namespace DriverManager
{
    public class PointGrey : CameraSeries
    {
        private const string PGR_SETUP_EXE = "WelroTro.exe";
        private const string RELATIVE_PATH = "PointGrey";
        private const PlatformBitness BITNESS = PlatformBitness.x86x64;
        private const string DISPLAYNAME = "Point Grey";
        private static readonly Version VERSION = new Version("2.12.2");
        private readonly string BASETEXT = Resources.PointGreyDetailText;

        public PointGrey(MainWindow window) : base(window, VERSION) { }
        /// <summary>
        /// This getter-only auto-property has no initializer, so Display is always false for this
        /// series.
        /// </summary>
        public override bool Display { get; }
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
            get { return PlatformBitness.x86x64; }
        }
        public override string InstallationEntry
        {
            get { return PGR_SETUP_EXE; }
        }

        protected override Uri GetImageUri()
        {
            // This is a relative WPF pack path to an image compiled into the DriverManager
            // assembly.
            return new Uri("/DriverManager;component/Resources/Images/GRAS20.png", UriKind.Relative);
        }

        public override string RelativePath
        {
            get { return RELATIVE_PATH; }
        }

        /// <summary>
        /// Always true, so the base logic is told to restart the console service for this series.
        /// </summary>
        public override bool RestartConsoleService
        {
            get { return true; }
        }
    }
}
