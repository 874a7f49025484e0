using System.IO;

namespace RingCoreProfiler.Core.Properties
{
    /// <summary>
    /// The second program's own files: its default setup (the program's setup as it first starts), which the setup
    /// tracker writes where the user's setup is kept when there is none.
    /// </summary>
    public static class CoreResource
    {
        public static byte[] DefaultSetup
        {
            get
            {
                using (var stream = typeof(CoreResource).Assembly.GetManifestResourceStream("RingCoreProfiler.Core.Properties.DefaultSetup.rcSetup"))
                using (var bytes = new MemoryStream())
                {
                    stream.CopyTo(bytes);
                    return bytes.ToArray();
                }
            }
        }
    }
}
