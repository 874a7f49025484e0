/*
 * Declares six trunk-state names for Vimba, numbered from zero in declaration order.
 */
namespace Fenreria.Source.Vimba
{
    public enum VimbaCoreLogicTrunkState
    {
        TRIGGER,
        EGB,
        BITSPERPIXEL,
        FRAMERATE,
        RAWDATASOURCE,
        BPP
    }
}
