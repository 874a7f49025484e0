/*
 * Exposes the current auto aperture, typed as IManualAperture rather than IAutoAperture.
 */
namespace Fenreria.Interfaces.ResultEngine
{
    public interface IManageAutoApertures
    {
        IManualAperture CurrentAutoAperture { get; }
    }
}
