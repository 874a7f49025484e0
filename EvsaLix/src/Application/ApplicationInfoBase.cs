using System;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace EvsaLix.Application
{
    [Serializable]
    public abstract class ApplicationInfoBase : IApplicationInfo
    {
        /// <summary>
        /// Each field backs one public property; all are assigned in the constructor and never
        /// replaced.
        /// </summary>
        private readonly Lazy<CompanyInfo> _companyInfo;

        private readonly Lazy<string> _copyright;

        private readonly Lazy<ApplicationFileInfo> _dataFileInfo;

        private readonly Lazy<ApplicationDirectoryInfo> _directoryInfo;

        private readonly Lazy<ApplicationGraphicsInfo> _graphicsInfo;

        private readonly Lazy<string> _readMeInfo;

        private readonly Lazy<ApplicationFileInfo> _setupFileInfo;

        private readonly Lazy<ApplicationUserGuideInfo> _userGuideInfo;

        private readonly Lazy<ApplicationVersionInfo> _versionInfo;

        protected ApplicationInfoBase()
        {
            _versionInfo = new Lazy<ApplicationVersionInfo>(() =>
            {
                return BuildVersionInfo(
                    new Version(FileVersionInfo.GetVersionInfo(GetType().Assembly.Location).FileVersion),
                    GetType().Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion);
            });
            _dataFileInfo = new Lazy<ApplicationFileInfo>(BuildDataFileInfo);
            _setupFileInfo = new Lazy<ApplicationFileInfo>(BuildSetupFileInfo);
            _copyright = new Lazy<string>(GetCopyright);
            _graphicsInfo = new Lazy<ApplicationGraphicsInfo>(BuildGraphicsInfo);
            _companyInfo = new Lazy<CompanyInfo>(GetCompanyInfo);
            _directoryInfo = new Lazy<ApplicationDirectoryInfo>(BuildDirectoryInfo);
            _userGuideInfo = new Lazy<ApplicationUserGuideInfo>(BuildUserGuideInfo);
            _readMeInfo = new Lazy<string>(BuildReadMeInfo);
        }

        // ------------------   Unique Info that must be overriden by specific icnstance:   ------------------ //
        // Application type
        public abstract ApplicationTypes ApplicationType { get; }

        // Display name of this application
        public abstract string DisplayName { get; }

        // Three-character prefix for folder and file names
        public abstract string Prefix { get; }

        // Data file add-on extensions
        protected abstract ApplicationFileInfo BuildDataFileInfo();

        // Directory paths
        protected abstract ApplicationDirectoryInfo BuildDirectoryInfo();

        // Icon/splash/logo sources
        protected abstract ApplicationGraphicsInfo BuildGraphicsInfo();

        // Setup file add-on extensions
        protected abstract ApplicationFileInfo BuildSetupFileInfo();
        
        // Combine a relative path with the app-running path
        protected string CombinePathWithRunningDirectory(string path)
        {
            // Path.Combine returns the argument alone when it is rooted. So "Docs\guide.pdf" is
            // appended to the running directory, while "C:\guide.pdf" is returned unchanged.
            return Path.Combine(GetType().Assembly.GetRunningDirectory(), path);
        }

        // Load user guide information
        protected abstract ApplicationUserGuideInfo BuildUserGuideInfo();

        // Path of the read-me document, or null
        protected abstract string BuildReadMeInfo();

        // Load version information
        protected abstract ApplicationVersionInfo BuildVersionInfo(Version applicationVersion, string informationalVersion);

        // Unique Info that must be overriden by specific icnstance ^ ^ ^ //

        public CompanyInfo CompanyInfo => _companyInfo.Value;

        /// <summary>
        /// A builder that throws leaves its Lazy rethrowing that same exception on every later read
        /// of the property.
        /// </summary>
        public ApplicationVersionInfo VersionInfo => _versionInfo.Value;

        /// <inheritdoc />
        public string Copyright => _copyright.Value;

        /// <inheritdoc />
        public ApplicationFileInfo DataFileInfo => _dataFileInfo.Value;

        /// <inheritdoc />
        public ApplicationFileInfo SetupFileInfo => _setupFileInfo.Value;

        /// <inheritdoc />
        public ApplicationUserGuideInfo UserGuideInfo => _userGuideInfo.Value;

        /// <inheritdoc />
        public string ReadMeInfo => _readMeInfo.Value;

        /// <inheritdoc />
        public ApplicationDirectoryInfo DirectoryInfo => _directoryInfo.Value;

        /// <inheritdoc />
        public ApplicationGraphicsInfo GraphicsInfo => _graphicsInfo.Value;

        // Load company information
        protected virtual CompanyInfo GetCompanyInfo()
        {
            // One fixed address serves as both the company link and the help link. The name is
            // null when the assembly has no company attribute.
            var companyUri = new Uri("http://www.vendor.example/laser-measurement");
            return new CompanyInfo(
                GetType().Assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company,
                companyUri,
                companyUri);
        }

        // Load copyright information
        protected virtual string GetCopyright()
        {
            return GetType().Assembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright;
        }
    }
}
