/*
 * Shows and edits a logger subscription in a ribbon bar: log mode, pass/fail mode, frame count, a
 * days/hours/minutes/seconds time and a run/stop toggle. The constructor fetches the subscription
 * from the trunk, fills the mode drop-downs and registers a router whose events feed the two
 * refresh handlers; the Loaded handler calls both once more to pull the current state. Refreshes
 * are marshalled to the UI thread and raise _firedFromServer, so the NumFrames and TimeSet
 * handlers skip writing the pushed values back. User edits go straight to the subscription's
 * setters.
 */
using Fenreria.Interfaces;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Logger;
using Fenreria.Logger.UI.Properties;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Fenreria.Logger.UI
{
    /// <summary>
    /// Interaction logic for LoggerSubscriptionRibbonBar.xaml
    /// </summary>
    public partial class LoggerSubscriptionRibbonBar : DevComponents.WpfRibbon.RibbonBar, IVisibilityPersistence, IInitialized
    {
        ILoggerSubscription _lSubscription;
        /// <summary>
        /// Signalled by the remainder refresh once it has reached the UI thread.
        /// </summary>
        ManualResetEvent _subscriptionInited = new ManualResetEvent(false);
        /// <summary>
        /// Signalled by the subscription-change refresh after the log-mode buttons are updated.
        /// </summary>
        ManualResetEvent _subscriptionChangeInited = new ManualResetEvent(false);
        /// <summary>
        /// Signalled by the subscription-change refresh during its pass/fail loop; InitializeDone
        /// waits on this one.
        /// </summary>
        ManualResetEvent _loggingSubscriptionInited = new ManualResetEvent(false);
        /// <summary>
        /// True only while a refresh writes controls, so user-edit handlers can tell server-driven
        /// changes apart from user input.
        /// </summary>
        bool _firedFromServer;
        public LoggerSubscriptionRibbonBar(ICoreLogicTrunk trunk)
        {
            CultureInfo ci = SPGlobalization.GetGlobalization().GetCulture;
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
            InitializeComponent();
            // The subscription is looked up by the enum name as a string key; a missing or wrongly
            // typed interface yields null and the constructor throws.
            _lSubscription = trunk.GetInterfaceX(LoggerInterfaces.LOGGER_SUBSCRIPTION.ToString()) as ILoggerSubscription;
            if (_lSubscription == null)
            {

                throw new InvalidOperationException("Logging Controls panel not able to get the loggerSupscription");
            }
            // Runs before the callback is registered, so the drop-downs already hold their buttons
            // when a refresh walks their items.
            InitModes();
            LoggerSubscriptionRouter router = new LoggerSubscriptionRouter();
            router.LogSubscriptionChange += new Void_Object(router_SubscriptionChange);
            router.LogSubscriptionUpdate += new Void_Object(router_SupscriptionUpdate);
            if (!_lSubscription.AddCallback(router))
            {
                throw new InvalidOperationException("LoggerSubscriptionRibbonBar is unable to register for events");
            }
            Loaded += new RoutedEventHandler(LoggerSubscriptionRibbonBar_Loaded);
        }

        /// <summary>
        /// Fills the controls from the subscription's current values; the remainder refresh runs
        /// first, so the change refresh then overwrites the time and frame controls with the
        /// configured values.
        /// </summary>
        void LoggerSubscriptionRibbonBar_Loaded(object sender, RoutedEventArgs e)
        {
            router_SupscriptionUpdate(_lSubscription);
            router_SubscriptionChange(_lSubscription);
        }

        void router_SupscriptionUpdate(object sender)
        {
            ILoggerSubscription ls = sender as ILoggerSubscription;
            if (ls == null)
            {
                throw new InvalidOperationException("Expected and ILoggerSubscription here");
            }
            uint remainingVal = ls.Remainder;
            int days = 0;
            int hours = 0;
            int minutes = 0;
            // Remainder is a count of seconds, split greedily into larger units. Example: 90061
            // gives 1 day (86400), leaving 3661, then 1 hour (3600), leaving 61, then 1 minute and
            // 1 second.
            int seconds = (int)remainingVal;
            if (seconds >= 86400)
            {
                days = seconds / 86400;
                seconds = seconds - (days * 86400);
            }
            if (seconds >= 3600)
            {
                hours = seconds / 3600;
                seconds = seconds - (hours * 3600);
            }
            if (seconds >= 60)
            {
                minutes = seconds / 60;
                seconds = seconds - (minutes * 60);
            }
            // The split is computed on the calling thread; only the control writes run on the UI
            // thread, at Send priority so they are handled ahead of other queued work.
            Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(() =>
            {
                _firedFromServer = true;
                Time.SelectedDay = days;
                Time.SelectedHour = hours;
                Time.SelectedMinute = minutes;
                Time.SelectedSecond = seconds;
                Frames.Value = remainingVal;
                _firedFromServer = false;
                _subscriptionInited.Set();
            }));
        }
        void router_SubscriptionChange(object sender)
        {
            ILoggerSubscription lSub = sender as ILoggerSubscription;
            if (lSub == null)
            {
                throw new InvalidOperationException("Expected and ILoggerSubscription here");
            }

            // NumFrames and Time are read on the calling thread, while StopRun, LogMode and
            // PassFailMode are read later inside the UI-thread lambda.
            decimal frames = lSub.NumFrames;

            int days = 0;
            int hours = 0;
            int minutes = 0;
            int seconds = (int)lSub.Time;
            if (seconds >= 86400)
            {
                days = seconds / 86400;
                seconds = seconds - (days * 86400);
            }
            if (seconds >= 3600)
            {
                hours = seconds / 3600;
                seconds = seconds - (hours * 3600);
            }
            if (seconds >= 60)
            {
                minutes = seconds / 60;
                seconds = seconds - (minutes * 60);
            }
            Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(() =>
            {
                _firedFromServer = true;
                Time.SelectedDay = days;
                Time.SelectedHour = hours;
                Time.SelectedMinute = minutes;
                Time.SelectedSecond = seconds;
                Frames.Value = frames;
                // The checkbox shows the opposite of StopRun: checked means the run is allowed to
                // continue.
                letDSRun.IsChecked = !lSub.StopRun;
                if (letDSRun.IsChecked == true)
                {
                    letDSRunTip.Header = Properties.Resources.dsRunHeader;
                    letDSRunTip.Content = Properties.Resources.dsStopContent;
                }
                else
                {
                    letDSRunTip.Header = Properties.Resources.dsStopHeader;
                    letDSRunTip.Content = Properties.Resources.dsRunContent;
                }
                _firedFromServer = false;
                // Each button's Tag holds the mode set in InitModes; the matching button gives the
                // header and decides which controls are shown. CONTINUOUS hides the run toggle,
                // NUM_FRAMES shows the frame count and TIMED shows the time picker.
                foreach (DevComponents.WpfRibbon.ButtonDropDown b in LogModeSelection.Items)
                {
                    var tag = (LogSubscriptionModes)b.Tag;
                    var ch = (tag == lSub.LogMode);
                    b.IsChecked = ch;
                    if (ch)
                    {
                        LogModeSelection.Header = b.Header;
                        if (tag == LogSubscriptionModes.CONTINUOUS)
                        {
                            letDSRun.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            letDSRun.Visibility = Visibility.Visible;
                        }
                        if (tag == LogSubscriptionModes.NUM_FRAMES)
                        {
                            FrameCountStack.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            FrameCountStack.Visibility = Visibility.Collapsed;
                        }

                        if (tag == LogSubscriptionModes.TIMED)
                        {
                            TimeStack.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            TimeStack.Visibility = Visibility.Collapsed;

                        }
                    }
                }
                _subscriptionChangeInited.Set();

                foreach (DevComponents.WpfRibbon.ButtonDropDown b in PassFailModeSelection.Items)
                {
                    var tag = (LogPassFailModes)b.Tag;
                    var ch = (tag == lSub.PassFailMode);
                    b.IsChecked = ch;
                    if (ch)
                    {
                        PassFailModeSelection.Header = b.Header;
                    }
                    // Sits inside the loop, so the event is signalled only if the pass/fail
                    // drop-down has at least one button.
                    _loggingSubscriptionInited.Set();
                }
            }));
        }

        /// <summary>
        /// Builds one checkable split-drop-down button per mode key, using the dictionary value as
        /// its label and the enum as its Tag. The first button is checked by default until a
        /// refresh brings the real state. Each dictionary must be non-empty, because Items[0] is
        /// read.
        /// </summary>
        void InitModes()
        {
            Dictionary<LogSubscriptionModes, string> supscriptionModes = _lSubscription.SupscriptionModes;
            foreach (LogSubscriptionModes mode in supscriptionModes.Keys)
            {
                DevComponents.WpfRibbon.ButtonDropDown b = new DevComponents.WpfRibbon.ButtonDropDown
                {
                    Role = DevComponents.WpfRibbon.eButtonRole.SplitDropDown,
                    Tag = mode,
                    Header = supscriptionModes[mode],
                    IsCheckable = true
                };
                LogModeSelection.Items.Add(b);
                b.Click += modeSelection_Click;
            }
            LogModeSelection.Header = (LogModeSelection.Items[0] as DevComponents.WpfRibbon.ButtonDropDown).Header;
            (LogModeSelection.Items[0] as DevComponents.WpfRibbon.ButtonDropDown).IsChecked = true;
            Dictionary<LogPassFailModes, string> passFailModes = _lSubscription.PassFailModes;
            foreach (LogPassFailModes mode in passFailModes.Keys)
            {
                DevComponents.WpfRibbon.ButtonDropDown b = new DevComponents.WpfRibbon.ButtonDropDown
                {
                    Role = DevComponents.WpfRibbon.eButtonRole.SplitDropDown,
                    Tag = mode,
                    Header = passFailModes[mode],
                    IsCheckable = true
                };
                PassFailModeSelection.Items.Add(b);
                b.Click += pfModeSelection_Click;
            }
            PassFailModeSelection.Header = (PassFailModeSelection.Items[0] as DevComponents.WpfRibbon.ButtonDropDown).Header;
            (PassFailModeSelection.Items[0] as DevComponents.WpfRibbon.ButtonDropDown).IsChecked = true;
        }

        void pfModeSelection_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's Tag holds the enum value it was created with.
            _lSubscription.PassFailMode = (LogPassFailModes)(sender as DevComponents.WpfRibbon.ButtonDropDown).Tag;
        }

        void modeSelection_Click(object sender, RoutedEventArgs e)
        {
            _lSubscription.LogMode = (LogSubscriptionModes)(sender as DevComponents.WpfRibbon.ButtonDropDown).Tag;
        }

        public string VisibilityPersistenceString
        {
            // The privilege name doubles as the key under which this bar's visibility is stored.
            get { return LoggerPrivileges.LOGGER_SUBSCRIPTION_RIBBONBAR_PRIVILEGE.ToString(); }
        }

        private void NumFrames(object sender, RoutedEventArgs e)
        {
            // Values written by a refresh are not sent back to the subscription.
            if (_firedFromServer)
            {
                return;
            }
            // Keeps the count at least 1; the flag is raised around this write so that any
            // re-entry of this handler returns early. Example: 0 becomes 1 before it is sent.
            if (Frames.Value < 1)
            {
                _firedFromServer = true;
                Frames.Value = 1;
                _firedFromServer = false;
            }
            // Caps the value so the cast to uint stays in range.
            Frames.Value = Math.Min(Frames.Value, uint.MaxValue);
            _lSubscription.NumFrames = (uint)Frames.Value;
        }

        private void TimeSet(object sender, Fenreria.Controls.TimeSelectedChangedRoutedEventArgs e)
        {
            if (_firedFromServer)
            {
                return;
            }
            // Recombines the picker into seconds. Example: 1 day, 1 hour, 1 minute, 1 second gives
            // 86400 + 3600 + 60 + 1 = 90061.
            int newTime = Time.SelectedSecond;
            newTime += Time.SelectedMinute * 60;
            newTime += Time.SelectedHour * 3600;
            newTime += Time.SelectedDay * 3600 * 24;
            _lSubscription.Time = (uint)newTime;
        }

        private void letDSRun_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the current server value rather than reading the checkbox state.
            _lSubscription.StopRun = !_lSubscription.StopRun;
        }

        public void InitializeDone()
        {
            // Blocks for at most 10 seconds; the result of WaitOne is ignored, so it returns after
            // the timeout even if no refresh has arrived.
            _loggingSubscriptionInited.WaitOne(10000);
        }

    }
}
