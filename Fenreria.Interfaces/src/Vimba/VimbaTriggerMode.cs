/*
 * Names two Vimba trigger modes; None is 0 and so is the default value.
 */
namespace Fenreria.Interfaces.Vimba
{
    public enum VimbaTriggerMode
    {
        None,
        TriggerIn
    }
}
