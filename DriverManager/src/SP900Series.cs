/*
 * Three PointGrey subclasses describe device groups for the MainWindow. Each one supplies a fixed
 * display name, a detail text from the resources, an image URI and a platform bitness of x86x64.
 * None adds behaviour of its own; the PointGrey base receives the window and uses these overrides.
 */
namespace DriverManager
{
    public class SP300 : PointGrey
    {
        #region Private Fields

        private const PlatformBitness BITNESS = PlatformBitness.x86x64;

        /// <summary>
        /// A comma-separated list used as one entry's title, so one class covers both named models.
        /// </summary>
        private const string DISPLAYNAME = @"SP300, SP920g";

        /// <summary>
        /// C# runs instance field initializers before the base constructor, so this text is already
        /// loaded if the PointGrey constructor reads BaseText.
        /// </summary>
        private readonly string BASETEXT = Properties.Resources.SP300DetailText;

        #endregion Private Fields

        #region Public Constructors

        public SP300(MainWindow window) : base(window)
        { }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// A get-only auto-property fixed at true for every instance; nothing can change it after
        /// construction.
        /// </summary>
        public override bool Display { get; } = true;

        #endregion Public Properties

        #region Public Methods

        public override string DisplayName { get { return DISPLAYNAME; } }

        public override string BaseText { get { return BASETEXT; } }

        public override PlatformBitness SupportedPlatformBitness { get { return PlatformBitness.x86x64; } }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// The "/DriverManager;component/..." form is a WPF relative pack URI naming a resource
        /// compiled into the DriverManager assembly, so the PNG must be built as a Resource there
        /// or the image will not load.
        /// </summary>
        protected override System.Uri GetImageUri()
        {
            return new System.Uri(@"/DriverManager;component/Resources/Images/SP300.png", System.UriKind.Relative);
        }

        #endregion Protected Methods
    }

    public class SP92X : PointGrey
    {
        #region Private Fields

        private const PlatformBitness BITNESS = PlatformBitness.x86x64;

        private const string DISPLAYNAME = @"SP920, SP920s";

        private readonly string BASETEXT = Properties.Resources.SP92XDetailText;

        #endregion Private Fields

        #region Public Constructors

        public SP92X(MainWindow window) : base(window)
        { }

        #endregion Public Constructors

        #region Public Properties

        public override bool Display { get; } = true;

        #endregion Public Properties

        #region Public Methods

        public override string DisplayName { get { return DISPLAYNAME; } }

        public override string BaseText { get { return BASETEXT; } }

        public override PlatformBitness SupportedPlatformBitness { get { return PlatformBitness.x86x64; } }

        #endregion Public Methods

        #region Protected Methods

        protected override System.Uri GetImageUri()
        {
            // The image file name does not match the class name; all three classes draw from the
            // same Resources/Images folder.
            return new System.Uri(@"/DriverManager;component/Resources/Images/SP920s.png", System.UriKind.Relative);
        }

        #endregion Protected Methods
    }

    /// <summary>
    /// Follows the same pattern as SP300 and SP92X; only the name, the text resource and the image
    /// path differ.
    /// </summary>
    public class SP9XX : PointGrey
    {
        #region Private Fields

        private const PlatformBitness BITNESS = PlatformBitness.x86x64;

        private const string DISPLAYNAME = @"SP928, SP907";
        private readonly string BASETEXT = Properties.Resources.SP9XXDetailText;

        #endregion Private Fields

        #region Public Constructors

        public SP9XX(MainWindow window) : base(window)
        { }

        #endregion Public Constructors

        #region Public Properties

        public override bool Display { get; } = true;

        public override string DisplayName { get { return DISPLAYNAME; } }

        public override string BaseText { get { return BASETEXT; } }

        public override PlatformBitness SupportedPlatformBitness { get { return PlatformBitness.x86x64; } }

        #endregion Public Properties

        #region Protected Methods

        protected override System.Uri GetImageUri()
        {
            return new System.Uri(@"/DriverManager;component/Resources/Images/SP900Series.png", System.UriKind.Relative);
        }

        #endregion Protected Methods
    }
}
