using CameraSeries;
using DriverManager.Properties;
using System;

namespace DriverManager
{
    public class LTM2020 : QuabevelCameraSeries
    {
        private const PlatformBitness BITNESS = PlatformBitness.x64;

        public LTM2020(MainWindow window) : base(window, Resources.LTM2020SP932UDetailText)
        {
        }

        public override PlatformBitness SupportedPlatformBitness => PlatformBitness.x64;

		protected override Uri GetImageUri() => new Uri("/DriverManager;component/Resources/Images/SP932U.png", UriKind.Relative);
	}
}
