using System;
using Fenreria.Interfaces.RawDataSource.Config;

namespace Fenreria.Interfaces.SP
{
    /// <summary>
    /// Frame rate interface (for SP/Win camera)
    /// </summary>
    public interface ISPFrameRate : IFrameRate
    {
        /// <summary>
        /// This default uses the enum, not a numeric rate. ConvertToDouble maps between the two.
        /// </summary>
        SPCaptureFrameRate DefaultFrameRate { get; set; }

        /// <summary>
        /// The marker members (NUM, MAX, ANY) are not real rates.
        /// </summary>
        Double ConvertToDouble(SPCaptureFrameRate frameRate);
        /// <summary>
        /// An arbitrary double has to be mapped onto one of the discrete enum rates.
        /// </summary>
        SPCaptureFrameRate ConvertToFrameRate(Double frameRate);
    }
}
