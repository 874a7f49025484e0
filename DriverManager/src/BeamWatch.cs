/*
 * Defines a Pleora-based series limited to 64-bit Windows, with its own display name, detail text
 * and image.
 */
using DriverManager.Properties;

namespace DriverManager
{
    /// <summary>
    /// Semantic encapsulation of the BeamWatch device series
    /// </summary>
    public class BeamWatch : Pleora
    {
        private const CameraSeries.PlatformBitness BITNESS = CameraSeries.PlatformBitness.x64;
        private const string DISPLAYNAME = "BeamWatch";
        /// <summary>
        /// This is a field initializer, not a constructor assignment, so it is ready before the
        /// CameraSeries constructor reads BaseText.
        /// </summary>
        private readonly string BASETEXT = Resources.BeamWatchDetailText;
        public BeamWatch(MainWindow window) : base(window)
        {

        }
        public override string DisplayName => DISPLAYNAME;
        public override string BaseText => BASETEXT;
        /// <summary>
        /// With x64, CameraSeries disables the action buttons and adds a warning to the details on
        /// a 32-bit operating system.
        /// </summary>
        public override PlatformBitness SupportedPlatformBitness => BITNESS;
        protected override System.Uri GetImageUri()
        {
            return new System.Uri("/DriverManager;component/Resources/Images/BeamWatch.png", System.UriKind.Relative);
        }
    }
}
