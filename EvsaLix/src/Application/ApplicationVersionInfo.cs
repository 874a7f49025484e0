using System;

namespace EvsaLix.Application
{
    /// <summary>
    /// The application's version, its informational text (with prerelease and branch) and the
    /// version of the file format it writes.
    /// </summary>
    [Serializable]
    public sealed class ApplicationVersionInfo
    {
        public ApplicationVersionInfo(Version version, string informationalVersion, Version fileVersion)
        {
            Version = version;
            InformationalVersion = informationalVersion;
            FileVersion = fileVersion;
        }

        public Version Version { get; }

        public string InformationalVersion { get; }

        public Version FileVersion { get; }
    }
}
