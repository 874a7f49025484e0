/*
 * Read-only persistent counterparts of IProcessor's settings (summing, averaging, bad pixel
 * correction, convolution, invert, clip, and ultracal, reference and gain correction) plus a
 * real-time rate, with server change notification.
 */
using System.Runtime.Remoting.Messaging;
using EvsaLix.Configuration;
using Fenreria.Interfaces.DataSource;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.FileConsole
{
    public interface ICaptureSettings : IPersistent, ISupportServerChange
    {
        int FramesSummed { get; }
        int FramesAveraged { get; }
        bool BadPixelCorrected { get; }
        ConvolutionAlgorithm Convolved { get; }
        bool Inverted { get; }
        bool Clipped { get; }
        bool UltracalSubtracted { get; }
        bool ReferenceSubtracted { get; }
        bool GainCorrected { get; }
        int RealTimeRate { get; }
    }
}
