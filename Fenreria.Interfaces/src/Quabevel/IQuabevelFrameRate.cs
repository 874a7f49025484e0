using EvsaLix.Configuration;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.Quabevel
{
    /// <summary>
    /// The Quabevel camera's frame rate (026's FRAMERATE): the rates the camera offers for its
    /// current format, the change notices, and the rate saved with the setup.
    /// </summary>
    public interface IQuabevelFrameRate : IFrameRate, ISupportServerChange, IPersistent
    {
    }

    /// <summary>
    /// The Quabevel camera's multi-tap read-out (026's MULTITAP), which its capture stamps on each
    /// frame and its user interface switches.
    /// </summary>
    public interface IQuabevelMultiTap : IMultiTap, IPersistent
    {
    }
}
