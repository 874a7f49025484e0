using System;
namespace DriverManager
{
    public class PyrocamIII : CameraSeries
    {
        /// <summary>
        /// This is static readonly instead of const because a Version instance cannot be a
        /// compile-time constant.
        /// </summary>
        private static readonly Version VERSION = new Version("1.0.5.0");

        private const string PYROCAM_III_SETUP_EXE = @"PyrocamIIISetup.exe";
        private const string RELATIVE_PATH = @"PyrocamIII";

        private const CameraSeries.PlatformBitness BITNESS = CameraSeries.PlatformBitness.x86x64;

        #region Constructor
        public PyrocamIII(MainWindow window) : base(window, VERSION, Properties.Resources.PyrocamIIIDetailText)
        {
        }
        #endregion        

        #region Override Members

        public override CameraSeries.PlatformBitness SupportedPlatformBitness { get { return CameraSeries.PlatformBitness.x86x64; } }

        /// <summary>
        /// Unlike FenreriaSP, which returns null here, this series returns a folder name.
        /// </summary>
        public override string RelativePath { get { return RELATIVE_PATH; } }

        public override string InstallationEntry { get { return PYROCAM_III_SETUP_EXE; } }
        #endregion

        #region Protected Methods
        protected override System.Uri GetImageUri()
        {
            return new System.Uri("/DriverManager;component/Resources/Images/PyrocamIII.png", System.UriKind.Relative);
        }
        #endregion        
    }
}
