/*
 * Declares three Vimba setting names, EXPOSURE, GAIN and BLACKLEVEL, numbered zero to two.
 */
namespace Fenreria.Source.Vimba
{
    public enum VimbaEGBState
    {
        EXPOSURE,
        GAIN,
        BLACKLEVEL
    }
}
