/*
 * Exposes the current beam-width marker, typed as a plain IAperture.
 */
namespace Fenreria.Interfaces.ResultEngine
{
    public interface IManageBeamWidthMarkers
    {
        IAperture CurrentBeamWidthMarker { get; }
    }
}
