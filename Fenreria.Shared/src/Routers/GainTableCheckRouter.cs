/*
 * Passes gain-table notifications on to subscribers: GainTableChecked raises GainTableCheck and
 * GainTableWritten raises GainTableWrite, each passing the caller's sender. Each instance keeps a
 * readonly client name and a readonly GUID key, both set in the constructor.
 */
using System;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Shared.Routers
{
    public class GainTableCheckRouter : SingletonRefObject, IGainTableReadWrite, IServerChange, IUniqueKey, IRouterChange
    {
        public event Void_Object GainTableCheck;
        public event Void_Object GainTableWrite;

        private readonly string _clientName;
        private readonly string _uniqueKey;

        public GainTableCheckRouter(string name)
        {
            _clientName = name;
            // A new GUID for each instance, separate from the client name.
            _uniqueKey = Guid.NewGuid().ToString();
        }

        public void GainTableChecked(object sender)
        {
            GainTableCheck?.Invoke(sender);
        }

        public void GainTableWritten(object sender)
        {
            GainTableWrite?.Invoke(sender);
        }

        public string UniqueKey
        {
            get { return _uniqueKey; }
        }

        public string ClientName
        {
            get { return _clientName; }
        }
    }
}
