/*
 * Keeps a ribbon bar that selects the frame format and pixel scale in step with the server, and
 * shows or hides the bar according to the server's frame-size-on switch. Router callbacks arrive
 * off the UI thread; each handler reads the server value there, then marshals the control update
 * to the dispatcher. During that update a matching _b...FiredByServer flag is set, so the
 * control's own change handler does not write the value straight back. Each first completed update
 * also sets a ManualResetEvent, and InitializeDone waits on those events. User edits go back to
 * the server through interfaces looked up on the trunk, some on short-lived background threads.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading;
using Fenreria.Shared;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces;

namespace Fenreria.Source.BeamMaker.UI
{
    /// <summary>
    /// Interaction logic for FrameFormatSelectVC.xaml
    /// </summary>
    public partial class FrameFormatSelectVC : DevComponents.WpfRibbon.RibbonBar, IVisibilityPersistence, IInitialized
    {
        /// <summary>
        /// Source of every server interface this control uses; set once in the constructor and
        /// never null afterwards.
        /// </summary>
        private readonly ICoreLogicTrunk _bmTrunk;
        /// <summary>
        /// Error sink that every caught server exception is passed to.
        /// </summary>
        private readonly Fenreria.Interfaces.DataServer.IConsumer _consumer;

        private readonly RawDataSourceRouter _frmFormatRouter = new RawDataSourceRouter(nameof(FrameFormatSelectVC));
        private readonly BMBeamMakerRouter _beamMakerRouter = new BMBeamMakerRouter(nameof(FrameFormatSelectVC));
        private readonly BMBeamMakerAccessRouter _accessRouter = new BMBeamMakerAccessRouter(nameof(FrameFormatSelectVC));

        /// <summary>
        /// These four events start unsignalled and are set by the matching callback after its first
        /// dispatcher update; nothing resets them, so later callbacks leave them set.
        /// </summary>
        private readonly ManualResetEvent _frameSizeOnEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _frameFormatEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _pixelScaleEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _suppFrameFormatEvent = new ManualResetEvent(false);

        public FrameFormatSelectVC(ICoreLogicTrunk trunk)
        {
            InitializeComponent();

            _bmTrunk = trunk ?? throw new ArgumentException("Valid trunk object required to create FrameFormatSelectVC");
            _consumer = _bmTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as Fenreria.Interfaces.DataServer.IConsumer;
            // Collapsed is set before IsVisibleChanged is subscribed, so this initial state is not
            // pushed to the server.
            Visibility = Visibility.Collapsed;
            IsVisibleChanged += FrameFormatSelectVC_IsVisibleChanged;

            // Handlers are attached before the routers are registered and refreshed, so any
            // callback that the registration or refresh raises is already handled.
            _accessRouter.FrameSizeOnChange += FrameSizeOnChange;
            _frmFormatRouter.FrameFormatChange += FrameFormatChanged;
            _beamMakerRouter.PixelScaleXChange += PixelScaleChange;
            _frmFormatRouter.SupportedFrameFormatsChange += SupportedFrameFormatsChange;

            _bmTrunk.AddCallback(_accessRouter);
            _bmTrunk.AddCallback(_frmFormatRouter);
            _bmTrunk.AddCallback(_beamMakerRouter);

            _bmTrunk.EventRefresh(_accessRouter);
            _bmTrunk.EventRefresh(_frmFormatRouter);
            _bmTrunk.EventRefresh(_beamMakerRouter);

            cbFrameFormats.SelectedIndex = 0;
        }

        /// <summary>
        /// Keeps the first and third colon-separated fields joined by a space, e.g. "A:B:C" becomes
        /// "A C"; a name with fewer than three fields throws IndexOutOfRangeException, which the
        /// callers below either catch or check for.
        /// </summary>
        private string ConvertFormatToDisplayName(string formatName)
        {
            string[] split = formatName.Split(':');
            return split[0] + " " + split[2];
        }

        /// <summary>
        /// Reverses ConvertFormatToDisplayName with the fixed middle field "1s", e.g. "A C" becomes
        /// "A:1s:C"; the original middle field is lost, and a display name with no space throws.
        /// </summary>
        private string ConvertDisplayNameToFormatName(string displayName)
        {
            string[] split = displayName.Split(' ');
            return split[0] + ":1s:" + split[1];
        }

        private void pixelScaleRSpinEdit_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            // Skips values that PixelScaleChange sets, so a server update is not sent back to the
            // server.
            if (_bPixelScaleFiredByServer)
                return;
            if (_bmTrunk == null)
                return;

            try
            {
                IBeamMaker beamMaker = _bmTrunk.GetInterfaceX(BeamMakerInterfaces.BEAMMAKER.ToString()) as IBeamMaker;
                // The single spin value is written to both axes; only X changes are routed back to
                // this control.
                beamMaker.PixelScaleX = (double) pixelScaleRSpinEdit.Value;
                beamMaker.PixelScaleY = (double) pixelScaleRSpinEdit.Value;
            }
            catch (Exception re)
            {
                _consumer.CoreErrorHandler(re);
            }
        }

        /// <summary>
        /// Runs on the router's thread, so the property read happens here and only the plain double
        /// is handed to the dispatcher.
        /// </summary>
        private void PixelScaleChange(object sender)
        {
            if (!(sender is IBeamMaker))
                throw new ArgumentException("IBeamMaker Expected!");

            double PixelScale = 0;
            IBeamMaker beamMaker = sender as IBeamMaker;
            try
            {
                PixelScale = beamMaker.PixelScaleX;
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }

            pixelScaleRSpinEdit.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new ThreadStart(delegate
                    {
                        // Setting Value raises pixelScaleRSpinEdit_ValueChanged on this same
                        // thread; the flag makes that handler return without writing.
                        _bPixelScaleFiredByServer = true;
                        pixelScaleRSpinEdit.Value = (decimal) PixelScale;
                        _bPixelScaleFiredByServer = false;
                        _pixelScaleEvent.Set();
                    }
                    )
                );
        }

        /// <summary>
        /// Maps the server's FrameSizeOn switch onto the bar's Visibility: true shows it, false
        /// collapses it.
        /// </summary>
        private void FrameSizeOnChange(object sender)
        {
            if (!(sender is IBeamMakerAccess))
                throw new ArgumentException("IBeamMakerAccess Expected!");

            // The default is never used: a failed read returns early, and a successful read
            // replaces it.
            bool bFrameSizeOn = true;
            IBeamMakerAccess access = sender as IBeamMakerAccess;
            try
            {
                bFrameSizeOn = access.FrameSizeOn;
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }

            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render,
                new ThreadStart(delegate
                    {
                        // Guards FrameFormatSelectVC_IsVisibleChanged for the time of this
                        // assignment, so a server-driven show or hide is not echoed back.
                        _bVisibilityFiredByServer = true;
                        Visibility = bFrameSizeOn ? Visibility.Visible : Visibility.Collapsed;
                        _bVisibilityFiredByServer = false;
                        _frameSizeOnEvent.Set();
                    }
                    )
                );
        }

        void FrameFormatSelectVC_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_bVisibilityFiredByServer)
                return;
            if (_bmTrunk == null)
                return;

            // Visibility is read here on the UI thread because a WPF dependency property cannot be
            // read from the worker thread started below.
            bool visible = (Visibility == Visibility.Visible);
            (new Thread(new ThreadStart(delegate
                                            {
                                                try
                                                {
                                                    // The server write runs on a new thread, so the UI
                                                    // is not held up by the call; remoting and socket
                                                    // failures are dropped without a report, and any
                                                    // other exception goes to the error handler.
                                                    IBeamMakerAccess access = (IBeamMakerAccess)_bmTrunk.GetInterfaceX(BeamMakerInterfaces.BEAMMAKERACCESS.ToString());
                                                    access.FrameSizeOn = visible;
                                                }
                                                catch (System.Runtime.Remoting.RemotingException)
                                                {
                                                }
                                                catch (System.Net.Sockets.SocketException)
                                                {
                                                }
                                                catch (Exception re)
                                                {
                                                    _consumer.CoreErrorHandler(re);
                                                }
                                            }
                                          )) {Name = "FrameFormatSelectVC_IsVisibleChanged() " + DateTime.Now.ToString("o")}).Start();
        }

        /// <summary>
        /// Reads both the supported list and the current name on the calling thread, then rebuilds
        /// the combo box on the dispatcher.
        /// </summary>
        private void SupportedFrameFormatsChange(object sender)
        {
            if (!(sender is IRawDataSource))
                throw new ArgumentException("IRawDataSource Expected");

            IList<string> resolutions;
            string currentFrameFormatName;
            IRawDataSource ds = sender as IRawDataSource;
            try
            {
                resolutions = ds.GetSupportedFrameFormats();
                currentFrameFormatName = ds.CurrentFrameFormatName;
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }

            cbFrameFormats.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render,
                new ThreadStart(delegate
                    {
                        // Clearing and refilling the items raises SelectionChanged; this flag
                        // makes Control_FrameFormatChanged ignore those events, so a rebuild never
                        // sends a format to the server.
                        _bSupportedFormatsFiredByServer = true;
                        cbFrameFormats.Items.Clear();
                        foreach (string resolution in resolutions)
                            cbFrameFormats.Items.Add(ConvertFormatToDisplayName(resolution));
                        try
                        {
                            // If the current name has fewer than three fields the conversion
                            // throws, and the box shows the fixed error text.
                            cbFrameFormats.SelectedValue = ConvertFormatToDisplayName(currentFrameFormatName);
                        }
                        catch
                        {
                            cbFrameFormats.Text = "Invalid Frame Format";
                        }
                        _bSupportedFormatsFiredByServer = false;
                        _suppFrameFormatEvent.Set();
                    }
                    )
                );
        }
        private void Control_FrameFormatChanged(object sender, SelectionChangedEventArgs args)
        {
            // An empty AddedItems list means the selection was only cleared, for example by
            // Items.Clear, so there is nothing to send.
            if (args.AddedItems.Count <= 0)
                return;
            if (_bFrmFormatFiredByServer)
                return;
            if (_bSupportedFormatsFiredByServer)
                return;
            if (_bmTrunk == null)
                return;

            IRawDataSource ds;
            string currentFrameFormatName;
            try
            {
                // The current format is read first so that picking the format already in use sends
                // nothing.
                ds = _bmTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as IRawDataSource;
                currentFrameFormatName = ds.CurrentFrameFormatName;
            }
            catch (Exception re)
            {
                _consumer.CoreErrorHandler(re);
                return;
            }

            string frameformat = (string)args.AddedItems[0];
            // The length check keeps ConvertFormatToDisplayName from throwing on a short current
            // name; in that case the comparison is skipped and the choice is always sent.
            if (currentFrameFormatName.Split(':').Length >= 3 &&
                frameformat.CompareTo(ConvertFormatToDisplayName(currentFrameFormatName)) == 0)
                return;
            (new Thread(new ThreadStart(delegate
                                            {
                                                try
                                                {
                                                    // The chosen display name is turned back into
                                                    // "first:1s:second" form and set on a background
                                                    // thread, with any failure passed to the error
                                                    // handler.
                                                    ds.SetFrameFormatByName(ConvertDisplayNameToFormatName(frameformat));
                                                }
                                                catch (Exception e)
                                                {
                                                    _consumer.CoreErrorHandler(e);
                                                }
                                            })) {Name = "BeamMaker's Control_FrameFormatChanged() " + DateTime.Now.ToString("o")}).Start();
        }
        /// <summary>
        /// Handles a server-side format change by moving the combo selection to the new current
        /// format, without rebuilding the list.
        /// </summary>
        private void FrameFormatChanged(object sender)
        {
            if (!(sender is IRawDataSource))
                throw new ArgumentException("IRawDataSource Expected");

            string currentFrameFormatName;
            IRawDataSource ds = sender as IRawDataSource;
            try
            {
                currentFrameFormatName = ds.CurrentFrameFormatName;
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }

            cbFrameFormats.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new ThreadStart(delegate
                                    {
                                        // The flag is cleared on both the success and the catch
                                        // path, so a failed conversion cannot leave user
                                        // selections ignored.
                                        _bFrmFormatFiredByServer = true;
                                        try
                                        {
                                            cbFrameFormats.SelectedValue = ConvertFormatToDisplayName(currentFrameFormatName);
                                            _bFrmFormatFiredByServer = false;
                                        }
                                        catch
                                        {
                                            cbFrameFormats.Text = "Invalid Frame Format";
                                        }
                                        _bFrmFormatFiredByServer = false;
                                        _frameFormatEvent.Set();
                                    }
                                    )
                );
        }

        /// <summary>
        /// Each flag is true only while a dispatcher delegate is writing a server value into its
        /// control, and is cleared before that delegate returns.
        /// </summary>
        private bool _bFrmFormatFiredByServer, _bPixelScaleFiredByServer, _bSupportedFormatsFiredByServer, _bVisibilityFiredByServer;
        private void RibbonBar_LaunchDialog(object sender, RoutedEventArgs e)
        {
            // Only one dialog opens at a time; this flag stays true until something clears it
            // through the public property, and the dialog is handed this control.
            if (FrameFormatDialogShowing)
                return;
            Visual visual = e.OriginalSource as Visual;
            if (visual == null)
                return;

            FrameFormatDialogShowing = true;
            FrameFormatDialog dialog = new FrameFormatDialog(_bmTrunk, this);
            // The dialog is placed below and to the right of the clicked element: its screen
            // origin offset by the bar's desired height and width.
            Point point = visual.PointToScreen(new Point(0, 0));
            dialog.Top = point.Y + DesiredSize.Height;
            dialog.Left = point.X + DesiredSize.Width;
            dialog.ShowInTaskbar = false;
            dialog.Owner = Application.Current.MainWindow;
            dialog.Show();
        }

        public bool FrameFormatDialogShowing { get; set; }

        #region IVisibilityPersistence Members

        /// <summary>
        /// Key under which this bar's visibility is persisted.
        /// </summary>
        public string VisibilityPersistenceString
        {
            get { return BeamMakerVisibility.FRAMEFORMAT.ToString(); }
        }

        #endregion

        #region IInitialized Members

        public void InitializeDone()
        {
            // Each wait times out after 10 s and the result is ignored, so this can block for up
            // to 40 s and then returns even if some callbacks never arrived.
            _frameSizeOnEvent.WaitOne(10000);
            _frameFormatEvent.WaitOne(10000);
            _pixelScaleEvent.WaitOne(10000);
            _suppFrameFormatEvent.WaitOne(10000);
        }

        #endregion
    }
}
