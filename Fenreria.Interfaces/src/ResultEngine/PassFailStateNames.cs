/*
 * Pass/fail state keys: action on pass, beep, enabled, stop and TTL.
 */
namespace Fenreria.Interfaces.ResultEngine
{
    public enum PassFailStateNames
    {
        ACTION_ON_PASS,
        BEEP,
        ENABLED,
        STOP,
        TTL
    }
}
