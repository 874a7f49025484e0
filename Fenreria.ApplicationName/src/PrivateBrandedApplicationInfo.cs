/*
 * Builds the application description from a branding file, Branding\branding.json in the running
 * directory of the concrete type's assembly. The file is read on first use of SerializedInfo,
 * which happens when DisplayName, Prefix or a base-class builder override first needs it, not at
 * construction. Paths and URIs from the file pass through Expand, which swaps ${runningDir},
 * ${documents}, ${userSettings} and ${appData} for local folder paths. Subclasses still supply the
 * application type and the file version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using EvsaLix.Application;

namespace Fenreria.ApplicationName
{
    [Serializable]
    public abstract class PrivateBrandedApplicationInfo : ApplicationInfoBase
    {
        /// <summary>
        /// Any exception from Deserialize surfaces at the first read and, through the Lazy, again
        /// on each later read.
        /// </summary>
        private readonly Lazy<SerializableApplicationInfo> _serializedInfo;

        private Dictionary<string, Lazy<string>> _variableReplacements;

        protected PrivateBrandedApplicationInfo()
        {
            // The map must exist before any builder calls Expand. The base constructor only
            // creates Lazy wrappers, so filling it here is early enough.
            ConfigureVariableReplacements();

            _serializedInfo = new Lazy<SerializableApplicationInfo>(() =>
            {
                return SerializableApplicationInfo.Deserialize(Path.Combine(GetType().Assembly.GetRunningDirectory(), "Branding", "branding.json"));
            });
        }

        protected abstract Version GetFileVersion();

        private SerializableApplicationInfo SerializedInfo => _serializedInfo.Value;

        // ------------------   Info directly from SerializableInfo:   ------------------ //
        /// <inherit />
        public override string DisplayName => SerializedInfo.DisplayName;

        /// <inherit />
        public override string Prefix => SerializedInfo.Prefix;
        // ------------------   Info directly from SerializableInfo ^ ^ ^  ------------------ //

        /// <inherit />
        protected override CompanyInfo GetCompanyInfo()
        {
            // The Uri constructor needs an absolute string after expansion and throws otherwise.
            // An empty or null entry yields a null Uri instead.
            var companyUri = string.IsNullOrEmpty(SerializedInfo.CompanyInfo.Url) ? null : new Uri(Expand(SerializedInfo.CompanyInfo.Url));
            var companyHelpUri = string.IsNullOrEmpty(SerializedInfo.CompanyInfo.HelpUrl) ? null : new Uri(Expand(SerializedInfo.CompanyInfo.HelpUrl));
            return new CompanyInfo(
                SerializedInfo.CompanyInfo.DisplayName,
                companyUri,
                companyHelpUri);
        }

        /// <inheritdoc />
        protected override ApplicationFileInfo BuildDataFileInfo()
        {
            return new ApplicationFileInfo(
                SerializedInfo.DataFileInfo.DisplayName,
                Expand(SerializedInfo.DataFileInfo.DefaultDirectory),
                SerializedInfo.DataFileInfo.Extensions.ToArray());
        }

        /// <inheritdoc />
        protected override ApplicationDirectoryInfo BuildDirectoryInfo()
        {
            return new ApplicationDirectoryInfo(
                Expand(SerializedInfo.ApplicationDataDirectory),
                Expand(SerializedInfo.SettingsDirectory),
                null);
        }

        /// <inheritdoc />
        protected override ApplicationGraphicsInfo BuildGraphicsInfo()
        {
            // A source of "${runningDir}\icon.png" expands to an absolute path such as
            // C:\App\icon.png, which the Uri constructor accepts as a file URI.
            var iconUri = string.IsNullOrEmpty(SerializedInfo.GraphicsInfo.IconSource) ? null : new Uri(Expand(SerializedInfo.GraphicsInfo.IconSource));
            var splashUri = string.IsNullOrEmpty(SerializedInfo.GraphicsInfo.SplashSource) ? null : new Uri(Expand(SerializedInfo.GraphicsInfo.SplashSource));
            var logoUri = string.IsNullOrEmpty(SerializedInfo.GraphicsInfo.LogoSource) ? null : new Uri(Expand(SerializedInfo.GraphicsInfo.LogoSource));
            var menuIconUri = string.IsNullOrEmpty(SerializedInfo.GraphicsInfo.MenuIconSource) ? null : new Uri(Expand(SerializedInfo.GraphicsInfo.MenuIconSource));
            // Passed in the order icon, logo, splash, menu icon, which differs from the order
            // computed above.
            return new ApplicationGraphicsInfo(iconUri, logoUri, splashUri, menuIconUri);
        }

        /// <inheritdoc />
        protected override ApplicationFileInfo BuildSetupFileInfo()
        {
            return new ApplicationFileInfo(
                SerializedInfo.SetupFileInfo.DisplayName,
                Expand(SerializedInfo.SetupFileInfo.DefaultDirectory),
                SerializedInfo.SetupFileInfo.Extensions.ToArray());
        }

        /// <inheritdoc />
        protected override ApplicationVersionInfo BuildVersionInfo(Version applicationVersion, string informationalVersion)
        {
            return new ApplicationVersionInfo(
                applicationVersion,
                informationalVersion,
                GetFileVersion());
        }

        /// <inheritdoc />
        protected override ApplicationUserGuideInfo BuildUserGuideInfo()
        {
            var jpUri = string.IsNullOrEmpty(SerializedInfo.UserGuideInfo.JapaneseUserGuideSource) ? null : new Uri(Expand(Expand(SerializedInfo.UserGuideInfo.JapaneseUserGuideSource)));
            var cnUri = string.IsNullOrEmpty(SerializedInfo.UserGuideInfo.ChineseUserGuideSource) ? null : new Uri(Expand(Expand(SerializedInfo.UserGuideInfo.ChineseUserGuideSource)));
            // The English source has no empty check, so it must be present and absolute after
            // expansion or this throws.
            return new ApplicationUserGuideInfo(new Uri(Expand(SerializedInfo.UserGuideInfo.EnglishUserGuideSource)),
                jpUri,
                cnUri);
        }

        /// <inheritdoc />
        protected override string BuildReadMeInfo()
        {
            // The branding file names no read-me document.
            return null;
        }

        /// <summary>
        /// Keys are placeholder names written as ${key} in the branding file. documents is the
        /// user's Documents folder, userSettings the per-user application data folder and appData
        /// the machine-wide one, so ${appData}\Logs becomes C:\ProgramData\Logs on a typical
        /// Windows install.
        /// </summary>
        private void ConfigureVariableReplacements()
        {
            _variableReplacements = new Dictionary<string, Lazy<string>>
            {
                { "runningDir", new Lazy<string>(() => typeof(PrivateBrandedApplicationInfo).Assembly.GetRunningDirectory()) },
                { "documents", new Lazy<string>(() => Environment.GetFolderPath(Environment.SpecialFolder.Personal)) },
                { "userSettings", new Lazy<string>(() => Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)) },
                { "appData", new Lazy<string>(() => Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)) }
            };

        }

        /// <summary>
        /// Folds every pair over the input, replacing each exact, case-sensitive ${key}; unknown
        /// placeholders stay as written. Each call reads every Lazy, so the first call resolves all
        /// four folders. The input must not be null, since Replace runs on it directly.
        /// </summary>
        private string Expand(string stringWithVariables)
        {
            return _variableReplacements.Aggregate(
                    stringWithVariables,
                    (s, pair) => s.Replace($"${{{pair.Key}}}", pair.Value.Value));
        }
    }
}
