/*
 * Names five user interface states of a result, valued 0 to 4 in declaration order.
 */
namespace Fenreria.Interfaces.ResultEngine
{
    public enum ResultUIStateNames
    {
        ONLINE,
        VISIBLE,
        STATISTICS,
        PASSFAIL,
        DISPLAY_OPTIONS,
    }
}
