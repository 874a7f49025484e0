/*
 * Defines the LT665LW230 entry on the QuabevelCameraSeries base, handing its detail text to the
 * base constructor and overriding platform support and the picture resource.
 */
using CameraSeries;
using DriverManager.Properties;
using System;

namespace DriverManager
{
    public class LT665LW230 : QuabevelCameraSeries
    {
        private const PlatformBitness BITNESS = PlatformBitness.x86x64;

        public LT665LW230(MainWindow window) : base(window, Resources.LT665LW230DetailText)
        {
        }

        public override PlatformBitness SupportedPlatformBitness => PlatformBitness.x86x64;

		protected override Uri GetImageUri() => new Uri("/DriverManager;component/Resources/Images/LT665.png", UriKind.Relative);
	}
}
