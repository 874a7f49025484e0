/*
 * Defines the SP932U entry, which calls the base constructor without detail text, overrides
 * DisplayName and BaseText directly, and reports 64-bit-only support.
 */
using DriverManager.Properties;
using System;

namespace DriverManager
{
    public class SP932U : QuabevelCameraSeries
    {
        private const PlatformBitness BITNESS = PlatformBitness.x64;
        private const string DISPLAYNAME = "SP932U";
        /// <summary>
        /// Read from the resources once per instance, when the object is constructed.
        /// </summary>
        private readonly string BASETEXT = Resources.SP932UDetailText;

        public SP932U(MainWindow window) : base(window)
        {
        }

        public override string DisplayName => DISPLAYNAME;

        public override string BaseText => BASETEXT;

        public override PlatformBitness SupportedPlatformBitness => PlatformBitness.x64;

		protected override Uri GetImageUri() => new Uri("/DriverManager;component/Resources/Images/SP932U.png", UriKind.Relative);
	}
}
