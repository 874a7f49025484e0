/*
 * A camera trigger that is also persistent and reports its trigger mode.
 */
using EvsaLix.Configuration;
using Fenreria.Interfaces.RawDataSource.Config;

namespace Fenreria.Interfaces.Quabevel
{

    public interface IQuabevelTrigger : ITrigger, IPersistent
    {
        QuabevelTriggerMode TriggerMode { get; }
    }
}
