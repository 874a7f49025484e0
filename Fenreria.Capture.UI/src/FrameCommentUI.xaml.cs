/*
 * Provides a ribbon for commenting frames in the frame buffer: a text box, a set button, and
 * actions to comment all frames and to comment new frames. The controls are enabled only while the
 * data source is paused and the buffer is not write-protected. Start/stop status events update the
 * paused flag, attach or detach a frame-serve handler that rechecks the enable state, and refresh
 * the new-frames checkbox from the buffer. Registered as a frame computer, the control shows each
 * received frame's comment in the text box. Two reset events let InitializeDone wait for the first
 * checkbox refresh and the first enable pass.
 */
using System;
using System.Threading;
using System.Windows;
using DevComponents.WpfRibbon;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using Application = System.Windows.Application;

namespace Fenreria.Capture.UI
{
    public partial class FrameCommentUI : RibbonBar, IFrameComputer, IReceiveFrames, IServerChange, IUniqueKey, IVisibilityPersistence, IInitialized
    {
        private string _uniqueKey;
        private ICoreLogicTrunk _coreObs;
        /// <summary>
        /// Changed only by status events from an ISourceStartStop sender; it starts false, so the
        /// controls stay disabled until such an event reports Paused.
        /// </summary>
        private bool _dsPaused;
        /// <summary>
        /// A single router reused across status changes; UpdateStatus attaches or detaches its
        /// FrameServe handler.
        /// </summary>
        private readonly FrameBufferRouter _eventRouter;
        /// <summary>
        /// Set after the checkbox has been synced from the buffer.
        /// </summary>
        private readonly ManualResetEvent _statusInited;
        /// <summary>
        /// Set after Enabler has run.
        /// </summary>
        private readonly ManualResetEvent _enablesInited;

        public FrameCommentUI(ICoreLogicTrunk dataSourceTrunk)
        {
            _uniqueKey = Guid.NewGuid().ToString();
            _eventRouter = new FrameBufferRouter();
            _statusInited = new ManualResetEvent(false);
            _enablesInited = new ManualResetEvent(false);
            this.InitializeComponent();
            _coreObs = dataSourceTrunk;

            var statusRouter = new SourceStartStopChangeRouter();
            statusRouter.SourceStatusChange += UpdateStatus;
            var source =
                dataSourceTrunk.GetInterfaceX(DataSourceInterfaces.START_STOP_SOURCE.ToString()) as
                ISourceStartStop;

            if (!source.AddCallback(statusRouter))
            {
                throw new InvalidOperationException("FrameComment UI anable to register for SourceChange events");
            }
            source.EventRefresh(statusRouter);

            (_coreObs.GetInterfaceX(DataSourceInterfaces.FRAME_COMPUTER_MANAGER.ToString()) as IManageFrameComputers).AddFrameComputer(this);
            // With a null sender, only the checkbox refresh is queued; the enable branch needs an
            // ISourceStartStop sender.
            UpdateStatus(null);
        }

