/*
 * Defines a 64-bit-only series on the QuabevelCameraSeries base, with its own display name, detail
 * text and image.
 */
using DriverManager.Properties;

namespace DriverManager
{
    public class BeamWatchAM : QuabevelCameraSeries
    {
        private const CameraSeries.PlatformBitness BITNESS = CameraSeries.PlatformBitness.x64;
        private const string DISPLAYNAME = "BeamWatch AM";
        /// <summary>
        /// Assigned by initializer so the value exists when the base constructor captures BaseText.
        /// </summary>
        private readonly string BASETEXT = Resources.BeamWatchAMDetailText;
        public BeamWatchAM(MainWindow window) : base(window)
        {
        }
        public override string DisplayName => DISPLAYNAME;
        public override string BaseText => BASETEXT;
        /// <summary>
        /// On a 32-bit operating system this makes CameraSeries disable the action buttons and show
        /// the unsupported-platform text.
        /// </summary>
        public override PlatformBitness SupportedPlatformBitness => BITNESS;
        protected override System.Uri GetImageUri()
        {
            return new System.Uri("/DriverManager;component/Resources/Images/BeamWatchAM.png", System.UriKind.Relative);
        }
    }
}
