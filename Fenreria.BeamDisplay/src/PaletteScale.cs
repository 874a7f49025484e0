namespace Fenreria.BeamDisplay
{
    /// <summary>
    /// How the 2D display maps a frame's values to the entries of its palette, apart from the
    /// palette's colours (so that it holds where WPF is not). The scale's ends are percentages of
    /// the frame's full scale: values below the minimum take the first entry, values at or above
    /// the maximum the last, and the entries between split the range evenly.
    /// </summary>
    public static class PaletteScale
    {
        /// <summary>
        /// The lowest value of the scale; the minimum is scaled against int.MaxValue.
        /// </summary>
        public static double Minimum(double minPaletteScale) => (minPaletteScale / 100.0) * 2147483647.0;

        /// <summary>
        /// The value from which on the last entry is taken: the maximum is scaled against
        /// 2139095040, less the frame's subtraction offset.
        /// </summary>
        public static double Maximum(double maxPaletteScale, int subtractionOffset) => (maxPaletteScale / 100.0) * 2139095040.0 - subtractionOffset;

        /// <summary>
        /// The entry of a palette of the given number of entries for a value. Entry 0 is used for
        /// values below minval, the last entry for values at or above maxval, and the remaining
        /// levels - 2 entries split the range evenly. With 140 entries, each band is
        /// (maxval - minval) / 138 wide.
        /// </summary>
        public static int Index(int value, int levels, double minval, double maxval)
        {
            if (value < minval)
            {
                return 0;
            }

            if (value >= maxval)
            {
                return levels - 1;
            }

            // The palette needs at least three entries. With two entries this divides by zero, and
            // with one entry the band index is computed from a negative divisor.
            var dv = (maxval - minval) / (levels - 2);
            // For minval <= value < maxval, (value - minval) / dv lies in [0, levels - 2), so
            // adding 1 keeps the index within the middle entries. It never selects the first or the
            // last entry.
            return (int)((value - minval) / dv) + 1;
        }
    }
}
