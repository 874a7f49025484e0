/*
 * A WPF ribbon bar that drives a 3D view's pan, zoom, tilt and rotation through services looked up
 * by name from a core logic trunk. The constructor registers router objects with the zoom and pan
 * services and asks them to refresh. Router events then copy ranges and values onto two sliders
 * while a flag stops those writes from being sent back, and each event signals a wait handle.
 * Repeat buttons nudge translation, tilt or rotation angle by a step that grows while one
 * direction is held, sharing one click counter and one last-direction string. InitializeDone
 * blocks until the first scale and translation updates arrive, or each wait times out.
 */
using Fenreria.Shared;
using Fenreria.Interfaces.BeamDisplay;
using EvsaLix.Results;
using DevComponents.WpfRibbon;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces;
using System.Windows.Media.Media3D;
using Fenreria.BeamDisplay.UI.Routers;
using System.Threading;

namespace Fenreria.BeamDisplay.UI
{
    /// <summary>
    /// Interaction logic for PanZoom3DRibbonBar.xaml
    /// </summary>
    public partial class PanZoom3DRibbonBar : RibbonBar, IVisibilityPersistence, IInitialized
    {
        private ICoreLogicTrunk _beamDisplayTrunk;
        private IPan3D _pan;
        private IZoom _zoom;
        private IRotate3D _rotate;
        private ITilt3D _tilt;
        private IBeamDisplay3D _beamDisplay3D;
        /// <summary>
        /// Shared by all three button groups; reset to zero on mouse or key down and incremented on
        /// each click that repeats the last direction.
        /// </summary>
        private int _clickCount;
        /// <summary>
        /// True while a router handler writes slider properties. Changing Minimum or Maximum can
        /// coerce Value and raise ValueChanged, so the flag also covers those writes.
        /// </summary>
        private bool _firedFromServer = false;
        private ZoomChangeRouter zoomRouter = new ZoomChangeRouter();
        private PanChange3DRouter panRouter = new PanChange3DRouter();
        /// <summary>
        /// Manual reset events stay signaled once set, so later calls to InitializeDone return at
        /// once.
        /// </summary>
        private ManualResetEvent _scaleChangeEvent = new ManualResetEvent(false);
        private ManualResetEvent _translationChangeEvent = new ManualResetEvent(false);

        /// <summary>
        /// Builds only the XAML and leaves every service field unassigned; services are wired only
        /// in the trunk constructor.
        /// </summary>
        public PanZoom3DRibbonBar()
        {
            InitializeComponent();
        }

        public PanZoom3DRibbonBar(ICoreLogicTrunk beamDisplayTrunk)
        {
            InitializeComponent();

            _beamDisplayTrunk = beamDisplayTrunk;

            // Each "as" cast gives null if the trunk returns an object of another type; _zoom and
            // _pan are called immediately below.
            _pan = _beamDisplayTrunk.GetInterfaceX(BeamDisplayInterfaces.PAN3D.ToString()) as IPan3D;
            _zoom = _beamDisplayTrunk.GetInterfaceX(BeamDisplayInterfaces.ZOOM3D.ToString()) as IZoom;
            _rotate = _beamDisplayTrunk.GetInterfaceX(BeamDisplayInterfaces.ROTATE3D.ToString()) as IRotate3D;
            _tilt = _beamDisplayTrunk.GetInterfaceX(BeamDisplayInterfaces.TILT3D.ToString()) as ITilt3D;
            _beamDisplay3D = _beamDisplayTrunk.GetInterfaceX(BeamDisplayInterfaces.BEAM_DISPLAY_3D.ToString()) as IBeamDisplay3D;

            _zoom.AddCallback(zoomRouter);
            // The handler is attached before EventRefresh, so a change raised by the refresh
            // reaches the slider.
            zoomRouter.ScaleChange += new Interfaces.Events.Void_Object(zoomRouter_ScaleChange);
            _zoom.EventRefresh(zoomRouter);
            
            panRouter.TranslationChange += new Fenreria.Interfaces.Events.Void_Object(panRouter_TranslationChange);
            _pan.AddCallback(panRouter);
            _pan.EventRefresh(panRouter);
        }

