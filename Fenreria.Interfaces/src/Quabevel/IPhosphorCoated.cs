/*
 * Marks a camera as phosphor coated or not, and exposes a coating error.
 */
namespace Fenreria.Interfaces.Quabevel
{
    public interface IPhosphorCoated
    {
        bool IsCoated { get; set; }
        PhosphorCoatedErrors Error { get; }
    }
}
