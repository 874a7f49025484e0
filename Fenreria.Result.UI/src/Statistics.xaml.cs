/*
 * Keeps a ribbon bar's statistics controls (mode menu, frame count box, time box and
 * reset-on-start checkbox) in step with the result engine's master statistic, in both directions.
 * The constructor fetches the master statistic, attaches handlers to a change router and registers
 * that router with it. Core-side handlers read the new value, then set the control on the UI
 * thread through a blocking dispatcher call while _firedFromCore is true, so the control's own
 * change handler does not write the value back. UI-side handlers send each change to the master
 * statistic on a new thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DevComponents.WpfRibbon;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Computations;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Result.UI.Properties;
using Fenreria.Shared;
using Fenreria.Shared.Routers.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using Thread = System.Threading.Thread;
using ThreadStart = System.Threading.ThreadStart;
using Fenreria.Result.UI.Routers;

namespace Fenreria.Result.UI
{
    /// <summary>
    /// The statistics UI
    /// </summary>
    public partial class Statistics : RibbonBar, IVisibilityPersistence
    {
        public string VisibilityPersistenceString
        {
            get { return ComputationPrivileges.STATISTICS_PRIVILEGE.ToString(); }
        }

        string _uniqueKey = Guid.NewGuid().ToString();

        IMasterStatistic _masterStatistic;
        MasterStatisticChangeRouter _masterStatisticChangeRouter;
        
        //used to determine if the UI made the change, or we did because it came from the core
        bool _firedFromCore = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="Statistics"/> class.
        /// </summary>
        /// <param name="resultEngine">The result engine.</param>
        public Statistics(ISupportGetInterfaceX resultEngine)
        {
            InitializeComponent();

            // Set before any resource lookup so the tooltip strings that UpdateVisibility assigns
            // come out in the configured culture.
            Properties.Resources.Culture = SPGlobalization.GetGlobalization().GetCulture;

            _masterStatistic = (IMasterStatistic)resultEngine.GetInterfaceX(ResultEngineInterfaces.MASTER_STATISTIC.ToString());
            // Every handler below dereferences _masterStatistic, so construction fails at once
            // rather than later.
            if (_masterStatistic == null)
            {
                throw new InvalidOperationException("Unable to get masterStatistic");
            }

            _masterStatisticChangeRouter = new MasterStatisticChangeRouter();
            _masterStatisticChangeRouter.ResetOnStartChange += _masterStatisticChangeRouter_ResetOnStartChange;
            _masterStatisticChangeRouter.FrameCountChange += _masterStatisticChangeRouter_FrameCountChange;
            _masterStatisticChangeRouter.TimeChange += _masterStatisticChangeRouter_TimeChange;
            _masterStatisticChangeRouter.ElapsedTimeChange += _masterStatisticChangeRouter_ElapsedTimeChange;
            _masterStatisticChangeRouter.ModeChange += _masterStatisticChangeRouter_ModeChange;

            _masterStatistic.AddCallback(_masterStatisticChangeRouter);
            // Called after registration so any events the refresh raises reach the handlers
            // attached above.
            _masterStatistic.EventRefresh(_masterStatisticChangeRouter);

            UpdateVisibility();
        }

        private void _masterStatisticChangeRouter_ResetOnStartChange(Object sender)
        {
            var resetOnStart = _masterStatistic.ResetOnStart;
            // The value is read before the Invoke, on the notifying thread; Invoke with Send
            // priority blocks that thread until the checkbox is set.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() =>
            {
                // Setting the checkbox raises ResetOnStartChanged during the assignment; the flag
                // makes it return instead of sending the same value back to the core.
                _firedFromCore = true;
                _resetOnStartCheckbox.IsChecked = resetOnStart;
                _firedFromCore = false;
            }));
        }

        private void _masterStatisticChangeRouter_TimeChange(object sender)
        {
            var time = _masterStatistic.Time;
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() =>
            {
                _firedFromCore = true;
                _timeBox.SelectedTime = time;
                _firedFromCore = false;
            }));
        }

        private void _masterStatisticChangeRouter_ElapsedTimeChange(object sender)
        {
            // The time box counts down: with Time 60 s and ElapsedTime 15 s it shows 45 s.
            // TimeChanged is suppressed by the flag, so the remainder is not written back as the
            // new Time.
            var remainingTime = _masterStatistic.Time - _masterStatistic.ElapsedTime;
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() =>
            {
                _firedFromCore = true;
                _timeBox.SelectedTime = remainingTime;
                _firedFromCore = false;
            }));
        }

        private void _masterStatisticChangeRouter_ModeChange(object sender)
        {
            // UpdateStatisticsModeButtons makes its own dispatcher call, so only the visibility
            // update needs one here.
            UpdateStatisticsModeButtons();
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() =>
            {
                UpdateVisibility();
            }));
        }

        /// <summary>
        /// Checks only the item whose Tag equals the current mode, so each Tag in the XAML is the
        /// number of its StatisticMode (Off is Continuous, 4: no frame count or time limits it, the
        /// engine's default). With no match the header keeps its old text.
        /// </summary>
        void UpdateStatisticsModeButtons()
        {
            var mode = _masterStatistic.Mode;
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() =>
            {
                _firedFromCore = true;
                foreach (ButtonDropDown item in _statisticsModeButton.Items)
                {
                    // Tags are read as integers: a tag of "2" maps to mode value 2, a null tag to
                    // 0, and a non-numeric string throws FormatException.
                    StatisticMode thisMode = (StatisticMode)Convert.ToInt32(item.Tag);
                    if (thisMode == mode)
                    {
                        item.IsChecked = true;
                        // The drop-down header takes the matching item's header, so the closed
                        // menu names the current mode.
                        _statisticsModeButton.Header = item.Header;
                    }
                    else
                    {
                        item.IsChecked = false;
                    }
                }
                _firedFromCore = false;
            }));
        }

        private void _masterStatisticChangeRouter_FrameCountChange(object sender)
        {
            var count = _masterStatistic.FrameCount;
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() =>
            {
                _firedFromCore = true;
                _numberOfFramesBox.Value = count;
                _firedFromCore = false;
            }));
        }

        //if this is firing from a change in the core, we dont need to tell it
        public void ModeChanged(object sender, RoutedEventArgs e)
        {
            if (_firedFromCore)
                return;

            // Only ButtonDropDown senders work; any other sender makes the cast yield null and the
            // Tag access throw.
            var mode = (StatisticMode)Convert.ToInt32((sender as ButtonDropDown).Tag);
            // The write runs on a new thread so the UI does not wait for the engine; the buttons
            // and visibility are then refreshed from the master statistic's Mode.
            new Thread(new ThreadStart(() => { _masterStatistic.Mode = mode; })).Start();
            UpdateStatisticsModeButtons();
            UpdateVisibility();
        }

        //display the right value for the selected mode
        void UpdateVisibility()
        {
            // Both inputs are hidden first so each case only shows its own; Continuous and any
            // mode not listed leave both hidden.
            _numberOfFramesBox.Visibility = Visibility.Collapsed;
            _timeBox.Visibility = Visibility.Collapsed;
            switch (_masterStatistic.Mode)
            {
                case StatisticMode.Continuous:
                    break;
                case StatisticMode.Frames:
                    _numberOfFramesBox.Visibility = Visibility.Visible;
                    (_numberOfFramesBox.ToolTip as SuperToolTip).Content = Properties.Resources.FrameCountFixedTooltip;
                    break;
                case StatisticMode.RunningWindow:
                    _numberOfFramesBox.Visibility = Visibility.Visible;
                    (_numberOfFramesBox.ToolTip as SuperToolTip).Content = Properties.Resources.FrameCountMovingWindowTooltip;
                    break;
                case StatisticMode.Time:
                    _timeBox.Visibility = Visibility.Visible;
                    break;
            }
        }

        public void NumberOfFramesChanged(object sender, RoutedEventArgs e)
        {
            // IsInitialized is false while InitializeComponent loads the XAML, so value changes
            // raised during loading are not sent to the core.
            if (_firedFromCore || !IsInitialized)
                return;
            // Read and cast to int on the UI thread before the worker starts, so the worker only
            // touches the master statistic.
            var count = (int)_numberOfFramesBox.Value;
            new Thread(new ThreadStart(() => { _masterStatistic.FrameCount = count; })).Start();
        }

        public void TimeChanged(object sender, RoutedEventArgs e)
        {
            if (_firedFromCore)
                return;
            var span = _timeBox.SelectedTime;
            new Thread(new ThreadStart(() => { _masterStatistic.Time = span; })).Start();
        }

        public void Reset(object sender, RoutedEventArgs e)
        {
            // Reset is a command rather than a mirrored value, so it has no _firedFromCore check.
            new Thread(new ThreadStart(() => { _masterStatistic.Reset(); })).Start();
        }

        public void ResetOnStartChanged(object sender, RoutedEventArgs e)
        {
            if (_firedFromCore)
                return;
            // IsChecked is a nullable bool; it is captured on the UI thread and handed to the
            // worker unchanged.
            var thisState = _resetOnStartCheckbox.IsChecked;
            new Thread(new ThreadStart(() => { _masterStatistic.ResetOnStart = thisState; })).Start();
        }
    }
}
