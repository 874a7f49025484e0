/*
 * Adds to IRawCapture a read-only Running flag.
 */
using Fenreria.Interfaces.RawDataSource;

namespace Fenreria.Interfaces.Swir
{
    public interface ISwirRawCapture: IRawCapture
    {
        bool Running
        {
            get;
        }
    }
}
