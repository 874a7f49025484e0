namespace Fenreria.BeamGage.Properties {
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
                    resourceMan = new global::System.Resources.ResourceManager("Fenreria.BeamGage.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        public static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>Looks up a localized string similar to data.</summary>
        public static string statuBarDataText {
            get { return ResourceManager.GetString("statuBarDataText", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to file.</summary>
        public static string statusBarFileText {
            get { return ResourceManager.GetString("statusBarFileText", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to Loading.</summary>
        public static string statusBarLoadingText {
            get { return ResourceManager.GetString("statusBarLoadingText", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to Ready.</summary>
        public static string statusBarReadyText {
            get { return ResourceManager.GetString("statusBarReadyText", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to Saving.</summary>
        public static string statusBarSavingText {
            get { return ResourceManager.GetString("statusBarSavingText", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to setup.</summary>
        public static string statusBarSetupText {
            get { return ResourceManager.GetString("statusBarSetupText", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to Ultracal in process.</summary>
        public static string statusBarUltracalInProcessText {
            get { return ResourceManager.GetString("statusBarUltracalInProcessText", resourceCulture); }
        }
    }
}
