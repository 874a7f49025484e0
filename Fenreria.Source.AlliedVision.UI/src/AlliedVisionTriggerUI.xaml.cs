/*
 * A ribbon bar that shows and edits a camera's trigger mode, trigger-in delay and trigger-in
 * polarity through the ITrigger fetched from the core logic trunk. User edits in the mode combo
 * box, delay spin box and polarity list are written straight to the trigger. Server changes arrive
 * through the TriggerRouter callback: they are read on the calling thread and then applied to the
 * controls through the dispatcher. While those values are applied, _bTriggerFiredFromServer is
 * raised so the control handlers do not write them back. InitializeDone blocks until the first
 * dispatched update has run, or until ten seconds pass.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DevComponents.WpfRibbon;
using Fenreria.Controls;
using Fenreria.DataSource;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.PGRCamera;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.AlliedVision.UI
{
    public partial class AlliedVisionTriggerUI : RibbonBar, IVisibilityPersistence, IInitialized
    {
        /// <summary>
        /// Registered with the trunk in the constructor; both its TriggerInChange and
        /// TriggerOutChange events go to TriggerChanged.
        /// </summary>
        private readonly TriggerRouter _triggerRouter = new TriggerRouter("AlliedVisionTriggerUI");

        /// <summary>
        /// Set at the end of every dispatched update in TriggerChanged and never reset, so after
        /// the first update InitializeDone returns at once.
        /// </summary>
        private readonly ManualResetEvent _triggerEvent = new ManualResetEvent(false);

        private readonly ICoreLogicTrunk _alliedVisionCoreLogicTrunk;

        private readonly IConsumer _consumer;

        private readonly bool _supportsTriggerOut;

        /// <summary>
        /// True only while TriggerChanged's dispatcher delegate writes control values; the user
        /// handlers return early while it is set, so server values are not echoed back to the
        /// trigger.
        /// </summary>
        private bool _bTriggerFiredFromServer;

        /// <summary>
        /// Backing cache for the Trigger property, filled on first access.
        /// </summary>
        private ITrigger _trigger;

        public AlliedVisionTriggerUI(ICoreLogicTrunk alliedVisionCoreLogicTrunk)
        {
            InitializeComponent();
            // A null trunk stops construction here, so the handlers' later null checks on the
            // trunk cannot trip once construction succeeds.
            _alliedVisionCoreLogicTrunk = alliedVisionCoreLogicTrunk ??
                                          throw new InvalidOperationException("alliedVisionCoreLogicTrunk");
            _consumer =
                _alliedVisionCoreLogicTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;
            _cameraTriggerSelection.SelectionChanged += TriggerSelectionChanged;

            // If the trunk has no trigger, reading Trigger throws; the error is passed to the
            // consumer and _supportsTriggerOut keeps its default of false.
            try
            {
                _supportsTriggerOut = Trigger.SupportsTriggerOut;

                UpdateTriggerInDelayRange(Trigger);
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
            }

            // The delay handler is subscribed only after the initial range update above.
            spinTriggerInDelay.ValueChanged += spinTriggerInDelay_ValueChanged;

            _triggerRouter.TriggerInChange += TriggerChanged;

            _triggerRouter.TriggerOutChange += TriggerChanged;

            _alliedVisionCoreLogicTrunk.AddCallback(_triggerRouter);

            // TriggerChanged is the only place that sets _triggerEvent, so InitializeDone's wait
            // ends early only if a TriggerChanged call follows this registration and refresh.
            _alliedVisionCoreLogicTrunk.EventRefresh(_triggerRouter);

            // Without trigger-out support the third combo item is removed; that is index 2, which
            // TriggerChanged selects for trigger out.
            if (_supportsTriggerOut) return;
            
                _cameraTriggerSelection.Dispatcher.BeginInvoke(DispatcherPriority.Render,
                    (ThreadStart)delegate
                    {
                        _cameraTriggerSelection.Items.RemoveAt(2);
                    });
        }

        /// <summary>
        /// Copies the trigger's in-delay limits into the spin box's minimum and maximum; the third
        /// out value is discarded.
        /// </summary>
        private void UpdateTriggerInDelayRange(ITrigger trigger)
        {
            trigger.GetTriggerInDelayRange(out double minValueUs, out double maxValueUs, out string _);
            spinTriggerInDelay.Minimum = (decimal)minValueUs;
            spinTriggerInDelay.Maximum = (decimal)maxValueUs;
        }

        private void TriggerSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_bTriggerFiredFromServer) return;
            if (_alliedVisionCoreLogicTrunk == null) return;
            try
            {

                // Fetches the trigger from the trunk on each call rather than using the cached
                // Trigger property.
                if (!(_alliedVisionCoreLogicTrunk.GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString()) is ITrigger trigger))
                    throw new InvalidOperationException("Need to get the trigger here");

                // Matches on the selected item's Content text; any text other than the two named
                // cases falls to default, which turns trigger in off and, if supported, trigger
                // out too.
                switch (((ComboBoxItem)_cameraTriggerSelection.SelectedItem).Content as string)
                {
                    case "Trigger In":
                        trigger.TriggerIn = true;
                        if (_supportsTriggerOut)
                            trigger.TriggerOut = false;
                        SetValue(AttachedProperties.WhatsThisBookmark, "SourceCameraTrigger");
                        break;

                    // This item is removed in the constructor when trigger out is unsupported,
                    // which is why TriggerOut is written here without the support check.
                    case "Strobe Out":
                        trigger.TriggerIn = false;
                        trigger.TriggerOut = true;
                        SetValue(AttachedProperties.WhatsThisBookmark, "SourceCameraStrobeOut");
                        break;

                    default:   
                        trigger.TriggerIn = false;
                        if (_supportsTriggerOut)
                            trigger.TriggerOut = false;
                        SetValue(AttachedProperties.WhatsThisBookmark, "SourceCameraTrigger");
                        break;
                }
            }
            catch (Exception f)
            {
                _consumer.CoreErrorHandler(f);
            }
        }

        /// <summary>
        /// Called by the router with the trigger as sender; a sender that is not an ITrigger
        /// throws.
        /// </summary>
        private void TriggerChanged(object sender)
        {
            if (!(sender is ITrigger trig))
                throw new ArgumentException("ITrigger Expected!");

            var triggerIn = false;
            var triggerOut = false;
            double triggerDelay;
            TriggerPolarity polarity;

            // accessing trigger here will block and complete the server change, therefore OK to use here
            // must prefetch parameters here, as the execution of the dispatcher may check again on trig class

            try
            {
                triggerIn = trig.TriggerIn;
                if (_supportsTriggerOut)
                    triggerOut = trig.TriggerOut;

                triggerDelay = trig.TriggerInDelay;

                polarity = trig.TriggerInPolarity;
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }

            // Mode to index: trigger in gives 1 with the delay and polarity panels shown, trigger
            // out gives 2, neither gives 0; trigger in wins if both flags are true.
            _cameraTriggerSelection.Dispatcher.BeginInvoke(DispatcherPriority.Render,
                (ThreadStart)delegate
                {
                    _bTriggerFiredFromServer = true;

                    if (triggerIn)
                    {
                        _cameraTriggerSelection.SelectedIndex = 1;
                        _delayStack.Visibility = Visibility.Visible;
                        _polarityStack.Visibility = Visibility.Visible;
                    }
                    else if (triggerOut)
                    {
                        _cameraTriggerSelection.SelectedIndex = 2;
                        _delayStack.Visibility = Visibility.Collapsed;
                        _polarityStack.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        _cameraTriggerSelection.SelectedIndex = 0;
                        _delayStack.Visibility = Visibility.Collapsed;
                        _polarityStack.Visibility = Visibility.Collapsed;
                    }
                    try
                    {
                        // The range is refreshed before the delay is assigned, so the new value is
                        // checked against the new limits.
                        UpdateTriggerInDelayRange(trig);
                    }
                    catch (Exception ex)
                    {
                        _consumer.CoreErrorHandler(ex);
                    }
                    spinTriggerInDelay.Value = (decimal)triggerDelay;
                    // Index 0 means positive and any other index negative, the same mapping
                    // PolaritySelectionChanged uses when writing back.
                    _polaritySelection.SelectedIndex = polarity == TriggerPolarity.Positive ? 0 : 1;
                    _bTriggerFiredFromServer = false;
                    // Releases InitializeDone's wait.
                    _triggerEvent.Set();
                });
        }

        /// <summary>
        /// Writes the chosen polarity through the cached Trigger property; index 0 is positive, any
        /// other index negative.
        /// </summary>
        private void PolaritySelectionChanged(object sender, RoutedEventArgs args)
        {
            if (_bTriggerFiredFromServer) return;
            if (_alliedVisionCoreLogicTrunk == null) return;
            try
            {
                Trigger.TriggerInPolarity = _polaritySelection.SelectedIndex == 0
                    ? TriggerPolarity.Positive
                    : TriggerPolarity.Negative;
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
            }
        }

        private void spinTriggerInDelay_ValueChanged(object sender,
            RoutedPropertyChangedEventArgs<decimal> e)
        {
            if (_bTriggerFiredFromServer) return;
            if (_alliedVisionCoreLogicTrunk == null) return;
            try
            {
                // The spin box's decimal value is converted to double for the trigger.
                Trigger.TriggerInDelay = (double)spinTriggerInDelay.Value;
            }
            catch (Exception f)
            {
                _consumer.CoreErrorHandler(f);
            }
        }

        #region Implementation of IVisibilityPersistence

        /// <summary>
        /// The visibility persistence key is the TRIGGER member of PleoraPrivileges.
        /// </summary>
        public string VisibilityPersistenceString => Interfaces.Pleora.PleoraPrivileges.TRIGGER.ToString();

        #endregion

        #region Implementation of IInitialized

        public void InitializeDone()
        {
            // Waits at most ten seconds and ignores whether the event was signalled.
            _triggerEvent.WaitOne(TimeSpan.FromSeconds(10));
        }

        #endregion

        /// <summary>
        /// A missing trigger throws and nothing is cached, so each later access asks the trunk
        /// again.
        /// </summary>
        private ITrigger Trigger =>
            _trigger ?? (_trigger =
                (_alliedVisionCoreLogicTrunk.GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString()) as
                    ITrigger) ??
                throw new InvalidOperationException("Need get the trigger from the trunk"));
    }
}
