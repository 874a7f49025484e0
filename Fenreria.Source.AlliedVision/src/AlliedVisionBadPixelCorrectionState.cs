/*
 * A single-value enum whose one member names the bad-pixel correction on state.
 */
namespace Fenreria.Source.AlliedVision
{
    public enum AlliedVisionBadPixelCorrectionState
    {
        BAD_PIX_CORRECTION_ON
    }
}
