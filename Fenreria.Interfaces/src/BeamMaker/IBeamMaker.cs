/*
 * Defines a configurable beam source that holds a list of beam generator types, a selected beam,
 * and shape, position, scale, intensity, power and phase properties, and it supports server
 * change. Each beam's settings are fetched by index. Most numeric properties have a range getter
 * that returns minimum, maximum and default through out parameters, so a caller can bound a value
 * before setting it.
 */
using System.Collections.Generic;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.BeamMaker
{
    public interface IBeamMaker : ISupportServerChange
    {
        int PixelBits { get; set; }
        double PixelScaleX { get; set; }
        double PixelScaleY { get; set; }
        int BeamSelect { get; set; }
        List<GeneratorType> Beams { get; }
        BeamMakerSettings GetBeamSetting(int beamIndex);
        /// <summary>
        /// Returns object, so callers must cast the result to the shape-specific settings type they
        /// expect.
        /// </summary>
        object GetBeamShapeSetting(int beamIndex);
        GeneratorType BeamType { get; set; }
        /// <summary>
        /// Maps names to generator types, for example to fill a selection list.
        /// </summary>
        IDictionary<string, GeneratorType> SupportedGeneratorTypes { get; }
        double Phase { get; set; }
        double BeamWidthX { get; set; }
        double BeamWidthY { get; set; }
        double BeamAngle { get; set; }
        double BeamToFrameScaleX { get; set; }
        double BeamToFrameScaleY { get; set; }
        double BeamIntensityScale { get; set; }
        double BeamPower { get; set; }
        double XLoc { get; set; }
        double YLoc { get; set; }
        void GetBeamAngleRange(out double dMin, out double dMax, out double dDefault);
        void GetBeamWidthXRange(out double dMin, out double dMax, out double dDefault);
        void GetBeamWidthYRange(out double dMin, out double dMax, out double dDefault);
        /// <summary>
        /// The only range reported as integers, matching the int PixelBits property.
        /// </summary>
        void GetPixelBitsRange(out int dMin, out int dMax, out int dDefault);
        void GetBeamToFrameScaleXRange(out double dMin, out double dMax, out double dDefault);
        void GetBeamToFrameScaleYRange(out double dMin, out double dMax, out double dDefault);
        void GetBeamIntensityScaleRange(out double dMin, out double dMax, out double dDefault);
        void GetBeamPowerRange(out double dMin, out double dMax, out double dDefault);
        /// <summary>
        /// One range serves both PixelScaleX and PixelScaleY.
        /// </summary>
        void GetPixelScaleRange(out double dMin, out double dMax, out double dDefault);
        void GetPhaseRange(out double dMin, out double dMax, out double dDefault);
    }
}
