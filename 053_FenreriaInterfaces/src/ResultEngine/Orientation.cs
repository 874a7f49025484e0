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
        SLANTED,

        // The name that 039's line definition gives a horizontal line (along x).
        X = HORIZONTAL,

        // The name that the logger's cursor persister (052) uses.
        Vertical = VERTICAL,
    }
}
