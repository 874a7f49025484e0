/*
 * Passes multi-tap notifications on to subscribers: MultiTapChanged and MultiTapEnabledChanged
 * each raise their own event with the caller's sender. The instance keeps its client name and a
 * GUID key, both set in the constructor.
 */
using System;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Shared.Routers
{
    public class MultiTapRouter : SingletonRefObject, IMultiTapChange, IServerChange, IUniqueKey, IRouterChange
    {
        public event Void_Object MultiTapChange;
        public event Void_Object MultiTapEnabledChange;

        private readonly string _callbackKey;

       public MultiTapRouter(string name)
        {
            ClientName = name;
            _callbackKey = Guid.NewGuid().ToString();
        }

        public void MultiTapChanged(object sender)
        {
            if (MultiTapChange != null)
                MultiTapChange(sender);
        }

        public void MultiTapEnabledChanged(object sender)
        {
            if (MultiTapEnabledChange != null)
                MultiTapEnabledChange(sender);
        }

        /// <summary>
        /// Implemented explicitly, so the key can only be read through an IUniqueKey reference, not
        /// on a MultiTapRouter variable.
        /// </summary>
        string IUniqueKey.UniqueKey => _callbackKey;

       /// <summary>
       /// A getter-only property, so the name can be set only in the constructor.
       /// </summary>
       public string ClientName { get; }
    }
}
