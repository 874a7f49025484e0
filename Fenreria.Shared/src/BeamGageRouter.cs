/*
 * Passes application-level notices about user-interface protection and docked window layout to
 * subscribers. Each notice is a same-thread event call carrying the sender.
 */
using Fenreria.Interfaces.Applications;
using Fenreria.Interfaces.Events;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System;

namespace Fenreria.Shared
{
    public class BeamGageRouter : SingletonRefObject, IProtectUserInterfaceChange, IServerChange, IUniqueKey, IRouterChange
    {
        /// <summary>
        /// UniqueKey returns this field. Because the field is public and writable, assigning it
        /// later changes the key the router reports.
        /// </summary>
        public string _callbackKey;
        private readonly string _clientName;

        public BeamGageRouter(string name)
        {
            _clientName = name;
            _callbackKey = Guid.NewGuid().ToString();
        }

        public void ProtectUserInterfaceChanged(object sender)
        {
            ProtectUserInterfaceChange?.Invoke(sender);
        }

        public void DockWindowLayoutChanged(object sender)
        {
            // A layout change raises the event spelled DockWinodwLayoutChange, and subscribers
            // must use that exact name.
            DockWinodwLayoutChange?.Invoke(sender);
        }

        public string UniqueKey => _callbackKey;
        public string ClientName => _clientName;

        public event Void_Object ProtectUserInterfaceChange;
        public event Void_Object DockWinodwLayoutChange;
    }
}
