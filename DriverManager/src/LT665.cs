/*
 * Describes the LT665 as a Quabevel-based camera series with its own display name, detail text and
 * image, limited to 64-bit systems.
 */
using System;

namespace DriverManager
{
    public class LT665 : QuabevelCameraSeries
    {
        private const PlatformBitness BITNESS = PlatformBitness.x64;
        private const string DISPLAYNAME = "LT665";
        private readonly string BASETEXT = Properties.Resources.LT665DetailText;

        public LT665(MainWindow window) : base(window)
        {
        }

        public override string DisplayName => DISPLAYNAME;

        public override string BaseText => BASETEXT;

        /// <summary>
        /// Only a 64-bit OS passes the composite ValidBitness check for this value.
        /// </summary>
        public override PlatformBitness SupportedPlatformBitness => PlatformBitness.x64;

        protected override Uri GetImageUri()
        {
            return new Uri("/DriverManager;component/Resources/Images/LT665.png", UriKind.Relative);
        }
    }
}
