/*
 * Adds to IPersistent an UpdateState call that takes a persistent state dictionary.
 */
using EvsaLix.Configuration;

namespace Fenreria.Interfaces.Setup
{
    public interface IPersistentUpdate : IPersistent
    {
        void UpdateState(IPersistentStateDictionary nodes);
    }
}
