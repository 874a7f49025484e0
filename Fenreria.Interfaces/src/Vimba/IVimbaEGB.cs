using EvsaLix.Configuration;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.Vimba
{
    /// <summary>
    /// Exposure, gain and black level of a Vimba camera, saved with the setup and sent to remote listeners.
    /// </summary>
    public interface IVimbaEGB : IEGB, ISupportServerChange, IPersistent
    {
    }
}
