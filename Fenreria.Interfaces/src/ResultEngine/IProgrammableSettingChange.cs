using System.Collections.Generic;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// Per-key callbacks for setting changes, limited to FilterKeys.
    /// </summary>
    public interface IProgrammableSettingChange : IServerChange
    {
        /// <summary>
        /// The keys wanted by a given persistentStateDictionary.  Used to enable updates on specific settings only.
        /// </summary>
        IReadOnlyList<string> FilterKeys { get; }
        /// <summary>
        /// Only keys listed in FilterKeys are reported.
        /// </summary>
        void SettingValueChanged(string key);
        void SettingDistributed();
    }
}
