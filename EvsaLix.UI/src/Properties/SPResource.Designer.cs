using System.Globalization;
using System.Resources;

namespace EvsaLix.UI
{
    /// <summary>
    /// The neutral strings of SPResource.resx, beside this file: the shared screens' captions and messages.
    /// </summary>
    public static class SPResource
    {
        private static ResourceManager _resourceManager;

        public static ResourceManager ResourceManager =>
            _resourceManager ?? (_resourceManager = new ResourceManager("EvsaLix.UI.Properties.SPResource", typeof(SPResource).Assembly));

        public static CultureInfo Culture { get; set; }

        public static string AutoX => ResourceManager.GetString(nameof(AutoX), Culture);

        public static string BlackLevel => ResourceManager.GetString(nameof(BlackLevel), Culture);

        public static string Exposure => ResourceManager.GetString(nameof(Exposure), Culture);

        public static string Gain => ResourceManager.GetString(nameof(Gain), Culture);

        public static string Licensing => ResourceManager.GetString(nameof(Licensing), Culture);

        public static string Ultracal => ResourceManager.GetString(nameof(Ultracal), Culture);

        public static string SourceInfo => ResourceManager.GetString(nameof(SourceInfo), Culture);

        public static string FilePlaybackErrorCaption => ResourceManager.GetString(nameof(FilePlaybackErrorCaption), Culture);

        public static string PlaybackAbruptStopError => ResourceManager.GetString(nameof(PlaybackAbruptStopError), Culture);

        public static string DataSourceNoLongerAvailableDueToError => ResourceManager.GetString(nameof(DataSourceNoLongerAvailableDueToError), Culture);

        public static string Reconnect => ResourceManager.GetString(nameof(Reconnect), Culture);

        public static string Disconnect => ResourceManager.GetString(nameof(Disconnect), Culture);

        public static string DisconnectingFromDevice => ResourceManager.GetString(nameof(DisconnectingFromDevice), Culture);

        public static string SearchingForDevice => ResourceManager.GetString(nameof(SearchingForDevice), Culture);

        public static string ConnectingToDevice => ResourceManager.GetString(nameof(ConnectingToDevice), Culture);

        public static string NoDatasourcesAvailable => ResourceManager.GetString(nameof(NoDatasourcesAvailable), Culture);

        public static string OK => ResourceManager.GetString(nameof(OK), Culture);

        public static string SourceToggleError => ResourceManager.GetString(nameof(SourceToggleError), Culture);

        public static string Apertures => ResourceManager.GetString(nameof(Apertures), Culture);

        public static string Trigger => ResourceManager.GetString(nameof(Trigger), Culture);

        public static string Gamma => ResourceManager.GetString(nameof(Gamma), Culture);

        public static string FrameFormat => ResourceManager.GetString(nameof(FrameFormat), Culture);

        public static string BeamDisplay => ResourceManager.GetString(nameof(BeamDisplay), Culture);

        public static string Data => ResourceManager.GetString(nameof(Data), Culture);

        public static string Results => ResourceManager.GetString(nameof(Results), Culture);

        public static string PowerEnergyResultGroupName => ResourceManager.GetString(nameof(PowerEnergyResultGroupName), Culture);

        public static string Calculations => ResourceManager.GetString(nameof(Calculations), Culture);

        public static string OpticalScaling => ResourceManager.GetString(nameof(OpticalScaling), Culture);

        public static string EnablingFilePlayback => ResourceManager.GetString(nameof(EnablingFilePlayback), Culture);

        public static string FileNotFound => ResourceManager.GetString(nameof(FileNotFound), Culture);

        public static string Loading => ResourceManager.GetString(nameof(Loading), Culture);

        public static string LoadingDataFramesMessage => ResourceManager.GetString(nameof(LoadingDataFramesMessage), Culture);
    }
}
