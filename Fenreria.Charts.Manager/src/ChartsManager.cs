/*
 * Manages the charts shown by the host: it creates charts through a chart engine, keeps them under
 * unique keys, places each in a dock window and saves and restores them as nested state. The
 * constructor gets each service from the host trunk and registers it on the engine, so a missing
 * service stops construction. `LoadGUIElements` supplies the window creator and the `DockSite`
 * setter supplies the dock site; window creation needs both. `_charts` maps keys to charts and
 * `stripChartWindows` maps charts to their windows. Closing a window removes its chart from both
 * maps and notifies the registered callbacks.
 */
using EvsaLix.Configuration;
using EvsaLix.Extensions;
using Fenreria.Charts;
using Fenreria.Interfaces;
using Fenreria.Interfaces.BeamDisplay;
using Fenreria.Interfaces.Charts;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using DevComponents.WpfDock;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Fenreria.Charts.Manager
{
    /// <summary>
    /// Core of ChartManager component
    /// </summary>
    public class ChartsManager : MVCManager, IPersistent, IManageCharts, ISupportServerChange
    {
        /// <summary>
        /// Creates every chart and receives every service registered in the constructor; its state
        /// is the node that `GetState` writes the charts into.
        /// </summary>
        private ChartEngineCLT                                      _chartEngine;
        /// <summary>
        /// Set only by `LoadGUIElements`; `CreateStripChartWindow` calls it without a null check
        /// once a dock site and group exist.
        /// </summary>
        private ICreateStripChartsWindows                           _chartEngineUI;
        /// <summary>
        /// Set through the `DockSite` setter; while null, `CreateStripChartWindow` returns without
        /// building a window.
        /// </summary>
        private DevComponents.WpfDock.DockSite                      _mainDockSite;
        /// <summary>
        /// Listeners that get `ChartRemoved` each time a strip chart window raises `Closing`.
        /// </summary>
        private ServerChangeCollection<IManageChartsChange>         _callbacks              = new ServerChangeCollection<IManageChartsChange>();

        // This dictionary provides a map to quickly find a chart based on its chart name
        private IDictionary<IChart, DockWindow>                     stripChartWindows       = new Dictionary<IChart, DockWindow>();
        // This dictionary provides a map to quickly find a chart based on its window name
        private IDictionary<string, IChart>                         _charts                 = new Dictionary<string, IChart>();

        /// <summary>
        /// Set once in the constructor from the translator's `ENUMERATOR` interface and used by
        /// `CreateChart` to turn a result name into a display name.
        /// </summary>
        private readonly IEnumerateResultNames _resultEnumerator;

        /// <summary>
        /// Each lookup below is checked before its service is registered, so the first missing one
        /// throws `InvalidOperationException` and leaves a partly wired engine.
        /// </summary>
        public ChartsManager(ICoreLogicTrunk beamGage)
        {
            _chartEngine = new ChartEngineCLT(beamGage);

            // With `nameof`, the key is the bare member name, `"DATA_SOURCE_TRUNK"`.
            ICoreLogicTrunk dsTrunk = beamGage.GetInterfaceX(nameof(DataSourceInterfaces.DATA_SOURCE_TRUNK)) as ICoreLogicTrunk;

            if (dsTrunk == null)
                throw new InvalidOperationException("ChartsManager was unable to get the DSTrunk from BeamGage");

            _chartEngine.AddInterfaceX(nameof(DataSourceInterfaces.DATA_SOURCE_TRUNK), dsTrunk);

            ISupportInterfaceX resultEngine = beamGage.GetInterfaceX(nameof(ResultEngineInterfaces.RESULT_ENGINE)) as ISupportInterfaceX;

            if (resultEngine == null)
                throw new InvalidOperationException("ChartsManager was unable to get the ResultEngine from BeamGage");

            _chartEngine.AddInterfaceX(nameof(ResultEngineInterfaces.RESULT_ENGINE), resultEngine);

            ISupportInterfaceX resultTranslator = beamGage.GetInterfaceX(nameof(ResultEngineInterfaces.RESULT_TRANSLATOR)) as ISupportInterfaceX;

            if (resultTranslator == null)
                throw new InvalidOperationException("ChartsManager was unable to get the ResultTranslator from BeamGage");

            _chartEngine.AddInterfaceX(nameof(ResultEngineInterfaces.RESULT_TRANSLATOR), resultTranslator);

            // The beam display trunk itself is never registered on the engine; it is only used to
            // reach the 2D model below.
            ICoreLogicTrunk beamDisplayTrunk = beamGage.GetInterfaceX(BeamDisplayInterfaces.BEAM_DISPLAY_TRUNK.ToString()) as ICoreLogicTrunk;

            if (beamDisplayTrunk == null)
                throw new InvalidOperationException("ChartsManager was unable to get the BeamDisplayTrunk from BeamGage");

            IResultManager resultManager = beamGage.GetInterfaceX(ResultManagerInterfaces.RESULT_MANAGER.ToString()) as IResultManager;

            if (resultManager == null)
                throw new InvalidOperationException("ChartsManager was unable to get the ResultManager from BeamGage");

            _chartEngine.AddInterfaceX(ResultManagerInterfaces.RESULT_MANAGER.ToString(), resultManager);
            // Unlike the other lookups, this result is not null-checked here.
            _resultEnumerator = resultTranslator.GetInterface<IEnumerateResultNames>(ResultTranslatorInterfaces.ENUMERATOR.ToString());

            // Comes from the beam display trunk, not from the host trunk like the services above.
            ISupportServerChange beamDisplayModel = beamDisplayTrunk.GetInterfaceX(BeamDisplayInterfaces.BEAM_DISPLAY_2D.ToString()) as ISupportServerChange;

            if (beamDisplayModel == null)
                throw new InvalidOperationException("ChartsManager was unable to get the BeamDisplay2DModel from the BeamDisplayTrunk");

            _chartEngine.AddInterfaceX(BeamDisplayInterfaces.BEAM_DISPLAY_2D.ToString(), beamDisplayModel);
            // Registers this manager on the engine so the engine can reach the manager's
            // interfaces.
            _chartEngine.AddInterfaceX(ChartsInterfaces.CHART_MANAGER.ToString(), this);

            // `GetInterfaceX` upper-cases the requested name before lookup, so this entry is found
            // only if its key text is already upper-case.
            _supportInterfaceDict[ChartsInterfaces.CHART_ENGINE.ToString()] = _chartEngine;
        }

        /// <summary>
        /// Creates a new <see cref="IChart"/> for the specified result name and result interface.
        /// </summary>
        public IChart CreateChart(string resultName, string resultInterface)
        {
            // The display name comes from `resultName`, while the dictionary key comes from
            // `resultInterface`.
            string displayName = _resultEnumerator.GetDisplayName(resultName);

            // Deal with duplicate names.
            string uniqueName = resultInterface;

            // The suffix is added to the current candidate, not to the base. With `"X"` and
            // `"X_2"` already taken, the candidate goes `"X"`, then `"X_2"` (i becomes 3), then
            // `"X_2_3"`.
            int i = 2;

            while (_charts.ContainsKey(uniqueName))
                uniqueName = uniqueName + "_" + (i++);

            // The engine gets the unique key, so two charts for the same result interface still
            // get separate keys.
            IChart chart = _chartEngine.CreateChart(uniqueName, displayName);

            // add the chart to the chart dictionary
            // this allows us to quickly find a chart if we are given its name
            _charts[uniqueName] = chart;

            return chart;
        }

        /// <summary>
        /// Removes a <see cref="IChart"/>
        /// </summary>
        public bool RemoveChart(IChart chart)
        {
            // This is a linear search by reference. Only the first matching entry is removed, and
            // the method returns at once, so the dictionary is not enumerated after it changes.
            foreach(KeyValuePair<string, IChart> kvp in _charts)
            {
                if (kvp.Value == chart)
                {
                    // Removes only the key-to-chart entry; any window in `stripChartWindows` is
                    // left for the caller to handle.
                    _charts.Remove(kvp);
                    return true;
                }
            }

            // False when the chart was never added or was already removed.
            return false;
        }

        /// <summary>
        /// Loads the necessary user interface elements
        /// </summary>
        public override void LoadGUIElements()
        {
            // charts ui dll
            string uiDLLPath = $"{SourcePath}/Fenreria.Charts.UI.dll";

            // create Abstract GUI
            IAbstractGUI chartsUI = LoadAbstractGUI(uiDLLPath, ChartsUIInterfaces.RIBBON_DOCK_UI.ToString(), _chartEngine);

            // Uses `Add` rather than the indexer, so a second call finds the key present and
            // throws `ArgumentException`.
            _supportInterfaceDict.Add(ChartsUIInterfaces.RIBBON_DOCK_UI.ToString(), chartsUI);

            // The window creator is taken from the engine after the GUI is loaded with it; the
            // `as` cast leaves it null if the engine returns some other type.
            _chartEngineUI = _chartEngine.GetInterfaceX(ChartsUIInterfaces.CHART_UI_CREATOR.ToString()) as ICreateStripChartsWindows;
        }

        /// <summary>
        /// Returns an interface
        ///     with the given string.
        /// </summary>
        /// <param name="interfaceX">The string defining the ISupportInterfaceX object to retrieve.</param>
        public override object GetInterfaceX(string interfaceX)
        {
            // A null name throws here. Upper-casing makes the lookup case-insensitive only when
            // the stored keys are upper-case.
            interfaceX = interfaceX.ToUpper();

            if (_supportInterfaceDict.ContainsKey(interfaceX))
                return _supportInterfaceDict[interfaceX];

            // Only the first two segments are used, so `"STRIP_CHART.A.B"` looks up `"A"`.
            string[] interfaces = interfaceX.Split('.');

            // A "STRIP_CHART.<name>" request returns the chart for that name, upper-cased with the rest
            // of the key; the indexer throws KeyNotFoundException if no chart has that name.
            if(interfaces[0] == ChartsInterfaces.STRIP_CHART.ToString() && interfaces.Length > 1)
            {
                return _charts[interfaces[1]];
            }

            // Returns null for any name that matches neither a stored interface nor a
            // `STRIP_CHART` request.
            return null;
        }

        #region IPersistent Members

        /// <summary>
        /// Used to save the state of this class
        /// </summary>
        public IPersistentStateDictionary GetState()
        {
            // Builds `root[CHART_ENGINE] = engine state`, with an added `CHARTS` node that maps
            // each chart key to that chart's own state.
            IPersistentStateDictionary retVal = new PersistentStateDictionary();

            IPersistentStateDictionary managerState = new PersistentStateDictionary();

            // Replaces the empty dictionary with the engine's own state, so the `CHARTS` entry is
            // written into the engine's node.
            if (_chartEngine != null)
                managerState = _chartEngine.GetState();

            IPersistentStateDictionary chartsState = new PersistentStateDictionary();

            // The keys are the unique names from `CreateChart`, but `SetState` does not reuse them
            // as keys.
            foreach (KeyValuePair<string, IChart> kvp in _charts)
                chartsState.Add(kvp.Key, kvp.Value.GetState());

            managerState[ChartEngineStateNames.CHARTS.ToString()] = chartsState;
            retVal[ChartsInterfaces.CHART_ENGINE.ToString()] = managerState;

            return retVal;
        }

        /// <summary>
        /// Used to restore the state of this class
        /// </summary>
        public void SetState(IPersistentStateDictionary nodes)
        {
            // Windows are closed before the null check, so a null state still closes every strip
            // chart.
            CloseAllStripCharts();

            if (nodes == null)
                return;

            // remove all the current charts
            if (nodes.TryGetValue(ChartsInterfaces.CHART_ENGINE.ToString(), out IPersistentStateDictionary node))
            {
                try
                {
                    // Engine state is restored before any chart is recreated, so charts are
                    // created by an engine that already has its saved settings.
                    _chartEngine.SetState(node);

                    // Existing charts are dropped only when a `CHART_ENGINE` node is present;
                    // otherwise `_charts` keeps them.
                    _charts.Clear();

                    if (node.TryGetValue(ChartEngineStateNames.CHARTS.ToString(), out IPersistentStateDictionary chartsNode))
                    {
                        // An exception here stops the loop, so charts restored so far stay and
                        // later ones are skipped; the outer catch does the same for engine
                        // failures.
                        try
                        {
                            // `windowName` is only used to read the node. The restored key comes
                            // from the stored result name through `CreateChart`, so a chart saved
                            // as `"X_2"` is keyed by its result name, with a suffix only if that
                            // name is taken.
                            foreach (string windowName in chartsNode.Keys)
                            {
                                var chartNode = chartsNode[windowName] as IPersistentStateDictionary;
                                // Entries that are not state dictionaries are skipped.
                                if(chartNode!=null)
                                {
                                    // restore the chart charts
                                    if (chartNode.TryGetValue(ChartStateNames.SERIES_LIST.ToString(), out IPersistentStateDictionary seriesNode))
                                    {
                                        if (seriesNode.Keys.Count > 0)
                                        {
                                            foreach (string seriesName in seriesNode.Keys)
                                            {
                                                var series = seriesNode[seriesName] as IPersistentStateDictionary;

                                                if (series != null)
                                                {
                                                    if (series.TryGetValue(ChartSeriesStateNames.RESULT_INTERFACE.ToString(), out string resultName))
                                                    {
                                                        // For example, `"A.B.C"` splits into three segments;
                                                        // a name without a dot gives one segment and creates
                                                        // no chart.
                                                        string[] contextNames = resultName.Split('.');

                                                        if (contextNames.Length >= 2)
                                                        {
                                                            // The chart key is the full stored result name and
                                                            // the second dotted segment is passed as the result
                                                            // name, so "A.B.C" becomes key "A.B.C" with result
                                                            // "B". Only the first usable series creates the
                                                            // chart; the chart state restores all its series.
                                                            IChart chart = CreateChart(contextNames[1], resultName);
                                                            chart.SetState(chartNode);
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch
                        {
                            //ignore
                        }
                    }
                }
                catch
                {
                    // ignore
                }
            }

            // The chart list is copied before the work is handed to the UI thread. Each window is
            // created in turn, and each creation is awaited before the next starts.
            IList<IChart> charts = _charts.Values.ToList();
            EvsaLix.Extensions.UserInterfaceTask.OnMain.Invoke(async () =>
            {
                foreach (var chart in charts)
                    await CreateStripChartWindow(chart);
            });
        }
        #endregion

        public async Task AddChart(string resultName, string resultInterfaceName)
        {
            // Chart creation and `AddSeries` run on a thread-pool thread; only window creation
            // follows on the caller's context after the await.
            var chart = await Task.Run(() =>
            {
                IChart newChart = CreateChart(resultName, resultInterfaceName);

                // The new chart's first series uses the result interface name, matching what
                // `SetState` later reads back as `RESULT_INTERFACE`.
                newChart.AddSeries(resultInterfaceName);

                return newChart;
            });
            // If no dock site is set, the chart stays in `_charts` without a window.
            await CreateStripChartWindow(chart);
        }

        private async Task CreateStripChartWindow(IChart chart)
        {
            if (_mainDockSite == null)
                return;

            // Prefers the group that holds the start page; otherwise it falls back to the first
            // group found in a depth-first walk of the same panel tree.
            DockWindowGroup group = GetPrimaryDockWindowGroup(_mainDockSite.Content as SplitPanel) ?? GetFirstDockWindowGroup(_mainDockSite.Content as SplitPanel);

            // With no group, the chart is left without a window.
            if (group != null)
            {
                var result = await _chartEngineUI.CreateStripChartWindow(chart);
                // Results that are not `DockWindow` instances are not hosted or tracked.
                DockWindow dockWindow = result as DockWindow;

                if (dockWindow != null)
                {
                    // Attaching the group and hooking `Closing` before `Open` means a window that
                    // closes is always cleaned up by `dw_Closing`.
                    dockWindow.ParentGroup = group;
                    dockWindow.Closing += dw_Closing;
                    dockWindow.Open();
                    dockWindow.IsSelected = true;
                    // `Add` throws `ArgumentException` if the chart already has a window in the
                    // map.
                    stripChartWindows.Add(chart, dockWindow);
                }
            }
        }

        /// <summary>
        /// A depth-first walk through nested `SplitPanel` children that returns the first group
        /// holding the start page, or null.
        /// </summary>
        private DockWindowGroup GetPrimaryDockWindowGroup(UIElement element)
        {
            if (element == null)
                return null;

            if(element is DockWindowGroup)
            {
                DockWindowGroup windowGroup = element as DockWindowGroup;

                if (ContainsStartPage(windowGroup))
                    return windowGroup;
            }

            if(element is SplitPanel)
            {
                foreach(UIElement childElement in (element as SplitPanel).Children)
                {
                    DockWindowGroup childWindowGroup = GetPrimaryDockWindowGroup(childElement);

                    if (childWindowGroup != null)
                        return childWindowGroup;
                }
            }

            return null;
        }

        /// <summary>
        /// The same depth-first walk as `GetPrimaryDockWindowGroup`, but it returns the first group
        /// of any kind.
        /// </summary>
        private DockWindowGroup GetFirstDockWindowGroup(UIElement element)
        {
            if (element == null)
                return null;

            if (element is DockWindowGroup)
            {
                return element as DockWindowGroup;
            }

            if (element is SplitPanel)
            {
                foreach (UIElement childElement in (element as SplitPanel).Children)
                {
                    DockWindowGroup childWindowGroup = GetFirstDockWindowGroup(childElement);

                    if (childWindowGroup != null)
                        return childWindowGroup;
                }
            }

            return null;
        }

        /// <summary>
        /// The start page is recognised only by the window `Name` being `"_startPage"`.
        /// </summary>
        private bool ContainsStartPage(DockWindowGroup windowGroup)
        {
            for(int i = 0; i < windowGroup.Items.Count; ++i)
            {
                DockWindow window = windowGroup.Items[i] as DockWindow;

                if (window != null && window.Name == "_startPage")
                    return true;
            }

            return false;
        }

        public void CloseAllStripCharts()
        {
            // Works on a copy because `dw_Closing` removes entries from `stripChartWindows`, and
            // changing that dictionary while enumerating it would throw.
            IList<DockWindow> windows = new List<DockWindow>(stripChartWindows.Values);
            // `Dispatcher.Invoke` runs the loop synchronously on the UI thread at `Send` priority,
            // so the windows are closed before this method returns.
            Application.Current.Dispatcher.Invoke(new ThreadStart(() =>
            {
                foreach (var window in windows)
                {
                    (window as IDisposable).Dispose();
                    window.Close();
                }
            }),DispatcherPriority.Send);

            // Clears only the local copy; entries leave `stripChartWindows` through `dw_Closing`.
            windows.Clear();
        }

        // handle strip chart closing
        private void dw_Closing(object sender, CancelSourceRoutedEventArgs e)
        {
            // Finds the chart by reverse lookup, because `stripChartWindows` is keyed by chart,
            // not by window.
            IChart chart = null;

            DockWindow window = sender as DockWindow;

            // locate the chart associated with the dock window acting as a container
            foreach (KeyValuePair<IChart, DockWindow> kvp in stripChartWindows)
            {
                if (kvp.Value == window)
                {
                    chart = kvp.Key;
                    break;
                }
            }

            // A window that is not tracked skips removal, but the callbacks are still notified
            // below.
            if (chart != null)
            {
                // remove the chart
                RemoveChart(chart);
                // Removing from both maps keeps `_charts` and `stripChartWindows` in step, so
                // `GetState` no longer saves a closed chart.
                stripChartWindows.Remove(chart);
            }

            // user interface element containing the dock window
            var parent = window.Parent as UIElement;

            // remove the dock window from the user interface element
            (sender as DockWindow).ParentGroup = null;   // allow the window to be garbage collected
            // Every registered listener is told, once per closing window.
            _callbacks.CallAll((IManageChartsChange cb)=>{cb.ChartRemoved();});
        }

        #region IManageCharts Members

        /// <summary>
        /// Set-only. A value that is not a `DockSite` is ignored and the previous site is kept.
        /// </summary>
        public object DockSite
        {
            set
            {
                if (value is DockSite)
                    _mainDockSite = value as DockSite;
            }
        }

        /// <summary>
        /// Builds a new dictionary on each get, so callers who change it do not affect the internal
        /// map.
        /// </summary>
        public IDictionary<IChart, UIElement> StripChartWindows
        {
            get
            {
                IDictionary<IChart, UIElement> retVal = new Dictionary<IChart, UIElement>();

                foreach (IChart chart in stripChartWindows.Keys)
                    retVal.Add(chart, stripChartWindows[chart]);

                return retVal;
            }
        }

        /// <summary>
        /// Counts hosted windows, not charts; charts created without a window are not included.
        /// </summary>
        public int StripChartCount
        {
            get
            {
                return stripChartWindows.Count;
            }
        }

        #endregion

        #region ISupportServerChange Members
        /// <summary>
        /// The argument is cast with `as` to `IManageChartsChange`, the only type that receives
        /// `ChartRemoved`.
        /// </summary>
        public bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as IManageChartsChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IManageChartsChange);
        }

        /// <summary>
        /// Does nothing; no current state is pushed to the callback.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
        }
        #endregion
    }
}
