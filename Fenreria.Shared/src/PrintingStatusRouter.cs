/*
 * Relays print-status notifications. Calling PrintStatusChanged raises PrintingStatusChange
 * synchronously with the given sender, and it does nothing when no handler is subscribed.
 */
using System;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Report;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using IServerChange = Fenreria.TreePattern.Interfaces.IServerChange;

namespace Fenreria.Shared
{
    public class PrintingStatusRouter :
         SingletonRefObject,
        IPrintingStatusChange,
        IServerChange
    {
        /// <summary>
        /// A new GUID is made per instance, so each router's key is distinct.
        /// </summary>
        private readonly string _uniqueKey = Guid.NewGuid().ToString();
        public string UniqueKey => _uniqueKey;

        public event Void_Object PrintingStatusChange;
        public void PrintStatusChanged(object sender)
        {
            if (PrintingStatusChange != null)
            {
                PrintingStatusChange(sender);
            }
        }
    }
}
