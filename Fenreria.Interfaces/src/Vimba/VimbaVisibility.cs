/*
 * Names five Vimba visibility members, valued 0 to 4 in declaration order.
 */
namespace Fenreria.Interfaces.Vimba
{
    public enum VimbaVisibility
    {
        EGB,
        FORMAT,
        INFORMATION,
        TRIGGER,
        CAPTURE       
    }
}
