/*
 * Declares three named constants, numbered zero to two in declaration order.
 */
namespace Fenreria.Source.BeamMaker
{
    public enum NoiseState
    {
        NOISE_DB,
        NOISE_TYPE,
        OFFSET_DC
    };
}
