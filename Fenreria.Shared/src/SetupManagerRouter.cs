/*
 * Relays setup-manager notifications for failed loads, failed saves and work in progress. Each
 * method invokes its event with the null-conditional operator, so it does nothing when no handler
 * is attached. The key is a GUID fixed at construction.
 */
#region using

using System;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Setup;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using IServerChange = Fenreria.TreePattern.Interfaces.IServerChange;

#endregion

namespace Fenreria.Shared
{
    public class SetupManagerRouter
        : SingletonRefObject,
            ISetupManagerChange,
            IServerChange
    {
        #region Event Handling

        public event Void_Object SetupManagerLoadErred;

        /// <summary>
        /// Raises SetupManagerLoadErred, whose name differs from the method's; an exception thrown
        /// by a handler comes back to this method's caller.
        /// </summary>
        public void SetupManagerLoadError(object sender)
        {
            SetupManagerLoadErred?.Invoke(sender);
        }

        public event Void_Object SetupManagerSaveErred;

        public void SetupManagerSaveError(object sender)
        {
            SetupManagerSaveErred?.Invoke(sender);
        }

        public event Void_Object Working;

        public void SetupManagerWorking(object sender)
        {
            Working?.Invoke(sender);
        }

        #endregion Event Routing

        #region IUniqueKey

        public string UniqueKey { get; } = Guid.NewGuid().ToString();

        #endregion IUniqueKey
    }
}
