/*
 * Describes a camera entry built directly on CameraSeries rather than PointGrey. It gives its
 * name, resource detail text, image and x86x64 bitness, and reports no installation entry or
 * relative path.
 */
using System;

namespace DriverManager
{
    public class Talnezo : CameraSeries
    {
        #region Private Fields

        private const PlatformBitness BITNESS = PlatformBitness.x86x64;

        private const string DISPLAYNAME = @"Talnezo XEVA";

        private readonly string BASETEXT = Properties.Resources.TalnezoDetailText;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Passes null as the second CameraSeries constructor argument next to the window, while
        /// the PointGrey classes hand only the window to their base.
        /// </summary>
        public Talnezo(MainWindow window) : base(window, null)
        {
        }

        #endregion Public Constructors

        #region Public Properties
        
        public override string DisplayName { get { return DISPLAYNAME; } }

        public override string BaseText { get { return BASETEXT; } }

        public override PlatformBitness SupportedPlatformBitness { get { return PlatformBitness.x86x64; } }

        /// <summary>
        /// This property and RelativePath both return null, so callers get no installation data for
        /// this entry.
        /// </summary>
        public override string InstallationEntry { get { return null; } }

        public override string RelativePath { get { return null; } }

        #endregion Public Properties

        #region Protected Methods

        protected override Uri GetImageUri()
        {
            return new System.Uri(@"/DriverManager;component/Resources/Images/XEVA.png", System.UriKind.Relative);
        }

        #endregion Protected Methods
    }
}
