/*
 * Where the origin sits: bottom left, center, or at the current crosshair.
 */
namespace Fenreria.Interfaces.ResultEngine
{
    public enum OriginTypes
    {
        BOTTOM_LEFT,
        CENTER,
        CURRENT_CROSSHAIR
    }
}
