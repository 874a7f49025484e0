/*
 * Persistent capture settings: read-only unsigned buffer frame size and capacity, plus a settable
 * count of frames to process.
 */
using EvsaLix.Configuration;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.DataSource
{
    public interface ICapture : IPersistent, ISupportServerChange
    {
        ulong BufferedFrameSize { get; }

        ulong MaxBufferedFrames { get; }

        int NumFramesToProcess { get; set; }
    }
}
