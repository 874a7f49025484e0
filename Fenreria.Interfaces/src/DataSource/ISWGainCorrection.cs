/*
 * Software gain correction: a float table with per-pixel get and set, file read and write
 * returning success, reset, a gain range through out parameters, and sync flags.
 */
using EvsaLix.Configuration;
using System.Collections.Generic;

namespace Fenreria.Interfaces.DataSource
{
    public interface ISWGainCorrection
    {
        IList<float> Data { get; }
        bool Write(string fileName);
        bool Read(string fileName);
        bool CreateTable { get; }
        bool PersistDataToCamera { get; }
        bool InSync { get; set; }
        bool SWGainCorrect { get; set; }
        void Reset();
        void SetValue(IPixel p, float correctionValue);
        float GetCorrectionValue(IPixel p);
        void GetGainRange(out float min, out float max, out float incr);
        /// <summary>
        /// The pixel reported after a failure.
        /// </summary>
        IPixel FailedPixelLocation { get; }
        
    }
}
