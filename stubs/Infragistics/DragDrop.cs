// Stand-in for Infragistics' drag and drop (not served): an element given a DragSource through the
// DragDropManager.DragSource attached property starts a WPF drag of its data context when the mouse
// drags it; Drop is raised when a drop target took the data, DragEnd when the drag is over, to the
// DragSource's handlers and as routed events from the dragged element (where the handlers that a
// style's DragSource names in XAML are attached). Used by 094's results window, whose rows are drag
// sources.
using System;
using System.Windows;
using System.Windows.Input;

namespace Infragistics.DragDrop
{
    public class DragDropEventArgs : RoutedEventArgs
    {
        internal DragDropEventArgs(RoutedEvent routedEvent, UIElement dragSource, object data)
            : base(routedEvent, dragSource)
        {
            DragSource = dragSource;
            Data = data;
        }

        public UIElement DragSource { get; }

        public object Data { get; }
    }

    public class DragSource
    {
        public static readonly RoutedEvent DropEvent = EventManager.RegisterRoutedEvent(
            nameof(Drop), RoutingStrategy.Bubble, typeof(EventHandler<DragDropEventArgs>), typeof(DragSource));

        public static readonly RoutedEvent DragEndEvent = EventManager.RegisterRoutedEvent(
            nameof(DragEnd), RoutingStrategy.Bubble, typeof(EventHandler<DragDropEventArgs>), typeof(DragSource));

        public bool IsDraggable { get; set; }

        public event EventHandler<DragDropEventArgs> Drop;

        public event EventHandler<DragDropEventArgs> DragEnd;

        internal void Drag(UIElement element)
        {
            var data = (element as FrameworkElement)?.DataContext ?? element;
            var effects = System.Windows.DragDrop.DoDragDrop(element, data, DragDropEffects.Copy | DragDropEffects.Move);
            if (effects != DragDropEffects.None)
            {
                Raise(Drop, new DragDropEventArgs(DropEvent, element, data));
            }

            Raise(DragEnd, new DragDropEventArgs(DragEndEvent, element, data));
        }

        private void Raise(EventHandler<DragDropEventArgs> handlers, DragDropEventArgs args)
        {
            handlers?.Invoke(this, args);
            ((UIElement)args.Source).RaiseEvent(args);
        }
    }

    public static class DragDropManager
    {
        public static readonly DependencyProperty DragSourceProperty = DependencyProperty.RegisterAttached(
            "DragSource", typeof(DragSource), typeof(DragDropManager), new PropertyMetadata(null, OnDragSourceChanged));

        public static DragSource GetDragSource(DependencyObject element) => (DragSource)element.GetValue(DragSourceProperty);

        public static void SetDragSource(DependencyObject element, DragSource value) => element.SetValue(DragSourceProperty, value);

        private static void OnDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is UIElement element)
            {
                element.MouseMove -= OnMouseMove;
                element.MouseMove += OnMouseMove;
            }
        }

        private static void OnMouseMove(object sender, MouseEventArgs e)
        {
            var element = (UIElement)sender;
            var source = GetDragSource(element);
            if (e.LeftButton == MouseButtonState.Pressed && source != null && source.IsDraggable)
            {
                source.Drag(element);
            }
        }
    }
}
