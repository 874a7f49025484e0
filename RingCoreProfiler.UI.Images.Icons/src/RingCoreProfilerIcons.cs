/*
 * Holds one shared, read-only icon descriptor built once from two strings.
 */
using EvsaLix.UI;

namespace RingCoreProfiler.UI.Images.Icons
{
    public static class RingCoreProfilerIcons
    {
        public static readonly IconDescriptor DataFile = new IconDescriptor("DataFile", "DataFileIconStyle");
    }
}
