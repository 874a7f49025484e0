/*
 * Defines the Elreno entry as a Pleora variant that passes its detail text to the base and reports
 * support for both platforms and its own picture.
 */
using CameraSeries;
using DriverManager.Properties;
using System;

namespace DriverManager
{
    public class Elreno : Pleora
    {
        private const PlatformBitness BITNESS = PlatformBitness.x86x64;

        public Elreno(MainWindow window) : base(window, Resources.ElrenoDetailText)
        {
        }

        public override PlatformBitness SupportedPlatformBitness => PlatformBitness.x86x64;

        protected override Uri GetImageUri() => new Uri("/DriverManager;component/Resources/Images/Elreno.png", UriKind.Relative);
    }
}
