/*
 * Names the beam width measurement bases and lets automation get or set the active one.
 */
namespace Fenreria.Automation
{
    public enum ABeamWidthBasisNames { D4Sigma, EPSS_95_4, KnifeEdge_ISO, KnifeEdge_10_90, KnifeEdge_Prog, PercentEnergy, PercentPeak, MovingSlit, EPSA }

    public interface IABeamWidthBasis
    {
        ABeamWidthBasisNames BeamWidthBasis { get; set; }
    }
}
