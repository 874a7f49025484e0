/*
 * Keeps the histogram ribbon controls in step with two core sources: binning from the result
 * engine's settings manager, and auto scale, zoom and pan from the histogram view model. In the
 * core-to-UI direction, a router event sets _updateFromCore, runs synchronously on the WPF
 * dispatcher at Send priority, writes the control, then clears the flag. In the UI-to-core
 * direction, control handlers return early while the flag is set, so these echo writes are not
 * sent back. Otherwise they capture the control value on the UI thread and push it to the core on
 * a new thread. The constructor registers each router before calling EventRefresh, so current
 * state arrives through the same handlers.
 */
namespace Fenreria.Charts.UI
{
    using System;
    using System.Diagnostics;
    using System.Threading;
    using EvsaLix.Configuration;
    using BG.Interfaces;
    using BG.ResultEngine;
    using Fenreria.Interfaces;
    using Fenreria.Interfaces.Charts;
    using Fenreria.Interfaces.ResultEngine;
    using Fenreria.Shared.Routers.Charts;
    using Fenreria.TreePattern.Interfaces;

    /// <summary>
    /// Interaction logic for HistogramControls.xaml
    /// </summary>
    public partial class HistogramControls : IVisibilityPersistence
    {
        #region Private Data

        /// <summary>
        /// Turns settings-manager callbacks into HistogramBinningChange events, which
        /// BinningChanged handles.
        /// </summary>
        private BGProgrammableCalculationChangeRouter _histogramBinningChangeRouter =
            new BGProgrammableCalculationChangeRouter();

        /// <summary>
        /// Raises the auto scale, X zoom and Y zoom events that the constructor subscribes to.
        /// </summary>
        private HistogramViewModelChangeRouter _histogramViewModelChangeRouter =
            new HistogramViewModelChangeRouter();

        /// <summary>
        /// True while core state is being copied into controls. It is set on the router's calling
        /// thread and cleared inside the dispatcher call on the UI thread.
        /// </summary>
        private bool _updateFromCore;

        private IManageProgrammableSettings _settingsManager;
        private IHistogramViewModel _histogramViewModel;

        #endregion Private Data

        /// <summary>
        /// Initializes a new instance of the <see cref="HistogramControls"/> class.
        /// </summary>
        /// <param name="engine">The engine interface.</param>
        public HistogramControls(ISupportGetInterfaceX engine, ISupportGetInterfaceX chartsEngine)
        {
            Debug.Assert(engine != null, "IHistogram::HistogramControls(...) engine is null");

            // Change handlers fired during InitializeComponent see the flag and return. This
            // matters because _settingsManager and _histogramViewModel are still null at that
            // point.
            this._updateFromCore = true;
            this.InitializeComponent();
            this._updateFromCore = false;

            this._settingsManager =
                engine.GetInterfaceX(ResultEngineInterfaces.RESULT_SETTINGS.ToString()) 
                       as IManageProgrammableSettings;
            if (this._settingsManager == null)
            {
                throw new InvalidOperationException("HistogramControls is unable to locate the SettingsManager");
            }

            this._histogramBinningChangeRouter.HistogramBinningChange += BinningChanged;
            // A false return from AddCallback means registration failed, and construction is
            // aborted.
            if (this._settingsManager.AddCallback(this._histogramBinningChangeRouter) == false)
            {
                throw new InvalidOperationException(
                    "HistogramControls failed to register for histogram binning change events");
            }

            // Called only after the handler is attached and registered, so a refresh sent through
            // the router reaches BinningChanged.
            this._settingsManager.EventRefresh(this._histogramBinningChangeRouter);

            this._histogramViewModel =
                chartsEngine.GetInterfaceX(ChartsInterfaces.HISTOGRAM_VIEW_MODEL.ToString()) as IHistogramViewModel;
            if (this._histogramViewModel == null)
            {
                throw new InvalidOperationException("HistogramControls is unable to locate _histogramViewModel");
            }
            this._histogramViewModelChangeRouter.AutoScaleChange += this._histogramViewModelChangeRouter_AutoScaleChange;
            this._histogramViewModelChangeRouter.XZoomChange += this._histogramViewModelChangeRouter_XZoomChange;
            this._histogramViewModelChangeRouter.YZoomChange += this._histogramViewModelChangeRouter_YZoomChange;

            (this._histogramViewModel as ISupportServerChange).AddCallback(this._histogramViewModelChangeRouter);

            (this._histogramViewModel as ISupportServerChange).EventRefresh(this._histogramViewModelChangeRouter);
        }

