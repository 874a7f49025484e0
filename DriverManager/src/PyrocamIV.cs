/*
 * Describes the Pyrocam IV camera series. It overrides only the name, detail text, platform and
 * image. Installation, upgrade, the compatibility checks and the driver version are inherited
 * unchanged from Pleora.
 */
using DriverManager.Properties;
using System;

namespace DriverManager
{
    public class PyrocamIV : Pleora
    {
        private const PlatformBitness BITNESS = PlatformBitness.x64;
        private const string DISPLAYNAME = "Pyrocam IV";
        
        /// <summary>
        /// Uses the same detail text resource as PyrocamIIIHR.
        /// </summary>
        private readonly string BASETEXT = Resources.PyrocamIIIHRIVDetailText;

        public PyrocamIV(MainWindow window) : base(window) { }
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

        protected override Uri GetImageUri()
        {
            return new Uri("/DriverManager;component/Resources/Images/PyrocamIV.png", UriKind.Relative);
        }
    }
}
