using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Serilog;

namespace DriverManager
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		
		/// <summary>
		/// Class constructor
		///
		/// Stores the logger and activates the window.
		/// </summary>
		public MainWindow(ILogger logger)
		{
			// Must run first: named controls are null until it returns, and
			// versionLabel_Initialized fires inside it, before Logger is assigned.
			InitializeComponent();
			Logger = logger;
			
			// Subscribed before the Activate call below so that an activation it triggers reaches
			// the handler.
			this.Activated += WhenActivated;

			this.Activate();
        }

		private void WhenActivated(object sender, EventArgs e)
		{
			// Detaches on the first call, so the handler runs at most once per window.
			this.Activated -= WhenActivated;
		}
		
		public ILogger Logger { get; private set; }

	
		/// <summary>
		/// We have the version stored in the file version info, so we extract it and use
		/// that for the app version in the bottom left corner.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void versionLabel_Initialized(object sender, EventArgs e)
		{

			Assembly ass = Assembly.GetExecutingAssembly();
			string location = ass.Location;

			FileVersionInfo info = FileVersionInfo.GetVersionInfo(location);
			// Throws if FileVersion is null or is not two to four numeric parts.
			System.Version version = new System.Version(info.FileVersion);

			versionLabel.Content = "v" + version.Major.ToString() + "." + version.Minor.ToString();

			// Build is -1 when the version has only two parts, so this test also skips a missing
			// build number.
			if (version.Build > 0)
			{
				versionLabel.Content += "." + version.Build.ToString();
			}
		}

		/// <summary>
		/// Handler for "Install" button click.
		///
		/// Installs currently selected camera product.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		async void Install(object sender, RoutedEventArgs e)
		{
			// Only the series flagged Selected counts. The clicked button plays no part, and the
			// result is null when nothing is selected.
			CameraSeries currentCamera = GetSelectedCameraSeries(sender);

			if (currentCamera != null)
			{
				// Awaited so the highlighting below reflects the driver state after the operation
				// has finished.
				await currentCamera.InstallAsync();
			}
			// Runs even when no series is selected.
			HighlightUpgrades();
        }

		/// <summary>Handler for "Remove" button click.</summary>
		/// <remarks>Removes currently selected camera product.</remarks>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		async void Remove(object sender, RoutedEventArgs e)
		{
			CameraSeries currentCamera = GetSelectedCameraSeries(sender);

			if (currentCamera != null)
			{
				await currentCamera.RemoveAsync();
			}
			HighlightUpgrades();
		}

		/// <summary>
		/// Handler for "Upgrade" button click.
		///
		/// Upgrades currently selected camera product.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		async void Upgrade(object sender, RoutedEventArgs e)
		{
			CameraSeries currentCamera = GetSelectedCameraSeries(sender);

			if (currentCamera != null)
			{
				await currentCamera.UpgradeAsync();
			}
			HighlightUpgrades();
		}

		/// <summary>Handler for the exit button click</summary>
		/// <remarks>
		/// Handler for "Exit" button click.
		///
		/// Closes the application.
		/// </remarks>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void exitBtn_Click(object sender, RoutedEventArgs e)
		{
			// Ends the whole application, not only this window.
			Application.Current.Shutdown();
		}

		/// <summary>
		/// Show refresh button when mouse enters the camera tree box.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void productTreeView_MouseEnter(object sender, MouseEventArgs e)
		{
			refreshBtn.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Hide refresh button when the mouse is outside of the camera tree view box.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void productTreeView_MouseLeave(object sender, MouseEventArgs e)
		{
			refreshBtn.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// Refresh list of drivers installed on the local system.
		///
		/// This includes the rescan of the local system, and then updating the UI
		/// based on the driver states.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void refreshBtn_Click(object sender, RoutedEventArgs e)
		{
			App app = Application.Current as App;

			// The rescan must come first, because Select and HighlightUpgrades both read the
			// driver states it refreshes. This requires the running Application to be App.
			app.Installation.EnumerateInstalledDrivers();

			CameraSeries camSeries = GetSelectedCameraSeries(sender);

			// this triggers the UI to update based on the rescanned driver states.
			if (camSeries != null)
				camSeries.Select();

            HighlightUpgrades();

        }

		/// <summary>Handler for the PDF button click</summary>
		/// <remarks>
		/// Open the PDF documentation that is associated with the currently selected
		/// camera product.  We open this on a separate thread, so as not to
		/// block the UI while waiting for the PDF to launch.
		/// </remarks>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void PDFBtn_Click(object sender, RoutedEventArgs e)
		{
			// Read on the UI thread before the worker starts. The worker only receives the result,
			// which may be null.
			CameraSeries currentCamera = GetSelectedCameraSeries(sender);

			// A new Thread is a foreground thread by default, so the process stays alive until
			// OpenPDF returns, even after Shutdown.
			Thread handleUIThread = new Thread(() =>
			{
				App app = Application.Current as App;
				app.Installation.OpenPDF(currentCamera);
			});

			handleUIThread.Start();
		}

		/// <summary>Visually indicate the series that have available upgrades</summary>
		/// <remarks>
		/// This visually changes the series when there is an updated
		/// driver available, and visually indicate to the user that there is an
		/// upgrade available.
		/// We do this by changing the font color to Crimson, and set the font weight
		/// to "Bold".
		/// Installed, not installed and downgrade states reset the font color and boldness.
		/// </remarks>
		public void HighlightUpgrades()
        {
			App app = Application.Current as App;
			
			string currentDisplayName = string.Empty;

			// need to sync the UI with the driver states
			foreach (TreeViewItem item in productTreeView.Items)
			{
				// Matching uses the header text against DisplayName, so headers must be the exact
				// display names. An item that matches no series keeps its current styling.
				currentDisplayName = item.Header.ToString();

				// Find returns the first match, so duplicate display names all follow the first
				// series in the list.
				CameraSeries series = app._series.Find(x => x.DisplayName == currentDisplayName);

				if (series != null)
				{
					// Any state not listed here leaves the item's styling as it was.
					switch (series.InstalledDriverState)
					{
						case CameraSeries.DriverState.Upgrade:
							
							// change the font
							item.Foreground = Brushes.Crimson;
							// FontStyle is left untouched for upgrades but is reset to Normal in
							// the case below.
							item.FontWeight = FontWeights.Bold;
							break;

						case CameraSeries.DriverState.Installed:
						case CameraSeries.DriverState.NotInstalled:
						case CameraSeries.DriverState.Downgrade:
							// reset fonts those that are not upgrades
							item.Foreground = Brushes.Black;
							item.FontWeight = FontWeights.Normal;
							item.FontStyle = FontStyles.Normal;
							break;
					}
				}
			}

		}

		/// <summary>
		/// Helper function that finds the currently selected camera series, and
		/// returns it to the caller.
		///
		/// The sender object is not used.  The series list is populated in the application
		/// initialization code.
		/// </summary>
		/// <param name="sender"></param>
		/// <returns></returns>
		private CameraSeries GetSelectedCameraSeries(object sender)
		{
			App app = Application.Current as App;

			// Returns the first selected series in list order, or null when none is selected.
			foreach (CameraSeries series in app._series)
			{
				if (series.Selected)
				{
					return series;
				}
			}

			return null;
		}
	}
}
