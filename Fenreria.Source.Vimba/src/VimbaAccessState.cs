/*
 * Declares seven Vimba access-state names, numbered zero to six in declaration order.
 */
namespace Fenreria.Source.Vimba
{
    public enum VimbaAccessState
    {
        FRAMEFORMAT_ON,
        FRAMERATE_ON,
        EGB_ON,
        TRIGGER_ON,
        CAPTURE_ON,
        VIMBAINFO_ON,
        VIMBAFWINFO_ON
    }
}
