using System.Windows;
using System.Windows.Input;
using EvsaLix.Extensions;
using Fenreria.BeamDisplay.UI.Routers;
using Fenreria.Interfaces;
using Fenreria.Interfaces.BeamDisplay;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.BeamDisplay.UI
{
    /// <summary>
    /// The 2D beam display window, which this commit lacks and the beam display's tab, its pan and
    /// zoom window and the export (088, through the 2D model) use: it shows the 2D model's image of
    /// the latest frame, panned and zoomed as the trunk's pan and zoom say (the wheel zooms, a
    /// drag pans), and hands the model its grid when an export asks for the picture. Its plain
    /// form draws the image alone, without the cursor, crosshair and profiles over it.
    /// </summary>
    public partial class BeamDisplay2DDockWindow : IVisibilityPersistence
    {
        private readonly IBeamDisplay2D _beamDisplay2D;
        private readonly IPan2D _pan;
        private readonly IZoom _zoom;
        private readonly BeamDisplay2DChangeRouter _beamDisplayRouter = new BeamDisplay2DChangeRouter();
        private readonly PanChangeRouter _panRouter = new PanChangeRouter();
        private readonly ZoomChangeRouter _zoomRouter = new ZoomChangeRouter();
        private readonly BeamDisplayExportRouter _exportRouter = new BeamDisplayExportRouter();
        private Point? _dragFrom;

        public BeamDisplay2DDockWindow(ICoreLogicTrunk beamDisplayTrunk)
        {
            InitializeComponent();
            Header = Properties.Resources._2DBeamDisplay;
            _beamDisplay2D = beamDisplayTrunk.GetInterfaceX(BeamDisplayInterfaces.BEAM_DISPLAY_2D.ToString()) as IBeamDisplay2D;
            _pan = beamDisplayTrunk.GetInterfaceX(BeamDisplayInterfaces.PAN2D.ToString()) as IPan2D;
            _zoom = beamDisplayTrunk.GetInterfaceX(BeamDisplayInterfaces.ZOOM2D.ToString()) as IZoom;

            _beamDisplayRouter.ImageChange += sender => UserInterfaceTask.OnMain.Invoke(ShowImage);
            _panRouter.TranslationChange += sender => ApplyPanZoom();
            _zoomRouter.ScaleChange += sender => ApplyPanZoom();
            _exportRouter.Get2DExportImg += sender => UserInterfaceTask.OnMain.Invoke(() => ((IBeamDisplayExport)_beamDisplay2D).LayoutRoot = _grid);

            _beamDisplay2D.AddCallback(_beamDisplayRouter);
            _beamDisplay2D.AddCallback(_exportRouter);
            _pan.AddCallback(_panRouter);
            _zoom.AddCallback(_zoomRouter);
        }

        public string VisibilityPersistenceString => BeamDisplayUIInterfaces.BEAM_DISPLAY_2D_DOCK_WINDOW.ToString();

        private async System.Threading.Tasks.Task ShowImage()
        {
            if (DockWindowVisible.IsVisible(this))
            {
                _beamDisplay2DImage.Source = await _beamDisplay2D.GetImage();
            }
        }

        /// <summary>
        /// Zooms about the grid's middle and pans by the translation, in the grid's pixels; the pan
        /// may move the zoomed image until its edges reach the grid's.
        /// </summary>
        private void ApplyPanZoom()
        {
            var scale = _zoom.Scale;
            var slackX = _beamDisplay2DImage.ActualWidth * (scale - 1) / 2;
            var slackY = _beamDisplay2DImage.ActualHeight * (scale - 1) / 2;
            _panRouter.MinTranslation = new Point(-slackX, -slackY);
            _panRouter.MaxTranslation = new Point(slackX, slackY);
            _scaleTransform.ScaleX = _scaleTransform.ScaleY = scale;
            _translateTransform.X = _pan.Translation.X;
            _translateTransform.Y = _pan.Translation.Y;
        }

        private async void DockWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                await ShowImage();
            }
        }

        private void _grid_SizeChanged(object sender, SizeChangedEventArgs e) => ApplyPanZoom();

        private void _grid_MouseWheel(object sender, MouseWheelEventArgs e) => _zoom.ZoomScaleBy(e.Delta);

        private void _grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && _zoom.Scale > 1)
            {
                _dragFrom = e.GetPosition(_grid);
                _grid.CaptureMouse();
            }
        }

        private void _grid_MouseMove(object sender, MouseEventArgs e)
        {
            if (_dragFrom == null)
            {
                return;
            }

            var position = e.GetPosition(_grid);
            _pan.Translation = new Point(_pan.Translation.X + position.X - _dragFrom.Value.X, _pan.Translation.Y + position.Y - _dragFrom.Value.Y);
            _dragFrom = position;
        }

        private void _grid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _dragFrom = null;
            _grid.ReleaseMouseCapture();
        }
    }
}
