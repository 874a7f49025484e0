using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Fenreria.Controls;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.PGRCamera;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Source.PGR2.UI.Properties;
using DataSourceInterfaces = Fenreria.Interfaces.DataSource.DataSourceInterfaces;

// ReSharper disable once CheckNamespace
namespace Fenreria.Source.PGR2.UI
{
    /// <summary>
    /// Interaction logic for PGRTriggerUI.xaml
    /// </summary>
    public partial class PGRTriggerUI : IVisibilityPersistence, IInitialized
    {
        private readonly ICoreLogicTrunk _pgrCoreLogicTrunk;
        private readonly TriggerRouter _triggerRouter = new TriggerRouter(nameof(PGRTriggerUI));
        private readonly IConsumer _consumer;
        private readonly bool _supportsTriggerOut;
        private readonly ManualResetEvent _triggerEvent = new ManualResetEvent(false);

        /// <summary>
        /// This is a boolean variable that is set to true when the external trigger comes in so the requests to the camera
        /// can be ignored
        /// </summary>
        private bool _bTriggerFiredFromServer;

        /// <summary>
        /// Local copy of the PGR's trigger.
        /// </summary>
        private IPGRTrigger _trigger;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="trunk">The interface to the core-logic trunk.</param>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        public PGRTriggerUI(ISupportGetInterfaceX trunk)
        {
            InitializeComponent();

            // Get our trunk.
            _pgrCoreLogicTrunk = (ICoreLogicTrunk)(trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString()));

            _consumer = _pgrCoreLogicTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;

            // Attached in code rather than in XAML, so selection events raised while the component
            // initializes are not handled.
            _cameraTriggerSelection.SelectionChanged += TriggerSelectionChanged;

            // Determine whether or not the sensor has trigger out.
            try
            {
                // If this throws, _supportsTriggerOut stays false, so the strobe-out item is
                // removed as well.
                _supportsTriggerOut = Trigger.SupportsTriggerOut;
                UpdateTriggerInDelayRange(Trigger);
            }
            catch (Exception e)
            {
                // Errors go to the consumer's handler, and construction continues with the default
                // delay range.
                _consumer.CoreErrorHandler(e);
            }

            // Subscribed only after the range is set, so clamping during setup does not write a
            // delay to the camera.
            spinTriggerInDelay.ValueChanged += spinTriggerInDelay_ValueChanged;

            _triggerRouter.TriggerInChange += TriggerChanged;
            _triggerRouter.TriggerOutChange += TriggerChanged;

            // The router is registered before the refresh is requested, so the first state arrives
            // through TriggerChanged like any later update.
            _pgrCoreLogicTrunk.AddCallback(_triggerRouter);

            _pgrCoreLogicTrunk.EventRefresh(_triggerRouter);

            if (_supportsTriggerOut == false)
            {
                // Deferred to the dispatcher so the removal runs after construction finishes.
                _cameraTriggerSelection.Dispatcher.BeginInvoke(DispatcherPriority.Render,                    
                  new ThreadStart(delegate
                  {
                      // Index 2 must stay the strobe-out item. TriggerChanged also selects it by
                      // that index.
                      _cameraTriggerSelection.Items.RemoveAt(2); // third item in the combo is trigger-out
                  }));                        
            }

        }

        private void UpdateTriggerInDelayRange(IPGRTrigger trigger)
        {
            // The third value from the range query is not used.
            trigger.GetTriggerInDelayRange(out var min, out var max, out var _);
            // The range is passed through as the device reports it, with no rounding.
            spinTriggerInDelay.Minimum = (decimal) min;
            spinTriggerInDelay.Maximum = (decimal)max;
        }

        /// <summary>
        /// TriggerSelectionChanged - called when the Trigger is selected.
        /// </summary>
        /// <param name="sender">Passed in by .NET</param>
        /// <param name="e"> Passed in by .NET</param>
        private void TriggerSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored while a device refresh is being applied, so the selection is not echoed
            // back.
            if (_bTriggerFiredFromServer)
            {
                return;
            }

            //No trunk can't do anything.
            if (_pgrCoreLogicTrunk == null)
            {
                return;
            }

            try
            {
                // The interface is fetched again here rather than through the cached Trigger
                // property.
                var trig = _pgrCoreLogicTrunk.GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString()) as IPGRTrigger;
                if (trig == null)
                {
                    throw new InvalidOperationException("Need to get the trigger here");
                }

