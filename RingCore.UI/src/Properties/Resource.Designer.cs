using System.Globalization;
using System.Resources;

namespace RingCoreProfiler.UI
{
    /// <summary>
    /// The strings of Resource.resx, beside this file: the tool tips of the program's own commands, by name.
    /// </summary>
    public static class Resource
    {
        private static ResourceManager _resourceManager;

        public static ResourceManager ResourceManager =>
            _resourceManager ?? (_resourceManager = new ResourceManager("RingCoreProfiler.UI.Properties.Resource", typeof(Resource).Assembly));

        public static CultureInfo Culture { get; set; }
    }
}
