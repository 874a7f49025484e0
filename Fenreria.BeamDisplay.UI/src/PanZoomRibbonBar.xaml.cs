/*
 * Ribbon controls for panning and zooming the 2D beam display. Arrow buttons move the IPan2D
 * translation by a step that grows while the same direction keeps repeating, the reset button
 * restores zero translation and scale 1, and the slider writes IZoom.Scale. Scale changes reported
 * through the zoom router update the slider's range and value; _firedFromServer stops that update
 * from being written back, and the first such change releases InitializeDone.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using Fenreria.Interfaces;
using Fenreria.Interfaces.BeamDisplay;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using BeamDisplayInterfaces = Fenreria.Interfaces.BeamDisplay.BeamDisplayInterfaces;
using UserInterfaceTask = EvsaLix.Extensions.UserInterfaceTask;

using DevComponents.WpfRibbon;

namespace Fenreria.BeamDisplay.UI
{
    public partial class PanZoomRibbonBar : RibbonBar, IVisibilityPersistence, IInitialized
    {
        private readonly IPan2D _pan;
        private readonly IZoom _zoom;
        private readonly IBeamDisplay2D _beamDisplay2D;

        /// <summary>
        /// _lastDirection and _clickCount together make the pan step grow while the same arrow
        /// keeps repeating.
        /// </summary>
        private string _lastDirection = "";
        private int _clickCount = 0;
        private bool _firedFromServer;

        private readonly ZoomChangeRouter _zoomRouter = new ZoomChangeRouter();

        /// <summary>
        /// Set by the first scale change from the zoom router and never reset, so any later
        /// InitializeDone call returns at once.
        /// </summary>
        private readonly ManualResetEvent _scaleChangeEvent = new ManualResetEvent(false);

        public void InitializeDone()
        {
            // Blocks the caller until a scale change has arrived or 10 seconds have passed; the
            // result of the wait is ignored.
            _scaleChangeEvent.WaitOne(10000);
        }

        public PanZoomRibbonBar()
        {
            InitializeComponent();
        }

        public PanZoomRibbonBar(ICoreLogicTrunk beamDisplayTrunk)
        {
            InitializeComponent();
            _pan = beamDisplayTrunk.GetInterfaceX(BeamDisplayInterfaces.PAN2D.ToString()) as IPan2D;
            _zoom = beamDisplayTrunk.GetInterfaceX(BeamDisplayInterfaces.ZOOM2D.ToString()) as IZoom;
            _beamDisplay2D = beamDisplayTrunk.GetInterfaceX(BeamDisplayInterfaces.BEAM_DISPLAY_2D.ToString()) as IBeamDisplay2D;

            ((ISupportServerChange)_zoom)?.AddCallback(_zoomRouter);
            _zoomRouter.ScaleChange += zoomRouter_ScaleChange;
            ((ISupportServerChange)_zoom)?.EventRefresh(_zoomRouter);
        }

        public string VisibilityPersistenceString
        {
            get
            {
                return BeamDisplayPrivileges.PANZOOM2D_RIBBONBAR_PRIVILEGE.ToString();
            }
        }

        private void zoomRouter_ScaleChange(object sender)
        {
            _firedFromServer = true;

            double min, max;
            _zoom.GetScaleRange(out min, out max);
            _zoomSlider.Minimum = min;
            _zoomSlider.Maximum = max;
            // Assigning Value raises _zoomSlider_ValueChanged synchronously, and that handler sees
            // _firedFromServer and returns.
            _zoomSlider.Value = _zoom.Scale;    // FYI, this event will fire as well...

            _firedFromServer = false;
            _scaleChangeEvent.Set();
        }

        private async void RepeatButton_Click(object sender, RoutedEventArgs e)
        {
            // With no image, nothing is panned and the click does not count toward the step.
            System.Windows.Media.Imaging.BitmapSource image = await _beamDisplay2D.GetImage();
            if (image == null) return;

            string dir = (sender as System.Windows.Controls.Primitives.RepeatButton)?.Tag?.ToString();
            double x = _pan.Translation.X;
            double y = _pan.Translation.Y;
            // Step = min(10% of the larger image side, max(1, _clickCount)). For an 800×600 image
            // the cap is 80; the first click after a press moves 1, and each repeat in the same
            // direction adds 1 until the step reaches 80.
            double imageConst = Math.Max(image.Width, image.Height);
            if (_lastDirection == dir) _clickCount++;
            double increment = Math.Min((imageConst * 0.1), Math.Max(1, _clickCount));
            // Tags are arrow characters, and y grows downward; an unknown tag leaves x and y
            // unchanged, but Translation is still reassigned.
            if (dir == "↙")
            {
                x -= increment;
                y += increment;
            }
            else if (dir == "↗")
            {
                x += increment;
                y -= increment;
            }
            else if (dir == "↘")
            {
                x += increment;
                y += increment;
            }
            else if (dir == "↖")
            {
                x -= increment;
                y -= increment;
            }
            else if (dir == "→")
            {
                x += increment;
            }
            else if (dir == "↓")
            {
                y += increment;
            }
            else if (dir == "↑")
            {
                y -= increment;
            }
            else if (dir == "←")
            {
                x -= increment;
            }
            _pan.Translation = new System.Windows.Point(x, y);
            _lastDirection = dir;
        }

        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            _pan.Translation = new System.Windows.Point(0, 0);
            _zoom.Scale = 1.00;
        }

        /// <summary>
        /// A fresh mouse press or key press resets the step to 1.
        /// </summary>
        private void RepeatButton_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _clickCount = 0;
        }

        private void RepeatButton_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            _clickCount = 0;
        }

        private void _zoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_firedFromServer) return;
            _zoom.Scale = _zoomSlider.Value;
        }
    }
}