        /// <summary>
        /// Mirrors only the Y translation: copies the pan service's Y range and current Y onto the
        /// vertical slider, then signals that translation has been received.
        /// </summary>
        void panRouter_TranslationChange(object sender)
        {
            _firedFromServer = true;
            double minimum, maximum;
            _pan.GetTranslationYRange(out minimum, out maximum);
            _yAxisSlider.Minimum = minimum;
            _yAxisSlider.Maximum = maximum;
            _yAxisSlider.Value = _pan.Translation.Y;
            _firedFromServer = false;
            _translationChangeEvent.Set();
        }

        public string VisibilityPersistenceString
        {
            // Returns the name of the privilege enum value as the persistence key.
            get { return BeamDisplayPrivileges.PANZOOMROTATETILE3D_RIBBONBAR_PRIVILEGE.ToString(); }
        }

        /// <summary>
        /// Copies the zoom service's scale range and current scale onto the zoom slider, then
        /// signals that scale has been received.
        /// </summary>
        void zoomRouter_ScaleChange(object sender)
        {
            _firedFromServer = true;
            double minimum, maximum;
            _zoom.GetScaleRange(out minimum, out maximum);
            _zoomSlider.Minimum = minimum;
            _zoomSlider.Maximum = maximum;
            _zoomSlider.Value = _zoom.Scale;
            _firedFromServer = false;
            _scaleChangeEvent.Set();
        }

        private void RepeatButton_Click(object sender, RoutedEventArgs e)
        {
            if (_beamDisplay3D.Mesh == null)
            {
                return;
            }

            // The Tag must hold one of the arrow glyphs; a sender that is not a RepeatButton with
            // a Tag fails here.
            String direction = (sender as System.Windows.Controls.Primitives.RepeatButton).Tag.ToString();
            Double x = _pan.Translation.X;
            Double y = _pan.Translation.Y;
            Double z = _pan.Translation.Z;
            Double meshSize = _beamDisplay3D.Mesh.Bounds.SizeZ;

            if (_lastDirection == direction)
            {
                _clickCount++;
            }
            // Integer division makes the multiplier 1 for counts 0 to 11 and 2 for 12 to 17. With
            // a mesh SizeZ of 200, each step is 2 until the twelfth repeat, then 4.
            Double changeBy = meshSize * 0.01 * Math.Max(1, _clickCount / 6);

            // Diagonals combine X and Z, and Y is left unchanged. Left and up add to the value,
            // right and down subtract from it. Any other tag changes nothing but still becomes
            // _lastDirection.
            switch (direction)
            {
                case "↙":
                    x += changeBy;
                    z -= changeBy;
                    break;

                case "↗":
                    x -= changeBy;
                    z += changeBy;
                    break;

                case "↘":
                    x -= changeBy;
                    z -= changeBy;
                    break;

                case "↖":
                    x += changeBy;
                    z += changeBy;
                    break;

                case "→":
                    x -= changeBy;
                    break;

                case "↓":
                    z -= changeBy;
                    break;

                case "↑":
                    z += changeBy;
                    break;

                case "←":
                    x += changeBy;
                    break;

                default:
                    break;
            }
            _pan.Translation = new Point3D(x, y, z);
            _lastDirection = direction;
        }
        
        /// <summary>
        /// One string for all three button groups, so the same glyph pressed in another group
        /// counts as a repeat.
        /// </summary>
        private string _lastDirection = "";

        /// <summary>
        /// X and Y go to the middle of their ranges. Z is the range sum divided by 2.667 rather
        /// than 2, so a Z range of 0 to 8 gives about 3.0. Scale goes to its midpoint.
        /// </summary>
        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            double tX, tY, tZ, scaleValue, minimum, maximum;
            _pan.GetTranslationXRange(out minimum, out maximum);
            tX = (minimum + maximum) / 2;
            _pan.GetTranslationYRange(out minimum, out maximum);
            tY = (minimum + maximum) / 2;
            _pan.GetTranslationZRange(out minimum, out maximum);
            tZ = (minimum + maximum) /2.667;
            _pan.Translation = new Point3D(tX, tY, tZ);

            _zoom.GetScaleRange(out minimum, out maximum);
            scaleValue = (minimum + maximum) / 2;
            _zoom.Scale = scaleValue;
        }

