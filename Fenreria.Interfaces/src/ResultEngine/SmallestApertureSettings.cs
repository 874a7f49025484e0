/*
 * Names the one smallest aperture setting, CLIP_LEVEL, whose value is 0.
 */
namespace Fenreria.Interfaces.ResultEngine
{
    public enum SmallestApertureSettings
    {
        CLIP_LEVEL
    }
}
