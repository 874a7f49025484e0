/*
 * Code-behind for a WPF panel that pans and zooms a positional stability display and switches its
 * auto pan/zoom mode. The constructor takes two interfaces from the charts trunk, registers a
 * router for auto pan/zoom changes and, when the display supports it, one for scale changes, then
 * calls EventRefresh on each. Pan buttons shift the display translation by a step that grows while
 * one direction repeats. The zoom slider writes scale to the display unless the display itself is
 * updating the slider. While auto pan/zoom is on, the manual controls are disabled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using DevComponents.WpfRibbon;
using Fenreria.Controls;
using Fenreria.Interfaces;
using Fenreria.Interfaces.BeamDisplay;
using Fenreria.Interfaces.Charts;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.PositionalStability;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.TreePattern.Interfaces;
using ChartsInterfaces = Fenreria.Interfaces.Charts.ChartsInterfaces;
using PositionalStabilityChartsTrunk = Fenreria.TreePattern.Interfaces.ICoreLogicTrunk;
using System.Threading;

namespace Fenreria.Charts.UI
{
    public partial class PositionalStabilityControls : IVisibilityPersistence
	{
		private readonly IPositionalStability _positionalStability;
		private readonly IBeamDisplay _positionalStabilityDisplay;
		/// <summary>
		/// Set only while zoomRouter_ScaleChange copies display values into the slider, so
		/// _zoomSlider_ValueChanged does not write those values back to the display.
		/// </summary>
		private bool _firedFromServer;
		/// <summary>
		/// Sets the pan step size: it grows while the same direction repeats, and mouse or key down
		/// on a repeat button sets it back to zero.
		/// </summary>
		private int _clickCount;

		public PositionalStabilityControls(PositionalStabilityChartsTrunk chartsTrunk)
		{
			// The culture is applied to the thread before InitializeComponent, so the controls it
			// builds use that culture.
			var culture = SPGlobalization.GetGlobalization().GetCulture;
			Thread.CurrentThread.CurrentCulture = culture;
			Thread.CurrentThread.CurrentUICulture = culture;

			InitializeComponent();

			_positionalStability = chartsTrunk.GetInterfaceX(ChartsInterfaces.POSITIONAL_STABILITY.ToString()) as IPositionalStability;
			if (_positionalStability == null)
			{
				throw new InvalidOperationException(
					"PositionalStabilityControls is unable to get the PositionalStability from the ChartsTrunk");
			}

			var prouter = new PositionalStabilityRouter();
			if (!_positionalStability.AddCallback(prouter))
			{
				throw new InvalidOperationException(
					"PositionalStabilityControls is unable to register for PositionalStability change events");
			}
			// The handler is attached before EventRefresh, so any event the refresh raises reaches
			// it.
			prouter.AutoPanZoomChange += PositionalStabilityAutoPanZoomChanged;
			_positionalStability.EventRefresh(prouter);

			_positionalStabilityDisplay =
			chartsTrunk.GetInterfaceX(ChartsInterfaces.POSITIONAL_STABILITY_DISPLAY.ToString()) as IBeamDisplay;
			if (_positionalStabilityDisplay == null)
			{
				throw new InvalidOperationException(
					"PositionalStabilityControls is unable to get the PositionalStabilityDisplay from the ChartsTrunk");
			}

			var router = _positionalStabilityDisplay as ISupportServerChange;
			// A display without ISupportServerChange ends construction here, and the slider is
			// then never synced from the display.
			if (router == null) return;
			var zoomRouter = new ZoomChangeRouter();
			zoomRouter.ScaleChange += zoomRouter_ScaleChange;
			router.AddCallback(zoomRouter);
			router.EventRefresh(zoomRouter);
		}

		private void zoomRouter_ScaleChange(object sender)
		{
			_firedFromServer = true;
			var zoomableShutter = _positionalStabilityDisplay as IZoom;
			if (zoomableShutter == null)
				throw new InvalidOperationException("Expecting and IZoom here");

			// Minimum and Maximum are set before Value because the slider clamps Value to its
			// range. Setting Value first could clamp the new scale to the old limits.
			zoomableShutter.GetScaleRange(out var lowerScaleLimit, out var upperScaleLimit);
			_zoomSlider.Minimum = lowerScaleLimit;
			_zoomSlider.Maximum = upperScaleLimit;
            _zoomSlider.Value = zoomableShutter.Scale;
            _firedFromServer = false;
		}

		/// <summary>
		/// Holds the Tag of the previous pan button. It starts empty, so the first click never
		/// counts as a repeat.
		/// </summary>
		private string _lastDirection = "";

		/// <exception cref="T:System.InvalidOperationException">Thrown if the display is not actually an IPan2D.</exception>
		private async void RepeatButton_Click( object sender, RoutedEventArgs e )
		{
			var image = await _positionalStabilityDisplay.GetImage();
			if (image == null)
				return;
			var bitmapSource = image;

			var displayAsIPan2D = _positionalStabilityDisplay as IPan2D;
			if (displayAsIPan2D == null)
				throw new InvalidOperationException("_positionalStabilityDisplay should be an IPan2D");

			var button = sender as RepeatButton;
			if (button == null)
				throw new InvalidOperationException("Expected a RepeatButton here");

            var direction = button.Tag.ToString();

            var xTranslation = displayAsIPan2D.Translation.X;
            var yTranslation = displayAsIPan2D.Translation.Y;

            var maxPixelAxis = Math.Max(bitmapSource.Width, bitmapSource.Height);

            if (_lastDirection == direction) _clickCount++;

            // The step is the smaller of 10% of the image's larger side and max(1, _clickCount).
            // For an 800x600 image the cap is 80. A fresh press gives 1, each repeat in the same
            // direction adds 1, and the step stays at 80 once the count passes 80.
            var xyOffset = Math.Min(maxPixelAxis * 0.1, Math.Max(1, _clickCount));

			// Right and down lower X and Y, while left and up raise them. Each diagonal combines
			// its two axes. An unknown Tag leaves the translation unchanged but still becomes
			// _lastDirection.
			switch (direction)
			{
			case "↙":
                xTranslation = xTranslation + xyOffset;
                yTranslation = yTranslation - xyOffset;
				break;
			case "↗":
                xTranslation = xTranslation - xyOffset;
                yTranslation = yTranslation + xyOffset;
				break;
			case "↘":
                xTranslation = xTranslation - xyOffset;
                yTranslation = yTranslation - xyOffset;
				break;
			case "↖":
                xTranslation = xTranslation + xyOffset;
                yTranslation = yTranslation + xyOffset;
				break;
			case "→":
                xTranslation = xTranslation - xyOffset;
				break;
			case "↓":
                yTranslation = yTranslation - xyOffset;
				break;
			case "↑":
                yTranslation = yTranslation + xyOffset;
				break;
			case "←":
                xTranslation = xTranslation + xyOffset;
				break;
			default:
				break;
			}
			displayAsIPan2D.Translation = new Point(xTranslation, yTranslation);

			_lastDirection = direction;
		}

		private void ResetButton_Click( object sender, RoutedEventArgs e )
		{
			var display = _positionalStabilityDisplay as IPan2D;
			if (display == null)
				throw new InvalidOperationException("_positionalStabilityDisplay should be an IPan2D");
			// Together with the scale of 1 below, this returns the display to no pan and no zoom.
			display.Translation = new Point(0, 0);

			var displayScale = _positionalStabilityDisplay as IZoom;
			if (displayScale == null)
				throw new InvalidOperationException("_positionalStabilityDisplay should be an IZoom");
			displayScale.Scale = 1;
		}

		private void RepeatButton_MouseDown( object sender, MouseButtonEventArgs e )
		{
			// Starts a new run of clicks, so the next pan step begins at 1 and not at the size
			// reached by the previous run.
			_clickCount = 0;
		}

		private void RepeatButton_KeyDown( object sender, KeyEventArgs e )
		{
			_clickCount = 0;
		}

		/// <exception cref="T:System.InvalidOperationException">Thrown if the display is not actually an IZoom.</exception>
		private void _zoomSlider_ValueChanged( object sender, RoutedPropertyChangedEventArgs<double> e )
		{
			if (_firedFromServer) return;
			var zoomable = _positionalStabilityDisplay as IZoom;
			if (zoomable == null)
				throw new InvalidOperationException("_positionalStabilityDisplay should be an IZoom");

			zoomable.Scale = _zoomSlider.Value;
		}

		private void PositionalStabilityAutoPanZoomChanged( bool autoPanZoom )
		{
			// The change is passed to the control's dispatcher at Send priority, so this handler
			// can be called from any thread.
			Dispatcher.BeginInvoke( DispatcherPriority.Send, 
				new ThreadStart(() =>
				{
					_autoPanZoomButton.IsChecked = autoPanZoom;

					// Manual pan, reset and zoom controls are enabled only when auto pan/zoom is
					// off.
					var TrueFalse = autoPanZoom == false;
					_repeatButton_1.IsEnabled = TrueFalse;
					_repeatButton_2.IsEnabled = TrueFalse;
					_repeatButton_3.IsEnabled = TrueFalse;
					_repeatButton_4.IsEnabled = TrueFalse;
					_repeatButton_5.IsEnabled = TrueFalse;
					_repeatButton_6.IsEnabled = TrueFalse;
					_repeatButton_7.IsEnabled = TrueFalse;
					_repeatButton_8.IsEnabled = TrueFalse;
					_resetButton.IsEnabled = TrueFalse;
					_zoomSlider.IsEnabled = TrueFalse;
				}));
		}

		private void _autoPanZoomButton_Click( object sender, RoutedEventArgs e )
		{
			// Only the model flag is flipped here. The button and the other controls are updated
			// through the AutoPanZoomChange handler.
			_positionalStability.AutoPanZoom = !_positionalStability.AutoPanZoom;
		}

		/// <summary>
		/// The persistence key is the name of the positional stability control privilege.
		/// </summary>
		public string VisibilityPersistenceString => ChartsPrivileges.POSITIONAL_STABILITY_PRIVILEGE_CONTROL.ToString();
	}
}
