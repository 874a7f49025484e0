/*
 * Shows and edits the file console's playback-rate settings: whether the panel is visible,
 * continuous looping and the frame rate. Router callbacks read server values on the calling
 * thread, queue the UI update on the dispatcher and set a ManualResetEvent that InitializeDone
 * waits on. User actions look up the needed interface from the trunk on each use and write to it.
 * Two flags mark server-driven updates so visibility and spin changes are not sent back to the
 * server.
 */
using System;
using System.Runtime.Remoting;
using System.Threading;
using System.Windows;
using DevComponents.WpfRibbon;
using Fenreria.Controls;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.FileConsole;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.FileConsole.UI
{
    /// <summary>
    /// PlaybackRateController design time interfaace
    /// </summary>
    public partial class PlaybackRateVC : RibbonBar, IVisibilityPersistence, IInitialized
    {
        /// <summary>
        /// Kept so each user action can look up the current remote interface instead of holding one
        /// fetched at startup.
        /// </summary>
        private readonly ICoreLogicTrunk _fcTrunk;
        private readonly IConsumer _consumer;
        private readonly PlaybackRateRouter _pbRateRouter = new PlaybackRateRouter();
        private readonly FileConsoleAccessRouter _accessRouter = new FileConsoleAccessRouter();
        /// <summary>
        /// True only while a server-driven visibility change is applied, which makes
        /// PlaybackRateVC_IsVisibleChanged return early.
        /// </summary>
        private bool _visibilityFiredByServer;
        /// <summary>
        /// True only while a server frame rate is written to the spin edit, which makes
        /// _playbackRateSpin_ValueChanged return early.
        /// </summary>
        private bool _firedFromServer;

        /// <summary>
        /// Each event is set by the first matching server callback and never reset. InitializeDone
        /// waits on all four.
        /// </summary>
        private readonly ManualResetEvent _playbackRateOnEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _loopContinuouslyEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _useRealTimeRateEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _frameRateEvent = new ManualResetEvent(false);

        /// <summary>
        /// The panel starts hidden before IsVisibleChanged is subscribed. Handlers are attached
        /// before the routers are registered and refreshed.
        /// </summary>
        public PlaybackRateVC(ICoreLogicTrunk trunk)
        {
            InitializeComponent();
            _fcTrunk = trunk;
            _consumer = _fcTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;
            Visibility = Visibility.Hidden;
            IsVisibleChanged += PlaybackRateVC_IsVisibleChanged;
            _accessRouter.PlaybackRateOnChange += PlaybackRateOnChange;
            _pbRateRouter.LoopContinuouslyChange += LoopContinuouslyChange;
            _pbRateRouter.UseRealTimeRateChange += UseRealTimeRateChange;
            _pbRateRouter.FrameRateChange += FrameRateChange;
            _fcTrunk.AddCallback(_accessRouter);
            _fcTrunk.EventRefresh(_accessRouter);
            _fcTrunk.AddCallback(_pbRateRouter);
            _fcTrunk.EventRefresh(_pbRateRouter);
        }

        #region PlaybackRateAccess Change Callbacks
        /// <summary>
        /// Applies the server's PlaybackRateOn value. Off collapses the panel, so it takes no
        /// layout space, unlike the playback-file bar, which is only hidden.
        /// </summary>
        private void PlaybackRateOnChange(object sender)
        {
            var cAccess = sender as IFileConsoleAccess;
            if (cAccess == null)
                throw new ArgumentException("IFileConsoleAccess Expected!");
            bool playbackRateOn;
            try { playbackRateOn = cAccess.PlaybackRateOn; }
            catch (Exception error) { _consumer.CoreErrorHandler(error); return; }

            Dispatcher.BeginInvoke(new ThreadStart(() =>
                                                   {
                                                       _visibilityFiredByServer = true;

                                                       Visibility = playbackRateOn ? Visibility.Visible : Visibility.Collapsed;

                                                       _visibilityFiredByServer = false;
                                                       _playbackRateOnEvent.Set();
                                                   }
                                                ), System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// Shows the server's loop setting on the toggle. A failed read leaves the control
        /// unchanged and the event unset.
        /// </summary>
        private void LoopContinuouslyChange(object sender)
        {
            var player = sender as IPlaybackRate;
            if (player == null)
                throw new ArgumentException("IPlaybackRate Expected for LoopContinuously");

            bool loopContinuously;
            try { loopContinuously = player.LoopContinuously; }
            catch (Exception error) { _consumer.CoreErrorHandler(error); return; }
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(() =>
                                                                                                        {
                                                                                                            _loopContinuouslyButtonDropDown.IsChecked = loopContinuously;
                                                                                                            _loopContinuouslyEvent.Set();
                                                                                                        }));
        }

        /// <summary>
        /// Reads Throttle but applies nothing to the UI. The event is set even when the read fails,
        /// so InitializeDone never waits on this one.
        /// </summary>
        private void UseRealTimeRateChange(object sender)
        {
            var player = sender as IPlaybackRate;
            if (player == null)
                throw new ArgumentException("IPlaybackRate Expected for UseRealTimeRateChange");

            try { var t = player.Throttle; }
            catch (Exception error) { _consumer.CoreErrorHandler(error); }
            _useRealTimeRateEvent.Set();
        }

        /// <summary>
        /// The server's frame rate goes into the spin edit. If the read fails, frameRate stays 0,
        /// that 0 is still shown and the event is still set.
        /// </summary>
        private void FrameRateChange(object sender)
        {
            var frameRateSource = sender as IFrameRate;
            if (frameRateSource == null)
                throw new ArgumentException("IPlaybackRate Expected for FrameRateChange");
            double frameRate = 0;
            try { frameRate = frameRateSource.FrameRate; }
            catch (Exception error) { _consumer.CoreErrorHandler(error); }
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(() =>
                                                                                                        {
                                                                                                            _firedFromServer = true;
                                                                                                            _playbackRateSpin.Value = (decimal)frameRate;
                                                                                                            _firedFromServer = false;
                                                                                                            _frameRateEvent.Set();
                                                                                                        }));
        }
        #endregion

        #region UI Events
        /// <summary>
        /// Sends a visibility change made in the UI to the server on a new thread. The access
        /// interface is looked up again on that thread, and a null result is skipped.
        /// </summary>
        void PlaybackRateVC_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_visibilityFiredByServer)
                return;
            if (_fcTrunk == null)
                return;

            // Visibility is read here on the UI thread because it is a dependency property, and
            // the worker only receives the bool.
            var visible = (Visibility == Visibility.Visible);
            var worker = new Thread(() =>
                                                     {
                                                         try
                                                         {
                                                             var faccess = _fcTrunk.GetInterfaceX(FileConsoleInterfaces.FILECONSOLE_ACCESS.ToString()) as IFileConsoleAccess;
                                                             if (faccess != null)
                                                             {
                                                                 faccess.PlaybackRateOn = visible;
                                                             }
                                                         }
                                                         catch (RemotingException)
                                                         { } // This one is caused by interface disconnect accross remote pipe, which is common at shutdown
                                                         catch (System.Net.Sockets.SocketException)
                                                         { } // This one is caused by interface disconnect accross socket, which is common at shutdown
                                                         catch (Exception error)
                                                         {
                                                             _consumer.CoreErrorHandler(error);
                                                         }
                                                     }); worker.Name = "PlaybackRateVC_IsVisibleChanged() " + DateTime.Now.ToString("o"); worker.Start();
        }

        /// <summary>
        /// Flips the server's current loop value instead of reading the control's state. The
        /// server's change callback then updates IsChecked.
        /// </summary>
        private void _loopContinuouslyCheckBox_Clicked(object sender, RoutedEventArgs e)
        {
            if (_fcTrunk == null)
                return;
            try
            {
                // If the lookup returns null, the click does nothing.
                var player = _fcTrunk.GetInterfaceX(FileConsoleInterfaces.PLAYBACK_RATE.ToString()) as IPlaybackRate;
                if (player != null)
                {
                    player.LoopContinuously = player.LoopContinuously == false;
                }
            }
            catch (Exception error) { _consumer.CoreErrorHandler(error); }
        }

        /// <summary>
        /// Writes the spin value as the frame rate and turns throttling on only for positive
        /// values. For example, 0 turns it off and 12.5 turns it on.
        /// </summary>
        private void _playbackRateSpin_ValueChanged(object sender, RoutedEventArgs e)
        {
            if (_fcTrunk == null || _firedFromServer)
                return;
            try
            {
                var pr = _fcTrunk.GetInterfaceX(FileConsoleInterfaces.FRAME_RATE.ToString()) as IFrameRate;
                if (pr != null)
                {
                    pr.FrameRate = (double)(sender as SpinEdit).Value;
                }
                var throttle = _fcTrunk.GetInterfaceX(FileConsoleInterfaces.PLAYBACK_RATE.ToString()) as IPlaybackRate;
                if (throttle != null)
                {
                    throttle.Throttle = (sender as SpinEdit).Value > 0;
                }
            }
            catch (Exception error) { _consumer.CoreErrorHandler(error); }
        }
        #endregion
        #region IVisibilityPersistence IMplementation
        /// <summary>
        /// The key used when this panel's visibility is persisted.
        /// </summary>
        public string VisibilityPersistenceString
        {
            get { return FileConsoleVisibility.PLAYBACK_RATE.ToString(); }
        }

        #endregion
        /// <summary>
        /// Blocks for up to 10 seconds on each event in turn. _useRealTimeRateEvent is set once its
        /// callback runs, even when the read fails.
        /// </summary>
        public void InitializeDone()
        {
            _playbackRateOnEvent.WaitOne(10000);
            _loopContinuouslyEvent.WaitOne(10000);
            _useRealTimeRateEvent.WaitOne(10000);
            _frameRateEvent.WaitOne(10000);
        }
    }
}