        /// <summary>
        /// Frame-serve handler that queues Enabler at Send priority, the highest, so a
        /// write-protect change is reflected promptly.
        /// </summary>
        private void UpdateCommentEnabled(Object sender)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send,
                new UpdateEnableFrameComment(Enabler));
        }

        private void Enabler()
        {
            // Paused and not write-protected enables all five controls; a running source disables
            // them whatever the protection.
            var enable = _dsPaused && !FB.WriteProtectOn;
            commentAllFrames.IsEnabled = enable;
            commentNewFrames.IsEnabled = enable;
            commentAllFramesPlus.IsEnabled = enable;
            commentText.IsEnabled = enable;
            setCommentBtn.IsEnabled = enable;
            _enablesInited.Set();
        }

        private void SetComment(string comment)
        {
            commentText.Text = comment;
        }

        private void Click_btnSetFrameComment(object sender, RoutedEventArgs args)
        {
            var fb = (IFrameBuffer)_coreObs.GetInterfaceX(DataSourceInterfaces.FRAMEBUFFER.ToString());
            // Comments only the current frame.
            fb.CommentFrame(commentText.Text);
        }

        delegate void SetCommentDelegate(string comment);
        /// <summary>
        /// Checkbox refresh and pause handling; also called by commentNewFrames_Click with this as
        /// the sender, which refreshes only the checkbox.
        /// </summary>
        public void UpdateStatus(Object sender)
        {
            // Any exception below is swallowed once Application.Current is null and rethrown
            // otherwise.
            try
            {
                // The checkbox sync is queued at Background priority, below the Send-priority
                // Enabler queued further down, so it runs after that enable pass.
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                                                           (ThreadStart)(() =>
                                                               {
                                                                   var buffer =
                                                                       (IFrameBuffer)
                                                                       _coreObs.GetInterfaceX(
                                                                           DataSourceInterfaces.FRAMEBUFFER.ToString());
                                                                   commentNewFrames.IsChecked = buffer.CommentOn;
                                                                   _statusInited.Set();
                                                               })
                                                    );
                if (sender is ISourceStartStop)
                {
                    _dsPaused = ((sender as ISourceStartStop).Status == DataSourceStatus.Paused);
                    if (_dsPaused)
                    {
                        // While paused, each served frame reruns Enabler; when not paused, the
                        // handler is detached and the enable state changes only on status events.
                        _eventRouter.FrameServe += UpdateCommentEnabled;
                        if (!_coreObs.AddCallback(_eventRouter))
                        {
                            throw new Exception("FrameCommentUI unable to register for needed events");
                        }
                    }
                    else
                    {
                        _eventRouter.FrameServe -= UpdateCommentEnabled;
                    }
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send,
                        new UpdateEnableFrameComment(Enabler));
                }

            }
            catch (Exception e)
            {
                //i.e. -- Called during shutdown.
                if (Application.Current != null)
                { throw e; }
            }
        }

        public string UniqueKey => _uniqueKey;

        public FrameComputingPriority ComputingPriority => FrameComputingPriority.FRAME;

        /// <summary>
        /// A null comment is shown as an empty string; the text box update is queued at Send
        /// priority.
        /// </summary>
        public void ReceiveFrame(IFrame frame)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send,
                            new SetCommentDelegate(SetComment), frame.Comment == null ? string.Empty : frame.Comment);
        }

        /// <summary>
        /// Does nothing; this control only uses frames through ReceiveFrame.
        /// </summary>
        public void ComputeFrame()
        {
        }

        delegate void UpdateEnableFrameComment();

        public string VisibilityPersistenceString => CapturePrivileges.FRAMECOMMENT_PRIVILEGE.ToString();

        private void commentAllFrames_Click(object sender, RoutedEventArgs e)
        {
            // The current frame gets the text first, then CommentAll runs on the buffer.
            FB.CommentFrame(commentText.Text);
            FB.CommentAll();
        }

        private void commentNewFrames_Click(object sender, RoutedEventArgs e)
        {
            FB.CommentFrame(commentText.Text);
            // Toggles new-frame commenting; UpdateStatus(this) then syncs the checkbox but leaves
            // the enable state untouched.
            FB.CommentOn = !FB.CommentOn;
            UpdateStatus(this);
        }

        public void InitializeDone()
        {
            // Waits up to 10 seconds on each event and returns even if an event is never
            // signalled.
            _statusInited.WaitOne(10000);
            _enablesInited.WaitOne(10000);
        }

        private void commentAllFramesPlus_Click(object sender, RoutedEventArgs e)
        {
            // Comments all frames, then turns new-frame commenting on only if it is off, so this
            // action never switches it off; the toggle path sets the current frame's comment
            // again.
            commentAllFrames_Click(sender, e);
            var fb = (IFrameBuffer)_coreObs.GetInterfaceX(DataSourceInterfaces.FRAMEBUFFER.ToString());
            if (!fb.CommentOn)
            {
                commentNewFrames_Click(sender, e);
            }
        }

        /// <summary>
        /// Each access asks the trunk again; the hard cast throws if the result is not an
        /// IFrameBuffer.
        /// </summary>
        private IFrameBuffer FB => (IFrameBuffer) _coreObs.GetInterfaceX(DataSourceInterfaces.FRAMEBUFFER.ToString());
    }
}
