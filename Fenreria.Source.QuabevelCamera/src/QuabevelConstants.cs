/*
 * Four enums naming state entries for the raw data source, the core logic trunk, EGB and frame
 * rate; their members take default sequential values starting at zero.
 */
namespace Fenreria.Source.QuabevelCamera
{
    public enum QuabevelRawDataSourceState
    {
        BITS_PER_PIXEL,
        CURRENT_FRAME_FORMAT,
        CURRENT_FRAME_RATE,
        CUSTOM_ON,
        GAMMA,
        LENS
    }

    public enum QuabevelCoreLogicTrunkState
    {
        QUABEVEL_ACCESS,
        RAW_DATA_SOURCE,
        EGB,
        TRIGGER,
        FRAME_RATE,
        MULTITAP,
        POWERMETER_SELECT_CONNECT
    }

    public enum QuabevelEGBState
    {
        BLACK_LEVEL,
        INT_EXPOSURE,
        INT_GAIN
    }

    public enum QuabevelFrameRateState
    {
        FRAME_RATE
    }
}
