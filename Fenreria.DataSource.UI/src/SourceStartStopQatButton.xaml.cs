using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using System;
using Fenreria.Shared.UI;
using System.Windows;

namespace Fenreria.DataSource.UI
{
	public partial class SourceStartStopQatButton : IVisibilityPersistence
	{
		#region instance variables

		private ISourceStartStop _sourceStartStop;
		private DataSourceStatus _status;
		private string _uniqueKey;

		#endregion

		public SourceStartStopQatButton(ICoreLogicTrunk dataSourceTrunk)
		{
			// Assigned here but never read in this class.
			_uniqueKey = Guid.NewGuid().ToString();
			var sourceStartStop = dataSourceTrunk.GetInterfaceX(DataSourceInterfaces.START_STOP_SOURCE.ToString()) as ISourceStartStop;
			InitializeComponent();

			_sourceStartStop = sourceStartStop;
			var startStopRouter = new SourceStartStopChangeRouter();
			startStopRouter.SourceStatusChange += UpdateStatus;
			// Construction fails if start/stop events cannot be registered. A null from the trunk
			// lookup also fails here, with a NullReferenceException.
			if (!_sourceStartStop.AddCallback(startStopRouter))
			{
				throw new InvalidOperationException("SourceStartStopQatButton not able to register for Source start/stop events");
			}
			// Asks for the current status at once, so the image is correct before the first
			// change.
			_sourceStartStop.EventRefresh(startStopRouter);
		}

		private void UpdateImage()
		{
			if (_status == DataSourceStatus.Running)
			{
				Image = FindResource("pauseImage");
				ToolTip = FindResource("pauseTip");
			}
			else
			{
				Image = FindResource("playImage");
				ToolTip = FindResource("playTip");
			}

			// Unavailable means no source is available, and the button is disabled in that state.
			IsEnabled = _status != DataSourceStatus.Unavailable;
		}

		public void UpdateStatus(object sender)
		{
			// _status is written on the caller's thread and read later by UpdateImage on the UI
			// thread.
			_status = (sender as ISourceStartStop).Status;
			Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new UpdateStartStop(UpdateImage));
		}

		private void StartStop_Click(object sender, RoutedEventArgs e)
		{
			// start and stop can take several second and the cursor setting from the start stop 
			// seems not to work after either the thread return from the call stack
			// even if the call stack isn't on the main thread.
			//
			// The temparary solution was to make sure the return of the 
			// thread was on a thread not on the main.
			var startStopThread = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
				{
					// Any status other than Stopped, including Unavailable, leads to Stop.
					if (_status == DataSourceStatus.Paused)
					{
						_sourceStartStop.Start();
					}
					else
					{
						_sourceStartStop.Stop();
					}
				}));
			startStopThread.Name = $"{nameof(SourceStartStopQatButton)}'s StartStop_Click() {DateTime.Now:o}";
			startStopThread.Start();
		}

		public void UpdatePrintingStatus(object reportSaver)
		{
		}
		public string VisibilityPersistenceString => DataSourcePrivileges.STARTSTOP_PRIVILEGE.ToString();

		private delegate void UpdateStartStop();
	}
}
