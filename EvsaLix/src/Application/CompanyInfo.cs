using System;

namespace EvsaLix.Application
{
    /// <summary>
    /// The maker of the application: its name, home page and help page.
    /// </summary>
    [Serializable]
    public sealed class CompanyInfo
    {
        public CompanyInfo(string displayName, Uri url, Uri helpUrl)
        {
            DisplayName = displayName;
            Url = url;
            HelpUrl = helpUrl;
        }

        public string DisplayName { get; }

        public Uri Url { get; }

        public Uri HelpUrl { get; }
    }
}
