/*
 * Two enums listing the 2D and 3D pan and zoom state members.
 */
namespace Fenreria.Interfaces.BeamDisplay
{
    public enum PanZoom2DState
    {
        SCALE,
        TRANSLATION
    }

    public enum PanZoom3DState
    {
        ROTATE3D,
        SCALE3D,
        TILT3D,
        TRANSLATION3D
    }
}
