/*
 * Holds one camera frame layout (size, offsets and binning) as values fixed at construction, with
 * a static list of preset layouts. ToString packs the six numbers and a binning label into one
 * comma-separated line.
 */
using System;
using System.Collections.Generic;
using Fenreria.Interfaces;

namespace Fenreria.Source.Vimba
{
    /// <summary>
    /// Preset full-sensor and 2x2-binned formats; 2560 is 5120 halved by the binning.
    /// </summary>
    public static class PresetVimbaFormats
    {
        public static List<VimbaFormat> SP504S = new List<VimbaFormat>
        {
            new VimbaFormat(5120,5120, 0, 0,1,1),
            new VimbaFormat(2560,2560, 0, 0,2,2),
        };
    }

    [Serializable]
    public class VimbaFormat
    {
        public int Height { get; }
        public int Width { get; }

        public int BinningX { get; }
        public int BinningY { get; }
        public int OffsetX { get; }
        public int OffsetY { get; }
        
        /// <summary>
        /// Width comes before height, and the defaults give zero offsets and no binning, so new
        /// VimbaFormat(640,480) describes an unbinned 640x480 region at the origin.
        /// </summary>
        public VimbaFormat(int width, int height, int offsetX = 0, int offsetY = 0, int binningX = 1, int binningY = 1)
        {
            Width = width;
            Height = height;
            BinningX = binningX;
            BinningY = binningY;
            OffsetX = offsetX;
            OffsetY = offsetY;
        }

        #region Overrides of Object

        public override string ToString()
        {
            // Reports binning as automatic whenever BinningX is above 1; BinningY is not checked.
            var binType = BinningX > 1 ? BinType.Binning.ToString() : BinType.None.ToString();
            // For example, the 2x2 preset gives "2560,2560,0,0,2,2,Binning".
            return $"{Width},{Height},{OffsetX},{OffsetY},{BinningX},{BinningY},{binType}";
        }

        #endregion
    }
}
