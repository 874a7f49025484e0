/*
 * Declares an enumeration, BPPState, whose only member is BPP.
 */
namespace Fenreria.Source.Swir
{
    public enum BPPState
    {
        BPP
    }
}