        private void RepeatButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A fresh press restarts at the smallest step; held repeats raise Click without a new
            // mouse down.
            _clickCount = 0;
        }

        private void RepeatButton_KeyDown(object sender, KeyEventArgs e)
        {
            _clickCount = 0;
        }

        private void _zoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Skips values written by zoomRouter_ScaleChange so they are not sent back to the
            // service.
            if (_firedFromServer)
            {
                return;
            }
            _zoom.Scale = e.NewValue;
        }

        private void _yAxisSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_firedFromServer)
            {
                return;
            }
            // Replaces only Y, keeping the service's current X and Z.
            _pan.Translation = new Point3D(_pan.Translation.X, e.NewValue, _pan.Translation.Z);
        }

        private void ResetButton2_Click(object sender, RoutedEventArgs e)
        {
            // Restores a fixed tilt vector.
            _tilt.Tilt = new Vector3D(-0.1275, 3.4076, 55.2239);
        }

        private void RepeatButton2_Click(object sender, RoutedEventArgs e)
        {
            if (_beamDisplay3D.Mesh == null)
            {
                return;
            }

            String direction = (sender as System.Windows.Controls.Primitives.RepeatButton).Tag.ToString();
            Double x = _tilt.Tilt.X;
            Double y = _tilt.Tilt.Y;
            Double z = _tilt.Tilt.Z;
            // Tilt steps are still scaled by the mesh's Z size even though only tilt X and Y
            // change.
            Double meshSize = _beamDisplay3D.Mesh.Bounds.SizeZ;

            if (_lastDirection == direction)
            {
                _clickCount++;
            }
            // Ten times the pan factor: a SizeZ of 200 gives 20 per click until the twelfth
            // repeat, then 40.
            Double changeBy = meshSize * 0.1 * Math.Max(1, _clickCount / 6);

            // Left and up add to X and Y, right and down subtract from them, and Z is kept.
            switch (direction)
            {
                case "↙":
                    y -= changeBy;
                    x += changeBy;
                    break;

                case "↗":
                    y += changeBy;
                    x -= changeBy;
                    break;

                case "↘":
                    y -= changeBy;
                    x -= changeBy;
                    break;

                case "↖":
                    y += changeBy;
                    x += changeBy;
                    break;

                case "→":
                    x -= changeBy;
                    break;

                case "↓":
                    y -= changeBy;
                    break;

                case "↑":
                    y += changeBy;
                    break;

                case "←":
                    x += changeBy;
                    break;

                default:
                    break;
            }
            _tilt.Tilt = new Vector3D(x, y, z);
            _lastDirection = direction;
        }

        private void RepeatButton2_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _clickCount = 0;
        }

        private void RepeatButton2_KeyDown(object sender, KeyEventArgs e)
        {
            _clickCount = 0;
        }

        private void RepeatButton3_Click(object sender, RoutedEventArgs e)
        {
            if (_beamDisplay3D.Mesh == null)
            {
                return;
            }

            String direction = (sender as System.Windows.Controls.Primitives.RepeatButton).Tag.ToString();
            Double tilt = _rotate.RotationAngle;

            if (_lastDirection == direction)
            {
                _clickCount++;
            }
            // The rotation step is not scaled by the mesh: 1 per click for counts 0 to 11, then 2,
            // and so on. The Mesh check above still blocks rotation when no mesh is loaded.
            Double changeBy = Math.Max(1, _clickCount / 6);

            // Only the left and right arrows rotate; any other tag leaves the angle as it is.
            switch (direction)
            {
                case "→":
                    tilt -= changeBy;
                    break;

                case "←":
                    tilt += changeBy;
                    break;

                default:
                    break;
            }
            _rotate.RotationAngle = tilt;
            _lastDirection = direction;
        }

        private void RepeatButton3_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _clickCount = 0;
        }

        private void RepeatButton3_KeyDown(object sender, KeyEventArgs e)
        {
            _clickCount = 0;
        }

        #region IInitialized Members
        public void InitializeDone()
        {
            // Waits up to ten seconds for each event in turn, up to twenty seconds in all. The
            // results are ignored, so initialization continues even if no update came.
            _scaleChangeEvent.WaitOne(10000);
            _translationChangeEvent.WaitOne(10000);
        }
        #endregion 
    }
}
