/*
 * Declares six enumerations naming the state items of the raw data source, the core trunk, the
 * access switches, the frame rate, exposure/gain/black level and the frame setter. Each starts at
 * zero and numbers its members in order.
 */
namespace Fenreria.Source.SPCamera
{
    public enum SPRawDataSourceState { CURRENT_FRAME_FORMAT = 0, CUSTOM_FRAME_FORMAT, CUSTOM_ON, FRAME_FORMAT_OBJ, BITS_PER_PIXEL, BINNING, LENS, GAMMA };
    public enum SPCoreLogicTrunkState { SP_ACCESS = 0, RAW_DATA_SOURCE, EGB, TRIGGER, FRAME_RATE, POWERMETER_SELECT_CONNECT};
    public enum SPAccessState { FRAMEFORMAT_ON = 0, FRAMERATE_ON, EGB_ON, TRIGGER_ON, CAPTURE_ON, SPINFO_ON, SPFWINFO_ON};
    public enum SPFrameRateState { FRAMERATE = 0 };
    public enum SPEGBState { EXPOSURE = 0, GAIN, BLACKLEVEL, INT_EXPOSURE, INT_GAIN};
    public enum SPFrameSetterState { WIDTH = 0, HEIGHT, BINTYPE, BITENCODING, BINNINGX, BINNINGY, OFFSETX, OFFSETY, MAXROIWIDTH, MAXROIHEIGHT};
}
