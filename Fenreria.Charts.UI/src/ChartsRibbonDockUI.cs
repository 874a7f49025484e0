/*
 * Exposes the charts ribbon tab and its dock windows to the host. The constructor registers this
 * object on the trunk, resolves the chart engine through the chart manager, and registers a strip
 * chart window creator on that engine. Ribbon bars and dock windows are each built on first read
 * and then cached, and UICollection joins them into a single list. Every lazy getter throws
 * CoreLogicException if CoreLogicTrunk is null when first read.
 */
using System.Collections.Generic;
using System.Windows;
using Fenreria.Shared;
using Fenreria.Shared.UI;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Charts.UI.Properties;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Charts;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.Charts.UI
{
    internal class ChartsRibbonDockUI : RibbonDockUI
    {
        private List<UIElement> _ribbonBars;
        private List<UIElement> _dockWindows;
        private List<UIElement> _uiElements;

        /// <summary>
        /// Resolved once in the constructor; every ribbon bar and dock window built below receives
        /// it.
        /// </summary>
        private readonly ICoreLogicTrunk _chartEngine;

        public ChartsRibbonDockUI(ICoreLogicTrunk trunk)
            : base(trunk)
        {
            // The culture is set before any resource string, such as RibbonTabName, is read.
            Resources.Culture = SPGlobalization.GetGlobalization().GetCulture;

            trunk.AddInterfaceX(ChartsUIInterfaces.RIBBON_DOCK_UI.ToString(), this);

            // The engine is found in two steps: the chart manager comes from the trunk, and the
            // engine comes from the manager.
            var chartsLogic = trunk.GetInterfaceX(
                ChartsInterfaces.CHART_MANAGER.ToString()) as ISupportGetInterfaceX;
            _chartEngine = chartsLogic.GetInterfaceX(ChartsInterfaces.CHART_ENGINE.ToString()) as ICoreLogicTrunk;

            // The creator is built with the outer trunk, not the chart engine it is registered on.
            _chartEngine.AddInterfaceX(ChartsUIInterfaces.CHART_UI_CREATOR.ToString(), 
                new StripChartWindowCreator(trunk));
        }

        public override object UICollection
        {
            get
            {
                // Built once and cached, so later calls return the same list. Ribbons come first,
                // then dock windows: three ribbons and two windows give five elements, with the
                // windows at indexes 3 and 4.
                if (_uiElements == null)
                {
                    if (CoreLogicTrunk == null)
                    {
                        throw new CoreLogicException("No Core Logic Object has been set");
                    }

                    _uiElements = new List<UIElement>();
                    // Reading RibbonBars and DockWindows here triggers their own lazy
                    // construction.
                    foreach (UIElement ribbon in RibbonBars)
                    {
                        _uiElements.Add(ribbon);
                    }
                    foreach (UIElement window in DockWindows)
                    {
                        _uiElements.Add(window);
                    }
                }
                return _uiElements;
            }
        }

        public override string VisibilityPersistenceString
        {
            get { return RibbonDockUIPrivilege.CHARTS_PRIVILEGE.ToString(); }
        }

        public override string RibbonTabName
        {
            get
            {
                return Resources.charts;
            }
        }

        public override List<UIElement> RibbonBars
        {
            get
            {
                if (_ribbonBars == null)
                {
                    if (CoreLogicTrunk == null)
                    {
                        throw new CoreLogicException("No Core Logic Object has been set");
                    }

                    // Three bars in a fixed order. Only the histogram controls also get the result
                    // engine, looked up by the text of the member name that nameof produces.
                    _ribbonBars = new List<UIElement>();
                    _ribbonBars.Add(new PositionalStabilityControls(_chartEngine));
                    _ribbonBars.Add(new StripChartSettingsDockRibbon(_chartEngine));
                    _ribbonBars.Add(new HistogramControls(CoreLogicTrunk.GetInterfaceX(
                        nameof(ResultEngineInterfaces.RESULT_ENGINE)) as ISupportGetInterfaceX, _chartEngine));
                }
                return _ribbonBars;
            }
        }

        public override List<UIElement> DockWindows
        {
            get
            {
                if (_dockWindows == null)
                {
                    if (CoreLogicTrunk == null)
                    {
                        throw new CoreLogicException("No Core Logic Object has been set");
                    }

                    // Two windows. The histogram window receives the whole trunk as well as the
                    // chart engine.
                    _dockWindows = new List<UIElement>();
                    _dockWindows.Add(new PositionalStabilityDockWindow(_chartEngine));
                    _dockWindows.Add(new HistogramDockWindow(CoreLogicTrunk, _chartEngine));
                }
                return _dockWindows;
            }
        }

        /// <summary>
        /// A plain stored value; setting it does not touch the cached elements.
        /// </summary>
        public override Visibility Visibility { get; set; }
    }
}
