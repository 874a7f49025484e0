// Stand-in for DevComponents' dock windows (DevComponents.WpfDock, not served): a dock window is a
// tab of its window group, a group shows one of its windows at a time. Closing asks the window's
// Closing handlers, which may cancel, and takes the window out of its group; opening puts it back.
// The stand-in has no auto-hide, so AutoHideOpenChanged is never raised. Used by 017 073 077 080 083
// 084 094 121 (and the result containers that derive from DockWindow).
using System;
using System.Windows;
using System.Windows.Controls;

namespace DevComponents.WpfDock
{
    public class CancelSourceRoutedEventArgs : RoutedEventArgs
    {
        public bool Cancel { get; set; }
    }

    public class DockWindowGroup : TabControl
    {
    }

    public class DockWindow : TabItem
    {
        private DockWindowGroup _closedFrom;

        /// <summary>Raised before the window closes; setting Cancel keeps it open.</summary>
        public event EventHandler<CancelSourceRoutedEventArgs> Closing;

        /// <summary>Raised when the window's place in the dock changes.</summary>
        public event EventHandler DockParentChanged;

        /// <summary>Raised when an auto-hidden window slides open or shut.</summary>
        public event RoutedEventHandler AutoHideOpenChanged;

        /// <summary>The picture that stands beside the window's header (121's start page sets its icon).</summary>
        public object Image { get; set; }

        /// <summary>The group that holds the window; setting it moves the window there (null takes it out).</summary>
        public DockWindowGroup ParentGroup
        {
            get => Parent as DockWindowGroup;
            set
            {
                var current = ParentGroup;
                if (current == value)
                {
                    return;
                }

                current?.Items.Remove(this);
                value?.Items.Add(this);
            }
        }

        public void Open()
        {
            if (ParentGroup == null && _closedFrom != null)
            {
                ParentGroup = _closedFrom;
            }

            Visibility = Visibility.Visible;
        }

        public void Close()
        {
            var args = new CancelSourceRoutedEventArgs { Source = this };
            Closing?.Invoke(this, args);
            if (args.Cancel)
            {
                return;
            }

            _closedFrom = ParentGroup ?? _closedFrom;
            ParentGroup = null;
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            DockParentChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
