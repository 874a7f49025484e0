using System;
using System.Text;
using System.Resources;
using EvsaLix.Application;

namespace Fenreria.BeamGage.UI
{
    public class StartPageBuilder
    {
        private readonly IApplicationInfo _applicationInfo;
        public StartPageBuilder(IApplicationInfo applicationInfo)
        {
            _applicationInfo = applicationInfo;
        }

        public string GetVersionInfo()
        {
            StringBuilder info = new StringBuilder();
            info.Append(_applicationInfo.DisplayName);
            info.Append(Environment.NewLine);
            info.Append(_applicationInfo.Copyright);
            info.Append(Environment.NewLine);
            info.Append(Properties.Resources.optionsScreenVersionText + " ");
            info.Append(_applicationInfo.GetFullVersion());
            // With full version 5.1.2 and prerelease beta the line reads label, then 5.1.2 beta; a
            // null or empty prerelease ends the line after the full version.
            string prereleaseVersion = _applicationInfo.GetPrereleaseVersion();
            if (!String.IsNullOrEmpty(prereleaseVersion))
            {
                info.Append(" " + prereleaseVersion);
            }
            info.Append(Environment.NewLine);
            // The second newline leaves a blank line between application and environment details.
            info.Append(Environment.NewLine);
            info.Append(Properties.Resources.optionsScreenOSText + " ");
            info.Append(Environment.OSVersion);
            info.Append(Environment.NewLine);
            info.Append(Properties.Resources.optionsScreenCLRVersionText + " ");
            info.Append(Environment.Version);
            info.Append(Environment.NewLine);
            info.Append(Properties.Resources.optionsScreenMachineNameText + " ");
            info.Append(Environment.MachineName);
            info.Append(Environment.NewLine);
            // This also ends the text with a blank line.
            info.Append(Environment.NewLine);
            return info.ToString();
        }
    }
}
