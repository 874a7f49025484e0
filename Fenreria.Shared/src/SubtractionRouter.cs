/*
 * Relays subtraction-setting notifications: SubtractionChanged raises SubtractionChange with the
 * caller's sender. Like ProcessorRouter, it implements only its interfaces and does not derive
 * from SingletonRefObject.
 */
using System;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Events;
using Fenreria.TreePattern.Interfaces;
using IServerChange = Fenreria.TreePattern.Interfaces.IServerChange;

namespace Fenreria.Shared
{
    public class SubtractionRouter :
        ISubtractionChange,
        IServerChange
    {
        /// <summary>
        /// A GUID made per instance, so keys never repeat across routers.
        /// </summary>
        private readonly string _uniqueKey = Guid.NewGuid().ToString();
        public string UniqueKey => _uniqueKey;

        public event Void_Object SubtractionChange;
        public void SubtractionChanged(object sender)
        {
            if (SubtractionChange != null)
            {
                SubtractionChange(sender);
            }
        }
    }
}
