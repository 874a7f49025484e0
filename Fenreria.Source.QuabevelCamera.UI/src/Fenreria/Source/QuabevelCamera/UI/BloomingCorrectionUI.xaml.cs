/*
 * Ribbon panel for switching blooming correction on or off and setting its wavelength, mirroring
 * the server's state back into its controls. Router objects turn server callbacks into the
 * handlers here; each handler reads its value on the calling thread and posts the control update
 * through the Dispatcher. User edits go the other way, writing Enabled or Wavelength on a worker
 * task. Current values arrive only after the panel loads and asks each source to refresh.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevComponents.WpfRibbon;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Shared;
using Fenreria.Shared.Routers.DataSource;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.QuabevelCamera.UI
{
	/// <summary>
	/// Interaction logic for BloomingCorrectionUI.xaml
	/// </summary>
	public partial class BloomingCorrectionUI : RibbonBar, IVisibilityPersistence
	{
		#region Member variables

		private IBloomingCorrection _bloomingCorrectionEnabler;
		private BloomingCorrectionChangeRouter _bloomingRouter;
		private PointSpreadErrorChangeRouter _psErrorRouter;
		private DataSourceChangeRouter _dsChangeRouter;
		private IPointSpreadCoordinator _psCoordinator;
		private ISourceSelectConnect _ssc;

		// Blocks the UI handlers while values are being set from the server
		private bool _coreChangedValues;

		#endregion

		#region Constructor

		public BloomingCorrectionUI(ICoreLogicTrunk dataSourceTrunk)
		{
			// Must run before the tooltip text is set below, since WavelengthPanelToolTip comes
			// from the loaded XAML.
			InitializeComponent();

			_bloomingCorrectionEnabler = dataSourceTrunk.GetInterface<IBloomingCorrection>("BLOOMING_CORRECTION");
			_bloomingRouter = new BloomingCorrectionChangeRouter();
			_bloomingRouter.IsAvailableChange += BloomingCorrectionIsAvailableChanged;
			_bloomingRouter.WaveLengthChange += WaveLengthChanged;
			_bloomingRouter.EnableChange += EnableChanged;
			_bloomingCorrectionEnabler.AddCallback(_bloomingRouter);

			_psCoordinator = dataSourceTrunk.GetInterface<IPointSpreadCoordinator>("POINT_SPREAD_COORDINATOR");
			_psErrorRouter = new PointSpreadErrorChangeRouter();
			_psErrorRouter.PSErrorOccurred += SettingPointSpreadErrored;
			_psCoordinator.AddCallback(_psErrorRouter);

			// Shows the correctable range from WavelengthLimits; for example, limits (400, 1100)
			// read "between 400nm and 1100nm".
			WavelengthPanelToolTip.Text = string.Format(
				"Enter the wavelength.\n\n Note: Only wavelengths between {0}nm and {1}nm need to be corrected",
				_bloomingCorrectionEnabler.WavelengthLimits.Item1,
				_bloomingCorrectionEnabler.WavelengthLimits.Item2);

			Loaded += BloomingCorrectionUI_Loaded;

			_ssc = dataSourceTrunk.GetInterface<ISourceSelectConnect>("SOURCE_SELECT_CONNECT");
			if (_ssc == null)
			{
				throw new Exception("Unable to load SourceSelectConnect");
			}
			_dsChangeRouter = new DataSourceChangeRouter();
			_dsChangeRouter.DSChanged += DataSourceChanged;
			_ssc.AddCallback(_dsChangeRouter);
		}

		#endregion

		#region Event handlers

		/// <summary>
		/// Shows the ICanError sender's error text in a message box and collapses the whole panel;
		/// any other sender is ignored.
		/// </summary>
		private void SettingPointSpreadErrored(object sender)
		{
			var canError = sender as ICanError;
			if (canError == null)
				return;

			string message = canError.Error.Info;
			Dispatcher.BeginInvoke(new Action(() =>
				MessageBox.Show(message, "ERROR", MessageBoxButton.OK, MessageBoxImage.Error)));

			_coreChangedValues = false;
			Dispatcher.BeginInvoke(new Action(() => Visibility = Visibility.Collapsed));
		}

		/// <summary>
		/// Reads Enabled before dispatching, so the queued update uses the value seen at callback
		/// time; the update sets both the toggle and its tooltip wording.
		/// </summary>
		private void EnableChanged(object sender)
		{
			var correction = sender as IBloomingCorrection;
			if (correction == null)
			{
				throw new InvalidOperationException("Expecting an IBloomingCorrection here");
			}

			_coreChangedValues = true;
			bool correctionIsEnabled = correction.Enabled;
			Dispatcher.BeginInvoke(new Action(() =>
			{
				BloomingCorrectionToggle.IsChecked = correctionIsEnabled;
				BloomingCorrectionToolTip.Content = correctionIsEnabled
					? "Click to disable blooming correction"
					: "Click to enable blooming correction";
			}));
			_coreChangedValues = false;
		}

		private void WaveLengthChanged(object sender)
		{
			var correction = sender as IBloomingCorrection;
			if (correction == null)
			{
				throw new InvalidOperationException("Expecting an IBloomingCorrection here");
			}

			_coreChangedValues = true;
			decimal wavelength = correction.Wavelength;
			Dispatcher.BeginInvoke(new Action(() => WavelengthTextBox.Text = wavelength.ToString()));
			_coreChangedValues = false;
		}

		private void BloomingCorrectionIsAvailableChanged(object sender)
		{
			var correction = sender as IBloomingCorrection;
			if (correction == null)
			{
				throw new InvalidOperationException("Expecting an IBloomingCorrection here");
			}

			bool enabled = correction.CorrectionIsAvailable;
			Dispatcher.BeginInvoke(new Action(() => BloomingCorrectionToggle.IsEnabled = enabled));
		}

		/// <summary>
		/// Visibility comes from the coordinator's BloomingCorrectionIsSupported, not from the
		/// sender, which only has to be an ISourceSelectConnect for the update to run.
		/// </summary>
		private void DataSourceChanged(object sender)
		{
			var ssc = sender as ISourceSelectConnect;
			if (ssc == null)
				return;

			Visibility visible = _psCoordinator.BloomingCorrectionIsSupported
				? Visibility.Visible
				: Visibility.Collapsed;
			Dispatcher.BeginInvoke(new Action(() => Visibility = visible));
		}

		/// <summary>
		/// Replays both sources' current state to their routers, which fires the handlers above and
		/// fills the toggle, wavelength and visibility.
		/// </summary>
		private void BloomingCorrectionUI_Loaded(object sender, RoutedEventArgs e)
		{
			_bloomingCorrectionEnabler.EventRefresh(_bloomingRouter);
			_ssc.EventRefresh(_dsChangeRouter);
		}

		/// <summary>
		/// Writes the new checked state on a worker task so the UI thread does not wait on the
		/// server.
		/// </summary>
		private void BloomingCorrectionToggle_OnClick(object sender, RoutedEventArgs e)
		{
			var toggle = sender as ButtonDropDown;
			if (toggle == null || _coreChangedValues)
				return;

			bool enabled = toggle.IsChecked;
			Task.Run(() => _bloomingCorrectionEnabler.Enabled = enabled);
		}

		/// <summary>
		/// Refuses typed text holding any character outside 0-9 by marking it handled: "532"
		/// passes, while "5.3" or "-5" does not.
		/// </summary>
		private void WavelengthTextValidation(object sender, TextCompositionEventArgs e)
		{
			if (_coreChangedValues)
				return;

			var nonDigits = new Regex("[^0-9]+");
			e.Handled = nonDigits.IsMatch(e.Text);
		}

		/// <summary>
		/// Only Return commits the typed wavelength.
		/// </summary>
		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key != Key.Return)
				return;

			SetWL(((TextBox)sender).Text);
		}

		/// <summary>
		/// Leaving the box also commits, so a value typed without pressing Return is still sent.
		/// </summary>
		private void OnLostFocus(object sender, RoutedEventArgs e)
		{
			SetWL(((TextBox)sender).Text);
		}

		/// <summary>
		/// Empty text or a value past int.MaxValue fails TryParse and is dropped silently; "650"
		/// writes 650 to Wavelength on a worker task.
		/// </summary>
		private void SetWL(string wavelength)
		{
			int wl;
			if (int.TryParse(wavelength, out wl))
			{
				Task.Run(() => _bloomingCorrectionEnabler.Wavelength = wl);
			}
		}

		#endregion

		/// <summary>
		/// The persistence key is the blooming correction privilege's name.
		/// </summary>
		public string VisibilityPersistenceString
		{
			get { return CapturePrivileges.BLOOMING_CORRECTION_PRIVELEGE.ToString(); }
		}
	}
}
