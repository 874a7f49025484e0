/*
 * Shows a thumbnail of the 2D beam image, with a draggable rectangle marking the part that is
 * visible in the main 2D dock window and a marker at the result origin. Pan, zoom, origin and
 * image-change events arrive through routers and are marshalled to the UI thread. There they
 * recompute the rectangle (UpdatePicture), move the marker (UpdateOrigin) or reload the image
 * (HandleFrame). As a frame computer, the window keeps the latest frame from ReceiveFrame and
 * draws it in ComputeFrame. Model callbacks are registered when the control loads and released by
 * RemoveCallbacks; dragging the rectangle writes back to the pan model and the mouse wheel drives
 * the zoom model.
 */
using EvsaLix.Extensions;
using DevComponents.WpfDock;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Fenreria.Interfaces;
using Fenreria.Interfaces.BeamDisplay;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.Shared.UI;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.BeamDisplay.UI
{
    /// <summary>
    /// Interaction logic for BeamDisplayPanZoomWindow.xaml
    /// </summary>
    [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
    public partial class BeamDisplayPanZoomWindow : IFrameComputer, IServerChange, IUniqueKey, IVisibilityPersistence
    {
        /// <summary>
        /// Returns the name of the 2D pan/zoom ribbon-bar privilege as this window's visibility
        /// persistence key.
        /// </summary>
        public string VisibilityPersistenceString
        {
            get { return BeamDisplayPrivileges.PANZOOM2D_RIBBONBAR_PRIVILEGE.ToString(); }
        }

        /// <summary>
        /// Asks the pan model to re-raise its translation through _panRouter, which reaches
        /// TranslationChange and redraws the rectangle.
        /// </summary>
        private void _panZoomWindow_Selected(object sender, RoutedEventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// A fresh GUID per instance, so separate windows get distinct keys.
        /// </summary>
        public string UniqueKey { get; } = Guid.NewGuid().ToString();
        private readonly IBeamDisplay2D _beamDisplay2DModel;
        private readonly IManageFrameComputers _manageFrameComputers;
        private readonly IPan2D _pan2D;
        /// <summary>
        /// The routers are subscribed in the constructor but only registered with the models in
        /// AddCallbacksAndRefresh, so model events reach this window only after it has loaded.
        /// </summary>
        private readonly PanChangeRouter _panRouter = new PanChangeRouter();
        private readonly IZoom _zoom;
        private readonly ZoomChangeRouter _zoomRouter = new ZoomChangeRouter();
        /// <summary>
        /// Latest frame from ReceiveFrame; HandleFrame shows the image only when this is non-null
        /// and has data.
        /// </summary>
        private IFrame _currentFrame;
        /// <summary>
        /// Last mouse position in thumbnail-image coordinates, used as the anchor for the next drag
        /// delta.
        /// </summary>
        private Point _lastPosition = new Point(0, 0);
        private readonly BeamDisplay2DChangeRouter _beamDisplay2DChangeRouter = new BeamDisplay2DChangeRouter();
        private readonly IOrigin _origin;
        private readonly OriginChangeRouter _originChange = new OriginChangeRouter();

        /// <summary>
        /// Main 2D window whose grid and image sizes set the rectangle's size and how pan
        /// translations map onto the thumbnail.
        /// </summary>
        private readonly BeamDisplay2DDockWindow _beamDisplay2DDockWindow;

        /// <summary>
        /// Only called by designer
        /// </summary>
        public BeamDisplayPanZoomWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Resolves the 2D model, pan, zoom and frame-computer manager from the trunk by name. The
        /// manager stays null when there is no data-source trunk, while a missing result translator
        /// or origin throws InvalidOperationException. Handlers are hooked here, but model
        /// registration waits for Loaded.
        /// </summary>
        public BeamDisplayPanZoomWindow(BeamDisplay2DDockWindow w, ICoreLogicTrunk beamDisplayTrunk)
        {
            InitializeComponent();
            _beamDisplay2DModel = (beamDisplayTrunk).GetInterfaceX(BeamDisplayInterfaces.BEAM_DISPLAY_2D.ToString()) as IBeamDisplay2D;

            ICoreLogicTrunk coreLogicTrunk = (beamDisplayTrunk).GetInterfaceX(nameof(DataSourceInterfaces.DATA_SOURCE_TRUNK)) as ICoreLogicTrunk;
            _manageFrameComputers = (((coreLogicTrunk != null) ? coreLogicTrunk.GetInterfaceX(DataSourceInterfaces.FRAME_COMPUTER_MANAGER.ToString()) : null) as IManageFrameComputers);
            
            _beamDisplay2DDockWindow = w;

            _pan2D = (beamDisplayTrunk).GetInterfaceX(BeamDisplayInterfaces.PAN2D.ToString()) as IPan2D;
            _zoom = (beamDisplayTrunk).GetInterfaceX(BeamDisplayInterfaces.ZOOM2D.ToString()) as IZoom;

            // Resizing the main window's grid changes the visible area, so the rectangle is
            // recomputed.
            _beamDisplay2DDockWindow._grid.SizeChanged += _grid_SizeChanged;

            _panRouter.TranslationChange += TranslationChange;
            _zoomRouter.ScaleChange += ScaleChange;

            _beamDisplay2DChangeRouter.ImageChange += _beamDisplay2DChangeRouter_ImageChange;

            // Nearest-neighbour scaling and aliased edges keep the shrunken beam image's pixels
            // blocky rather than blurred.
            RenderOptions.SetBitmapScalingMode(_beamDisplay2DImage, BitmapScalingMode.NearestNeighbor);
            RenderOptions.SetEdgeMode(_beamDisplay2DImage, EdgeMode.Aliased);

            Loaded += BeamDisplayPanZoomWindow_Loaded;
            AutoHideOpenChanged += FocusChanged;
            DockParentChanged += ParentChanged;

            ICoreLogicTrunk resultTranslatorTrunk = (beamDisplayTrunk).GetInterfaceX(nameof(ResultEngineInterfaces.RESULT_TRANSLATOR)) as ICoreLogicTrunk;
            if (resultTranslatorTrunk == null)
            {
                throw new InvalidOperationException("BeamDisplayPanZoomWindow was unable to get the ResultTranslatorCLT from the BeamDisplayTrunk");
            }

            _origin = resultTranslatorTrunk.GetInterfaceX(ResultTranslatorInterfaces.ORIGIN.ToString()) as IOrigin;
            if (_origin == null)
            {
                throw new InvalidOperationException("BeamDisplayPanZoomWindow was unable to get the Origin object from the ResultTranslatorCLT");
            }

            _originChange.OriginChange += _originChange_OriginChange;
        }

        /// <summary>
        /// The redraw is queued on the UI thread before it touches any controls.
        /// </summary>
        private void TranslationChange(object sender)
        {
            UserInterfaceTask.OnMain.Invoke(async () =>
                {
                    await UpdatePicture();
                });
        }

        private void ScaleChange(object sender)
        {
            UserInterfaceTask.OnMain.Invoke(async () =>
                {
                    await UpdatePicture();
                });
        }

        /// <summary>
        /// Acts only when docked in a tab group, and passes false so the frame is drawn without
        /// HandleFrame's visibility checks.
        /// </summary>
        private async void SelectionChanged(object o, SelectionChangedEventArgs e)
        {
            if (Parent is DockWindowGroup)
            {
                await HandleFrame(false);
            }
        }

        /// <summary>
        /// Subscribes to selection changes of a new DockWindowGroup parent, so switching tabs
        /// reloads the frame.
        /// </summary>
        private void ParentChanged(object o, EventArgs e)
        {
            var selectorParent = Parent as DockWindowGroup;

            if (selectorParent != null)
            {
                selectorParent.SelectionChanged += SelectionChanged;
            };
        }

        private async void FocusChanged(object o, EventArgs e)
        {
            await HandleFrame();
        }

        /// <summary>
        /// Registers with the frame-computer manager and the pan, zoom, origin and 2D models; a
        /// false return from the origin registration throws. Ends with Refresh so the rectangle
        /// matches the current pan at once. RemoveCallbacks undoes each of these registrations.
        /// </summary>
        public void AddCallbacksAndRefresh()
        {
            _manageFrameComputers.AddFrameComputer(this);

            _pan2D.AddCallback(_panRouter);
            _zoom.AddCallback(_zoomRouter);
            if (!_origin.AddCallback(_originChange))
            {
                throw new InvalidOperationException("BeamDisplayPanZoomWindow was unable to register for Origin change events");
            }

            _beamDisplay2DModel.AddCallback(_beamDisplay2DChangeRouter);

            Refresh();
        }

        public void Refresh()
        {
            _pan2D.EventRefresh(_panRouter);
        }

        public void RemoveCallbacks()
        {
            _manageFrameComputers.RemoveFrameComputer(this);
            _pan2D.RemoveCallback(_panRouter);
            _zoom.RemoveCallback(_zoomRouter);
            _origin.RemoveCallback(_originChange);
            _beamDisplay2DModel.RemoveCallback(_beamDisplay2DChangeRouter);
        }

        private void BeamDisplayPanZoomWindow_Loaded(object sender, RoutedEventArgs e)
        {
            AddCallbacksAndRefresh();
        }

        private async void _grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            await UpdatePicture();
        }

        private void _beamDisplay2DChangeRouter_ImageChange(object sender)
        {
            UserInterfaceTask.OnMain.Invoke(async () =>
                {
                    // Picture update is not required, called in HandleFrame()
                    await HandleFrame();
                });
        }

        /// <summary>
        /// Only on becoming visible: redraws what was skipped while hidden, since HandleFrame and
        /// UpdatePicture return early when the window is not visible.
        /// </summary>
        private async void BeamDisplayPanZoomWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                Refresh();
                await HandleFrame();
                await UpdatePicture();
            }
        }

        /// <summary>
        /// Size of the image in the main 2D window; the grid sizes below also include the margin
        /// around that image.
        /// </summary>
        private double DisplayWindowImageHeight
        {
            get { return _beamDisplay2DDockWindow._beamDisplay2DImage.ActualHeight; }
        }

        private double DisplayWindowImageWidth
        {
            get { return _beamDisplay2DDockWindow._beamDisplay2DImage.ActualWidth; }
        }

        private double DisplayWindowGridHeight
        {
            get { return _beamDisplay2DDockWindow._grid.ActualHeight; }
        }

        private double DisplayWindowGridWidth
        {
            get { return _beamDisplay2DDockWindow._grid.ActualWidth; }
        }

        /// <summary>
        /// Places _rectangle over the thumbnail so it covers the main window's grid area at the
        /// current zoom and pan. It first moves the origin marker and forces layout so the
        /// ActualWidth/ActualHeight values it reads are current.
        /// </summary>
        private async Task UpdatePicture()
        {
            if (Visibility != Visibility.Visible)
                return;

            await UpdateOrigin();

            Layout_Root.UpdateLayout();

            double scale = _zoom.Scale;
            // Ratio of main image size to thumbnail image size; a 600-wide main image over a
            // 150-wide thumbnail gives scaleX 4.
            double scaleY = DisplayWindowImageHeight / _beamDisplay2DImage.ActualHeight;
            double scaleX = DisplayWindowImageWidth / _beamDisplay2DImage.ActualWidth;

            // this is to get an even pixel location to put the measuring box
            double compensateHeight = (DisplayWindowGridHeight - DisplayWindowImageHeight) / scale / scaleY;
            double compensateWidth = (DisplayWindowGridWidth - DisplayWindowImageWidth) / scale / scaleX;

            // Image size plus grid margin reduces to grid size / scale / ratio: an 800-wide grid
            // at zoom 2 with scaleX 4 gives 75 + 25 = 100 thumbnail units.
            double rectangleHeight = ((DisplayWindowImageHeight / scale / scaleY) + compensateHeight);
            double rectangleWidth = ((DisplayWindowImageWidth / scale / scaleX) + compensateWidth);

            // Pan is converted to thumbnail units and negated, then the rectangle is centred on
            // the thumbnail image and shifted by that image's offset inside Layout_Root.
            // Translation X -40, a 150-wide thumbnail, a 100-wide rectangle and a 200-wide
            // Layout_Root give 10 + 25 + 25 = 60.
            double tX = -_pan2D.Translation.X / scaleX;
            tX += (_beamDisplay2DImage.ActualWidth - rectangleWidth) / 2;
            tX += (Layout_Root.ActualWidth - _beamDisplay2DImage.ActualWidth) / 2;

            double tY = -_pan2D.Translation.Y / scaleY;
            tY += (_beamDisplay2DImage.ActualHeight - rectangleHeight) / 2;
            tY += (Layout_Root.ActualHeight - _beamDisplay2DImage.ActualHeight) / 2;

            // When the sizes are still zero, 0/0 divisions yield NaN; the rectangle then keeps its
            // previous placement.
            if (double.IsNaN(rectangleHeight) ||
                double.IsNaN(rectangleWidth) ||
                double.IsNaN(tX) ||
                double.IsNaN(tY))
                return;

            _rectangle.Height = rectangleHeight;
            Canvas.SetTop(_rectangle, tY);
            _rectangle.Width = rectangleWidth;
            Canvas.SetLeft(_rectangle, tX);

        }

        /// <summary>
        /// Gets called if the Origin changes
        /// </summary>
        private void _originChange_OriginChange(object sender)
        {
            // Marshalled to the UI thread; only the marker moves, and the rectangle is left as it
            // is.
            UserInterfaceTask.OnMain.Invoke(async () =>
                {
                    await UpdateOrigin();
                });
        }

        /// <summary>
        /// OriginCenter is in bitmap pixels, so it is divided by the bitmap-to-thumbnail ratio and
        /// added to the thumbnail's top-left corner in Layout_Root. A 1024-pixel bitmap shown 256
        /// wide gives ratio 4, so origin X 400 lands 100 units right of the image edge.
        /// </summary>
        private async Task UpdateOrigin()
        {
            if (!_beamDisplay2DImage.IsVisible)
                return;

            var image = await _beamDisplay2DModel.GetImage();
            
            if (image == null)
                return;

            double scaleX = image.Width / _beamDisplay2DImage.ActualWidth;
            double scaleY = image.Height / _beamDisplay2DImage.ActualHeight;

            // PointToScreen throws when the visual has no presentation source, so the marker is
            // left in place until the image is connected.
            if (PresentationSource.FromVisual(_beamDisplay2DImage) == null)
                return;

            // Maps the thumbnail's corner through screen coordinates into Layout_Root, whose
            // canvas positions the marker.
            Point p = _beamDisplay2DImage.PointToScreen(new Point(0.0, 0.0));
            p = Layout_Root.PointFromScreen(p);

            p.X += _origin.OriginCenter.X / scaleX;
            p.Y += _origin.OriginCenter.Y / scaleY;

            Canvas.SetLeft(_originImage, p.X);
            Canvas.SetTop(_originImage, p.Y);
        }

        #region mouse

        /// <summary>
        /// Maps the Layout_Root point into the rectangle's own space; strict comparisons exclude
        /// the border itself.
        /// </summary>
        private bool GridPointInRectangle(Point p)
        {
            Point p2 = Layout_Root.TranslatePoint(p, _rectangle);

            return p2.X > 0 && p2.Y > 0 && p2.X < _rectangle.Width && p2.Y < _rectangle.Height;
        }

        /// <summary>
        /// Pans only while the thumbnail holds capture with the left button down. The delta is
        /// reversed and scaled by the main-to-thumbnail height ratio, which is used for both axes:
        /// a 10-pixel drag right at ratio 0.25 lowers translation X by 40. With matching width
        /// ratio, UpdatePicture maps this back to 10 pixels of rectangle movement.
        /// </summary>
        private void _grid_MouseMove(object sender, MouseEventArgs e)
        {
            Point newPosition = e.GetPosition(_beamDisplay2DImage);

            if (Mouse.Captured == _beamDisplay2DImage && e.LeftButton == MouseButtonState.Pressed)
            {
                double dx = _lastPosition.X - newPosition.X;
                double dy = _lastPosition.Y - newPosition.Y;

                double scale = _beamDisplay2DImage.ActualHeight / DisplayWindowImageHeight;

                double xNewTranslation = _pan2D.Translation.X + (dx / scale);
                double yNewTranslation = _pan2D.Translation.Y + (dy / scale);

                _pan2D.Translation = new Point(xNewTranslation, yNewTranslation);
            }

            // Updated on every move, so each drag step is measured from the previous event.
            _lastPosition = newPosition;
        }

        /// <summary>
        /// Starts a drag only when the press lands inside the visible rectangle. Capture keeps move
        /// events coming after the pointer leaves the thumbnail, and SuspendFrames pauses frames
        /// until mouse-up or loss of capture.
        /// </summary>
        private void _grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_rectangle.Visibility == Visibility.Visible && e.LeftButton == MouseButtonState.Pressed &&
                GridPointInRectangle(e.GetPosition(Layout_Root)))
            {
                _beamDisplay2DImage.Cursor = Cursors.ScrollAll;
                _lastPosition = e.GetPosition(_beamDisplay2DImage);
                Mouse.Capture(_beamDisplay2DImage);
                _manageFrameComputers.SuspendFrames = true;
            }
        }

        /// <summary>
        /// Handles capture being taken away without a mouse-up, so frames are not left suspended.
        /// </summary>
        private void Layout_Root_LostMouseCapture(object sender, MouseEventArgs e)
        {
            _beamDisplay2DImage.Cursor = Cursors.Arrow;
            Mouse.Capture(null);
            _manageFrameComputers.SuspendFrames = false;
        }

        private void _grid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _beamDisplay2DImage.Cursor = Cursors.Arrow;
            Mouse.Capture(null);
            _manageFrameComputers.SuspendFrames = false;
        }

        private async void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            await UpdatePicture();
        }

        /// <summary>
        /// The wheel delta goes straight to the zoom model; the resulting scale event redraws the
        /// rectangle via ScaleChange.
        /// </summary>
        private void Layout_Root_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            _zoom.ZoomScaleBy(e.Delta);
        }
        #endregion

        public FrameComputingPriority ComputingPriority
        {
            get { return FrameComputingPriority.DISPLAY; }
        }

        /// <summary>
        /// Only stores the frame; drawing happens later on the UI thread through ComputeFrame.
        /// </summary>
        public void ReceiveFrame(IFrame frame)
        {
            _currentFrame = frame;
        }

        public void ComputeFrame()
        {
            UserInterfaceTask.OnMain.Invoke(async () =>
            {
                await HandleFrame();
            });
        }

        /// <summary>
        /// Shows the current image when the stored frame has data; otherwise it clears the image
        /// and hides the canvas. It then recomputes the rectangle. With the default argument, it
        /// returns early unless DockWindowVisible reports this window visible.
        /// </summary>
        private async Task HandleFrame(bool ignoreIfNotVisible = true)
        {
            if (ignoreIfNotVisible)
            {
                // window is invisible or this is not the top window
                if ((Visibility != Visibility.Visible) ||
                     !DockWindowVisible.IsVisible(this))
                        return;
            }

            if (_currentFrame != null && _currentFrame.HasData)
            {
                var image = await _beamDisplay2DModel.GetImage();

                _beamDisplay2DImage.Source = image;

                if (_canvas.Visibility == Visibility.Hidden)
                {
                    _canvas.Visibility = Visibility.Visible;
                }

            }
            else
            {
                _beamDisplay2DImage.Source = null;
                _canvas.Visibility = Visibility.Hidden;
            }

            await UpdatePicture();

        }
    }
}
