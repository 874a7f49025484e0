/*
 * Adds the camera's data encoding to the general bits-per-pixel settings.
 */
using Fenreria.Interfaces.RawDataSource.Config;

namespace Fenreria.Interfaces.Quabevel
{
    public interface IQuabevelBitsPerPixel : IBitsPerPixel
    {
        DataEncoding QuabevelDataEncoding { get; }
    }
}
