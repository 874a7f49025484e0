/*
 * Describes one camera series to the CameraSeries base: it passes a null version and a detail text
 * resource, reports x86x64 platform support, supplies a packaged image, and gives no relative path
 * or installation entry.
 */
using System;
namespace DriverManager
{
    public class FenreriaSP : CameraSeries
    {
        private const CameraSeries.PlatformBitness BITNESS = CameraSeries.PlatformBitness.x86x64;

        #region Constructor
        /// <summary>
        /// Null goes in the version argument of the base constructor, where a series such as
        /// PyrocamIII passes a Version object.
        /// </summary>
        public FenreriaSP(MainWindow window) : base(window, null, Properties.Resources.SPDetailText)
        {
        }
        #endregion

        #region Override Members
        public override CameraSeries.PlatformBitness SupportedPlatformBitness { get { return CameraSeries.PlatformBitness.x86x64; } }
        #endregion

        #region Protected Methods
        protected override System.Uri GetImageUri()
        {
            return new System.Uri("/DriverManager;component/Resources/Images/SP503U.png", System.UriKind.Relative);
        }
        #endregion

        /// <summary>
        /// Both this and InstallationEntry return null rather than a folder or file name.
        /// </summary>
        public override string RelativePath => null;

        public override string InstallationEntry => null;
    }
}
