/*
 * Lets the user set the lower and upper bounds of the 2D beam display's palette by dragging panels
 * above and below a vertical palette image. Dragging the top or bottom panel recomputes _max or
 * _min as a percentage of the grid height, and dragging the image moves both bounds together.
 * Timers hold back each result until the pointer has been still for 500 ms, then send it to
 * IBeamDisplay2D. Palette changes reported by the display come back through the change router into
 * SetPalette, which recolours the panels, redraws the image and lays out the rows from the
 * display's current scale.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;

using Fenreria.Interfaces;
using Fenreria.Interfaces.BeamDisplay;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

using EvsaLix.Results.Translation;

using BeamDisplayInterfaces = Fenreria.Interfaces.BeamDisplay.BeamDisplayInterfaces;
using ResultTranslatorInterfaces = Fenreria.Interfaces.ResultEngine.ResultTranslatorInterfaces;

using UserInterfaceTask = EvsaLix.Extensions.UserInterfaceTask;
using System.Windows.Threading;


namespace Fenreria.BeamDisplay.UI
{
    public partial class PaletteScaleDialog
    {
        /// <summary>
        /// Smallest height in pixels that a panel row may shrink to; it is subtracted from panel
        /// heights before percentages are computed, and SetPalette adds it back when it turns
        /// percentages into row heights.
        /// </summary>
        private const int MIN_PANEL_HEIGHT = 4;

        /// <summary>
        /// Mouse position from the previous MouseMove, relative to the dialog; its vertical
        /// difference from the current position is the drag delta.
        /// </summary>
        private System.Windows.Point _lastPoint;
        /// <summary>
        /// Each timer is restarted on every drag step and disables itself when it fires, so its
        /// value reaches the display once, 500 ms after the last movement.
        /// </summary>
        private readonly System.Timers.Timer _upTimer = new System.Timers.Timer(500);
        private readonly System.Timers.Timer _downTimer = new System.Timers.Timer(500);
        private readonly System.Timers.Timer _rangeTimer = new System.Timers.Timer(500);
        private readonly IBeamDisplay2D _beamDisplay2D;
        /// <summary>
        /// Upper and lower palette bounds as whole percentages, normally 0 to 100, shared by the
        /// drag handlers, the timers and SetPalette.
        /// </summary>
        private double _max;
        private double _min;

        private readonly BeamDisplay2DChangeRouter _beamDisplay2DChangeRouter = new BeamDisplay2DChangeRouter();

        public PaletteScaleDialog()
        {
            InitializeComponent();
        }
        
        public PaletteScaleDialog(ICoreLogicTrunk beamDisplayTrunk)
        {
            InitializeComponent();

            // The as cast leaves _beamDisplay2D null when the trunk has no 2D display; the
            // null-conditional calls below then skip registration.
            _beamDisplay2D = beamDisplayTrunk.GetInterfaceX(BeamDisplayInterfaces.BEAM_DISPLAY_2D.ToString()) as IBeamDisplay2D;
            _upTimer.Enabled = false;
            _upTimer.Elapsed += UpTimer_Elapsed;
            _downTimer.Enabled = false;
            _downTimer.Elapsed += DownTimer_Elapsed;
            _rangeTimer.Enabled = false;
            _rangeTimer.Elapsed += RangeTimer_Elapsed;

            ((ISupportServerChange)_beamDisplay2D)?.AddCallback(_beamDisplay2DChangeRouter);
            // The handler is attached before EventRefresh, so a palette change raised during the
            // refresh reaches SetPalette.
            _beamDisplay2DChangeRouter.PaletteChange += _beamDisplay2DChangeRouter_PaletteChange;
            ((ISupportServerChange)_beamDisplay2D)?.EventRefresh(_beamDisplay2DChangeRouter);

            ISupportInterfaceX resultTranslatorSupport = beamDisplayTrunk.GetInterfaceX(Fenreria.Interfaces.ResultEngine.ResultEngineInterfaces.RESULT_TRANSLATOR.ToString()) as ISupportInterfaceX;
            if (resultTranslatorSupport == null)
                throw new InvalidOperationException("PaletteScaleDialog was unable to get the ResultTranslator from the BeamDisplayTrunk");
            // Both lookups must succeed; a missing translator stops construction with
            // InvalidOperationException.
            _zTranslator = resultTranslatorSupport.GetInterfaceX(ResultTranslatorInterfaces.FLUENCE_TRANSLATOR.ToString()) as IPETranslator;
            if (_zTranslator == null) throw new InvalidOperationException("PaletteScaleDialog was unable to get the Fluence Translator from the ResultTranslator");
            _zTranslator.ApplyEnergyMultiplier = true;
        }

        private void _beamDisplay2DChangeRouter_PaletteChange(object sender)
        {
            // SetPalette touches WPF elements, so it runs through UserInterfaceTask.OnMain instead
            // of being called directly.
            UserInterfaceTask.OnMain.Invoke(SetPalette);
        }

        /// <summary>
        /// Elapsed runs on a thread-pool thread once the top-panel drag has paused; only the
        /// display's maximum is written here, and the label update is queued separately.
        /// </summary>
        private void UpTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            _upTimer.Enabled = false;
            _beamDisplay2D.MaxPaletteScale = _max;
            UpdateZScale();
        }

        /// <summary>
        /// Shows how much the palette range is magnified: 100 divided by the span in percent. With
        /// _max 75 and _min 10 the span is 65, so the text reads 1.54x; if the bounds are equal,
        /// the double division gives infinity and does not throw.
        /// </summary>
        private void UpdateZScale()
        {
            UserInterfaceTask.OnMain.Invoke(() =>
            {
                _zScaleText.Text = Math.Round(100.00d / (_max - _min), 2).ToString() + "x";
            }, DispatcherPriority.Render);
        }

        private void DownTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            _downTimer.Enabled = false;
            _beamDisplay2D.MinPaletteScale = _min;
            UpdateZScale();
        }

        /// <summary>
        /// Handles a drag of the whole image. The bounds are recomputed from the panel heights on
        /// the UI thread, and the display is shifted by how far _max moved; neither bound is
        /// assigned to it directly.
        /// </summary>
        private void RangeTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            _rangeTimer.Enabled = false;
            UserInterfaceTask.OnMain.Invoke(() =>
            {
            double prevMax = _max;
            double availableHeight = scaleGrid.ActualHeight - 8;
            double topActualHeight = topPanel.ActualHeight - MIN_PANEL_HEIGHT;
            double bottomActualHeight = bottomPanel.ActualHeight - MIN_PANEL_HEIGHT;
            // Example: a 208 px grid gives availableHeight 200, and a 54 px top panel gives 50, so
            // _max = round(150/200*100) = 75; a 24 px bottom panel gives 20, so _min = round(100 -
            // 180/200*100) = 10.
            _max = Math.Round(((availableHeight - topActualHeight) / availableHeight) * 100);
            _min = Math.Round(100 - (((availableHeight - bottomActualHeight) / availableHeight) * 100));
            _beamDisplay2D.ScaleBy(_max - prevMax);
            UpdateZScale();
            });
        }

        /// <summary>
        /// Translator that turns percentage positions into physical values and units for the two
        /// text boxes.
        /// </summary>
        private readonly IPETranslator _zTranslator;

        public void SetPalette()
        {
            Color[] palette = _beamDisplay2D.Palette;

            Color c = new Color();
            // The top panel takes the last palette colour and the bottom panel the first, both
            // fully opaque; an empty palette makes lastInd -1, and the indexing throws.
            int lastInd = palette.GetLength(0) - 1;
            c.A = 255; c.R = palette[lastInd].R; c.G = palette[lastInd].G; c.B = palette[lastInd].B;
            Brush b = new SolidColorBrush(c);
            topPanel.Background = b;

            testImage.Source = PaletteHelper.GetPaletteImage(palette, PaletteLayout.Vertical, false);

            c.R = palette[0].R; c.G = palette[0].G; c.B = palette[0].B;
            b = new SolidColorBrush(c);
            bottomPanel.Background = b;

            _max = _beamDisplay2D.MaxPaletteScale;
            _min = _beamDisplay2D.MinPaletteScale;
            UpdateZScale();

            // Row sizing is queued at Render priority so that scaleGrid.ActualHeight reflects the
            // current layout; nothing is resized while the dialog is hidden.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Render,
                new System.Threading.ThreadStart(() =>
                {
                    if (this.IsVisible)
                    {
                        double availableHeight = scaleGrid.ActualHeight - 8;
                        // Reverses the drag formulas: with availableHeight 200 and _max 75,
                        // topPosition = 200 - (150 - 4) = 54; with _min 10, bottomPosition = 20 +
                        // 4 = 24, the same heights the RangeTimer_Elapsed example starts from.
                        double topPosition = availableHeight - (((availableHeight * _max) / 100) - MIN_PANEL_HEIGHT);
                        double bottomPosition = ((availableHeight * _min) / 100) + MIN_PANEL_HEIGHT;
                        topRow.Height = new GridLength(topPosition);
                        bottomRow.Height = new GridLength(bottomPosition);

                        IResultValueTranslator z = _zTranslator;
                        string unit = z.Units;
                        // Counts are shown with two decimals, and every other unit in scientific
                        // notation.
                        string format = (unit == "cnts") ? "n2" : "0.00e+00";
                        // The percentage is applied to MAX_VALUE in decimal arithmetic and then
                        // translated; the result is clamped so a negative value shows as 0.
                        topTextBox.Text = Math.Max(0, z.Translate((double)((MAX_VALUE * (decimal)_max) / 100))).ToString(format) + " " + unit;
                        bottomTextBox.Text = Math.Max(0, z.Translate((double)((MAX_VALUE * (decimal)_min) / 100))).ToString(format) + " " + unit;
                    }
                })
            );
        }

        private void testImage_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.Point pos = e.GetPosition(this);
            // Positive when the pointer has moved up since the last event.
            double moveAmount = _lastPoint.Y - pos.Y;

            IResultValueTranslator z = _zTranslator;
            string unit = z.Units;
            string format = (unit == "cnts") ? "n2" : "0.00e+00";

            // The active drag is chosen by which element holds mouse capture and which cursor its
            // MouseDown set, and the left button must still be down.
            if (System.Windows.Input.Mouse.Captured == testImage && e.LeftButton == System.Windows.Input.MouseButtonState.Pressed && this.Cursor == System.Windows.Input.Cursors.ScrollNS)
            {
                // For a whole-image drag the top row takes the delta and the bottom row takes the
                // remainder, so the middle row keeps its height and both bounds move together.
                double bottomHeight = scaleGrid.ActualHeight - bottomRow.ActualHeight;
                double newHeight = Math.Max(MIN_PANEL_HEIGHT, Math.Min(topRow.Height.Value - moveAmount, bottomHeight));

                double middleRowHeight = middleRow.ActualHeight;
                // This second clamp leaves at least MIN_PANEL_HEIGHT for the bottom row.
                newHeight = Math.Min(newHeight, scaleGrid.ActualHeight - middleRowHeight - MIN_PANEL_HEIGHT);
                topRow.Height = new GridLength(newHeight, GridUnitType.Pixel);
                bottomRow.Height = new GridLength(scaleGrid.ActualHeight - middleRowHeight - newHeight, GridUnitType.Pixel);

                scaleGrid.UpdateLayout();
                // Setting Interval on an enabled timer restarts its countdown, so continued motion
                // keeps postponing RangeTimer_Elapsed.
                _rangeTimer.Enabled = true;
                _rangeTimer.Interval = 500.0;
            }
            else if (System.Windows.Input.Mouse.Captured == topPanel && e.LeftButton == System.Windows.Input.MouseButtonState.Pressed && this.Cursor == System.Windows.Input.Cursors.ScrollN)
            {
                // Moving up shrinks the top row, which raises _max; the row stays between
                // MIN_PANEL_HEIGHT and the height left over by the bottom row.
                topRow.Height = new GridLength(Math.Max(MIN_PANEL_HEIGHT, Math.Min(topRow.Height.Value - moveAmount, scaleGrid.ActualHeight - bottomRow.ActualHeight)), GridUnitType.Pixel);
                // Layout is forced here because the panel's ActualHeight is read on the next
                // lines.
                scaleGrid.UpdateLayout();

                double availableHeight = scaleGrid.ActualHeight - 8;
                double actualPanelHeight = topPanel.ActualHeight - MIN_PANEL_HEIGHT;
                _max = Math.Round(((availableHeight - actualPanelHeight) / availableHeight) * 100);
                // The text box changes on every step, while the display itself waits for _upTimer.
                topTextBox.Text = Math.Max(0, z.Translate((double)((MAX_VALUE * (decimal)_max) / 100))).ToString(format) + " " + unit;

                _upTimer.Enabled = true;
                _upTimer.Interval = 500.00;
                UpdateZScale();
            }
            else if (System.Windows.Input.Mouse.Captured == bottomPanel && e.LeftButton == System.Windows.Input.MouseButtonState.Pressed && this.Cursor == System.Windows.Input.Cursors.ScrollS)
            {
                // Moving up grows the bottom row, which raises _min; the clamp mirrors the
                // top-panel branch.
                bottomRow.Height = new GridLength(Math.Max(MIN_PANEL_HEIGHT, Math.Min(bottomRow.Height.Value + moveAmount, scaleGrid.ActualHeight - topRow.ActualHeight)), GridUnitType.Pixel);
                scaleGrid.UpdateLayout();

                double availableHeight = scaleGrid.ActualHeight - 8;
                double actualPanelHeight = bottomPanel.ActualHeight - MIN_PANEL_HEIGHT;
                _min = Math.Round(100 - (((availableHeight - actualPanelHeight) / availableHeight) * 100));
                bottomTextBox.Text = Math.Max(0, z.Translate((double)((MAX_VALUE * (decimal)_min) / 100))).ToString(format) + " " + unit;

                _downTimer.Enabled = true;
                _downTimer.Interval = 500.0;
                UpdateZScale();
            }

            // Updated on every move, whether or not a drag is active, so the first delta of a drag
            // is measured from the last hover position.
            _lastPoint = pos;
        }

        /// <summary>
        /// After any button release the dialog captures the mouse for its subtree, so that
        /// PaletteScaleDialog_MouseDown can check a later press anywhere on screen; the cursor is
        /// reset only when the release happens outside scaleGrid.
        /// </summary>
        private void Any_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.Point pos = e.GetPosition(scaleGrid);
            if (pos.X < 0 || pos.Y < 0 || pos.X > scaleGrid.ActualWidth || pos.Y > scaleGrid.ActualHeight)
            {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }

            System.Windows.Input.Mouse.Capture(this, System.Windows.Input.CaptureMode.SubTree);
            this.MouseDown += PaletteScaleDialog_MouseDown;
        }

        /// <summary>
        /// A press outside the dialog's own bounds ends that capture and detaches this handler; a
        /// press inside leaves both in place.
        /// </summary>
        private void PaletteScaleDialog_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.Point pos = e.GetPosition(this);
            if (pos.X < 0 || pos.Y < 0 || pos.X > this.ActualWidth || pos.Y > this.ActualHeight)
            {
                this.MouseDown -= PaletteScaleDialog_MouseDown;
                System.Windows.Input.Mouse.Capture(null);
            }
        }

        private void Window_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// The hover cursor changes only while no button is held, so the cursor set by a drag's
        /// MouseDown stays while the pointer crosses other elements.
        /// </summary>
        private void testImage_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton != System.Windows.Input.MouseButtonState.Pressed)
            {
                this.Cursor = System.Windows.Input.Cursors.ScrollNS;
            }
        }

        private void any_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton != System.Windows.Input.MouseButtonState.Pressed)
            {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        private void bottomPanel_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton != System.Windows.Input.MouseButtonState.Pressed)
            {
                this.Cursor = System.Windows.Input.Cursors.ScrollS;
            }
        }

        /// <summary>
        /// Capturing the panel sends all later MouseMove events to it, and testImage_MouseMove
        /// checks that capture to choose the bottom-panel branch.
        /// </summary>
        private void bottomPanel_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.ScrollS;
            System.Windows.Input.Mouse.Capture(bottomPanel);
        }

        private void testImage_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.ScrollNS;
            System.Windows.Input.Mouse.Capture(testImage);
        }

        private void topPanel_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.ScrollN;
            System.Windows.Input.Mouse.Capture(topPanel);
        }

        private void topPanel_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton != System.Windows.Input.MouseButtonState.Pressed)
            {
                this.Cursor = System.Windows.Input.Cursors.ScrollN;
            }
        }
        /// <summary>
        /// Full-scale value that the percentage bounds are multiplied against before translation.
        /// </summary>
        private const decimal MAX_VALUE = 2139095040m;
    }
}
