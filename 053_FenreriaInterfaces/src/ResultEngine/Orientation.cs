using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// Line direction; SLANTED covers rotated cursor lines.
    /// </summary>
    public enum Orientation
    {
        HORIZONTAL,
        VERTICAL,
        SLANTED
    }
}
