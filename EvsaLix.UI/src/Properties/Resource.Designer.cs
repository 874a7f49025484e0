using System.Globalization;
using System.Resources;

namespace EvsaLix.UI.Client
{
    /// <summary>
    /// The strings of Resource.resx, beside this file: the tool tips of the client screens' commands, by name.
    /// </summary>
    public static class Resource
    {
        private static ResourceManager _resourceManager;

        public static ResourceManager ResourceManager =>
            _resourceManager ?? (_resourceManager = new ResourceManager("EvsaLix.UI.Properties.Resource", typeof(Resource).Assembly));

        public static CultureInfo Culture { get; set; }
    }
}
