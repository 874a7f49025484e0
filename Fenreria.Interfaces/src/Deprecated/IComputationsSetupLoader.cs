/*
 * Exposes the persistent state dictionary for the result user interface.
 */
using EvsaLix.Configuration;

namespace Fenreria.Interfaces.Deprecated
{
    public interface IComputationsSetupLoader
    {
        IPersistentStateDictionary ResultUIState { get; }
    }
}
