using Fenreria.Interfaces.RawDataSource;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.Quabevel
{
    /// <summary>
    /// For the VFG.  Or EN/HC Abstracted or Generalized Camera exposure not supported there.
    /// </summary>
    public interface IRawDataSourceAM : 
        IRawDataSource,
        ISupportServerChange
    {
        /// <summary>
        /// Read-only temperature of the AM source.
        /// </summary>
        double Temperature { get; }
    }
}
