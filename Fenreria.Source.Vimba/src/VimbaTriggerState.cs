/*
 * Defines one value, TRIGGER_MODE, which is zero and so also this enum's default value.
 */
namespace Fenreria.Source.Vimba
{
    public enum VimbaTriggerState
    {
        TRIGGER_MODE
    }
}
