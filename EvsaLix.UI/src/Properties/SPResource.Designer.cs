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

        public static string EnablingFilePlayback => ResourceManager.GetString(nameof(EnablingFilePlayback), Culture);

        public static string FileNotFound => ResourceManager.GetString(nameof(FileNotFound), Culture);

        public static string Loading => ResourceManager.GetString(nameof(Loading), Culture);

        public static string LoadingDataFramesMessage => ResourceManager.GetString(nameof(LoadingDataFramesMessage), Culture);
    }
}
