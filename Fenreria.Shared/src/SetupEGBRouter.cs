/*
 * Relays one status notification: SetupEGBStatusChange raises SetupEGBStatusChanged with the
 * caller's sender. It implements ISetupEGBChange only, not IServerChange, and keeps a per-instance
 * GUID key.
 */
using System;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Events;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using IServerChange = Fenreria.TreePattern.Interfaces.IServerChange;

namespace Fenreria.Shared
{
    public class SetupEGBRouter :
        SingletonRefObject,
        ISetupEGBChange
    {
        private readonly string _uniqueKey = Guid.NewGuid().ToString();
        public string UniqueKey => _uniqueKey;
        public event Void_Object SetupEGBStatusChanged;

        /// <summary>
        /// The naming is reversed from most routers here: the method is SetupEGBStatusChange and
        /// the event it raises is SetupEGBStatusChanged.
        /// </summary>
        public void SetupEGBStatusChange(object sender)
        {
            if (SetupEGBStatusChanged != null)
            {
                SetupEGBStatusChanged(sender);
            }
        }
    }
}
