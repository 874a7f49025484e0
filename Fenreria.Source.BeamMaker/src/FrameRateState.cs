/*
 * Declares a single-member enum whose constant, FRAME_RATE, has the value zero.
 */
namespace Fenreria.Source.BeamMaker
{
    public enum FrameRateState
    {
        FRAME_RATE
    };
}
