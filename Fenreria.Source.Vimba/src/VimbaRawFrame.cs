/*
 * Describes a Vimba camera frame by filling base RawFrame fields from the constructor arguments.
 * The bin type depends on binningX only: binningX 2 gives Binning, while binningX 1 with binningY
 * 2 gives None. Extra buffer bytes are the payload minus FrameIntSize ints of four bytes each. The
 * pixel scale applies to both axes and is 4.5 unless given. ToString joins width, height, offsets,
 * binning and bin type with commas.
 */
using System;

using Fenreria.Interfaces;
using Fenreria.Shared;

namespace Fenreria.Source.Vimba
{
    [Serializable]
    public class VimbaRawFrame : RawFrame
    {
        public VimbaRawFrame(int width, int maxWidth, int height, int maxHeight, int offsetX, int offsetY, int binningX, int binningY, int payloadSize, DataEncoding dataEncoding, double pixelScale = 4.5)
        {
            _width = width;
            _maxWidth = maxWidth;
            _height = height;
            _maxHeight = maxHeight;
            _bitEncoding = dataEncoding;
            _offsetY = offsetY;
            _offsetX = offsetX;
            _binningX = binningX;
            _binningY = binningY;
            _binType = binningX > 1 ? BinType.Binning : BinType.None;

            int autoExpByteLength = FrameIntSize * 4; //<-- size of integers in the array (0, 1, 2, FF) times 4 bytes per int
            _extraBufferBytes = payloadSize - autoExpByteLength;

            _pixelScaleXum = _pixelScaleYum = pixelScale;
        }

        public override string ToString()
        {
            return $"{base.Width},{base.Height},{base.OffsetX},{base.OffsetY},{base.BinningX},{base.BinningY},{_binType}";
        }
    }
}
