/*
 * Describes a camera series built on PointGrey rather than directly on CameraSeries, passing only
 * the window and its detail text to that base and overriding the platform support and the image.
 */
namespace DriverManager
{
    public class ModeCheck : PointGrey
    {
        private const CameraSeries.PlatformBitness BITNESS = CameraSeries.PlatformBitness.x86x64;

        #region Constructor
        /// <summary>
        /// The PointGrey base constructor is called with two arguments and no version.
        /// </summary>
        public ModeCheck(MainWindow window) : base(window, Properties.Resources.ModeCheckDetailText)
        {
        }
        #endregion        

        #region Override Members
        public override CameraSeries.PlatformBitness SupportedPlatformBitness { get { return CameraSeries.PlatformBitness.x86x64; } }
        #endregion        

        #region Protected Methods
        protected override System.Uri GetImageUri()
        {
            return new System.Uri("/DriverManager;component/Resources/Images/ModeCheck.png", System.UriKind.Relative);
        }
        #endregion
    }
}
