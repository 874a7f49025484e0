/*
 * Names the two result states, with MIN as 0 and MAX as 1.
 */
namespace Fenreria.Interfaces.ResultEngine
{
    public enum ResultStateNames
    {
        MIN,
        MAX
    }
}
