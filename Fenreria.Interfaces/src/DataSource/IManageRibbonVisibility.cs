/*
 * Returns the persistent dictionary of data source ribbons visible for a given IBeamGage.
 */
using Fenreria.Interfaces.Applications;
using EvsaLix.Configuration;

namespace Fenreria.Interfaces.DataSource
{
    public interface IManageRibbonVisibility
    {
        IPersistentStateDictionary DSVisibleRibbons(IBeamGage bg);
    }
}
