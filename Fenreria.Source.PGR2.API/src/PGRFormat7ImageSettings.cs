/*
 * Groups a mode number, X and Y offsets, width, height and binning into one value that the
 * constructor fills in a single call.
 */
namespace Fenreria.Source.PGR2.API
{
    public struct PGRFormat7ImageSettings
    {
        public PGRFormat7ImageSettings(int mode, int offsetX, int offsetY, int width, int height, int binning)
        {
            this.mode = mode;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
            this.width = width;
            this.height = height;
            this.binning = binning;
        }

        public int mode;
        public int offsetX;
        public int offsetY;
        /// <summary>
        /// All fields are signed and unchecked, so negative sizes are accepted.
        /// </summary>
        public int width;
        public int height;
        public int binning;
    }
}
