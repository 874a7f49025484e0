using System.Globalization;
using System.Resources;

namespace RingCoreProfiler.UI.Shared
{
    /// <summary>
    /// The neutral strings of SPResource.resx, beside this file.
    /// </summary>
    public static class SPResource
    {
        private static ResourceManager _resourceManager;

        public static ResourceManager ResourceManager =>
            _resourceManager ?? (_resourceManager = new ResourceManager("RingCoreProfiler.UI.Shared.Properties.SPResource", typeof(SPResource).Assembly));

        public static CultureInfo Culture { get; set; }

        public static string ColorTheme => ResourceManager.GetString(nameof(ColorTheme), Culture);

        public static string Open => ResourceManager.GetString(nameof(Open), Culture);

        public static string RecentDataFiles => ResourceManager.GetString(nameof(RecentDataFiles), Culture);

        public static string Save => ResourceManager.GetString(nameof(Save), Culture);

        public static string WindowLayout => ResourceManager.GetString(nameof(WindowLayout), Culture);
    }
}
