/*
 * Describes the SP1201 and SP1203 cameras as a Pleora-based series with its own display name,
 * detail text and image, limited to 64-bit systems.
 */
using System;

namespace DriverManager
{
    public class SP120X : Pleora
    {
        private const PlatformBitness BITNESS = PlatformBitness.x64;
        private const string DISPLAYNAME = "SP1201, SP1203";
        private readonly string BASETEXT = Properties.Resources.GoldeyeDetailText;

        public SP120X(MainWindow window) : base(window)
        {
        }

        public override string DisplayName => DISPLAYNAME;

        public override string BaseText => BASETEXT;

        /// <summary>
        /// As a Pleora series inside a composite, its install and upgrade also depend on
        /// AllowInstallation.
        /// </summary>
        public override PlatformBitness SupportedPlatformBitness => PlatformBitness.x64;

        protected override Uri GetImageUri()
        {
            return new Uri("/DriverManager;component/Resources/Images/SP1200.png", UriKind.Relative);
        }
    }
}
