using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.Vimba
{
    /// <summary>
    /// Binning of a Vimba camera ("2x2"), sent to remote listeners.
    /// </summary>
    public interface IVimbaBinning : IBinning, ISupportServerChange
    {
    }
}
