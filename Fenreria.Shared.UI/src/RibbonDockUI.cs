using System.Collections.Generic;
using System.Windows;
using Fenreria.Interfaces;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Shared.UI
{
    /// <summary>
    /// Base of the screens that a manager loads as one tab of the main window: the tab's name, its
    /// ribbon bars, its dock windows and its visibility, under the name the user's view settings keep
    /// it.
    /// </summary>
    public abstract class RibbonDockUI : AbstractGUI, IRibbonDockUI
    {
        protected RibbonDockUI(ICoreLogicTrunk trunk) : base(trunk)
        {
        }

        public abstract string VisibilityPersistenceString { get; }

        public abstract string RibbonTabName { get; }

        public abstract List<UIElement> RibbonBars { get; }

        public abstract List<UIElement> DockWindows { get; }

        public abstract Visibility Visibility { get; set; }
    }
}
