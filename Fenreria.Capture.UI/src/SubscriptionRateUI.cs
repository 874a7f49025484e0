/*
 * Provides a ribbon bar for choosing how frames are sampled from a data source (all frames, one
 * every X, X frames over period T, or burst), which priority mode the frame computer manager uses,
 * and how many frames to process. It also reflects changes made elsewhere back into those
 * controls. The constructor builds the drop-down menus, registers router callbacks for rate,
 * priority, frame count and start/stop status, and asks the sources to replay their current state
 * through EventRefresh. Each callback is queued onto the control's dispatcher and, once applied,
 * sets one of four ManualResetEvents that InitializeDone waits on. User edits go through
 * SetTheRate to ISubscriptionRate.SetRate, and the _serverSetRate flag suppresses that path while
 * values from the source are being written into the controls.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Resources;
using System.Windows.Controls.Primitives;
using DevComponents.WpfRibbon;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.DataSource;
using Fenreria.Shared;
using Fenreria.Capture.UI.Properties;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces.Events;
using Fenreria.Controls;
using Fenreria.Shared.UI;


namespace Fenreria.Capture.UI
{
    public partial class SubscriptionRateUI : RibbonBar, IVisibilityPersistence, IInitialized
    {
        #region Private Data members

        /// <summary>
        /// Trunk used both to look up data-source interfaces by enum name and to register the
        /// callback routers.
        /// </summary>
        private ICoreLogicTrunk _coreObs;
        /// <summary>
        /// Third argument to SetRate; the burst branch of Control_SubcriptionTypeChanged is the
        /// only user path that sets it true.
        /// </summary>
        private bool _burst;
        /// <summary>
        /// Current sampling mode; SetVisibilties throws for any value outside its four handled
        /// cases, so it must be set before that call.
        /// </summary>
        private SUBSCRIPTION_TYPE _subscriptionType;
        /// <summary>
        /// While true, SetTheRate returns at once, so Frames or Time values set from code are not
        /// sent back to the source as a new rate.
        /// </summary>
        private bool _serverSetRate;
        private string _uniqueKey;

        /// <summary>
        /// Each of these four events is set by the first callback of its kind and waited on by
        /// InitializeDone.
        /// </summary>
        private ManualResetEvent _numToProcessInited;
        private ManualResetEvent _rateInited;
        private ManualResetEvent _priorityInited;
        private ManualResetEvent _enablesInited;
        #endregion

        #region Constructors
        public SubscriptionRateUI(ICoreLogicTrunk trunk)
        {
            Guid g = Guid.NewGuid();
            _uniqueKey = g.ToString();
            _numToProcessInited = new ManualResetEvent(false);
            _rateInited = new ManualResetEvent(false);
            _priorityInited = new ManualResetEvent(false);
            _enablesInited = new ManualResetEvent(false);
            // The culture is set before InitializeComponent and before the menus are built so that
            // every resource string read afterwards, including the headers later compared against,
            // resolves in the same culture.
            Properties.Resources.Culture = Fenreria.Shared.SPGlobalization.GetGlobalization().GetCulture;
            InitializeComponent();
            _coreObs = trunk;
            // The menus are built after _coreObs is assigned but before any callback is
            // registered, so the refreshed state arriving later finds the menu items already
            // present to check.
            InitializeTypeBox();
            InitializePriorityBox();
            InitializeSpinControls();
            //DataSource events
            var sr = new SubscriptionRateRouter();
            sr.SubscriptionRateChange += RateChange;
            var capRouter = new CaptureRouter();
            capRouter.PriorityChange += PriorityChange;
            capRouter.NumToProcessChange += captureRouter_NumToProcessChange;

            //DataSourceManager Events
            var startStopChange = new Fenreria.Shared.SourceStartStopChangeRouter();
            startStopChange.SourceStatusChange += UpdateStatus;
            // Registration failure is treated as fatal; EventRefresh then replays the current
            // status so UpdateStatus runs once and _enablesInited can be set.
            var ssc = _coreObs.GetInterfaceX(Enum.GetName(typeof(DataSourceInterfaces), DataSourceInterfaces.START_STOP_SOURCE)) as ISourceStartStop;
            if (!ssc.AddCallback(startStopChange))
            {
                throw new InvalidOperationException("SubscriptionRateUI unable to register for source start/stop events");
            }
            ssc.EventRefresh(startStopChange);

            // add the callback to the event for SubscriptionRate
            if (!_coreObs.AddCallback(sr))
            {
                throw new Exception("Nobody in the DataSource CoreLogicTrunk is handling the SubscriptionRate change events");
            }
            ISupportServerChange ssc2 =
                (_coreObs.GetInterfaceX(Enum.GetName(typeof(Fenreria.Interfaces.DataSource.DataSourceInterfaces), DataSourceInterfaces.SUBSCRIPTION_RATE))
                as ISupportServerChange);
            // The rate replay happens only when the interface supports server changes; otherwise
            // _rateInited waits for a later rate change, and InitializeDone may wait out its full
            // timeout.
            if (ssc2 != null)
            {
                ssc2.EventRefresh(sr);
            }

            if (!_coreObs.AddCallback(capRouter))
            {
                throw new Exception("Nobody in the DataSource CoreLogicTrunk is handling the Priority change events");
            }
            ISupportServerChange ssc3 =
                (_coreObs.GetInterfaceX(Enum.GetName(typeof(Fenreria.Interfaces.DataSource.DataSourceInterfaces), DataSourceInterfaces.CAPTURE))
                as ISupportServerChange);
            // Replays capture state through capRouter, which drives both PriorityChange and the
            // frames-to-process handler.
            if (ssc3 != null)
            {
                ssc3.EventRefresh(capRouter);
            }


            // The rate and stop controls stay disabled until the first status callback reaches
            // EnableEm.
            Time.IsEnabled = false;
            Frames.IsEnabled = false;
            FrameLabel.IsEnabled = false;
            TimeLabel.IsEnabled = false;
            StopNum.IsEnabled = false;

            StopTxt.IsEnabled = false;
        }

        /// <summary>
        /// Frames-to-process notification; the new value is read from the interface inside the
        /// queued lambda, so it reflects the state at the time the dispatcher runs it.
        /// </summary>
        private void captureRouter_NumToProcessChange(object sender)
        {
            var intf = sender as ICapture;
            if (intf == null)
                throw new InvalidOperationException("Expecting an ICapture here");
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send,
                                   (ThreadStart)(() =>
                                                     {
                                                         StopNum.Value = intf.NumFramesToProcess;
                                                         _numToProcessInited.Set();
                                                     }));

        }

        #endregion

        #region Box Initialization
        /// <summary>
        /// Results priority is shown as checked at first, until SetPriorityValue applies the
        /// source's real setting. Both items share one click handler, which tells them apart by
        /// header text.
        /// </summary>
        private void InitializePriorityBox()
        {
            ButtonDropDown bb2;

            bb2 = new ButtonDropDown
            {
                Role = eButtonRole.Menu,
                Header = Properties.Resources.resultsPriorityHeader,
                IsCheckable = true
            };
            PriorityType.Items.Add(bb2);
            UpdatePriorityTypeHeader(bb2.Header.ToString());
            bb2.Click += Control_PriorityTypeChanged;

            bb2 = new ButtonDropDown
            {
                Role = eButtonRole.Menu,
                Header = Properties.Resources.framePriorityHeader,
                IsCheckable = true
            };
            PriorityType.Items.Add(bb2);

            bb2.Click += Control_PriorityTypeChanged;
        }

        /// <summary>
        /// Ranges are set inside the _serverSetRate bracket so any value change raised while they
        /// are applied does not reach SetTheRate.
        /// </summary>
        private void InitializeSpinControls()
        {
            _serverSetRate = true;
            StopNum.Minimum = 0;
            StopNum.Maximum = 9999;

            Frames.Minimum = 1;
            Frames.Maximum = 9999;
            _serverSetRate = false;
        }

        /// <summary>
        /// Builds the four mode items. Control_SubcriptionTypeChanged and SetValues identify the
        /// modes by comparing headers with these same resource strings, so the four strings must
        /// differ.
        /// </summary>
        private void InitializeTypeBox()
        {
            ButtonDropDown bb2;

            bb2 = new ButtonDropDown
                      {
                          Role = eButtonRole.Menu,
                          Header = Properties.Resources.captureAllFrames,
                          IsCheckable = true
                      };
            SubscriptionType.Items.Add(bb2);
            UpdateSubcriptionTypeHeader(bb2.Header.ToString());
            bb2.Click += Control_SubcriptionTypeChanged;

            bb2 = new ButtonDropDown
                      {
                          Role = eButtonRole.Menu,
                          Header = Properties.Resources.capture1FrameEveryXFrames,
                          IsCheckable = true
                      };
            SubscriptionType.Items.Add(bb2);

            bb2.Click += Control_SubcriptionTypeChanged;

            bb2 = new ButtonDropDown
                      {
                          Role = eButtonRole.Menu,
                          Header = Properties.Resources.captureXFramesoverPeriodT,
                          IsCheckable = true
                      };
            SubscriptionType.Items.Add(bb2);
            bb2.Click += Control_SubcriptionTypeChanged;

            bb2 = new ButtonDropDown
                      {
                          Role = eButtonRole.Menu,
                          Header = Properties.Resources.burstCaptureXFrameseachPeriodT,
                          IsCheckable = true
                      };
            SubscriptionType.Items.Add(bb2);
            bb2.Click += Control_SubcriptionTypeChanged;
        }

        /// <summary>
        /// Checks the single item whose header equals frameName and unchecks every other item; a
        /// name with no match leaves all items unchecked.
        /// </summary>
        private void UpdatePriorityTypeHeader(string frameName)
        {
            PriorityType.Header = frameName;

            foreach (ButtonDropDown bb in PriorityType.Items)
            {
                bb.IsChecked = bb.Header.ToString() == frameName;
            }
        }

        private void UpdateSubcriptionTypeHeader(string frameName)
        {
            // _burst is taken from the type at call time, so SetValues sets _subscriptionType
            // first; Control_SubcriptionTypeChanged calls this before choosing the new type and
            // then sets _burst itself.
            _burst = (_subscriptionType == SUBSCRIPTION_TYPE.BURST);
            SubscriptionType.Header = frameName;

            foreach (ButtonDropDown bb in SubscriptionType.Items)
            {
                bb.IsChecked = bb.Header.ToString() == frameName;
            }
        }
        #endregion //Box Initialization

        /// <summary>
        /// Frame priority is turned on only when the clicked header equals the frame priority
        /// string; any other item turns it off. Menu checks and the image change only when the
        /// priority callback reaches SetPriorityValue.
        /// </summary>
        private void Control_PriorityTypeChanged(object sender, RoutedEventArgs args)
        {
            var frameComputerManager = _coreObs.GetInterfaceX(Enum.GetName(typeof(DataSourceInterfaces), DataSourceInterfaces.FRAME_COMPUTER_MANAGER)) as IManageFrameComputers;
            if (frameComputerManager != null)
            {
                frameComputerManager.FramePriority = ((sender as ButtonDropDown).Header.ToString() == Properties.Resources.framePriorityHeader);
            }
        }
        /// <summary>
        /// Subscription type selection changed.
        /// </summary>
        /// <param name="sender">Who sent it</param>
        /// <param name="args">What they sent us </param>
        private void Control_SubcriptionTypeChanged(object sender, RoutedEventArgs args)
        {
            string txt = (sender as ButtonDropDown).Header.ToString();
            UpdateSubcriptionTypeHeader(txt);
            // Clears the value computed from the previous type inside UpdateSubcriptionTypeHeader.
            _burst = false;

            // All frames and one-every-X need no period, so their minimum time is zero and the
            // time is reset. Custom and burst require at least one second and keep the current
            // frame count.
            if (txt == Properties.Resources.captureAllFrames)
            {
                Time.MinTime = new TimeSpan(0, 0, 0);
                SetTime(0);
                Frames.Value = 0;
                _subscriptionType = SUBSCRIPTION_TYPE.ALL;
            }

            if (txt == Properties.Resources.capture1FrameEveryXFrames)
            {
                Time.MinTime = new TimeSpan(0, 0, 0);
                SetTime(0);
                Frames.Value = 2;
                _subscriptionType = SUBSCRIPTION_TYPE.DISCRETE;
            }

            if (txt == Properties.Resources.captureXFramesoverPeriodT)
            {
                _subscriptionType = SUBSCRIPTION_TYPE.CUSTOM;
                Time.MinTime = new TimeSpan(0, 0, 1);
            }

            if (txt == Properties.Resources.burstCaptureXFrameseachPeriodT)
            {
                _subscriptionType = SUBSCRIPTION_TYPE.BURST;
                Time.MinTime = new TimeSpan(0, 0, 1);
                _burst = true;
            }
            // The rate is sent with whatever Frames and Time now hold; choosing one-every-X, for
            // example, sends (2, 0, false), which SetValues maps back to the discrete mode.
            SetTheRate();
            SetVisibilties();
        }

        private void SetTheRate()
        {
            // No rate is sent without a trunk or while values from the source are being applied.
            if (_coreObs == null || _serverSetRate) return;
            var obs = _coreObs.GetInterfaceX(Enum.GetName(typeof(DataSourceInterfaces), DataSourceInterfaces.SUBSCRIPTION_RATE))
                    as ISubscriptionRate;
            if (obs != null)
            {
                // Any exception from SetRate is caught and discarded, so the controls keep showing
                // the requested values.
                try
                {
                    obs.SetRate((uint)Frames.Value, GetSeconds(), _burst);
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Converts the time picker into total seconds; for example, 1 day, 2 h, 3 min and 4 s
        /// gives 4 + 180 + 7200 + 86400 = 93784.
        /// </summary>
        private uint GetSeconds()
        {
            int seconds = Time.SelectedSecond;
            seconds = seconds + (Time.SelectedMinute * 60);
            seconds = seconds + (Time.SelectedHour * 3600);
            seconds = seconds + (Time.SelectedDay * 86400);

            return (uint)seconds;
        }

        /// <summary>
        /// Any change to the frame count resends the whole rate, including the current period and
        /// burst flag.
        /// </summary>
        private void Rate_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> args)
        {

            SetTheRate();
        }

        private void Rate_TimeChanged(object sender, TimeSelectedChangedRoutedEventArgs e)
        {
            SetTheRate();
        }

        /// <summary>
        /// Message received whenever subscription rate changes.
        /// </summary>
        /// <param name="sender">the ISupportSubscriptionRate interface in the data source trunk</param>
        void RateChange(object sender)
        {
            // Queues SetValues at Send priority, passing the sender as the interface argument.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new SetRateValues(SetValues), sender as ISubscriptionRate);
        }
        private delegate void SetRateValues(ISubscriptionRate SR);

        /// <summary>
        /// Maps a reported rate back to a mode: burst wins; otherwise zero seconds means discrete,
        /// or all frames when Frames is 1 or less; otherwise custom. For example, (5, 0) gives
        /// discrete, (1, 0) gives all frames, and (10, 60) gives custom with one minute shown.
        /// </summary>
        private void SetValues(ISubscriptionRate SR)
        {
            _serverSetRate = true;
            if (SR.Burst)
            {
                _subscriptionType = SUBSCRIPTION_TYPE.BURST;
                UpdateSubcriptionTypeHeader(Properties.Resources.burstCaptureXFrameseachPeriodT);
                XFramesTip.Text = Properties.Resources.captureThisAmount;
                TTimeTip.Text = Properties.Resources.burstTime;
            }
            else
                if (SR.Seconds == 0)
                {
                    _subscriptionType = SUBSCRIPTION_TYPE.DISCRETE;
                    UpdateSubcriptionTypeHeader(Properties.Resources.capture1FrameEveryXFrames);
                    XFramesTip.Text = Properties.Resources.descreteTime;
                    // The all-frames header replaces the discrete header just set, while the
                    // discrete tip text stays in place.
                    if (SR.Frames <= 1)
                    {
                        _subscriptionType = SUBSCRIPTION_TYPE.ALL;
                        UpdateSubcriptionTypeHeader(Properties.Resources.captureAllFrames);
                    }
                }
                else
                {
                    _subscriptionType = SUBSCRIPTION_TYPE.CUSTOM;
                    UpdateSubcriptionTypeHeader(Properties.Resources.captureXFramesoverPeriodT);
                    XFramesTip.Text = Properties.Resources.captureThisAmount;
                    TTimeTip.Text = Properties.Resources.customTime;
                }

            // Writing the values happens while _serverSetRate is still true, so any change events
            // they raise do not call SetRate.
            Frames.Value = SR.Frames;
            SetTime((int)SR.Seconds);
            SetVisibilties();
            _serverSetRate = false;
            // Signalled only after the controls hold the source's values, which InitializeDone
            // relies on.
            _rateInited.Set();
        }

        private void PriorityChange(object sender)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new SetPriority(SetPriorityValue), sender as IManageFrameComputers);
        }

        private delegate void SetPriority(IManageFrameComputers capture);

        /// <summary>
        /// Header and icon follow the reported flag; the resources named "FramePriority" and
        /// "ResultsPriority" must be Image elements for their Source to be read.
        /// </summary>
        private void SetPriorityValue(IManageFrameComputers capture)
        {
            if (capture.FramePriority)
            {
                UpdatePriorityTypeHeader(Properties.Resources.framePriorityHeader);
                PriorityImage.Source = (FindResource("FramePriority") as Image).Source;
            }
            else
            {
                UpdatePriorityTypeHeader(Properties.Resources.resultsPriorityHeader);
                PriorityImage.Source = (FindResource("ResultsPriority") as Image).Source;
            }
            _priorityInited.Set();
        }

        /// <summary>
        /// This is the inverse of GetSeconds: 93784 splits into 1 day, 2 h, 3 min and 4 s. Day,
        /// hour and minute are zeroed first because each branch assigns its unit only when that
        /// unit is reached.
        /// </summary>
        private void SetTime(int seconds)
        {
            Time.SelectedDay = 0;
            Time.SelectedHour = 0;
            Time.SelectedMinute = 0;

            if (seconds >= 86400)
            {
                int days = seconds / 86400;
                seconds = seconds - (days * 86400);
                Time.SelectedDay = days;
            }

            if (seconds >= 3600)
            {
                int hours = seconds / 3600;
                seconds = seconds - (hours * 3600);
                Time.SelectedHour = hours;
            }

            if (seconds >= 60)
            {
                int minutes = seconds / 60;
                seconds = seconds - (minutes * 60);
                Time.SelectedMinute = minutes;
            }

            Time.SelectedSecond = seconds;
        }

        /// <summary>
        /// All frames hides both inputs, discrete shows only the frame count, and custom and burst
        /// show both frames and time.
        /// </summary>
        private void SetVisibilties()
        {
            switch (_subscriptionType)
            {
                case SUBSCRIPTION_TYPE.ALL:
                    Time.Visibility = Visibility.Collapsed;
                    Frames.Visibility = Visibility.Collapsed;
                    FrameLabel.Visibility = Visibility.Collapsed;
                    TimeLabel.Visibility = Visibility.Collapsed;
                    break;
                case SUBSCRIPTION_TYPE.BURST:
                    Time.Visibility = Visibility.Visible;
                    Frames.Visibility = Visibility.Visible;
                    FrameLabel.Visibility = Visibility.Visible;
                    TimeLabel.Visibility = Visibility.Visible;
                    break;
                case SUBSCRIPTION_TYPE.CUSTOM:
                    Time.Visibility = Visibility.Visible;
                    Frames.Visibility = Visibility.Visible;
                    FrameLabel.Visibility = Visibility.Visible;
                    TimeLabel.Visibility = Visibility.Visible;
                    break;
                case SUBSCRIPTION_TYPE.DISCRETE:
                    Time.Visibility = Visibility.Collapsed;
                    Frames.Visibility = Visibility.Visible;
                    FrameLabel.Visibility = Visibility.Visible;
                    TimeLabel.Visibility = Visibility.Collapsed;
                    break;
                default:
                    throw new Exception("invalid subscription type");
            }
        }
        /// <summary>
        /// Controls are enabled for any source status except Paused.
        /// </summary>
        public void UpdateStatus(object sender)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new UpdateEnableItems(EnableEm), (sender as ISourceStartStop).Status != DataSourceStatus.Paused);
        }

        private delegate void UpdateEnableItems(bool Enable);

        /// <summary>
        /// Toggles the same controls that the constructor disables, then marks the enable state as
        /// initialised.
        /// </summary>
        private void EnableEm(bool Enable)
        {
            Time.IsEnabled = Enable;
            Frames.IsEnabled = Enable;
            FrameLabel.IsEnabled = Enable;
            TimeLabel.IsEnabled = Enable;
            StopNum.IsEnabled = Enable;

            StopTxt.IsEnabled = Enable;
            _enablesInited.Set();
        }

        /// <summary>
        /// Key under which the bar's visibility is persisted, taken from the source-rate privilege
        /// name.
        /// </summary>
        public string VisibilityPersistenceString
        {
            get { return Enum.GetName(typeof(CapturePrivileges), CapturePrivileges.SOURCERATE_PRIVILEGE); }
        }

        /// <summary>
        /// Sends the stop count directly to the capture interface; when the lookup returns null,
        /// nothing is sent.
        /// </summary>
        private void StopNumChanged(object sender, RoutedEventArgs e)
        {
            ICapture capture = (ICapture)_coreObs.GetInterfaceX(Enum.GetName(typeof(DataSourceInterfaces), DataSourceInterfaces.CAPTURE));
            if (capture != null)
                capture.NumFramesToProcess = (int)StopNum.Value;
        }

        /// <summary>
        /// Waits for the four events one after another, up to 10 seconds each, so the worst case is
        /// about 40 seconds. Timeouts are ignored, so the method returns even if some state never
        /// arrived. Every event is set from work queued on the dispatcher, so calling this on that
        /// same thread blocks the work until each wait times out.
        /// </summary>
        public void InitializeDone()
        {
            _numToProcessInited.WaitOne(10000);
            _rateInited.WaitOne(10000);
            _priorityInited.WaitOne(10000);
            _enablesInited.WaitOne(10000);
        }
    }
}
