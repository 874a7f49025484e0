/*
 * Shows and edits a camera's trigger settings on a ribbon bar, and keeps the controls in step with
 * changes reported by the core logic trunk. The constructor resolves the trunk and the error
 * consumer, reads the FX flag and the allowed delay range, and then registers a TriggerRouter with
 * the trunk and asks it for a refresh. Reported changes reach TriggerChanged, which reads the
 * trigger state and applies it to the controls on the dispatcher thread. While it does so it
 * raises _bTriggerFiredFromServer, so the user-input handlers do not write those values back.
 * InitializeDone blocks until the first such update has been applied, or for at most ten seconds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading;
using Fenreria.Shared;

namespace Fenreria.Source.PGRCamera.UI
{
    using DevComponents.WpfRibbon;
    using TreePattern.Interfaces;
    using Interfaces;
    using Interfaces.DataServer;
    using Interfaces.DataSource;
    using Interfaces.Events;
    using Interfaces.PGRCamera;
    using Interfaces.RawDataSource;
    using Interfaces.RawDataSource.Config;

    /// <summary>
    /// The view controller for the PGR trigger UI.
    /// </summary>
    public partial class PGRTriggerUI
        : RibbonBar, IVisibilityPersistence, IInitialized
    {
        /// <summary>
        /// Raises TriggerInChange and TriggerOutChange; it is registered with the trunk at the end
        /// of the constructor.
        /// </summary>
        private readonly TriggerRouter _triggerRouter = new TriggerRouter("PGRTriggerUI");
        /// <summary>
        /// Starts unsignaled and is set after each dispatched UI update in TriggerChanged; being
        /// manual-reset, it stays set once the first update has run.
        /// </summary>
        private readonly ManualResetEvent _triggerEvent = new ManualResetEvent(false);
        private readonly ICoreLogicTrunk _pgrCoreLogicTrunk;
        private readonly IConsumer _consumer;
        /// <summary>
        /// Read once in the constructor; if that read fails it stays false, and trigger-in mode
        /// then shows the delay stack rather than the FX stack.
        /// </summary>
        private readonly bool _isFx;
        /// <summary>
        /// True only while TriggerChanged writes the controls; every input handler returns early
        /// when it is set.
        /// </summary>
        private bool _bTriggerFiredFromServer;
        /// <summary>
        /// Cache behind the Trigger property; it stays null until a lookup succeeds.
        /// </summary>
        private IPGRTrigger _trigger;

        /// <summary>
        /// Initializes a new instance of the PGRTriggerUI class.
        /// </summary>
        /// <param name="trunk">An object that provides access to sources of dynamic data.</param>
        public PGRTriggerUI(ISupportGetInterfaceX trunk)
        {
            this.InitializeComponent();

            // A null result here makes the next line throw, because the trunk is dereferenced
            // outside any try block.
            this._pgrCoreLogicTrunk = (ICoreLogicTrunk)trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString());
            this._consumer = this._pgrCoreLogicTrunk.GetInterfaceX(
                DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;
            this._cameraTriggerSelection.SelectionChanged += this.TriggerSelectionChanged;

            // If the trigger cannot be found or read, the error goes to the consumer and
            // construction continues with the spinner's default limits and _isFx false.
            try
            {
                this._isFx = this.Trigger.IsFX;
                this.Trigger.GetTriggerInDelayRange(out double minDelay, out double maxDelay, out string unit);
                // The unit returned alongside the range is not used.
                this.spinTriggerInDelay.Minimum = (decimal)minDelay;
                this.spinTriggerInDelay.Maximum = (decimal)maxDelay;
            }
            catch (Exception e)
            {
                this._consumer.CoreErrorHandler(e);
            }

            // Attached after the limits are set, so only later value changes reach
            // spinTriggerInDelay_ValueChanged.
            this.spinTriggerInDelay.ValueChanged += this.spinTriggerInDelay_ValueChanged;

            // Both events go to one handler, because it rereads the whole trigger state whichever
            // flag changed.
            this._triggerRouter.TriggerInChange += new Void_Object(this.TriggerChanged);
            this._triggerRouter.TriggerOutChange += new Void_Object(this.TriggerChanged);

            // The router is registered before EventRefresh is requested for it. InitializeDone
            // depends on a TriggerChanged call arriving to signal _triggerEvent.
            this._pgrCoreLogicTrunk.AddCallback(this._triggerRouter);
            this._pgrCoreLogicTrunk.EventRefresh(this._triggerRouter);
        }

        /// <summary>
        /// Maps the selected item's text to a TriggerIn/TriggerOut pair and a help bookmark. For
        /// example, "Strobe Out" sets TriggerIn false, TriggerOut true and the bookmark
        /// SourceCameraStrobeOut.
        /// </summary>
        private void TriggerSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this._bTriggerFiredFromServer)
            {
                return;
            }

            if (this._pgrCoreLogicTrunk == null)
            {
                return;
            }

            try
            {
                // A null selection casts to null and takes the default case, which clears both
                // flags. A non-string item makes the cast throw, and the error is reported.
                switch ((string)this._cameraTriggerSelection.SelectedItem)
                {
                    case "Trigger In":
                        this.Trigger.TriggerIn = true;
                        this.Trigger.TriggerOut = false;
                        this.SetValue(Controls.AttachedProperties.WhatsThisBookmark, "SourceCameraTrigger");
                        break;

                    case "Strobe Out":
                        this.Trigger.TriggerIn = false;
                        this.Trigger.TriggerOut = true;
                        this.SetValue(Controls.AttachedProperties.WhatsThisBookmark, "SourceCameraStrobeOut");
                        break;

                    default:
                        this.Trigger.TriggerIn = false;
                        this.Trigger.TriggerOut = false;
                        this.SetValue(Controls.AttachedProperties.WhatsThisBookmark, "SourceCameraTrigger");
                        break;
                }
            }
            catch (Exception trueException)
            {
                this._consumer.CoreErrorHandler(trueException);
            }
        }

        /// <summary>
        /// Reads all six values before touching the UI, so a failed read is reported and no update
        /// is dispatched; _triggerEvent is then not set by this call.
        /// </summary>
        private void TriggerChanged(object sender)
        {
            // Only IPGRTrigger senders are accepted; anything else throws ArgumentException.
            if (!(sender is IPGRTrigger trigger))
            {
                throw new ArgumentException("ITrigger Expected!");
            }

            bool triggerIn;
            bool triggerOut;
            double triggerDelay;
            TriggerPolarity polarity;
            bool preTrigger;
            bool photodiodeAccessory;
            try
            {
                triggerIn = trigger.TriggerIn;
                triggerOut = trigger.TriggerOut;
                triggerDelay = trigger.TriggerInDelay;
                polarity = trigger.TriggerInPolarity;
                preTrigger = trigger.PreTrigger;
                photodiodeAccessory = trigger.PhotodiodeAccessory;
            }
            catch (Exception e)
            {
                this._consumer.CoreErrorHandler(e);
                return;
            }

            // BeginInvoke queues the update asynchronously at Render priority, and the lambda
            // captures the values already read.
            this._cameraTriggerSelection.Dispatcher.BeginInvoke(
                DispatcherPriority.Render,
                new ThreadStart(() =>
                    {
                        this._bTriggerFiredFromServer = true;

                        // If the trigger reports both In and Out as true, trigger-in wins. Indices
                        // 0, 1 and 2 mean neither, trigger in and strobe out, matching the item
                        // order the selection handler's text cases rely on.
                        if (triggerIn)
                        {
                            this._cameraTriggerSelection.SelectedIndex = 1;

                            // FX cameras show the FX panel in place of the delay spinner.
                            if (this._isFx)
                            {
                                this._delayStack.Visibility = Visibility.Collapsed;
                                this._fxStack.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                this._delayStack.Visibility = Visibility.Visible;
                                this._fxStack.Visibility = Visibility.Collapsed;
                            }

                            this._polarityStack.Visibility = Visibility.Visible;
                        }
                        else if (triggerOut)
                        {
                            this._cameraTriggerSelection.SelectedIndex = 2;

                            this._delayStack.Visibility = Visibility.Collapsed;
                            this._polarityStack.Visibility = Visibility.Collapsed;
                            this._fxStack.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            this._cameraTriggerSelection.SelectedIndex = 0;

                            this._delayStack.Visibility = Visibility.Collapsed;
                            this._polarityStack.Visibility = Visibility.Collapsed;
                            this._fxStack.Visibility = Visibility.Collapsed;
                        }

                        // Delay, polarity, pre-trigger and photodiode are written whatever mode is
                        // shown, so hidden panels still hold current values.
                        this.spinTriggerInDelay.Value = (decimal)triggerDelay;
                        // Positive maps to index 0 and any other polarity to 1;
                        // PolaritySelectionChanged maps 0 back to Positive and anything else to
                        // Negative.
                        this._polaritySelection.SelectedIndex = polarity == TriggerPolarity.Positive ? 0 : 1;
                        this._preTrigger.IsChecked = preTrigger;
                        this._photodiodeAccessory.IsChecked = photodiodeAccessory;

                        // Cleared before signalling, so later user edits are written back again.
                        this._bTriggerFiredFromServer = false;
                        this._triggerEvent.Set();
                    }));
        }

        /// <summary>
        /// Writes the polarity choice to the trigger, unless the change came from TriggerChanged.
        /// </summary>
        private void PolaritySelectionChanged(object sender, RoutedEventArgs args)
        {
            if (this._bTriggerFiredFromServer)
            {
                return;
            }

            if (this._pgrCoreLogicTrunk == null)
            {
                return;
            }

            try
            {
                this.Trigger.TriggerInPolarity = this._polaritySelection.SelectedIndex == 0
                                                     ? TriggerPolarity.Positive
                                                     : TriggerPolarity.Negative;
            }
            catch (Exception trueException)
            {
                this._consumer.CoreErrorHandler(trueException);
            }
        }

        /// <summary>
        /// Writes the checkbox state to the trigger's PreTrigger, unless TriggerChanged set it.
        /// </summary>
        private void _preTrigger_Checked(object sender, RoutedEventArgs e)
        {
            if (this._bTriggerFiredFromServer)
            {
                return;
            }

            if (this._pgrCoreLogicTrunk == null)
            {
                return;
            }

            try
            {
                this.Trigger.PreTrigger = this._preTrigger.IsChecked.Value;
            }
            catch (Exception trueException)
            {
                this._consumer.CoreErrorHandler(trueException);
            }
        }

        /// <summary>
        /// Writes the checkbox state to the trigger's PhotodiodeAccessory, unless TriggerChanged
        /// set it.
        /// </summary>
        private void _photodiodeAccessory_Checked(object sender, RoutedEventArgs e)
        {
            if (this._bTriggerFiredFromServer)
            {
                return;
            }

            if (this._pgrCoreLogicTrunk == null)
            {
                return;
            }

            try
            {
                this.Trigger.PhotodiodeAccessory = this._photodiodeAccessory.IsChecked.Value;
            }
            catch (Exception trueException)
            {
                this._consumer.CoreErrorHandler(trueException);
            }
        }

        /// <summary>
        /// Converts the spinner's decimal value to double for TriggerInDelay; the spinner's limits
        /// come from the range read in the constructor.
        /// </summary>
        private void spinTriggerInDelay_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            if (this._bTriggerFiredFromServer)
            {
                return;
            }

            if (this._pgrCoreLogicTrunk == null)
            {
                return;
            }

            try
            {
                this.Trigger.TriggerInDelay = (double)this.spinTriggerInDelay.Value;
            }
            catch (Exception trueException)
            {
                this._consumer.CoreErrorHandler(trueException);
            }
        }

        /// <summary>
        /// Gets string used for visibility persistency.
        /// </summary>
        public string VisibilityPersistenceString
        {
            get
            {
                return PGRPrivileges.TRIGGER_RIBBONBAR_PRIVILEGE.ToString();
            }
        }

        /// <summary>
        /// Gets called once when starting up the system after all initialization is done for all
        /// visual components.
        /// </summary>
        public void InitializeDone()
        {
            // Returns when the first dispatched update has signalled, or after 10000 ms. The
            // result is ignored, so a timeout does not stop startup.
            this._triggerEvent.WaitOne(10000);
        }

        /// <summary>
        /// Looks the trigger up lazily. A failed lookup throws InvalidOperationException and leaves
        /// the cache null, so the next access tries again.
        /// </summary>
        private IPGRTrigger Trigger
        {
            get
            {
                if (this._trigger != null)
                {
                    return this._trigger;
                }

                this._trigger =
                    this._pgrCoreLogicTrunk.GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString()) as IPGRTrigger;
                if (this._trigger == null)
                {
                     throw new InvalidOperationException("Need to find the trigger in the trunk");
                }

                return this._trigger;
            }
        }
    }
}
