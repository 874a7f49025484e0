/*
 * Exposes a settable Orientation, which ILineCollection inherits to carry its direction.
 */
namespace Fenreria.Interfaces.ResultEngine
{
    public interface IAcceptDirection
    {
        Orientation Direction { get; set; }

    }
}
