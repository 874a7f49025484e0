using System.Globalization;
using System.Resources;

namespace Fenreria.UI.Client
{
    /// <summary>
    /// The neutral strings of SPResource.resx, beside this file.
    /// </summary>
    internal static class SPResource
    {
        private static ResourceManager _resourceManager;

        public static ResourceManager ResourceManager =>
            _resourceManager ?? (_resourceManager = new ResourceManager("Fenreria.UI.Client.Properties.SPResource", typeof(SPResource).Assembly));

        public static CultureInfo Culture { get; set; }

        public static string BeamGageStandard => ResourceManager.GetString(nameof(BeamGageStandard), Culture);

        public static string BeamGageProfessional => ResourceManager.GetString(nameof(BeamGageProfessional), Culture);

        public static string BeamMic => ResourceManager.GetString(nameof(BeamMic), Culture);

        public static string BeamSquared => ResourceManager.GetString(nameof(BeamSquared), Culture);

        public static string BeamWatch => ResourceManager.GetString(nameof(BeamWatch), Culture);

        public static string Cancel => ResourceManager.GetString(nameof(Cancel), Culture);

        public static string ConnectionError => ResourceManager.GetString(nameof(ConnectionError), Culture);

        public static string ConsoleServiceNotRunningPrompt => ResourceManager.GetString(nameof(ConsoleServiceNotRunningPrompt), Culture);

        public static string ConsoleServiceRestartFailedMessage => ResourceManager.GetString(nameof(ConsoleServiceRestartFailedMessage), Culture);

        public static string DataSourceInUseMessageFormat => ResourceManager.GetString(nameof(DataSourceInUseMessageFormat), Culture);

        public static string Enable => ResourceManager.GetString(nameof(Enable), Culture);

        public static string InvalidDataSourceSeveralTriesFailureMessage => ResourceManager.GetString(nameof(InvalidDataSourceSeveralTriesFailureMessage), Culture);

        public static string ServiceNotInstalledErrorMessage => ResourceManager.GetString(nameof(ServiceNotInstalledErrorMessage), Culture);

        public static string ServiceUnavailable => ResourceManager.GetString(nameof(ServiceUnavailable), Culture);

        public static string UnknownApplication => ResourceManager.GetString(nameof(UnknownApplication), Culture);

        public static string UnknownConnectErrorFormat => ResourceManager.GetString(nameof(UnknownConnectErrorFormat), Culture);
    }
}
