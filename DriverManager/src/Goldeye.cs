/*
 * Defines the Goldeye entry as a Pleora variant: the base constructor receives its detail text,
 * and the overrides supply platform support and a picture.
 */
using CameraSeries;
using DriverManager.Properties;
using System;

namespace DriverManager
{
    public class Goldeye : Pleora
    {
        private const PlatformBitness BITNESS = PlatformBitness.x86x64;

        public Goldeye(MainWindow window) : base(window, Resources.GoldeyeDetailText)
        {
        }

        public override PlatformBitness SupportedPlatformBitness => PlatformBitness.x86x64;

		protected override Uri GetImageUri() => new Uri("/DriverManager;component/Resources/Images/SP1200.png", UriKind.Relative);
	}
}
