/*
 * Adds to ITrigger and IPersistent a readable and writable VimbaTriggerMode.
 */
using Fenreria.Interfaces.RawDataSource.Config;
using EvsaLix.Configuration;

namespace Fenreria.Interfaces.Vimba
{
    public interface IVimbaTrigger: ITrigger, IPersistent
    {
        VimbaTriggerMode TriggerMode
        {
            get; set;
        }
    }
}
