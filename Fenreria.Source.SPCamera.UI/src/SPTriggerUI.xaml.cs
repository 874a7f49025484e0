/*
 * Provides a ribbon bar where the user picks the camera trigger source, input polarity and
 * trigger-in or strobe-out delay, and keeps those controls in step with a server-side trigger
 * object. The constructor resolves the trunk and error consumer, hooks the control events and
 * registers three routers as trunk callbacks, which route server notifications to TriggerChanged,
 * TriggerOnChange and MessageChange. Those handlers read server values on the calling thread, then
 * marshal control updates to the dispatcher, raising a FiredByServer flag around each write so the
 * matching change handler does not send the value back. User edits are pushed to the server from
 * background threads, with failures passed to the consumer's CoreErrorHandler. InitializeDone
 * waits on the first trigger and visibility updates, and UnwireCallbacks detaches the routers and
 * closes any open message dialog.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using DevComponents.WpfRibbon;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.SP;
using Fenreria.Source.SPCamera.UI.Properties;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Controls;
using Fenreria.Interfaces.RawDataSource.Config;

namespace Fenreria.Source.SPCamera.UI
{
    public partial class SPTriggerUI : RibbonBar, IVisibilityPersistence, IInitialized, IUnwireCallbacks
    {
        /// <summary>
        /// Each router is registered with the trunk in the constructor and removed in
        /// UnwireCallbacks, so every router added must also be removed there.
        /// </summary>
        private readonly SPTriggerRouter _triggerRouter = new SPTriggerRouter("SPTriggerUI");
        private readonly SPAccessRouter _accessRouter = new SPAccessRouter("SPTriggerUI");
        private readonly Shared.ServerMessageRouter _messageRouter = new Shared.ServerMessageRouter("SPTriggerUI");
        private readonly ICoreLogicTrunk _spTrunk;
        private readonly IConsumer _consumer;
        /// <summary>
        /// Set while a trigger-mode write thread is running; selections made during that time are
        /// dropped rather than queued.
        /// </summary>
        private bool _trigThreadRunning;
        /// <summary>
        /// Set after the first server trigger update has been applied to the controls, and never
        /// reset, so later waits in InitializeDone return at once.
        /// </summary>
        private readonly ManualResetEvent _triggerEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _triggerOnEvent = new ManualResetEvent(false);
        /// <summary>
        /// At most one message dialog is tracked; a new message closes and unwires the previous one
        /// first.
        /// </summary>
        private SPMessageDialog _messageDlg;

        /// <summary>
        /// These flags are true only while a server update is writing to a control on the UI
        /// thread; the matching change handler returns early so the value is not written back to
        /// the server.
        /// </summary>
        private bool _triggerTypeFiredByServer;
        private bool _triggerInDelayFiredByServer;
        private bool _strobeOutDelayFiredByServer;
        private bool _polarityFiredByServer;
        private bool _visibilityFiredByServer;
        public SPTriggerUI(ISupportGetInterfaceX trunk)
        {
            InitializeComponent();
            // A direct cast, so a trunk of the wrong type throws InvalidCastException here, while
            // the consumer lookup below yields null instead.
            _spTrunk = (ICoreLogicTrunk)trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString());
            _consumer = _spTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;
            IsVisibleChanged += SPTriggerUI_IsVisibleChanged;
            _spinTriggerInDelay.ValueChanged += spinTriggerInDelay_ValueChanged;
            _spinStrobeOutDelay.ValueChanged += spinStrobeOutDelay_ValueChanged;
            _cameraTriggerSelection.SelectionChanged += _cameraTriggerSelection_SelectionChanged;
            _polaritySelection.SelectionChanged += _polaritySelection_SelectionChanged;

            _triggerRouter.TriggerChange += TriggerChanged;
            _spTrunk.AddCallback(_triggerRouter);
            // EventRefresh is called only after AddCallback, so that any notification it triggers
            // reaches the router that is already registered.
            _spTrunk.EventRefresh(_triggerRouter);

            _accessRouter.TriggerOnChange += TriggerOnChange;
            _spTrunk.AddCallback(_accessRouter);
            _spTrunk.EventRefresh(_accessRouter);

            _messageRouter.MessageChange += MessageChange;
            // No EventRefresh for messages, so only messages raised after construction are shown.
            _spTrunk.AddCallback(_messageRouter);
        }

        private void SPTriggerUI_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Visibility applied from a server notification is not echoed back as a TriggerOn
            // write.
            if (_visibilityFiredByServer) return;
            if (null == _spTrunk) return;
            // Read on the UI thread before the thread starts, because WPF dependency properties
            // cannot be read from another thread.
            var visible = Visibility == System.Windows.Visibility.Visible;
            new Thread(() =>
            {
                try
                {
                    ISPAccess sa = (ISPAccess)_spTrunk.GetInterfaceX(SPCameraInterfaces.SP_ACCESS.ToString());
                    // Remoting and socket failures during this write are ignored; any other
                    // exception goes to the consumer's error handler.
                    sa.TriggerOn = visible;
                }
                catch (System.Runtime.Remoting.RemotingException)
                {
                    //no-op
                }
                catch (System.Net.Sockets.SocketException)
                {
                    //no-op
                }
                catch (Exception ex)
                {
                    _consumer.CoreErrorHandler(ex);
                }

            }) { Name = "SPTriggerUI_IsVisibleChanged() " + DateTime.Now.ToString("o") }.Start();
        }

        /// <summary>
        /// Reads TriggerOn on the callback thread, then shows the bar if it is on and collapses it
        /// if it is off.
        /// </summary>
        private void TriggerOnChange(object sender)
        {
            ISPAccess src = sender as ISPAccess;
            if (null == src)
                throw new ArgumentException("ISPAccess Expected!");
            bool triggerOn;
            try
            {
                triggerOn = src.TriggerOn;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
                return;
            }
            // BeginInvoke queues the update without blocking the callback thread.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render,
            new ThreadStart(() =>
            {
                _visibilityFiredByServer = true;
                Visibility = triggerOn ? Visibility.Visible : Visibility.Collapsed;
                _visibilityFiredByServer = false;
                // Releases the TriggerOn wait in InitializeDone.
                _triggerOnEvent.Set();
            }));
        }

        /// <summary>
        /// Shows, replaces or closes the message dialog according to server messages.
        /// </summary>
        private void MessageChange(object sender)
        {
            IServerMessage src = sender as IServerMessage;
            if (null == src)
                throw new ArgumentException("IServerMessage Expected!");
            bool showMessage;
            String captionString;
            String messageString;
            int msToAutoClose;
            try
            {
                // Only messages sent by an ITrigger are handled; any other sender is ignored.
                if (!(src.MessageSender is ITrigger))
                    return;
                showMessage = src.ShowMessage;
                messageString = src.Message;
                captionString = src.Caption;
                msToAutoClose = src.MsToAutoClose;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
                return;
            }
            if (showMessage)
            {
                // Invoke is synchronous, so the callback thread waits until the dialog has been
                // shown.
                _cameraTriggerSelection.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                new ThreadStart(() =>
                {
                    try
                    {
                        // Errors while closing the old dialog are swallowed, so a fresh dialog is
                        // still created.
                        if (null != _messageDlg)
                        {
                            _messageDlg.Close();
                            _messageDlg.UnwireCallbacks();
                            _messageDlg = null;
                        }
                    }
                    catch
                    {
                    }
                    // A positive msToAutoClose, such as 3000, selects the constructor that takes
                    // the timeout; zero or a negative value selects the one without it.
                    _messageDlg = msToAutoClose > 0 ? new SPMessageDialog(_spTrunk, msToAutoClose) : new SPMessageDialog(_spTrunk);
                    _messageDlg.Title = captionString;
                    _messageDlg.Message.Text = messageString;
                    _messageDlg.Owner = Application.Current.MainWindow;
                    _messageDlg.Show();
                }));
            }
            else
            {
                // When showMessage is false, any open dialog is closed and unwired; with no dialog
                // open, nothing happens.
                _cameraTriggerSelection.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                new ThreadStart(() =>
                {
                    try
                    {
                        if (null == _messageDlg)
                            return;
                        _messageDlg.Close();
                        _messageDlg.UnwireCallbacks();
                        _messageDlg = null;
                    }
                    catch
                    {
                    }
                }));
            }
        }
        /// <summary>
        /// Writes the polarity on the UI thread: index 0 sets RISING and any other index sets
        /// FALLING.
        /// </summary>
        void _polaritySelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_polarityFiredByServer)
                return;

            if (null == _spTrunk)
                return;
            try
            {
                // The Trigger lookup may throw InvalidOperationException, which is passed on to
                // the error handler here.
                Trigger.TriggerInPolarity = _polaritySelection.SelectedIndex == 0 ? TriggerPolarity.RISING : TriggerPolarity.FALLING;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
            }
        }

        /// <summary>
        /// Turns the selected combo item into a trigger mode and a WhatsThis bookmark, then writes
        /// both from a background thread.
        /// </summary>
        void _cameraTriggerSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_triggerTypeFiredByServer)
                return;

            if (null == _spTrunk)
                return;

            if (_trigThreadRunning)
                return;
            // The item name is read on the UI thread before the thread starts; a null selection
            // falls through to FREERUN below.
            string trigName = (_cameraTriggerSelection.SelectedItem as ComboBoxItem)?.Name;
            _trigThreadRunning = true;
            new Thread(() =>
            {
                try
                {
                    if (null != trigName)
                    {
                        // Cases match the combo item names. An unrecognised name falls back to
                        // FREERUN with the default trigger bookmark.
                        switch (trigName)
                        {
                            case "_noneItem":
                                Trigger.TriggerMode = SPTriggerMode.FREERUN;
                                // SetValue must run on the dispatcher; Send priority with Invoke
                                // sets the bookmark before the thread continues.
                                Application.Current.Dispatcher.Invoke(
                                    System.Windows.Threading.DispatcherPriority.Send,
                                    new ThreadStart(() => SetValue(AttachedProperties.WhatsThisBookmark, "SourceCameraTrigger")));
                                break;
                            case "_triggerInItem":
                                Trigger.TriggerMode = SPTriggerMode.HARDWARE;
                                Application.Current.Dispatcher.Invoke(
                                    System.Windows.Threading.DispatcherPriority.Send,
                                    new ThreadStart(
                                        () => SetValue(AttachedProperties.WhatsThisBookmark, "SourceCameraTrigger")));
                                break;
                            case "_photodiodeInItem":
                                Trigger.TriggerMode = SPTriggerMode.PHOTODIODE;
                                Application.Current.Dispatcher.Invoke(
                                    System.Windows.Threading.DispatcherPriority.Send,
                                    new ThreadStart(
                                        () => SetValue(AttachedProperties.WhatsThisBookmark,
                                            "SourceCameraPhotodiode")));
                                break;
                            case "_OBPTItem":
                                Trigger.TriggerMode = SPTriggerMode.OBPT;
                                Application.Current.Dispatcher.Invoke(
                                    System.Windows.Threading.DispatcherPriority.Send,
                                    new ThreadStart(
                                        () => SetValue(AttachedProperties.WhatsThisBookmark,
                                            "SourceCameraOnBoardPhotodiode")));
                                break;
                            case "_strobeOutItem":
                                Trigger.TriggerMode = SPTriggerMode.STROBEOUT;
                                Application.Current.Dispatcher.Invoke(
                                    System.Windows.Threading.DispatcherPriority.Send,
                                    new ThreadStart(
                                        () => SetValue(AttachedProperties.WhatsThisBookmark,
                                            "SourceCameraStrobeOut")));
                                break;
                            default:
                                Trigger.TriggerMode = SPTriggerMode.FREERUN;
                                Application.Current.Dispatcher.Invoke(
                                    System.Windows.Threading.DispatcherPriority.Send,
                                    new ThreadStart(
                                        () => SetValue(AttachedProperties.WhatsThisBookmark, "SourceCameraTrigger")));
                                break;
                        }
                    }
                    else
                    {
                        Trigger.TriggerMode = SPTriggerMode.FREERUN;
                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send,
                            new ThreadStart(
                                () => SetValue(AttachedProperties.WhatsThisBookmark, "SourceCameraTrigger")));
                    }
                    // The flag is cleared on both the success and the error path, so a failed
                    // write does not block later selections.
                    _trigThreadRunning = false;
                }
                catch (Exception ex)
                {
                    _trigThreadRunning = false;
                    _consumer.CoreErrorHandler(ex);
                }
            }) { Name = "SP Trigger Thread" }.Start();
        }

        /// <summary>
        /// Applies server trigger state to the controls: selection index, which delay spinner is
        /// shown, polarity visibility and values.
        /// </summary>
        private void TriggerChanged(object sender)
        {
            ISPTrigger src = sender as ISPTrigger;
            if (null == src)
                throw new ArgumentException("ISPTrigger Expected!");
            bool triggerIn;
            bool triggerOut;
            double triggerInDelay;
            double strobeOutDelay;
            SPTriggerMode mode;
            TriggerPolarity polarity;
            // All properties are read here, off the UI thread, so that a failing read returns
            // before any control is changed.
            try
            {
                triggerIn = src.TriggerIn;
                triggerOut = src.TriggerOut;
                triggerInDelay = src.TriggerInDelay;
                strobeOutDelay = src.TriggerOutDelay;
                polarity = src.TriggerInPolarity;
                mode = src.TriggerMode;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
                return;
            }
            _cameraTriggerSelection.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render,
            new ThreadStart(() =>
            {
                _triggerTypeFiredByServer = true;
                // triggerIn takes precedence over triggerOut. Mode PHOTODIODE maps to index 2,
                // OBPT to 3 and any other mode to 1; triggerOut alone maps to 4 and neither to 0.
                // These indexes must match the order of the combo items named in the selection
                // handler.
                if (triggerIn)
                {
                    _delayStack.Visibility = Visibility.Visible;
                    _spinStrobeOutDelay.Visibility = Visibility.Collapsed;
                    _spinTriggerInDelay.Visibility = Visibility.Visible;
                    switch (mode)
                    {
                        case SPTriggerMode.PHOTODIODE:
                            _cameraTriggerSelection.SelectedIndex = 2;
                            _polarityStack.Visibility = Visibility.Visible;
                            break;
                        case SPTriggerMode.OBPT:
                            _cameraTriggerSelection.SelectedIndex = 3;
                            _polarityStack.Visibility = Visibility.Collapsed;
                            break;
                        default:
                            _cameraTriggerSelection.SelectedIndex = 1;
                            _polarityStack.Visibility = Visibility.Visible;
                            break;
                    }
                }
                else if (triggerOut)
                {
                    _cameraTriggerSelection.SelectedIndex = 4;
                    _polarityStack.Visibility = Visibility.Collapsed;
                    _delayStack.Visibility = Visibility.Visible;
                    _spinTriggerInDelay.Visibility = Visibility.Collapsed;
                    _spinStrobeOutDelay.Visibility = Visibility.Visible;
                }
                else
                {
                    _cameraTriggerSelection.SelectedIndex = 0;
                    _delayStack.Visibility = Visibility.Collapsed;
                    _polarityStack.Visibility = Visibility.Collapsed;
                }
                // Cleared only after SelectedIndex is set, because that assignment raises
                // SelectionChanged synchronously while the flag is still up.
                _triggerTypeFiredByServer = false;
                _triggerInDelayFiredByServer = true;
                // The server value is divided by 1000 for the spinner, so 2500 shows as 2.5; the
                // spinner handlers multiply by 1000 on the way back.
                _spinTriggerInDelay.Value = (decimal)triggerInDelay / 1000;
                _triggerInDelayFiredByServer = false;
                _strobeOutDelayFiredByServer = true;
                _spinStrobeOutDelay.Value = (decimal)strobeOutDelay / 1000;
                _strobeOutDelayFiredByServer = false;
                _polarityFiredByServer = true;
                _polaritySelection.SelectedIndex = polarity == TriggerPolarity.RISING ? 0 : 1;
                _polarityFiredByServer = false;
                // Releases the trigger wait in InitializeDone; set on every update, but only the
                // first one matters.
                _triggerEvent.Set();
            }));
        }

        private void spinTriggerInDelay_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            if (_triggerInDelayFiredByServer)
                return;

            if (null == _spTrunk)
                return;
            try
            {
                // The spinner value is read on the UI thread and converted before the thread
                // starts; for example, 1.5 becomes 1500.
                double newValue = (double)_spinTriggerInDelay.Value * 1000;
                new Thread(() => { try { Trigger.TriggerInDelay = newValue; } catch (Exception ex) { _consumer.CoreErrorHandler(ex); } }).Start();
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
            }
        }

        /// <summary>
        /// Mirrors the trigger-in handler for the strobe-out delay, writing TriggerOutDelay
        /// instead.
        /// </summary>
        private void spinStrobeOutDelay_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            if (_strobeOutDelayFiredByServer)
                return;

            if (null == _spTrunk)
                return;
            try
            {
                double newValue = (double)_spinStrobeOutDelay.Value * 1000;
                new Thread(() => { try { Trigger.TriggerOutDelay = newValue; } catch (Exception ex) { _consumer.CoreErrorHandler(ex); } }).Start();
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
            }
        }

        /// <summary>
        /// Fixed key under which this bar's visibility is persisted.
        /// </summary>
        public String VisibilityPersistenceString
        {
            get { return SPVisibility.TRIGGER.ToString(); }
        }

        /// <summary>
        /// Waits for each event in turn, up to 10000 ms each (20 s at most), and returns whether or
        /// not the events were set.
        /// </summary>
        public void InitializeDone()
        {
            _triggerEvent.WaitOne(10000);
            _triggerOnEvent.WaitOne(10000);
        }

        /// <summary>
        /// The trunk calls are null-conditional, and every exception is swallowed, so unwiring
        /// never throws.
        /// </summary>
        public void UnwireCallbacks()
        {
            try
            {
                _spTrunk?.RemoveCallback(_triggerRouter);
                _spTrunk?.RemoveCallback(_accessRouter);
                _spTrunk?.RemoveCallback(_messageRouter);
                if (null != _messageDlg)
                {
                    _messageDlg.Close();
                    _messageDlg.UnwireCallbacks();
                }
                _messageDlg = null;
            }
            catch
            {
            }
        }
        /// <summary>
        /// Cached trigger, filled on first successful lookup by the Trigger property.
        /// </summary>
        private ISPTrigger _trigger;

        /// <summary>
        /// Looks the trigger up in the trunk on first use and caches it; a failed lookup throws
        /// InvalidOperationException and is retried on the next access.
        /// </summary>
        private ISPTrigger Trigger
        {
            get
            {
                if (null != _trigger)
                    return _trigger;
                _trigger = _spTrunk.GetInterfaceX(RawDataSourceInterfaces.FREERUN_TRIGGER.ToString()) as ISPTrigger;
                if (null == _trigger)
                    throw new System.InvalidOperationException("Unable to find the trigger");
                return _trigger;
            }
        }
    }
}
