/*
 * Forwards setting-value notices by key, filtered by a fixed list given at construction. An empty
 * list lets every key through. A distribution notice is never filtered.
 */
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenreria.Shared.Routers.Result_Engine
{
    public class ProgrammableSettingChangeRouter : IProgrammableSettingChange
    {
        #region Private fields
        private readonly List<string> _filterKeys;
        #endregion


        #region Implementation of IStringKey
        /// <inheritdoc />
        public string UniqueKey { get; } = Guid.NewGuid().ToString();
        #endregion
           

        #region IProgrammableSettingChange

        /// <inheritdoc />
        public ProgrammableSettingChangeRouter(params string[] filterKeys)
        {
            // Copies the keys, so later changes to the caller's array do not alter the filter.
            _filterKeys = new List<string>(filterKeys);
        }

        /// <inheritdoc />
        public IReadOnlyList<string> FilterKeys
        {
            // AsReadOnly wraps the list, so callers can read the keys but not add or remove them.
            get { return _filterKeys.AsReadOnly(); }
        }

        /// <inheritdoc />
        public void SettingValueChanged(string key)
        {
            // Example: a router built with ("A", "B") drops "C" and raises for "A". The match uses
            // default string equality, so it is case-sensitive.
            if (_filterKeys.Count > 0 && !_filterKeys.Contains(key))
            {
                return;
            }
            SettingValueChange?.Invoke(key);
        }

        /// <inheritdoc />
        public void SettingDistributed()
        {
            SettingDistributedChange?.Invoke();
        }

        #endregion //IProgrammableSettingChange


        #region Public events

        /// <inheritdoc />
        public event Void_Void SettingDistributedChange;

        /// <inheritdoc />
        public event Void_String SettingValueChange;

        #endregion
    }
}
