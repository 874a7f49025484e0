using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using EvsaLix.Extensions;
using Fenreria.BeamDisplay.UI.Routers;
using Fenreria.Interfaces;
using Fenreria.Interfaces.BeamDisplay;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.BeamDisplay.UI
{
    /// <summary>
    /// The 3D beam display window, which this commit lacks and the beam display's tab and the
    /// export (088, through the 3D model) use: it shows the 3D model's mesh of the latest frame,
    /// coloured with the 2D model's image, with the backplanes when asked, and hands the model its
    /// grid when an export asks for the picture. The model is built only while the window is seen.
    /// Its plain reading of the view: the camera stands at the origin and looks at the mesh, which
    /// the pan moves (X and Z across, Y away) and the rotation turns about its middle; the tilt is
    /// the view's up direction, against which the beam's peaks (negative Z) rise, and the zoom its
    /// field of view in degrees (the wheel zooms). The cursor and apertures are not drawn over it.
    /// </summary>
    public partial class BeamDisplay3DDockWindow : IVisibilityPersistence
    {
        private readonly IBeamDisplay2D _beamDisplay2D;
        private readonly IBeamDisplay3D _beamDisplay3D;
        private readonly IPan3D _pan;
        private readonly IZoom _zoom;
        private readonly IRotate3D _rotate;
        private readonly ITilt3D _tilt;
        private readonly BeamDisplay3DChangeRouter _beamDisplayRouter = new BeamDisplay3DChangeRouter();
        private readonly PanChange3DRouter _panRouter = new PanChange3DRouter();
        private readonly ZoomChangeRouter _zoomRouter = new ZoomChangeRouter();
        private readonly Rotate3DChangeRouter _rotateRouter = new Rotate3DChangeRouter();
        private readonly Tilt3DChangeRouter _tiltRouter = new Tilt3DChangeRouter();
        private readonly BeamDisplayExportRouter _exportRouter = new BeamDisplayExportRouter();

        public BeamDisplay3DDockWindow(ICoreLogicTrunk beamDisplayTrunk)
        {
            InitializeComponent();
            Header = Properties.Resources._3DBeamDisplay;
            _beamDisplay2D = beamDisplayTrunk.GetInterfaceX(BeamDisplayInterfaces.BEAM_DISPLAY_2D.ToString()) as IBeamDisplay2D;
            _beamDisplay3D = beamDisplayTrunk.GetInterfaceX(BeamDisplayInterfaces.BEAM_DISPLAY_3D.ToString()) as IBeamDisplay3D;
            _pan = beamDisplayTrunk.GetInterfaceX(BeamDisplayInterfaces.PAN3D.ToString()) as IPan3D;
            _zoom = beamDisplayTrunk.GetInterfaceX(BeamDisplayInterfaces.ZOOM3D.ToString()) as IZoom;
            _rotate = beamDisplayTrunk.GetInterfaceX(BeamDisplayInterfaces.ROTATE3D.ToString()) as IRotate3D;
            _tilt = beamDisplayTrunk.GetInterfaceX(BeamDisplayInterfaces.TILT3D.ToString()) as ITilt3D;

            _beamDisplayRouter.MeshChange += sender => UserInterfaceTask.OnMain.Invoke(ShowMesh);
            _beamDisplayRouter.ShowBackplanesChange += sender => UserInterfaceTask.OnMain.Invoke(ShowBackplanes);
            _panRouter.TranslationChange += sender => ApplyView();
            _zoomRouter.ScaleChange += sender => ApplyView();
            _rotateRouter.RotationChange += sender => ApplyView();
            _tiltRouter.TiltChange += sender => ApplyView();
            _exportRouter.Get3DExportImg += sender => UserInterfaceTask.OnMain.Invoke(() => ((IBeamDisplayExport)_beamDisplay3D).LayoutRoot = _grid);

            _beamDisplay3D.AddCallback(_beamDisplayRouter);
            _beamDisplay3D.AddCallback(_exportRouter);
            foreach (var router in new IServerChange[] { _panRouter, _zoomRouter, _rotateRouter, _tiltRouter })
            {
                _pan.AddCallback(router);
            }
        }

        public string VisibilityPersistenceString => BeamDisplayUIInterfaces.BEAM_DISPLAY_3D_DOCK_WINDOW.ToString();

        private async Task ShowMesh()
        {
            var mesh = _beamDisplay3D.Mesh;
            _beam.Geometry = mesh;
            if (mesh != null)
            {
                var bounds = mesh.Bounds;
                _beam.Material = new DiffuseMaterial(new ImageBrush(await _beamDisplay2D.GetImage())
                {
                    ViewportUnits = BrushMappingMode.Absolute,
                    Viewport = new Rect(bounds.X, bounds.Y, bounds.SizeX, bounds.SizeY),
                });
            }

            ShowBackplanes();
            ApplyView();
        }

        /// <summary>
        /// The backplanes stand behind the mesh along its far x and y edges, as high as its
        /// highest peak.
        /// </summary>
        private void ShowBackplanes()
        {
            _backplanes.Children.Clear();
            var mesh = _beamDisplay3D.Mesh;
            if (!_beamDisplay3D.ShowBackplanes || mesh == null)
            {
                return;
            }

            var b = mesh.Bounds;
            var material = new DiffuseMaterial(new SolidColorBrush(Color.FromArgb(64, 128, 128, 128)));
            _backplanes.Children.Add(Plane(new Point3D(b.X, b.Y + b.SizeY, 0), new Vector3D(b.SizeX, 0, 0), new Vector3D(0, 0, b.Z), material));
            _backplanes.Children.Add(Plane(new Point3D(b.X + b.SizeX, b.Y, 0), new Vector3D(0, b.SizeY, 0), new Vector3D(0, 0, b.Z), material));
        }

        private static ModelVisual3D Plane(Point3D corner, Vector3D along, Vector3D up, Material material)
        {
            var mesh = new MeshGeometry3D
            {
                Positions = new Point3DCollection { corner, corner + along, corner + along + up, corner + up },
                TriangleIndices = new Int32Collection { 0, 1, 2, 0, 2, 3 },
            };
            return new ModelVisual3D { Content = new GeometryModel3D(mesh, material) { BackMaterial = material } };
        }

        private void ApplyView()
        {
            var mesh = _beamDisplay3D.Mesh;
            var middle = mesh == null ? new Point3D() : new Point3D(mesh.Bounds.X + mesh.Bounds.SizeX / 2, mesh.Bounds.Y + mesh.Bounds.SizeY / 2, 0);
            var transform = new Transform3DGroup();
            transform.Children.Add(new TranslateTransform3D(-middle.X, -middle.Y, 0));
            transform.Children.Add(new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0, 0, 1), _rotate.RotationAngle)));
            transform.Children.Add(new TranslateTransform3D((Vector3D)_pan.Translation));
            _model.Transform = transform;

            _camera.LookDirection = (Vector3D)_pan.Translation;
            _camera.UpDirection = -_tilt.Tilt;
            _camera.FieldOfView = _zoom.Scale;
        }

        private async void DockWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _beamDisplay3D.Active = (bool)e.NewValue;
            if (_beamDisplay3D.Active)
            {
                await ShowMesh();
            }
        }

        private void _grid_MouseWheel(object sender, MouseWheelEventArgs e) => _zoom.ZoomScaleBy(e.Delta);
    }
}
