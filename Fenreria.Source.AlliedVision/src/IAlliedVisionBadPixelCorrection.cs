using EvsaLix.Configuration;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.AlliedVision
{
    /// <summary>
    /// The camera's bad pixel list, kept in its on-device file, with its change callbacks and saved state.
    /// </summary>
    public interface IAlliedVisionBadPixelCorrection : IBadPixelCorrection, ISupportServerChange, IPersistent
    {
    }
}
