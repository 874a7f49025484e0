namespace Fenreria.BeamGage.UI.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources() {
        }

        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Fenreria.BeamGage.UI.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        public static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>Looks up a localized string similar to All Files.</summary>
        public static string allFiles {
            get { return ResourceManager.GetString("allFiles", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to ASCII Files.</summary>
        public static string asciiFiles {
            get { return ResourceManager.GetString("asciiFiles", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to Data Files.</summary>
        public static string beamGageDataFile {
            get { return ResourceManager.GetString("beamGageDataFile", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to .</summary>
        public static string beamGageLogo {
            get { return ResourceManager.GetString("beamGageLogo", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to Click to disable.</summary>
        public static string click_disable {
            get { return ResourceManager.GetString("click_disable", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to Click to enable.</summary>
        public static string click_enable {
            get { return ResourceManager.GetString("click_enable", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to Export all frames is off.</summary>
        public static string exportAllOff {
            get { return ResourceManager.GetString("exportAllOff", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to Export all frames is on.</summary>
        public static string exportAllOn {
            get { return ResourceManager.GetString("exportAllOn", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to Export file error.</summary>
        public static string exportFileError {
            get { return ResourceManager.GetString("exportFileError", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to Export file exists.</summary>
        public static string exportFileExists {
            get { return ResourceManager.GetString("exportFileExists", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to Export file is read-only.</summary>
        public static string exportFileReadOnly {
            get { return ResourceManager.GetString("exportFileReadOnly", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to 2D export is off.</summary>
        public static string image2DOff {
            get { return ResourceManager.GetString("image2DOff", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to 2D export is on.</summary>
        public static string image2DOn {
            get { return ResourceManager.GetString("image2DOn", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to 3D export is off.</summary>
        public static string image3DOff {
            get { return ResourceManager.GetString("image3DOff", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to 3D export is on.</summary>
        public static string image3DOn {
            get { return ResourceManager.GetString("image3DOn", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to Image Files.</summary>
        public static string imageFiles {
            get { return ResourceManager.GetString("imageFiles", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to Load error.</summary>
        public static string loadErrorCaption {
            get { return ResourceManager.GetString("loadErrorCaption", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to M2 data files.</summary>
        public static string m2DataFiles {
            get { return ResourceManager.GetString("m2DataFiles", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to CLR version:.</summary>
        public static string optionsScreenCLRVersionText {
            get { return ResourceManager.GetString("optionsScreenCLRVersionText", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to Data source:.</summary>
        public static string optionsScreenDataSourceText {
            get { return ResourceManager.GetString("optionsScreenDataSourceText", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to Machine name:.</summary>
        public static string optionsScreenMachineNameText {
            get { return ResourceManager.GetString("optionsScreenMachineNameText", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to No data source selected.</summary>
        public static string optionsScreenNoDataSourceSelected {
            get { return ResourceManager.GetString("optionsScreenNoDataSourceSelected", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to No setup selected.</summary>
        public static string optionsScreenNoSetupSelected {
            get { return ResourceManager.GetString("optionsScreenNoSetupSelected", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to Operating system:.</summary>
        public static string optionsScreenOSText {
            get { return ResourceManager.GetString("optionsScreenOSText", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to Running.</summary>
        public static string optionsScreenRunningText {
            get { return ResourceManager.GetString("optionsScreenRunningText", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to Setup:.</summary>
        public static string optionsScreenSetupText {
            get { return ResourceManager.GetString("optionsScreenSetupText", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to Status:.</summary>
        public static string optionsScreenStatusText {
            get { return ResourceManager.GetString("optionsScreenStatusText", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to Stopped.</summary>
        public static string optionsScreenStoppedText {
            get { return ResourceManager.GetString("optionsScreenStoppedText", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to Version:.</summary>
        public static string optionsScreenVersionText {
            get { return ResourceManager.GetString("optionsScreenVersionText", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to Click to keep an existing file.</summary>
        public static string overwriteTipContentDisable {
            get { return ResourceManager.GetString("overwriteTipContentDisable", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to Click to overwrite an existing file.</summary>
        public static string overwriteTipContentEnable {
            get { return ResourceManager.GetString("overwriteTipContentEnable", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to Overwrite is off.</summary>
        public static string overwriteTipHeaderDisabled {
            get { return ResourceManager.GetString("overwriteTipHeaderDisabled", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to Overwrite is on.</summary>
        public static string overwriteTipHeaderEnabled {
            get { return ResourceManager.GetString("overwriteTipHeaderEnabled", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to Privelege text box 1 A.</summary>
        public static string privelegeTextBox1A {
            get { return ResourceManager.GetString("privelegeTextBox1A", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to Privelege text box 1 B.</summary>
        public static string privelegeTextBox1B {
            get { return ResourceManager.GetString("privelegeTextBox1B", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to Privelege text box 1 C.</summary>
        public static string privelegeTextBox1C {
            get { return ResourceManager.GetString("privelegeTextBox1C", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to Initializing.</summary>
        public static string splashScreenInitalizing {
            get { return ResourceManager.GetString("splashScreenInitalizing", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to Loading data.</summary>
        public static string splashScreenLoadingData {
            get { return ResourceManager.GetString("splashScreenLoadingData", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to Loading setup.</summary>
        public static string splashScreenLoadingSetup {
            get { return ResourceManager.GetString("splashScreenLoadingSetup", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to Starting.</summary>
        public static string splashScreenStartingApplication {
            get { return ResourceManager.GetString("splashScreenStartingApplication", resourceCulture); }
        }
    }
}
