/*
 * Defines a noise distribution choice and an interface over noise settings: a selected type, a
 * name-to-type table of the types on offer, a NoiseDB level and a DC offset each with a range
 * getter, and a read-only StdDevNoise.
 */
namespace Fenreria.Interfaces.BeamMaker
{
    using Fenreria.TreePattern.Interfaces;
    using System.Collections.Generic;

    /// <summary>
    /// Explicit values make None = 0 the value of an unset NoiseDistribution field.
    /// </summary>
    public enum NoiseDistribution
    {
        None = 0,
        Gaussian = 1
    };

    public interface INoise : ISupportServerChange        
    {        
        NoiseDistribution NoiseType { get; set; }
        /// <summary>
        /// Dictionary keys are unique, so no name appears twice, though two names may map to the
        /// same distribution.
        /// </summary>
        IDictionary<string, NoiseDistribution> SupportedNoiseTypes { get; }
        double NoiseDB { get; set; }
        double StdDevNoise { get; }
        double OffsetDC { get; set; }

        void GetNoiseDBRange( out double dMin, out double dMax, out double dDefault );
        void GetOffsetDCRange( out double dMin, out double dMax, out double dDefault );
   }
}
