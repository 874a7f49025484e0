/*
 * Describes the Pyrocam IIIHR camera series. It changes only the name, detail text, platform and
 * image. The setup executable, folder, version and the compatibility prompt before install come
 * from Pleora.
 */
using DriverManager.Properties;
using System;

namespace DriverManager
{
    public class PyrocamIIIHR : Pleora
    {
        private const PlatformBitness BITNESS = PlatformBitness.x64;
        private const string DISPLAYNAME = "Pyrocam IIIHR";
        
        /// <summary>
        /// Shares its detail text resource with PyrocamIV.
        /// </summary>
        private readonly string BASETEXT = Resources.PyrocamIIIHRIVDetailText;

        public PyrocamIIIHR(MainWindow window) : base(window) { }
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
            return new Uri("/DriverManager;component/Resources/Images/PyrocamIIIHR.png", UriKind.Relative);
        }
    }
}
