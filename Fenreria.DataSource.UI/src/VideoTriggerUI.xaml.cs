/*
 * A ribbon bar that shows the video trigger level and lets the user change it. The constructor
 * gets the consumer, video trigger and start/stop interfaces from the trunk. It attaches routers
 * for trigger changes and source status, then builds one radio-style drop-down button per
 * supported level, and finally asks the trunk to refresh the trigger router. Clicks write the
 * chosen level to the trigger. Reported trigger changes update the header and check marks on the
 * dispatcher thread. InitializeDone waits up to ten seconds for the first such update to be
 * applied.
 */
using DevComponents.WpfRibbon;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.Shared.UI;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Fenreria.DataSource.UI
{
    /// <summary>
    /// Interaction logic for VideoTriggerUI.xaml
    /// </summary>
    public partial class VideoTriggerUI : RibbonBar, IVisibilityPersistence, IInitialized
    {
        #region PRIVATE FIELDS   

        private readonly ICoreLogicTrunk _dataSourceCoreLogicTrunk;
        private readonly VideoTriggerRouter _videoTriggerRouter = new VideoTriggerRouter("CaptureUI"); 
        private readonly IConsumer _consumer;
        /// <summary>
        /// True only while the dispatcher applies a reported level, so
        /// Control_VideoTriggerLevelChanged returns without writing a level during that update.
        /// </summary>
        private bool _bTriggerFiredFromServer;
        /// <summary>
        /// Manual-reset, so once the first reported level is applied it stays signalled and later
        /// InitializeDone calls return at once.
        /// </summary>
        private readonly ManualResetEvent _triggerEvent = new ManualResetEvent(false);
        #endregion
        
        public VideoTriggerUI(ICoreLogicTrunk trunk)
        {
            InitializeComponent();
            _dataSourceCoreLogicTrunk = trunk;
            _consumer = _dataSourceCoreLogicTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;
            
            var pTrigger = (ISupportServerChange)_dataSourceCoreLogicTrunk.GetInterfaceX(DataSourceInterfaces.VIDEO_TRIGGER.ToString());

            if (pTrigger == null)
            {
                _consumer.CoreErrorHandler(new InvalidOperationException("VideoTriggerUI was unable to get the VideoTrigger"));
            }

            // The handler is attached before the router is registered, so it is in place by the
            // time the trigger can invoke the router.
            _videoTriggerRouter.VideoTriggerChange += _triggerRouter_TriggerChanged;

            if (!pTrigger.AddCallback(_videoTriggerRouter))
            {
                _consumer.CoreErrorHandler(new InvalidOperationException("VideoTriggerUI was unable to register for VideoTriggerChange events"));
            }
	        
            var sourceChangeRouter = new SourceStartStopChangeRouter();
            sourceChangeRouter.SourceStatusChange += UpdateStatus;

            var e =  _dataSourceCoreLogicTrunk.GetInterfaceX(DataSourceInterfaces.START_STOP_SOURCE.ToString()) as ISourceStartStop;

            // Failing to register for start/stop events throws, while trigger registration
            // failures are passed to the consumer's error handler.
            if (!e.AddCallback(sourceChangeRouter))
            {
                throw new InvalidOperationException("VideoTriggerUI is unable to register for Source Start/Stop events");
            }

            // Requests a refresh for the new router so the enabled state can follow the current
            // status without waiting for a change.
            e.EventRefresh(sourceChangeRouter);
            
            // Buttons are built before the trunk refresh so a reported level has items to mark as
            // checked.
            InitializeVideoTrigger();
            _dataSourceCoreLogicTrunk.EventRefresh(_videoTriggerRouter);
        }

        private void InitializeVideoTrigger()
        {
            if (null != _dataSourceCoreLogicTrunk)
            {
                // Starts empty so a failed level query adds no buttons instead of leaving the loop
                // without a list.
                IList<string> categories = new List<string>();
                try
                {
                    var trigger = _dataSourceCoreLogicTrunk.GetInterfaceX(DataSourceInterfaces.VIDEO_TRIGGER.ToString()) as IVideoTrigger;
                    categories = trigger.GetSupportedVideoTriggerLevels();
                }
                catch (Exception ex)
                {
                    _consumer.CoreErrorHandler(ex);
                }
                foreach (var category in categories)
                {
                    var video = new ButtonDropDown
                    {
                        Header = category,
                        Role = eButtonRole.RadioButton
                    };
                    cameraVideoTrigger.Items.Add(video);

                    video.Click += Control_VideoTriggerLevelChanged;
                }
            }
        }

        public void UpdateStatus(object sender)
        {
            // Status callbacks may arrive off the UI thread, so IsEnabled is set through the
            // dispatcher at Render priority.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(() =>
            {
                var status = (sender as ISourceStartStop).Status;
                {
                    // Only Paused disables the bar; every other status enables it.
                    IsEnabled = status != DataSourceStatus.Paused;
                }
            }));
        }


        void Control_VideoTriggerLevelChanged(object sender, RoutedEventArgs args)
        {
            if (_bTriggerFiredFromServer)
            {
                return;
            }
            
            if (null == _dataSourceCoreLogicTrunk)
            {
                return;
            }          
            
            try
            {
                var pTrigger = _dataSourceCoreLogicTrunk.GetInterfaceX(DataSourceInterfaces.VIDEO_TRIGGER.ToString()) as IVideoTrigger;
                // The clicked button's header text is the level name written to the trigger.
                pTrigger.VideoTriggerLevel = (sender as ButtonDropDown).Header.ToString();
            }
            catch (Exception exp)
            {
                _consumer.CoreErrorHandler(exp);
            }
        }

        void _triggerRouter_TriggerChanged(object sender)
        {
            if (!(sender is IVideoTrigger pTrigger))
            {
                throw new ArgumentException("IVideoTrigger Expected");
            }
            var videoTriggerLevel = "";
            try
            {
                // The level is read on the calling thread before dispatching; if reading fails,
                // the error is reported and the UI is left unchanged.
                videoTriggerLevel = pTrigger.VideoTriggerLevel;
            }
            catch (Exception exp)
            {
                _consumer.CoreErrorHandler(exp);
                return;
            }

            cameraVideoTrigger.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(() =>
            {
                _bTriggerFiredFromServer = true;
                cameraVideoTrigger.Header = videoTriggerLevel;
                foreach (ButtonDropDown video in cameraVideoTrigger.Items)
                {
                    // Marks the buttons whose header matches the reported level and clears all
                    // others.
                    video.IsChecked = video.Header.ToString() == videoTriggerLevel;
                }
                _bTriggerFiredFromServer = false;
                _triggerEvent.Set();
            }));
        }

        #region IVisibilityPersistence Members

        /// <summary>
        /// Persistence key is the name of the video trigger privilege value.
        /// </summary>
        public string VisibilityPersistenceString { get { return DataSourcePrivileges.VIDEOTRIGGER_PRIVILEGES.ToString(); } }

        #endregion

        public void InitializeDone()
        {
            // The WaitOne result is ignored, so initialization continues after 10000 ms even if no
            // level was ever applied.
            _triggerEvent.WaitOne(10000);
        }
    }
}
