/*
 * Relays binning changes to subscribers through one event, keeping only the client name and a
 * per-instance GUID key.
 */
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System;

namespace Fenreria.Shared
{
    public class BinningRouter : SingletonRefObject, IBinningChange, IServerChange, IUniqueKey, IRouterChange
    {
        private readonly string _callbackKey;
        private readonly string _clientName;

        public BinningRouter(string name)
        {
            _clientName = name;
            _callbackKey = Guid.NewGuid().ToString();
        }

        public void BinningChanged(object sender)
        {
            // The sender is passed on untouched, so handlers read the new binning from it. Nothing
            // is raised when no handler is attached.
            BinningChange?.Invoke(sender);
        }

        public string UniqueKey => _callbackKey;
        public string ClientName => _clientName;

        public event Void_Object BinningChange;
    }
}