        #region Private Methods
        private void _histogramViewModelChangeRouter_AutoScaleChange(object sender)
        {
            this._updateFromCore = true;
            // Invoke blocks the calling thread until the control is written and the flag is
            // cleared.
            System.Windows.Application.Current.Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Send,
                new ThreadStart(() =>
                    {
                        this._autoScale.IsChecked = this._histogramViewModel.AutoScale;
                        this._updateFromCore = false;
                    }));
        }
        private void _histogramViewModelChangeRouter_XZoomChange(object sender)
        {
            this._updateFromCore = true;
            System.Windows.Application.Current.Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Send,
                new ThreadStart(() =>
                {
                    // Small differences are ignored. For example, a slider at 2.0 and a model at
                    // 2.000001 differ by 0.000001, so nothing is written and no ValueChanged is
                    // raised.
                    if (Math.Abs(this._zoomXSlider.Value - this._histogramViewModel.XZoom) > 0.00001)
                    {
                        this._zoomXSlider.Value = this._histogramViewModel.XZoom;
                    }
                    this._updateFromCore = false;
                }));
        }
        private void _histogramViewModelChangeRouter_YZoomChange(object sender)
        {
            this._updateFromCore = true;
            System.Windows.Application.Current.Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Send,
                new ThreadStart(() =>
                {
                    if (Math.Abs(this._zoomYSlider.Value - this._histogramViewModel.YZoom) > 0.00001)
                    {
                        this._zoomYSlider.Value = this._histogramViewModel.YZoom;
                    }
                    this._updateFromCore = false;
                }));
        }

        private void BinningChanged(object sender)
        {
            var settings = sender as IManageProgrammableSettings;
            if (settings == null)
            {
                throw new InvalidOperationException("Expected an IManageProgrammableSettings here");
            }

            IPersistentStateDictionary histogramSettings =
                settings.GetSettings(BGProgrammableCalculationNames.HISTOGRAM.ToString());
            // A missing or empty settings dictionary leaves the control as it is, and the flag is
            // never touched.
            if (histogramSettings == null || histogramSettings.Keys.Count == 0)
            {
                return;
            }

            // Null when the Binning key is absent, so the control below is left unchanged; the
            // control itself is read only on the UI thread.
            decimal? workingBinning = histogramSettings.ContainsKey(HistorgramSettings.BINNING.ToString())
                                        ? (int)histogramSettings[HistorgramSettings.BINNING.ToString()]
                                        : (decimal?)null;

            this._updateFromCore = true;
            System.Windows.Application.Current.Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Send,
                new ThreadStart(() =>
                {
                    // The value is only written when it differs: a stored binning of 10 against a
                    // control already at 10 causes no write.
                    if (workingBinning.HasValue && workingBinning.Value != this._bucketSize.Value)
                    {
                        this._bucketSize.Value = workingBinning.Value;
                    }
                    this._updateFromCore = false;
                }));
        }

        private void RepeatButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The button's Tag holds an arrow character, and any other tag does nothing. A
            // RepeatButton fires repeatedly while held, and each repeat starts its own thread.
            string direction = (sender as System.Windows.Controls.Primitives.RepeatButton).Tag.ToString();
            new System.Threading.Thread(new ThreadStart(
                () =>
                {
                    switch (direction)
                    {
                        case @"↓":
                            this._histogramViewModel.PanDown();
                            break;

                        case @"↑":
                            this._histogramViewModel.PanUp();
                            break;
                    }
                })).Start();
        }

        private void ButtonReset_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Runs off the UI thread. Any zoom or auto scale changes that result come back through
            // the router handlers.
            new System.Threading.Thread(new ThreadStart(
                () => { this._histogramViewModel.ResetPanZoom(); })).Start();
        }
        #endregion
        #region Implementation of IVisibilityPersistence

        /// <summary>
        /// Gets the visibility persistence string.
        /// </summary>
        /// <value>
        /// The visibility persistence string.
        /// </value>
        public string VisibilityPersistenceString
        {
            get { return ChartsPrivileges.HISTOGRAM_PRIVILEGE_CONTROL.ToString(); }
        }

        #endregion

        private void _zoomYSlider_ValueChanged(
            object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            if (this._updateFromCore)
            {
                return;
            }

            // The value is read on the UI thread and captured, because the worker thread must not
            // touch the control.
            double zoom = this._zoomYSlider.Value;

            new System.Threading.Thread(new ThreadStart(
                () => { this._histogramViewModel.YZoom = zoom; })).Start();
        }

        private void _zoomXSlider_ValueChanged(
            object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            if (this._updateFromCore)
            {
                return;
            }

            double zoom = this._zoomXSlider.Value;

            new System.Threading.Thread(new ThreadStart(
                () => { this._histogramViewModel.XZoom = zoom; })).Start();
        }

        private void _bucketSize_ValueChanged(
            object sender, System.Windows.RoutedPropertyChangedEventArgs<decimal> e)
        {
            if (this._updateFromCore)
            {
                return;
            }

            // The cast truncates the decimal: a value of 12.7 is sent as 12.
            int workingBucketSize = (int)this._bucketSize.Value;

            new System.Threading.Thread(new ThreadStart(
                () => 
                {
                    // A fresh dictionary holding only the binning key is passed to AddSettings
                    // under the histogram calculation name.
                    IPersistentStateDictionary histogramSettings = new PersistentStateDictionary();
                    histogramSettings[HistorgramSettings.BINNING.ToString()] = workingBucketSize;
                    this._settingsManager.AddSettings(
                        BGProgrammableCalculationNames.HISTOGRAM.ToString(), histogramSettings); 
                })).Start();
        }

        private void _autoScale_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this._updateFromCore)
            {
                return;
            }

            // A null IsChecked (indeterminate) is treated as false.
            bool autoScale = this._autoScale.IsChecked != null && (bool)this._autoScale.IsChecked;

            new System.Threading.Thread(new ThreadStart(
                () => { this._histogramViewModel.AutoScale = autoScale; })).Start();
        }
    }
}
