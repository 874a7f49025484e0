// Stand-in for GongSolutions.Wpf.DragDrop (not served): an element marked as a drop target hands
// the WPF drag events to its drop handler: DragOver lets the handler choose the effects and an
// adorner to show over the element, Drop hands it the data. 061's FileDropHandler implements
// IDropTarget.
using System;
using System.Windows;
using System.Windows.Documents;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropInfo
    {
        /// <summary>The dragged data (an IDataObject for data from outside the program).</summary>
        object Data { get; }

        DragDropEffects Effects { get; set; }

        /// <summary>The type of DropTargetAdorner to show over the target while the data is over it.</summary>
        Type DropTargetAdorner { get; set; }
    }

    public interface IDropTarget
    {
        void DragOver(IDropInfo dropInfo);

        void Drop(IDropInfo dropInfo);
    }

    /// <summary>Base of the adorners shown over a drop target; made with the adorned element.</summary>
    public abstract class DropTargetAdorner : Adorner
    {
        protected DropTargetAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            IsHitTestVisible = false;
        }
    }

    public class DropInfo : IDropInfo
    {
        public DropInfo(DragEventArgs e)
        {
            Data = e.Data;
        }

        public object Data { get; }

        public DragDropEffects Effects { get; set; }

        public Type DropTargetAdorner { get; set; }
    }

    public static class DragDrop
    {
        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDropTargetChanged));

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop));

        private static readonly DependencyProperty AdornerProperty = DependencyProperty.RegisterAttached(
            "Adorner", typeof(Adorner), typeof(DragDrop));

        public static bool GetIsDropTarget(UIElement element) => (bool)element.GetValue(IsDropTargetProperty);

        public static void SetIsDropTarget(UIElement element, bool value) => element.SetValue(IsDropTargetProperty, value);

        public static IDropTarget GetDropHandler(UIElement element) => (IDropTarget)element.GetValue(DropHandlerProperty);

        public static void SetDropHandler(UIElement element, IDropTarget value) => element.SetValue(DropHandlerProperty, value);

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.AllowDrop = (bool)e.NewValue;
            element.DragOver -= OnDragOver;
            element.DragLeave -= OnDragLeave;
            element.Drop -= OnDrop;
            if ((bool)e.NewValue)
            {
                element.DragOver += OnDragOver;
                element.DragLeave += OnDragLeave;
                element.Drop += OnDrop;
            }
        }

        private static void OnDragOver(object sender, DragEventArgs e)
        {
            var element = (UIElement)sender;
            var handler = GetDropHandler(element);
            // With no drop handler set, the drag is left unhandled here, unlike
            // GongSolutions.Wpf.DragDrop, which falls back to its default drop handler.
            if (handler == null)
            {
                return;
            }

            var info = new DropInfo(e);
            handler.DragOver(info);
            e.Effects = info.Effects;
            e.Handled = true;
            var shown = (Adorner)element.GetValue(AdornerProperty);
            if (info.DropTargetAdorner != null && shown?.GetType() != info.DropTargetAdorner)
            {
                RemoveAdorner(element);
                var layer = AdornerLayer.GetAdornerLayer(element);
                if (layer != null)
                {
                    var adorner = (Adorner)Activator.CreateInstance(info.DropTargetAdorner, element);
                    layer.Add(adorner);
                    element.SetValue(AdornerProperty, adorner);
                }
            }
        }

        private static void OnDragLeave(object sender, DragEventArgs e) => RemoveAdorner((UIElement)sender);

        private static void OnDrop(object sender, DragEventArgs e)
        {
            var element = (UIElement)sender;
            RemoveAdorner(element);
            var handler = GetDropHandler(element);
            // With no drop handler set, the drop is ignored in this stub, unlike
            // GongSolutions.Wpf.DragDrop, which hands it to its default drop handler.
            if (handler != null)
            {
                handler.Drop(new DropInfo(e));
                e.Handled = true;
            }
        }

        private static void RemoveAdorner(UIElement element)
        {
            if (element.GetValue(AdornerProperty) is Adorner adorner)
            {
                AdornerLayer.GetAdornerLayer(element)?.Remove(adorner);
                element.ClearValue(AdornerProperty);
            }
        }
    }
}
