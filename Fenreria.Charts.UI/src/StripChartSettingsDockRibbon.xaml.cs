using Fenreria.Controls;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Charts;
using Fenreria.Shared.Routers;
using Fenreria.TreePattern.Interfaces;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using DevComponents.WpfRibbon;

namespace Fenreria.Charts.UI
{
	/// <summary>
	/// Interaction logic for StripChartSettingsDockRibbon.xaml
	/// </summary>
	public partial class StripChartSettingsDockRibbon : RibbonBar, IVisibilityPersistence
	{
		//==================================================================================
		//==================================================================================
		#region			ViewModel
		//==================================================================================
		//==================================================================================
		private IChartsMaster _chartsMaster;
		private ChartsMasterRouter _chartsRouter = new ChartsMasterRouter();

		#endregion		ViewModel

		//==================================================================================
		//==================================================================================
		#region			Constructor
		//==================================================================================
		//==================================================================================

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="chartsEngine"></param>
		public StripChartSettingsDockRibbon(ICoreLogicTrunk chartsEngine)
		{
			InitializeComponent();

			// The ribbon cannot work without the ChartsMaster, so construction fails fast rather
			// than leaving click handlers with a null reference.
			_chartsMaster =
				chartsEngine.GetInterfaceX(ChartsInterfaces.CHARTS_MASTER.ToString()) as IChartsMaster;
			if (_chartsMaster == null)
				throw new System.InvalidOperationException(
@"StripChartSettingsDockRibbon was unable to get the ChartsMaster from the ChartsEngine");
			_chartsRouter = new ChartsMasterRouter();
			// Registration happens before the handlers are attached, but EventRefresh is called
			// last so the initial state reaches handlers that are already subscribed.
			if (!_chartsMaster.AddCallback(_chartsRouter))
				throw new System.InvalidOperationException(
@"StripChartSettingsDockRibbon was unable to register for ChartsMaster change events");
			_chartsRouter.EnableSampleSizeChange += EnableSampleSizeChanged;
			_chartsRouter.ResetOnStartChange += ResetOnStartChanged;
			_chartsRouter.SampleSizeChange += _chartsRouter_SampleSizeChange;
			// EventRefresh pushes the current values at once, so the buttons and spin box show the
			// real state from the start.
			_chartsMaster.EventRefresh(_chartsRouter);
		}

		#endregion		Constructor

		//==================================================================================
		//==================================================================================
		#region			ISyncSubscriber Members
		//==================================================================================
		//==================================================================================

		/// <summary>
		/// Called by the ChartsMasterRouter with the EnableSampleSize Change event
		/// Updates the state of the runningWindow button
		/// </summary>
		/// <param name="enableSampleSize"></param>
		private void EnableSampleSizeChanged(bool enableSampleSize)
		{
			// Router events may arrive off the UI thread, so control updates are marshalled to the
			// Dispatcher.
			Dispatcher.BeginInvoke(
				(System.Threading.ThreadStart)(() =>
				{
					_runningWindow.IsChecked = enableSampleSize;
					// The size box is only editable while the running window is on, keeping it in
					// step with the button.
					_windowSize.IsEnabled = enableSampleSize;
				}),
				System.Windows.Threading.DispatcherPriority.Render);

		}

		/// <summary>
		/// Called by the ChartsMasterRouter with the ResetOnStart Change event
		/// Updates the state of the resetOnStart button
		/// </summary>
		/// <param name="resetOnStart"></param>
		private void ResetOnStartChanged(bool resetOnStart)
		{
			Dispatcher.BeginInvoke(
				(System.Threading.ThreadStart)(() =>
				{

					_resetOnStart.IsChecked = resetOnStart;
				}),
				System.Windows.Threading.DispatcherPriority.Send);
		}

		private void _chartsRouter_SampleSizeChange(int sampleSize)
		{
			Dispatcher.BeginInvoke((System.Threading.ThreadStart)(() =>
			{
				// Setting the value here raises _windowSize_ValueChanged, which writes the same
				// size back to the ChartsMaster.
				_windowSize.Value = sampleSize;
			}), System.Windows.Threading.DispatcherPriority.Send);
		}

		#endregion		ISyncSubscriber Members

		//==================================================================================
		//==================================================================================
		#region			UI Event Handlers
		//==================================================================================
		//==================================================================================

		/// <summary>
		/// Handles the click event for the reset on start button
		/// Toggles the state of the resetOnStart on the ChartsMaster
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _resetOnStart_Click(object sender, RoutedEventArgs e)
		{
			// The button only flips the master setting; its checked state follows from
			// ResetOnStartChanged, not from the click.
			_chartsMaster.ResetChartsOnStart = !_chartsMaster.ResetChartsOnStart;
		}

		/// <summary>
		/// Handles the click event for the reset everything button
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _resetButton_Click(object sender, RoutedEventArgs e)
		{
			_chartsMaster.ResetAllCharts();
		}

		/// <summary>
		/// Sets the sample size on the ChartsMaster to the windowSize value
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _windowSize_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
		{
			// The decimal value is cast to int, so any fractional part is dropped.
			_chartsMaster.SampleSize = (int)_windowSize.Value;
		}

		/// <summary>
		/// /// Handles the click event for the runningwindow button
		/// Toggles the state of the runningWindow on the ChartsMaster
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _runningWindow_Click(object sender, RoutedEventArgs e)
		{
			// As with reset on start, the button and size box update only once the master raises
			// EnableSampleSizeChange.
			_chartsMaster.EnableSampleSize = !_chartsMaster.EnableSampleSize;
		}

		#endregion		UI Event Handlers

		#region IVisibilityPersistence

		/// <summary>
		/// Visibility of this ribbon is tied to the reset-controller privilege.
		/// </summary>
		public string VisibilityPersistenceString => ChartsPrivileges.STRIPCHART_PRIVILEGE_CONTROL.ToString();

		#endregion
	}
}
