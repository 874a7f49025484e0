/*
 * Base for camera series installed through a shared Quabevel setup executable under the Quabevel
 * folder, supplying the version, display defaults and 64-bit bitness that subclasses can override.
 */
using System;

namespace DriverManager
{
    public abstract class QuabevelCameraSeries : CameraSeries
    {
        private const string QUABEVEL_SETUP_EXE = "QuabevelSetup.exe";
        private const string RELATIVE_PATH = "Quabevel";
        private const PlatformBitness BITNESS = PlatformBitness.x64;
        private const string DISPLAYNAME = "Quabevel";
        private readonly string BASETEXT = Properties.Resources.QuabevelGenericDetailText;

        private static readonly Version VERSION = new Version("1.0.0.0");

        protected QuabevelCameraSeries(MainWindow window) : base(window, VERSION)
        {
            Version = new Version("6.9.0.2");
        }

        public override string DisplayName => DISPLAYNAME;

        public override string BaseText => BASETEXT;

        public override PlatformBitness SupportedPlatformBitness => PlatformBitness.x64;

        public override string InstallationEntry => QUABEVEL_SETUP_EXE;

        public override string RelativePath => RELATIVE_PATH;
    }
}
