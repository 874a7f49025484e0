using System;
using System.Windows;

namespace Fenreria.Controls
{
    /// <summary>
    /// The arguments of TimePicker.SelectedTimeChanged.
    /// </summary>
    public class TimeSelectedChangedRoutedEventArgs : RoutedEventArgs
    {
        public TimeSelectedChangedRoutedEventArgs(RoutedEvent routedEvent) : base(routedEvent)
        {
        }

        /// <summary>
        /// A typed call skips DynamicInvoke. Handlers must be EventHandler of this type, or the
        /// cast throws.
        /// </summary>
        protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
        {
            ((EventHandler<TimeSelectedChangedRoutedEventArgs>)genericHandler)(genericTarget, this);
        }
    }
}
