using System.Runtime.CompilerServices;

namespace Fenreria.Source.BeamMaker
{
    /// <summary>
    /// The debug name that a callback collection is given: the source file of the class that creates
    /// it, as the other classes of this source write it out.
    /// </summary>
    internal static class PathInfo
    {
        public static string GetDebugName([CallerFilePath] string path = "") => path;
    }
}
