using System.IO;

namespace RingCoreProfiler.UI.Resources.Properties
{
    /// <summary>
    /// The second program's shared resources.
    /// </summary>
    public static class RCResource
    {
        /// <summary>
        /// The window layout that the program starts with (DefaultDockLayout.xml beside this file): the dock layout
        /// manager with no docked items, so the workspaces open where the shell puts them.
        /// </summary>
        public static byte[] DefaultDockLayout
        {
            get
            {
                using (var stream = typeof(RCResource).Assembly.GetManifestResourceStream("RingCoreProfiler.UI.Resources.Properties.DefaultDockLayout.xml"))
                using (var copy = new MemoryStream())
                {
                    stream.CopyTo(copy);
                    return copy.ToArray();
                }
            }
        }
    }
}
