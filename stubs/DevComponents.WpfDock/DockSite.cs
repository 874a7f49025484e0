// Stand-in for DevComponents' dock site (DevComponents.WpfDock, not served): the site holds split
// panels docked to its edges and its content (a split panel) in the middle; split panels share their
// space among their children, window groups and further split panels. 083 opens its strip charts in
// the site's groups, and 121's DockExtensions walk it.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace DevComponents.WpfDock
{
    [ContentProperty(nameof(Content))]
    public class DockSite : DockPanel
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register(
            nameof(Content), typeof(object), typeof(DockSite), new PropertyMetadata(null, (d, e) => ((DockSite)d).PlaceChildren()));

        public DockSite()
        {
            SplitPanels.CollectionChanged += (sender, e) => PlaceChildren();
        }

        /// <summary>The split panels docked to the site's edges (DockPanel.Dock tells which).</summary>
        public ObservableCollection<SplitPanel> SplitPanels { get; } = new ObservableCollection<SplitPanel>();

        /// <summary>What fills the middle of the site.</summary>
        public object Content
        {
            get => GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        /// <summary>The floating windows of the site's window.</summary>
        public IEnumerable<FloatingWindow> GetFloatingWindows()
        {
            var owner = Window.GetWindow(this);
            return Application.Current == null
                ? Enumerable.Empty<FloatingWindow>()
                : Application.Current.Windows.OfType<FloatingWindow>().Where(w => w.Owner == owner).ToList();
        }

        private void PlaceChildren()
        {
            Children.Clear();
            foreach (var panel in SplitPanels)
            {
                Children.Add(panel);
            }

            if (Content is UIElement content)
            {
                Children.Add(content);
            }
        }
    }

    /// <summary>A panel that shares its length among its children in equal parts.</summary>
    public class SplitPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty = StackPanel.OrientationProperty.AddOwner(
            typeof(SplitPanel), new FrameworkPropertyMetadata(Orientation.Horizontal, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var count = System.Math.Max(1, InternalChildren.Count);
            var part = Orientation == Orientation.Horizontal
                ? new Size(availableSize.Width / count, availableSize.Height)
                : new Size(availableSize.Width, availableSize.Height / count);
            double along = 0, across = 0;
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(part);
                var size = child.DesiredSize;
                along += Orientation == Orientation.Horizontal ? size.Width : size.Height;
                across = System.Math.Max(across, Orientation == Orientation.Horizontal ? size.Height : size.Width);
            }

            return Orientation == Orientation.Horizontal ? new Size(along, across) : new Size(across, along);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var count = System.Math.Max(1, InternalChildren.Count);
            for (var i = 0; i < InternalChildren.Count; i++)
            {
                InternalChildren[i].Arrange(Orientation == Orientation.Horizontal
                    ? new Rect(finalSize.Width / count * i, 0, finalSize.Width / count, finalSize.Height)
                    : new Rect(0, finalSize.Height / count * i, finalSize.Width, finalSize.Height / count));
            }

            return finalSize;
        }
    }

    /// <summary>A window that holds docked content away from the site.</summary>
    public class FloatingWindow : Window
    {
    }
}