                // The match is on the displayed text. A case runs only when the resource resolves
                // to exactly this string. Any other text takes the default branch and turns both
                // trigger directions off.
                switch ((_cameraTriggerSelection.SelectedItem as ComboBoxItem)?.Content as string)
                {
                    case "Trigger In":
                        trig.TriggerIn = true;
                        trig.TriggerOut = false;
                        SetValue(AttachedProperties.WhatsThisBookmark, "SourceCameraTrigger");
                        break;
                    case "Strobe Out":
                        trig.TriggerIn = false;
                        trig.TriggerOut = true;
                        SetValue(AttachedProperties.WhatsThisBookmark, "SourceCameraStrobeOut");
                        break;
                    default:
                        trig.TriggerIn = false;
                        trig.TriggerOut = false;
                        SetValue(AttachedProperties.WhatsThisBookmark, "SourceCameraTrigger");
                        break;
                }
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
            }

        }

        /// <summary>
        /// This method gets called when the trigger server sends a trigger update.
        /// </summary>
        /// <param name="sender"> ITree sends up in the void*</param>
        private void TriggerChanged(object sender)
        {
            // Any sender other than a trigger is treated as a wiring error.
            if (!(sender is IPGRTrigger trig))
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
                triggerIn = trig.TriggerIn;
                triggerOut = trig.TriggerOut;
                triggerDelay = trig.TriggerInDelay;
                polarity = trig.TriggerInPolarity;
                preTrigger = trig.PreTrigger;
                photodiodeAccessory = trig.PhotodiodeAccessory;
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }

            // The device callback may arrive off the UI thread, so every value is read here first
            // and only plain copies cross to the dispatcher. If any read fails, nothing is updated
            // and the event below is not set.
            _cameraTriggerSelection.Dispatcher.BeginInvoke(DispatcherPriority.Render,
                  new ThreadStart(delegate
                  {
                      // Setting SelectedIndex, Value, IsChecked and the polarity selection below
                      // raises the user-change handlers at once. This flag makes those handlers
                      // return, so a refresh from the device is not written back to it. It must
                      // stay set until the last control is assigned.
                      _bTriggerFiredFromServer = true;
                      if (triggerIn)
                      {
                          _cameraTriggerSelection.SelectedIndex = 1;
                          _delayStack.Visibility = Visibility.Visible;
                          // The pre-trigger and accessory options are collapsed in every mode this
                          // method sets.
                          _fxStack.Visibility = Visibility.Collapsed;
                          _polarityStack.Visibility = Visibility.Visible;
                      }
                      else if (triggerOut)
                      {
                          _cameraTriggerSelection.SelectedIndex = 2;
                          _delayStack.Visibility = Visibility.Collapsed;
                          _polarityStack.Visibility = Visibility.Collapsed;
                          _fxStack.Visibility = Visibility.Collapsed;
                      }
                      else
                      {
                          _cameraTriggerSelection.SelectedIndex = 0;
                          _delayStack.Visibility = Visibility.Collapsed;
                          _polarityStack.Visibility = Visibility.Collapsed;
                          _fxStack.Visibility = Visibility.Collapsed;
                      }

                      // The range is updated before the value, so the new delay is not clamped to
                      // a range from an earlier state.
                      try
                      {
                          UpdateTriggerInDelayRange(trig);
                      }
                      catch (Exception ex)
                      {
                          _consumer.CoreErrorHandler(ex);
                      }

                      spinTriggerInDelay.Value = (decimal)triggerDelay;

                      // Index 0 is rising and 1 is falling, which matches the item order in the
                      // XAML and the handler that writes polarity back.
                      _polaritySelection.SelectedIndex = polarity == TriggerPolarity.Positive ? 0 : 1;

                      // set pretrigger checkmark
                      _preTrigger.IsChecked = preTrigger;

                      // set PhotodiodeAccessory checkmark
                      _photodiodeAccessory.IsChecked = photodiodeAccessory;

                      // Cleared before the next device refresh, so later user edits reach the
                      // camera again.
                      _bTriggerFiredFromServer = false;

                      // Releases InitializeDone, which waits for the first refresh to be applied.
                      _triggerEvent.Set();
                  }));
        }

        /// <summary>
        /// PolaritySelectionChanged - This is a callout for when the polarity of the trigger changes.
        /// </summary>
        /// <param name="sender">Passed in by .NET</param>
        /// <param name="args">Passed in by .NET</param>
        private void PolaritySelectionChanged(object sender, RoutedEventArgs args)
        {
            // Ignored during a device refresh, so the polarity is not echoed back.
            if (_bTriggerFiredFromServer)
            {
                return;
            }

            //No trunk can't do anything.
            if (_pgrCoreLogicTrunk == null)
            {
                return;
            }

            try
            {
                // Index 0 maps to rising and any other index to falling.
                Trigger.TriggerInPolarity = _polaritySelection.SelectedIndex == 0
                  ? TriggerPolarity.Positive : TriggerPolarity.Negative;
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
            }
        }


        /// <summary>
        /// Pre-Trigger - This is a callout for when Pre-trigger has changed.
        /// </summary>
        /// <param name="sender">Passed in by .NET</param>
        /// <param name="e">Passed in by .NET</param>
        private void _preTrigger_Checked(object sender, RoutedEventArgs e)
        {
            if (_bTriggerFiredFromServer)
            {
                return;
            }

            //No trunk can't do anything.
            if (_pgrCoreLogicTrunk == null)
            {
                return;
            }

            try
            {
                // A null state is possible only for a three-state box. Nothing is written then.
                if (_preTrigger.IsChecked != null)
                {
                    Trigger.PreTrigger = (bool)_preTrigger.IsChecked;
                }
            }
            catch (Exception er)
            {
                _consumer.CoreErrorHandler(er);
            }
        }

        

        /// <summary>
        /// PhotodiodeAccessory - This is a callout for when PhotoDiode has been checked.
        /// </summary>
        /// <param name="sender">Passed in by .NET</param>
        /// <param name="e">Passed in by .NET</param>
        private void _photodiodeAccessory_Checked(object sender, RoutedEventArgs e)
        {
            if (_bTriggerFiredFromServer)
            {
                return;
            }

            //No trunk can't do anything.
            if (_pgrCoreLogicTrunk == null)
            {
                return;
            }

            try
            {
                // A null state is possible only for a three-state box. Nothing is written then.
                if (_photodiodeAccessory.IsChecked != null)
                {
                    Trigger.PhotodiodeAccessory = (bool)_photodiodeAccessory.IsChecked;
                }
            }
            catch (Exception er)
            {
                _consumer.CoreErrorHandler(er);
            }
        }

        /// <summary>
        /// VisibilityPersistenceString - Used to tell the persistence file which buttons need to be persisted.
        /// </summary>
        /// <returns>The persistence specifiers.</returns>
        public string VisibilityPersistenceString
        {
            get{return PGRPrivileges.TRIGGER_RIBBONBAR_PRIVILEGE.ToString(); }
        }

        /// <summary>
        /// InitializeDone - This is called by the display when this component is loaded from the config.
        /// </summary>
        public void InitializeDone()
        {
            // Waits up to 10 seconds for the first refresh, then returns whether or not it
            // arrived.
            _triggerEvent.WaitOne(10000);
        }

        /// <summary>
        /// spinTriggerInDelay_ValueChanged - When this value is changed.
        /// </summary>
        /// <param name="sender">Passed in by .NET</param>
        /// <param name="e">Passed in by .NET</param>
        private void spinTriggerInDelay_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            // Ignored during a device refresh. Otherwise setting the value from the device would
            // write it straight back.
            if (_bTriggerFiredFromServer)
            {
                return;
            }

            //No trunk can't do anything.
            if (_pgrCoreLogicTrunk == null)
            {
                return;
            }

            try
            {
                // The decimal value from the spin box is converted to double for the device.
                Trigger.TriggerInDelay = (double)spinTriggerInDelay.Value;
            }
            catch (Exception er)
            {
                _consumer.CoreErrorHandler(er);
            }
        }

        /// <summary>
        /// Shortcut to the asbtract trigger backing ist camera specific object.
        /// </summary>
        /// <exception cref="InvalidOperationException"></exception>
        private IPGRTrigger Trigger
        {
            get
            {
                if (_trigger != null)
                { 
                    return _trigger;
                }

                // Only a successful lookup is cached. A failed lookup throws and is tried again on
                // the next access.
                _trigger = _pgrCoreLogicTrunk.GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString()) as IPGRTrigger;

                if (_trigger == null)
                {
                    throw new InvalidOperationException("Need get the trigger from the trunk");
                }

                return _trigger;
            }
        }
    }
}
