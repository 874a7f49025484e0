/*
 * Relays two notifications, a change and an enable change, from whoever calls AutoXChange or
 * AutoXEnableChange to every handler subscribed to the matching event, passing the caller's sender
 * through unchanged.
 */
namespace Fenreria.Shared
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Fenreria.Interfaces;
    using Fenreria.Interfaces.DataSource;
    using Events = Fenreria.Interfaces.Events;
    using Fenreria.TreePattern;
    using Fenreria.TreePattern.Interfaces;
    using System.Reactive.Subjects;
    using System.Reactive.Linq;

    public class AutoXRouter : SingletonRefObject, IAutoXChange
    {
        public event Events.Void_Object AutoXChanged;
        public event Events.Void_Object AutoXEnableChanged;

        /// <summary>
        /// Raises AutoXChanged synchronously on the calling thread; with no subscribers the call
        /// does nothing.
        /// </summary>
        public void AutoXChange(Object sender)
        {
            if (AutoXChanged != null)
            {
                AutoXChanged(sender);
            }
        }

        public void AutoXEnableChange(Object sender)
        {
            if (AutoXEnableChanged != null)
            {
                AutoXEnableChanged(sender);
            }
        }
        #region IServerChange
        /// <summary>
        /// A new GUID per instance, fixed for the lifetime of that instance.
        /// </summary>
        private readonly string _uniqueKey = Guid.NewGuid().ToString();
        public string UniqueKey { get => _uniqueKey; }
        #endregion
    }
}
