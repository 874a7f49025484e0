/*
 * Relays one statistics notification: CapacityFilled raises CapacityFill with the caller's sender,
 * synchronously and only if a handler is attached.
 */
using System;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern;
using IServerChange = Fenreria.TreePattern.Interfaces.IServerChange;

namespace Fenreria.Shared
{
    public class StatisticChangeRouter :
        SingletonRefObject,
        IStatisticChange,
        IServerChange
    {
        public event Void_Object CapacityFill;
        public void CapacityFilled(object sender)
        {
            if (CapacityFill != null)
            {
                CapacityFill(sender);
            }
        }

        /// <summary>
        /// A new GUID per instance, exposed as UniqueKey.
        /// </summary>
        private readonly string _key = Guid.NewGuid().ToString();
        public string UniqueKey => _key;
    }
}
