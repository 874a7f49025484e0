/*
 * Five state names grouped in one enum, covering trigger, EGB, bits per pixel, frame rate and the
 * raw data source.
 */
namespace Fenreria.Source.AlliedVision
{
    public enum AlliedVisionCoreLogicTrunkState
    {
        TRIGGER,
        EGB,
        BITSPERPIXEL,
        FRAMERATE,
        RAW_DATA_SOURCE
    }
}
