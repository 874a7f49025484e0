/*
 * Extension queries over a DockSite's layout tree. DockSplitPanels gathers the site's split panels
 * plus its content panel and flattens their nested split panels; window groups, windows and the
 * empty-item queries are all built on that set. The Flatten helpers are recursive and lazy, so
 * each query re-walks the tree when it is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DevComponents.WpfDock
{
    public static class DockExtensions
    {
        public static IEnumerable<SplitPanel> DockSplitPanels(this DockSite dockSite)
        {
            if (dockSite == null)
            {
                return new List<SplitPanel>();
            }
            // A null site gives an empty list, but the other queries call this on a site they
            // first dereference elsewhere.
            var splitPanels = dockSite.SplitPanels.ToList();
            var content = dockSite.Content as SplitPanel;
            if (content != null)
            {
                // Union drops the content panel if it is already among SplitPanels, so it is not
                // listed twice.
                splitPanels = splitPanels.Union(new List<SplitPanel> {content}).ToList();
            }
            return splitPanels.SelectMany(sp => sp.Flatten(ip => ip.Children.OfType<SplitPanel>()));
        }

        public static IEnumerable<DockWindowGroup> DockWindowGroups(this DockSite dockSite)
        {
            // Starts from the groups directly under each panel, then adds the groups nested inside
            // group items, depth first.
            return
                dockSite.DockSplitPanels()
                        .SelectMany(sp => sp.Children.OfType<DockWindowGroup>().Flatten(dwg => dwg.Items.OfType<DockWindowGroup>()));
        }

        public static IEnumerable<DockWindow> DockWindows(this DockSite dockSite)
        {
            return dockSite.DockWindowGroups().SelectMany(dwg => dwg.Items.OfType<DockWindow>());
        }

        public static IEnumerable<DockWindowGroup> EmptyDockWindowGroups(this DockSite dockSite)
        {
            return dockSite.DockWindowGroups().Where(dwg => dwg.IsEmpty());
        }

        /// <summary>
        /// A group counts as empty when it holds neither a nested group nor a window; items of any
        /// other type are ignored.
        /// </summary>
        private static bool IsEmpty(this DockWindowGroup dockWindowGroup)
        {
            return
                !dockWindowGroup.Items.OfType<DockWindowGroup>().Any() &&
                !dockWindowGroup.Items.OfType<DockWindow>().Any();
        }

        public static IEnumerable<SplitPanel> EmptyDockSplitPanels(this DockSite dockSite)
        {
            // A panel is empty only when it has no children of any type.
            return dockSite.DockSplitPanels().Where(sp => sp.Children.Count == 0);
        }

        /// <summary>The item and, depth first, the items below it that children gives.</summary>
        private static IEnumerable<T> Flatten<T>(this T item, Func<T, IEnumerable<T>> children)
        {
            return new[] { item }.Flatten(children);
        }

        private static IEnumerable<T> Flatten<T>(this IEnumerable<T> items, Func<T, IEnumerable<T>> children)
        {
            // Each item comes first, followed by its flattened children; the recursion ends at
            // items whose children sequence is empty.
            return items.SelectMany(item => new[] { item }.Concat(children(item).Flatten(children)));
        }

        public static IEnumerable<FloatingWindow> EmptyFloatingWindows(this DockSite dockSite)
        {
            // Only floating windows whose content is an empty group match; windows with any other
            // kind of content are never returned.
            return dockSite.GetFloatingWindows().Where(fw =>
            {
                var content = fw.Content as DockWindowGroup;
                return content != null && content.IsEmpty();
            });
        }
    }
}
