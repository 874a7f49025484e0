/*
 * Holds one IPersistentStateDictionary of settings, and adds or fetches further dictionaries by
 * string key. AddSettings returns a bool.
 */
using EvsaLix.Configuration;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Results;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface IManageProgrammableSettings : ISupportServerChange
    {
        IPersistentStateDictionary Settings { get; }
        bool AddSettings(string key, IPersistentStateDictionary settings);
        IPersistentStateDictionary GetSettings(string key);
    }
}
