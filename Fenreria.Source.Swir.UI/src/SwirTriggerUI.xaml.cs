/*
 * Shows and edits a data source's trigger settings: a combo box chooses whether trigger-in is on,
 * and a spinner sets the trigger-in delay. User edits are written to the ITrigger taken from the
 * trunk. Changes reported by the trunk through a TriggerRouter are applied back to the controls on
 * the UI thread. While those changes are applied, _bTriggerFiredFromServer is set so the control
 * handlers do not write them back. InitializeDone waits for the first such update.
 */
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Fenreria.Controls;

namespace Fenreria.Source.Swir.UI
{
    public partial class SwirTriggerUI : IVisibilityPersistence, IInitialized
    {
        private readonly ICoreLogicTrunk _dataSourceTrunk;
        private readonly IConsumer _consumer;
        private readonly TriggerRouter _triggerRouter = new TriggerRouter("SwirTriggerUI");
        /// <summary>
        /// True only while TriggerChanged's dispatched code is setting the controls; the user-edit
        /// handlers return early while it is set.
        /// </summary>
        private bool _bTriggerFiredFromServer;
        /// <summary>
        /// Set after each server update has been applied; being manual-reset, it stays set, so
        /// later waits return at once.
        /// </summary>
        private ManualResetEvent _triggerEvent = new ManualResetEvent(false);
        /// <summary>
        /// Cache for the Trigger property.
        /// </summary>
        private ITrigger _trigger;

        public SwirTriggerUI(ICoreLogicTrunk dataSourceTrunk)
        {
            InitializeComponent();

            _dataSourceTrunk = dataSourceTrunk ?? throw new InvalidOperationException("dataSourceTrunk");
            _consumer = _dataSourceTrunk.GetInterfaceX("CONSUMER") as IConsumer;
            if (_consumer == null)
                throw new InvalidOperationException("SwirTriggerUI unable to get Consumer from trunk");

            var sourceStartStopRouter = new SourceStartStopChangeRouter();
            // The callback must register before the status handler is attached; EventRefresh then
            // pushes the current status, so the spinner's enabled state starts out correct.
            if (!(_consumer as ISupportServerChange).AddCallback(sourceStartStopRouter))
                throw new InvalidOperationException("SwirTriggerUI unable to register for SourceStartStop events");
            sourceStartStopRouter.SourceStatusChange += OnDataSourceStatusChange;
            (_consumer as ISupportServerChange).EventRefresh(sourceStartStopRouter);

            _cameraTriggerSelection.SelectionChanged += TriggerSelectionChanged;

            try
            {
                // The range is loaded before ValueChanged is attached, so no spinner change during
                // setup is written to the trigger. A failure is only reported, and construction
                // continues.
                UpdateTriggerInDelayRange(Trigger);
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
            }

            spinTriggerInDelay.ValueChanged += spinTriggerInDelay_ValueChanged;

            _triggerRouter.TriggerInChange += TriggerChanged;

            // The refresh delivers the current trigger state to TriggerChanged, which is what
            // first sets _triggerEvent.
            _dataSourceTrunk.AddCallback(_triggerRouter);
            _dataSourceTrunk.EventRefresh(_triggerRouter);
        }

        private void OnDataSourceStatusChange(object sender)
        {
            // Senders that are not ISourceStartStop are ignored.
            if (!(sender is ISourceStartStop startStop))
                return;

            // Status can arrive off the UI thread, so the update is queued on the dispatcher. The
            // delay is editable only while the source is Paused; any other status disables the
            // spinner.
            _cameraTriggerSelection.Dispatcher.BeginInvoke(DispatcherPriority.Render, (ThreadStart)(() =>
            {
                spinTriggerInDelay.IsEnabled = (startStop.Status == DataSourceStatus.Paused);
            }));
        }

        private void UpdateTriggerInDelayRange(ITrigger trigger)
        {
            trigger.GetTriggerInDelayRange(out var delayMin, out var delayMax, out _);
            // An explicit double-to-decimal conversion throws OverflowException for NaN or
            // out-of-range values.
            spinTriggerInDelay.Minimum = (decimal)delayMin;
            spinTriggerInDelay.Maximum = (decimal)delayMax;
        }

        private void TriggerSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignore selection changes made by TriggerChanged, so server state is not echoed back.
            if (_bTriggerFiredFromServer)
                return;

            if (_dataSourceTrunk is null)
                return;

            try
            {
                // there is a LOT of OF WPF magic involved
                // in how a combobox and Combobox Item are related
                string name = ((ComboBoxItem)_cameraTriggerSelection.SelectedItem).Name;

                if (name == "_triggerInItem")
                {
                    Trigger.TriggerIn = true;
                    SetValue(AttachedProperties.WhatsThisBookmark, "SourceCameraTrigger");
                    // Hidden keeps the delay panel's layout space, so the control's size does not
                    // change between modes.
                    _delayStack.Visibility = Visibility.Visible;
                }
                else
                {
                    Trigger.TriggerIn = false;
                    SetValue(AttachedProperties.WhatsThisBookmark, "SourceCameraTrigger");
                    _delayStack.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
            }
        }

        private void TriggerChanged(object sender)
        {
            // Unlike the status handler, a wrong sender type is an error here rather than being
            // ignored.
            if (!(sender is ITrigger trigger))
                throw new ArgumentException("ITrigger Expected!");

            bool triggerIn;
            double triggerDelay;
            // Values are read before dispatching. If a read fails, the UI is left unchanged and
            // _triggerEvent is not set.
            try
            {
                triggerIn = trigger.TriggerIn;
                triggerDelay = trigger.TriggerInDelay;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
                return;
            }

            _cameraTriggerSelection.Dispatcher.BeginInvoke(DispatcherPriority.Render, (ThreadStart)(() =>
            {
                // Setting SelectedIndex and Value below raises the selection and value handlers,
                // which see this flag and return.
                _bTriggerFiredFromServer = true;  // stop thunderbolt

                if (triggerIn)
                {
                    _cameraTriggerSelection.SelectedIndex = 1;
                    _delayStack.Visibility = Visibility.Visible; // show delay
                }
                else
                {
                    _cameraTriggerSelection.SelectedIndex = 0;
                    _delayStack.Visibility = Visibility.Hidden; // hide delay
                }

               
                spinTriggerInDelay.Value = (decimal)triggerDelay;

                _bTriggerFiredFromServer = false;
                // Releases InitializeDone.
                _triggerEvent.Set();
            }));
        }

        private void spinTriggerInDelay_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            if (_bTriggerFiredFromServer)
                return;

            if (_dataSourceTrunk is null)
                return;

            try
            {
                // The spinner's decimal value is converted back to double.
                Trigger.TriggerInDelay = (double)spinTriggerInDelay.Value;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
            }
        }

        public string VisibilityPersistenceString => "TRIGGER";

        /// <summary>
        /// Fetched once and cached. Because the cache is set only when the lookup succeeds, a
        /// failed lookup throws and is retried on the next access.
        /// </summary>
        private ITrigger Trigger => _trigger ?? (_trigger = _dataSourceTrunk.GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString()) as ITrigger ??
                         throw new InvalidOperationException("SwirTriggerUI was unable to get the trigger from the raw data source"));

        public void InitializeDone()
        {
             // Blocks for up to 10,000 ms until the first server update has been applied. The
             // result of WaitOne is ignored, so a timeout simply lets initialization continue.
             _triggerEvent.WaitOne(10_000);
        }
    }
}
