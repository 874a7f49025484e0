using System;
using Fenreria.Interfaces;
using Fenreria.Shared;

namespace Fenreria.Tests.Cameras
{
    /// <summary> Frames as the data server's provider (014) allocates them for a source's format. </summary>
    internal static class CameraFrames
    {
        public static IRawFrame Allocate(IRawFrameFormat format)
        {
            return new RawFrame(format.Width, format.Height, format.BitEncoding, format.BinningX, format.BinningY, format.BinningType, format.ExtraBufferBytes);
        }

        public static byte[] Bytes(IRawFrame frame)
        {
            var bytes = new byte[frame.Data.Length * sizeof(int)];
            Buffer.BlockCopy(frame.Data, 0, bytes, 0, bytes.Length);
            return bytes;
        }
    }
}
