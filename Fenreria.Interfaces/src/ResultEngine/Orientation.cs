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

        // The names that the result engine's line collections and scan lines use.
        Horizontal = HORIZONTAL,
        Vertical = VERTICAL,
        HorizontalScanLine = HORIZONTAL,
        VerticalScanLine = VERTICAL,
        Column = VERTICAL,
    }
}
