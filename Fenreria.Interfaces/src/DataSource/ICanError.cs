/*
 * Exposes a point-spread error for objects whose work can fail.
 */
namespace Fenreria.Interfaces.DataSource
{
    public interface ICanError
    {
        IPointSpreadError Error { get; }
    }
}
