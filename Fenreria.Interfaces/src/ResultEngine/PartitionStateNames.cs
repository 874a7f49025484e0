/*
 * State keys for the last frame width, the last frame height and the format.
 */
namespace Fenreria.Interfaces.ResultEngine
{
    public enum PartitionStateNames
    {
        LAST_FRAME_WIDTH,
        LAST_FRAME_HEIGHT,
        FORMAT
    }
}
