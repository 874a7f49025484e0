using System;

namespace DriverManager
{
    /// <summary>
    /// Installed as SP204S is, through the shared Quabevel setup.
    /// </summary>
    public class SP504S : QuabevelCameraSeries
    {
        private const PlatformBitness BITNESS = PlatformBitness.x64;
        private const string DISPLAYNAME = "SP504S";
        private readonly string BASETEXT = Properties.Resources.SP504SDetailText;

        public SP504S(MainWindow window) : base(window)
        {
        }

        public override string DisplayName => DISPLAYNAME;

        public override string BaseText => BASETEXT;

        public override PlatformBitness SupportedPlatformBitness => PlatformBitness.x64;

        protected override Uri GetImageUri()
        {
            return new Uri("/DriverManager;component/Resources/Images/SP504S.png", UriKind.Relative);
        }
    }
}
