/*
 * String constants naming eight result groups; each 1D group's value is its 2D counterpart's value
 * with 1D appended.
 */
namespace Fenreria.Interfaces.ResultEngine
{
    public static class GroupNames
    {
        public const string POWER_ENERGY = "powerEnergy",
            SPATIAL = "spatial",
            DIVERGENCE = "divergence",
            GAUSSIAN = "gaussian",
            TOPHAT = "topHat",
            FRAMEINFO = "frameInfo",
            TOPHAT_1D = "topHat1D",
            GAUSSIAN_1D = "gaussian1D";
    }
}
