/*
 * Declares enums for subscription kinds and a two-valued lock state.
 */
namespace Fenreria.Capture.UI
{
    public enum SUBSCRIPTION_TYPE
    {
        ALL,
        DISCRETE,
        CUSTOM,
        BURST
    }

    public enum LockStates
    {
        LOCKED = 0,
        UNLOCKED = 1
    }
}
