/*
 * Turns a raw frame into a processed frame and returns success, governed by summing, averaging,
 * bad pixel correction and marking, convolution, invert, clip, the three subtractions or
 * corrections, compression axis, offset angle and an optional post-processor.
 */
using System.Collections.Generic;

namespace Fenreria.Interfaces.DataSource
{
    public interface IProcessor
    {
        bool Process(IRawFrame rawFrame, IFrame frame);
        ushort FrameSummingCount { get; set; }
        ushort FrameAverageCount { get; set; }
        bool BadPixelCorrection { get; set; }
        ConvolutionAlgorithm Convolution { get; set; }
        bool Invert { get; set; }
        bool Clip { get; set; }
        Dictionary<ConvolutionAlgorithm,string> GetConvoltions();
        bool UltracalSubtractionOn { get; set; }
        bool ReferenceSubtractionOn { get; set; }
        bool GainCorrectionOn { get; set; }
        CompressionAxis CompressAxis { get; set; }
        double OffsetAngle { get; set; }
        /// <summary>
        /// Gives the allowed offset angle range and its step through out parameters.
        /// </summary>
        void OffSetAngleRange(out double min, out double max, out double increment);
        bool MarkBadPixels { get; set; }

        IPostProcessor PostProcessor { get; set;}
    }
}
