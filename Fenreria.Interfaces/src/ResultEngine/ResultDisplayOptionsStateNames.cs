/*
 * Names three display option states of a result, valued 0 to 2 in declaration order.
 */
namespace Fenreria.Interfaces.ResultEngine
{
    public enum ResultDisplayOptionsStateNames
    {
        FONT_SIZE,
        FONT_COLOR,
        FORMAT
    }
}
