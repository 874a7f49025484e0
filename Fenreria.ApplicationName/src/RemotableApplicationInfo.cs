/*
 * Holds a fixed copy of another application description, taken once in the constructor into
 * get-only properties. Later reads never run builders or touch files.
 */
using System;
using EvsaLix.Application;

namespace Fenreria.ApplicationName
{
    /// <inheritdoc />
    [Serializable]
    public sealed class RemotableApplicationInfo : IApplicationInfo
    {
        /// <summary>
        /// Reading each source property forces that source's builders, so a builder or
        /// branding-file failure surfaces here. A null source throws on the first line.
        /// </summary>
        public RemotableApplicationInfo(IApplicationInfo applicationInfo)
        {
            ApplicationType = applicationInfo.ApplicationType;
            CompanyInfo = applicationInfo.CompanyInfo;
            DisplayName = applicationInfo.DisplayName;
            Prefix = applicationInfo.Prefix;
            VersionInfo = applicationInfo.VersionInfo;
            Copyright = applicationInfo.Copyright;
            DataFileInfo = applicationInfo.DataFileInfo;
            SetupFileInfo = applicationInfo.SetupFileInfo;
            UserGuideInfo = applicationInfo.UserGuideInfo;
            ReadMeInfo = applicationInfo.ReadMeInfo;
            DirectoryInfo = applicationInfo.DirectoryInfo;
        }

        public ApplicationTypes ApplicationType { get; }

        public CompanyInfo CompanyInfo { get; }

        public string DisplayName { get; }

        public string Prefix { get; }

        public ApplicationVersionInfo VersionInfo { get; }

        /// <inheritdoc />
        public string Copyright { get; }

        /// <inheritdoc />
        public ApplicationFileInfo DataFileInfo { get; }

        /// <inheritdoc />
        public ApplicationFileInfo SetupFileInfo { get; }

        public ApplicationUserGuideInfo UserGuideInfo { get; }

        public string ReadMeInfo { get; }

        /// <inheritdoc />
        public ApplicationDirectoryInfo DirectoryInfo { get; }

        /// <inheritdoc />
        public ApplicationGraphicsInfo GraphicsInfo { get; }
    }
}
