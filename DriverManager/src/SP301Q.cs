using System;

namespace DriverManager
{
    /// <summary>
    /// The SP301Q is reached through the Pleora driver, so it takes the Pleora setup and its
    /// old-driver prompt.
    /// </summary>
    public class SP301Q : Pleora
    {
        private const PlatformBitness BITNESS = PlatformBitness.x64;
        private const string DISPLAYNAME = "SP301Q";
        private readonly string BASETEXT = Properties.Resources.SP301QDetailText;

        public SP301Q(MainWindow window) : base(window)
        {
        }

        public override string DisplayName => DISPLAYNAME;

        public override string BaseText => BASETEXT;

        public override PlatformBitness SupportedPlatformBitness => PlatformBitness.x64;

        protected override Uri GetImageUri()
        {
            return new Uri("/DriverManager;component/Resources/Images/SP301Q.png", UriKind.Relative);
        }
    }
}
