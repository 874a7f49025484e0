/*
 * Keeps a 2D-properties ribbon bar in two-way sync with the cursor, crosshair, origin and 3D beam
 * display models fetched from a core-logic trunk. The constructor looks up each model and
 * registers a router object for its change callbacks. It hooks the router events to handlers here
 * and then calls EventRefresh. Model-side handlers move to the UI thread, set _firedFromServer
 * while they push values into the controls, and signal a ManualResetEvent that InitializeDone
 * waits on. User-side handlers toggle or write the model unless that flag is set. Frame buffer and
 * raw data source callbacks track the reference and current frame sizes, and these sizes gate the
 * reference-profiles button.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using DevComponents.WpfRibbon;

using EvsaLix.Application;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.BeamDisplay;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.Shared.UI;
using Fenreria.Shared.Routers;
using Fenreria.Shared.Routers.DataSource;
using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.BeamDisplay.UI.Routers;

using EvsaLix.Extensions;

namespace Fenreria.BeamDisplay.UI
{
    public partial class Properties2DRibbonBar : RibbonBar, IVisibilityPersistence, IInitialized
    {
        private ICoreLogicTrunk _beamDisplayTrunk;
        private IBeamDisplay2D _beamDisplay2D;

        private ICursor _cursor;

        /// <summary>
        /// Each router turns a model's change-interface calls into events. It is passed to that
        /// model's AddCallback, and its events are hooked in the constructor.
        /// </summary>
        private BeamDisplay2DChangeRouter _beamDisplay2DRouter = new BeamDisplay2DChangeRouter();
        private CursorChangeRouter _cursorRouter = new CursorChangeRouter();
        private BeamDisplay3DChangeRouter _beamDisplay3DRouter = new BeamDisplay3DChangeRouter();

        /// <summary>
        /// Raw data source of the selected source, with its router below. Both are replaced on each
        /// data-source change and are null between DataSourceChanging and the next successful
        /// DataSourceChanged.
        /// </summary>
        private ISupportServerChange _rds;
        private RawDataSourceRouter _rdsRouter;

        private DataSourceChangeRouter _dsChangeRouter;
        private IBeamDisplay3D _beamDisplay3D;

        // Used to set state of the Origin drop-down to match the Origin object
        private IOrigin _origin;
        private readonly OriginChangeRouter _originChangeRouter = new OriginChangeRouter();

        /// <summary>
        /// Stays null in the analysis application, where the crosshair is never fetched.
        /// </summary>
        private ICrosshair _crosshair;

        /// <summary>
        /// Random per instance, so each ribbon bar reports a distinct UniqueKey.
        /// </summary>
        private string _uniqueKey = Guid.NewGuid().ToString(); 

        /// <summary>
        /// True while a model-driven value is being pushed into a control. The click, checked and
        /// value handlers return early while it is set, so the push is not written back to the
        /// model as a user toggle.
        /// </summary>
        private bool _firedFromServer;

        /// <summary>
        /// Each event is set once the matching model value has been applied to its control, and
        /// InitializeDone blocks on all of them in turn.
        /// </summary>
        private readonly ManualResetEvent _showDisplayProfilesChangeEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _showReferenceProfilesChangeEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _zoomToCursorChangeEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _show2DElementsChangeEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _showBackplanesChangeEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _resolutionChangeEvent = new ManualResetEvent(false);
        /// <summary>
        /// Starts signaled and nothing here resets it, so its wait in InitializeDone returns at
        /// once.
        /// </summary>
        private readonly ManualResetEvent _spatialSettingsChangeEvent = new ManualResetEvent(true);

        /// <summary>
        /// Sizes compared by ReferenceFrameValid. All start at 0, which counts as no frame seen.
        /// </summary>
        private int _referenceFrameHeight;
        private int _referenceFrameWidth;
        private int _currentFrameHeight;
        private int _currentFrameWidth;

        // Used strictly for the designer
        public Properties2DRibbonBar()
        {
            InitializeComponent();
            return;
        }

        public Properties2DRibbonBar(ICoreLogicTrunk beamDisplayTrunk)
        {
            InitializeComponent();

            // Read first because it decides below whether the crosshair is wired at all.
            ApplicationTypes applicationType = beamDisplayTrunk.GetInterface<IApplicationInfo>("APPLICATION_INFO").ApplicationType;

            _beamDisplayTrunk = beamDisplayTrunk;
            _beamDisplay2D = beamDisplayTrunk.GetInterfaceX("BEAM_DISPLAY_2D") as IBeamDisplay2D;
            _beamDisplay2D.AddCallback(_beamDisplay2DRouter);

            var resultEngineTrunk = beamDisplayTrunk.GetInterfaceX("RESULT_ENGINE") as ISupportInterfaceX;
            if (resultEngineTrunk == null)
            {
                throw new InvalidOperationException("Properties2DRibbonBar was unable to get the ResultEngineCLT from the BeamDisplayTrunk");
            }

            _cursor = resultEngineTrunk.GetInterfaceX("CURSOR") as ICursor;
            if (_cursor == null)
            {
                throw new InvalidOperationException("Properties2DRibbonBar was unable to get the Cursor from the ResultEngineCLT");
            }
            // A false return means registration failed. The bar refuses to construct rather than
            // run without cursor updates.
            if (!_cursor.AddCallback(_cursorRouter))
            {
                throw new InvalidOperationException("Properties2DRibbonBar was unable to register for Cursor change events");
            }
            _cursorRouter.ZoomToCursorChange += new Void_Object(ZoomToCursorChange);
            _cursorRouter.CursorTrackingChange += new Void_Object(CursorTrackingChange);
            _cursorRouter.ShowProfilesChange += new Void_Object(ShowProfilesChange);
            _cursorRouter.ShowRefProfilesChange += new Void_Object(ShowRefProfilesChange);
            // Done after all four handlers are attached, so anything the refresh raises through
            // the router reaches them.
            _cursor.EventRefresh(_cursorRouter);

            _beamDisplay3D = beamDisplayTrunk.GetInterfaceX("BEAM_DISPLAY_3D") as IBeamDisplay3D;
            // These events are hooked before AddCallback, so callbacks that arrive during
            // registration already have a handler.
            _beamDisplay3DRouter.Show2DElementsChange += new Void_Object(_beamDisplay3DRouter_Show2DElementsChange);
            _beamDisplay3DRouter.ShowBackplanesChange += new Void_Object(_beamDisplay3DRouter_ShowBackplanesChange);
            _beamDisplay3DRouter.ResolutionChange += new Void_Object(_resolutionRouter_ResolutionChange);
            _beamDisplay3D.AddCallback(_beamDisplay3DRouter);

            // In the analysis application the reference-profiles button and crosshair control are
            // hidden, and no crosshair subscription is made.
            if (applicationType == ApplicationTypes.AnalysisApp)
            {
                _showReferenceProfilesButton.Visibility = Visibility.Collapsed;
                _currentCrosshair.Visibility = Visibility.Collapsed;
            }
            else
            {

                _crosshair = resultEngineTrunk.GetInterfaceX("CROSSHAIR") as ICrosshair;
                if (_crosshair == null)
                {
                    throw new InvalidOperationException("Properties2DRibbonBar was unable to get Crosshair from the Result Engine");
                }
                var crosshairChangeRouter = new CrosshairChangeRouter();
                if (!_crosshair.AddCallback(crosshairChangeRouter))
                {
                    throw new InvalidOperationException("Properties2DRibbonBar was unable to register for Crosshair change events");
                }
                crosshairChangeRouter.CrosshairTrackingChange += new Void_Object(CrosshairTrackingChanged);
                _crosshair.EventRefresh(crosshairChangeRouter);
            }



            var resultTranslatorTrunk = beamDisplayTrunk.GetInterfaceX("RESULT_TRANSLATOR") as ICoreLogicTrunk;
            if (resultTranslatorTrunk == null)
            {
                throw new InvalidOperationException("Properties2DRibbonBar was unable to find the ResultTranslator in the BeamDisplayTrunk");
            }
            _origin = resultTranslatorTrunk.GetInterfaceX("ORIGIN") as IOrigin;
            if (_origin == null)
            {
                throw new InvalidOperationException("Properties2DRibbonBar was unable to get Origin from the ResultTranslatorCLT");
            }
            _origin.AddCallback(_originChangeRouter);
            _originChangeRouter.OriginChange += new Void_Object(OriginChange);


            // Watch the frame buffer so we know when a reference frame becomes available.
            var dataSourceTrunk = beamDisplayTrunk.GetInterfaceX("DATA_SOURCE_TRUNK") as ICoreLogicTrunk;
            ISupportServerChange frameBuffer = dataSourceTrunk.GetInterfaceX("FRAMEBUFFER") as ISupportServerChange;
            if (frameBuffer == null)
            {
                throw new InvalidOperationException("Properties2DRibbonBar was unable to get the FrameBuffer object from the DataSourceTrunk");
            }
            var frameBufferRouter = new FrameBufferRouter();
            if (!frameBuffer.AddCallback(frameBufferRouter))
            {
                throw new InvalidOperationException("Properties2DRibbonBar was unable to register for FrameBuffer change events");
            }
            // The frame buffer gets no EventRefresh. Reference width and height therefore stay 0,
            // and the reference button stays disabled, until ReferenceAvailable fires.
            frameBufferRouter.ReferenceAvailable += new Void_Object(ReferenceAvailable);


            // We need to watch for data source changes to follow the frame format of the raw data source.
            var sourceConnectingInterface = dataSourceTrunk.GetInterfaceX("SOURCE_SELECT_CONNECT") as ISupportServerChange
                                            ?? throw new InvalidOperationException("Properties2dRibbonBar was unable to get the SourceSelectConnect from the DataSourceTrunk");
            _dsChangeRouter = new DataSourceChangeRouter();
            if (!sourceConnectingInterface.AddCallback(_dsChangeRouter))
            {
                throw new InvalidOperationException("Properties2dRibbonBar was unable to register for DataSource change events");
            }
            _dsChangeRouter.DSChanging += new Void_Object(DataSourceChanging);
            _dsChangeRouter.DSChanged += new Void_Object(DataSourceChanged);
            // The refresh lets a source that is already selected be bound through
            // DataSourceChanged, the same way a later switch would be.
            sourceConnectingInterface.EventRefresh(_dsChangeRouter);


            // These refreshes come last, after every router is registered, so the initial 2D, 3D
            // and origin values pass through the handlers that set the wait events.
            _beamDisplay2D.EventRefresh(_beamDisplay2DRouter);
            _beamDisplay3D.EventRefresh(_beamDisplay3DRouter);
            _origin.EventRefresh(_originChangeRouter);
        }

        /// <summary>
        /// Binds to the raw data source of the newly selected source so that frame-format changes
        /// update the current frame size. A source with no raw-data trunk is skipped and the last
        /// known size is kept. A trunk without a raw data source, or a refused registration,
        /// throws.
        /// </summary>
        private void DataSourceChanged(object sender) 
        {
            var sourceSelect = sender as ISourceSelectConnect;
            if (sourceSelect == null)
            {
                throw new ArgumentNullException("SourceSelectConnect");
            }
            var rdsTrunk = sourceSelect.RawDataSourceTrunk;
            if (rdsTrunk == null)
            {
                return;
            }
            // This is a direct cast. A non-null object of another type throws InvalidCastException
            // here, while null falls through to the check below.
            _rds = (ISupportServerChange)rdsTrunk.GetInterfaceX("RAW_DATA_SOURCE");
            if (_rds == null)
            {
                throw new InvalidOperationException("Crosshair was unable to get the RawDataSource from the RDSTrunk");
            }
            // A fresh router is made per source. DataSourceChanging detaches and clears the one
            // stored here.
            _rdsRouter = new RawDataSourceRouter("Crosshair");
            if (!_rds.AddCallback(_rdsRouter))
            {
                throw new InvalidOperationException("Crosshair is unable to register for RawDataSource change events");
            }
            _rdsRouter.FrameFormatChange += new Void_Object(FrameFormatChange);
            _rds.EventRefresh(_rdsRouter);
            
            return;
        }

        /// <summary>
        /// Stores the current frame size from the raw data source's format on the calling thread,
        /// then re-evaluates the reference button on the UI thread. Example: a change from 640x480
        /// to 1280x1024 with a 640x480 reference disables the button.
        /// </summary>
        private void FrameFormatChange(object sender)
        {
            if (!(sender is IRawDataSource) )
            {
                throw new ArgumentNullException("RawDataSource");
            }
            var format= (sender as IRawDataSource).CurrentFrameFormat;
            _currentFrameHeight = format.Height;
            _currentFrameWidth = format.Width;
            // Without a running WPF application the sizes are still stored, but the button is not
            // updated.
            if (System.Windows.Application.Current != null && System.Windows.Application.Current.Dispatcher != null)
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(delegate
                {
                    _showReferenceProfilesButton.IsEnabled = ReferenceFrameValid() && _cursor.Tracking != 0;
                }));
            }
        }

        /// <summary>
        /// Detaches from the outgoing raw data source. The field is copied to a local first so that
        /// the null check and the unregister act on the same reference.
        /// </summary>
        private void DataSourceChanging(object sender)
        { 
            var rds = _rds;
            if (rds != null)
            {
                rds.RemoveCallbackSafe(_rdsRouter);
            }
            // Clearing both fields lets DataSourceChanged bind a new pair.
            _rds = null;
            _rdsRouter = null;
        }

        /// <summary>
        /// Enables the current-crosshair control only while the crosshair's tracking value is
        /// non-zero. It is subscribed only outside the analysis application.
        /// </summary>
        private void CrosshairTrackingChanged(object sender)
        {
            if (System.Windows.Application.Current != null && System.Windows.Application.Current.Dispatcher != null)
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(delegate
                {
                    _currentCrosshair.IsEnabled = (_crosshair.Tracking != 0);
                }));
            }
        }

        /// <summary>
        /// Flips the cursor's flag instead of reading the button state. The button is re-checked
        /// from the model in ShowProfilesChange.
        /// </summary>
        private void _showDisplayProfilesButton_Click(object sender, RoutedEventArgs e)
        {
            if (_firedFromServer)
            {
                return;
            }
            _cursor.ShowProfiles = !_cursor.ShowProfiles;
        }

        private void _showReferenceProfilesButton_Click(object sender, RoutedEventArgs e)
        {
            if (_firedFromServer)
            {
                return;
            }
            _cursor.ShowReferenceProfiles = !_cursor.ShowReferenceProfiles;
        }

        /// <summary>
        /// The flag is set before the delegate is queued and cleared inside it, so it covers the
        /// whole gap until IsChecked is updated. The delegate then signals the init wait.
        /// </summary>
        private void ShowRefProfilesChange(object sender)
        {
            _firedFromServer = true;
            if (System.Windows.Application.Current != null && System.Windows.Application.Current.Dispatcher != null)
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(delegate
                {
                    _showReferenceProfilesButton.IsChecked = _cursor.ShowReferenceProfiles;
                    _firedFromServer = false;
                    _showReferenceProfilesChangeEvent.Set();
                }));
            }
        }

        private void ShowProfilesChange(object sender)
        {
            _firedFromServer = true;
            if (System.Windows.Application.Current != null && System.Windows.Application.Current.Dispatcher != null)
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(delegate
                {
                    _showDisplayProfilesButton.IsChecked = _cursor.ShowProfiles;
                    _firedFromServer = false;
                    _showDisplayProfilesChangeEvent.Set();
                }));
            }
        }

        /// <summary>
        /// Tracking is read on the callback thread and captured, so the delegate applies the value
        /// seen at notification time. Zoom and display profiles follow tracking alone, while
        /// reference profiles also need ReferenceFrameValid.
        /// </summary>
        private void CursorTrackingChange(object sender)
        {
            bool cursorTrackingEnabled = _cursor.Tracking != 0;
            if (System.Windows.Application.Current != null && System.Windows.Application.Current.Dispatcher != null)
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(delegate
                {
                    _zoomToCursorButton.IsEnabled = cursorTrackingEnabled;
                    _showDisplayProfilesButton.IsEnabled = cursorTrackingEnabled;
                    _showReferenceProfilesButton.IsEnabled = ReferenceFrameValid() && cursorTrackingEnabled;
                }));
            }
            
        }

        /// <summary>
        /// Same pattern as ShowProfilesChange, for the zoom-to-cursor flag and its init event.
        /// </summary>
        private void ZoomToCursorChange(object sender)
        {
            _firedFromServer = true;
            if (System.Windows.Application.Current != null && System.Windows.Application.Current.Dispatcher != null)
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(delegate
                {
                    _zoomToCursorButton.IsChecked = _cursor.ZoomToCursor;
                    _firedFromServer = false;
                    _zoomToCursorChangeEvent.Set();
                }));
            }
        }

        private void _zoomToCursor_Click(object sender, RoutedEventArgs e)
        {
            if (_firedFromServer)
            {
                return;
            }
            _cursor.ZoomToCursor = !_cursor.ZoomToCursor;
        }

        #region Reference Profile Available Stuff
        /// <summary>
        /// We only allow the Reference Profile to be enabled when the reference matches the current frame dimensions
        /// so we need to know when the reference is saved, when the data source changes and when we start
        /// so that we can set the ribbon correctly.
        /// </summary>
        private void ReferenceAvailable(object sender)
        {
            if (!(sender is IFrameBuffer))
            {
                throw new ArgumentException("Expecting and IFrameBuffer here");
            }
            var frameBuffer = sender as IFrameBuffer;
            // Only the reference frame's size is kept. It is compared with the current format in
            // ReferenceFrameValid.
            var referenceFormat = frameBuffer.GetSpecialFrame("Reference");
            _referenceFrameHeight = referenceFormat.Height;
            _referenceFrameWidth = referenceFormat.Width;

            // Uses this control's own dispatcher at Render priority, unlike the
            // Application.Current dispatcher at Send priority used by the cursor handlers.
            base.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(delegate
            {
                _showReferenceProfilesButton.IsEnabled = ReferenceFrameValid() && _cursor.Tracking != 0;
            }));

        }
        #endregion

        /// <summary>
        /// Pushes the model's backplanes flag into the check box with _firedFromServer set around
        /// the assignment, all inside the UI-thread action. The Checked handler therefore sees the
        /// flag and does nothing.
        /// </summary>
        private void _beamDisplay3DRouter_ShowBackplanesChange(object sender)
        {
            UserInterfaceTask.OnMain.Invoke(new Action(() =>
            {
                _firedFromServer = true;
                _showBackPlaneCheckBox.IsChecked = _beamDisplay3D.ShowBackplanes;
                _firedFromServer = false;
                _showBackplanesChangeEvent.Set();
            }));
        }
        /// <summary>
        /// Toggles the model instead of copying IsChecked, so the result depends on the box and
        /// model being in step.
        /// </summary>
        private void _showBackPlaneCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (_firedFromServer)
            {
                return;
            }
            _beamDisplay3D.ShowBackplanes = !_beamDisplay3D.ShowBackplanes;
        }

        /// <summary>
        /// Same pattern as the backplanes handler, for the 2D-elements flag and its init event.
        /// </summary>
        private void _beamDisplay3DRouter_Show2DElementsChange(object sender)
        {
            UserInterfaceTask.OnMain.Invoke(new Action(() =>
            {
                _firedFromServer = true;
                _show2DElementsCheckBox.IsChecked = _beamDisplay3D.Show2DElements;
                _firedFromServer = false;
                _show2DElementsChangeEvent.Set();
            }));
        }

        private void _show2DElementsCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (_firedFromServer)
            {
                return;
            }
            _beamDisplay3D.Show2DElements = !_beamDisplay3D.Show2DElements;
        }

        /// <summary>
        /// True only when a reference has been seen (non-zero size) and both its width and height
        /// equal the current frame's. Example: reference 640x480 with current 640x480 gives true,
        /// and current 800x600 gives false. Both at 0x0 gives false because of the zero checks.
        /// </summary>
        private bool ReferenceFrameValid()
        {
            return      _referenceFrameHeight != 0 
                     && _referenceFrameHeight == _currentFrameHeight
                     && _referenceFrameWidth != 0
                     && _referenceFrameWidth == _currentFrameWidth;
        }

        #region Origin Stuff

        /// <summary>
        /// Copies the clicked drop-down item's header onto the main origin button, then maps that
        /// header text to an origin type. The cast expects the sender to be a ButtonDropDown.
        /// </summary>
        private void OriginMode_Click(object sender, RoutedEventArgs e)
        {
            _originModeButton.Header = (sender as ButtonDropDown).Header;
            SetCustomOrigin();
        }

        /// <summary>
        /// Shows the model's origin type as header text on the UI thread.
        /// </summary>
        private void OriginChange(object sender)
        {
            var origin = sender as IOrigin;
            if(origin == null)
            {
                throw new ArgumentException("Expecting an IOrigin here");
            }
            base.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render,
                                        new ThreadStart(delegate
            {
                switch (origin.OriginType)
                {
                    case OriginTypes.BOTTOM_LEFT:
                    // Default shares the bottom-left branch, so any other type is shown as
                    // bottom-left.
                    default:
                        _originModeButton.Header = Properties.Resources.originModeBottomLeft;
                    break;
                    case OriginTypes.CENTER:
                        _originModeButton.Header = Properties.Resources.originModeCenter;
                    break;
                    case OriginTypes.CURRENT_CROSSHAIR:
                        _originModeButton.Header = Properties.Resources.originModeCustom;
                    break;
                }
            }));
        }

        /// <summary>
        /// Compares the header text with the localized resource strings. A header that matches none
        /// leaves the origin unchanged. Because the match is textual, the drop-down headers must
        /// equal these resource values exactly.
        /// </summary>
        private void SetCustomOrigin()
        {
            if(_originModeButton.Header.ToString() == Properties.Resources.originModeBottomLeft)
            {
                _origin.OriginType =  OriginTypes.BOTTOM_LEFT ;
            }
            else if (_originModeButton.Header.ToString() == Properties.Resources.originModeCurrent)
            {
                _origin.OriginType = OriginTypes.CURRENT_CROSSHAIR;
            }
            else if (_originModeButton.Header.ToString() == Properties.Resources.originModeCenter)
            {
                _origin.OriginType = OriginTypes.CENTER;
            }
        }
        #endregion

        /// <summary>
        /// Writes the numeric control's value to the 3D model, truncated to int, so 12.7 becomes
        /// 12. If the conversion throws, for example OverflowException for a decimal beyond int
        /// range, the model gets int.MaxValue instead.
        /// </summary>
        private void _beamDisplay3DRouter_ResolutionChange(object sender, System.Windows.RoutedPropertyChangedEventArgs<decimal> e)
        {
            if (_firedFromServer)
            {
                return;
            }
            try
            {
                _beamDisplay3D.Resolution = (int)_resolution.Value;
            }
            catch
            {
                _beamDisplay3D.Resolution = int.MaxValue;
            }
        }

        /// <summary>
        /// Unlike the 3D check-box handlers, the flag is set before the UI action is queued and
        /// cleared inside it.
        /// </summary>
        private void _resolutionRouter_ResolutionChange(object sender)
        {
            _firedFromServer = true;
            UserInterfaceTask.OnMain.Invoke(new Action(() =>
            {
                _resolution.Value = _beamDisplay3D.Resolution;
                _firedFromServer = false;
                _resolutionChangeEvent.Set();
            }));
        }

        #region IVisibilityPersistence Members

        public string VisibilityPersistenceString
        {
            // Visibility is persisted under the name of the properties ribbon bar privilege, which
            // is the same for every instance, unlike UniqueKey.
            get { return BeamDisplayPrivileges.PROPERTIES_RIBBONBAR_PRIVILEGE.ToString(); }
        }

        #endregion

        #region IUniqueKey Members

        public string UniqueKey
        {
            get { return _uniqueKey; }
        }

        #endregion

        #region IInitialized Members

        public void InitializeDone()
        {
            // The waits run one after another for up to 10 s each, so the worst case is 60 s. A
            // timed-out wait is ignored and initialization simply continues.
            const int timeout = 10000;
            // Each wait returns early once its change handler has set the event. An event set
            // before this call leaves its wait with nothing to block on.
            _showDisplayProfilesChangeEvent.WaitOne(timeout);
            _showReferenceProfilesChangeEvent.WaitOne(timeout);
            _zoomToCursorChangeEvent.WaitOne(timeout);
            _show2DElementsChangeEvent.WaitOne(timeout);
            _showBackplanesChangeEvent.WaitOne(timeout);
            _resolutionChangeEvent.WaitOne(timeout);
            _spatialSettingsChangeEvent.WaitOne(timeout);
        }

        #endregion



    }
}
