/*
 * Exposes a read-write Thin value and reports its minimum, maximum and default through the three
 * out parameters of GetThinRange.
 */
namespace Fenreria.Interfaces.BeamMaker
{
    using Fenreria.TreePattern.Interfaces;
    
    public interface IDonut : ISupportServerChange
    {
        double Thin { get; set; }

        void GetThinRange( out double tMin, out double tMax, out double tDefault );
    }
}
