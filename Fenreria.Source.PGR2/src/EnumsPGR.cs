/*
 * Declares named settings for exposure, gain and black level, bad pixel correction, and the core
 * logic trunk of this camera source.
 */
namespace Fenreria.Source.PGR2
{
    public enum PGREGBState
    {
        EXPOSURE,
        GAIN,
        BLACKLEVEL,
    }

    public enum PGRBadPixelCorrectionState
    {
        BAD_PIX_CORRECTION_ON,
    }

    public enum PGRCoreLogicTrunkState
    {
        RAWDATASOURCE,
        FRAMERATE,
        EGB,
        TRIGGER,
        POWERMETER_SELECT_CONNECT,
        PERSISTENT_UI,
    }
}
