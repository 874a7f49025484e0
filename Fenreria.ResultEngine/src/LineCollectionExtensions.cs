using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.ResultEngine
{
    internal static class LineCollectionExtensions
    {
        /// <summary>
        /// No lines to compute from: none made yet, or none of the frame inside the region.
        /// </summary>
        public static bool IsNullOrEmpty(this ILineCollection lines)
        {
            return lines == null || lines.LineCount == 0;
        }
    }
}
