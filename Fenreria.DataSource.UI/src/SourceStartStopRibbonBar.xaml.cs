/*
 * Ribbon bar whose button starts or stops the data source and shows pause artwork while it is
 * running and play artwork otherwise. The constructor registers a change router with the
 * start/stop service; status changes store the status and queue UpdateImage on the dispatcher, and
 * source exceptions show an error dialog on the UI thread. The router is kept in a static field
 * shared by all instances, so a new bar removes the previous bar's callback before registering its
 * own.
 */
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using System;
using Fenreria.Shared.UI;
using System.Windows;
using System.Windows.Input;
using Fenreria.Interfaces.DataServer;

namespace Fenreria.DataSource.UI
{
    public partial class SourceStartStopRibbonBar: IDisposable, IVisibilityPersistence, IInitialized
	{
        #region instance variables
        private string _uniqueKey = Guid.NewGuid().ToString();
		private ISourceStartStop _sourceStartStop;
		private DataSourceStatus _status;
		private static SourceStartStopChangeRouter _startStopRouter;
		private SourceStartStopChangeRouter _ownRouter;
		#endregion

		public SourceStartStopRibbonBar(ICoreLogicTrunk dataSourceTrunk)
		{
			IConsumer clientConnection = dataSourceTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;
			var sourceStartStop = dataSourceTrunk.GetInterfaceX(DataSourceInterfaces.START_STOP_SOURCE.ToString()) as ISourceStartStop;

			InitializeComponent();

			_sourceStartStop = sourceStartStop;

            if (_startStopRouter != null)
                _sourceStartStop.RemoveCallback(_startStopRouter);
            _startStopRouter = new SourceStartStopChangeRouter();
            // Keeps this instance's router so Dispose removes its own registration even after
            // another bar replaces the static field.
            _ownRouter = _startStopRouter;

            _startStopRouter.SourceStatusChange += UpdateStatus;
			_startStopRouter.SourceExcepted += SourceExcepted;
			// On failure the static field already points to the new router when the exception is
			// thrown.
			if (!_sourceStartStop.AddCallback(_startStopRouter))
			{
				throw new InvalidOperationException("SourceStartStopRibbonBar is unable to register for Source start/stops");
			}
			_sourceStartStop.EventRefresh(_startStopRouter);
		}

		/// <summary>
		/// Invoke blocks the callback thread until the dialog is closed; the cursor is forced to an
		/// arrow for the dialog and then restored.
		/// </summary>
		private void SourceExcepted(object sender)
		{
            Dispatcher.Invoke(new System.Threading.ThreadStart(() =>
												  {
													  var cursor = Application.Current.MainWindow.Cursor;
													  Application.Current.MainWindow.Cursor = Cursors.Arrow;
													  ErrorDisplay.DisplayError(ErrorCriticality.UserInteractionRequired,
															(sender as ISourceStartStop).Exception,
															ErrorMessage.TechnicalDifficulty);

													  Application.Current.MainWindow.Cursor = cursor;
												  }));
		}

		private void UpdateImage()
		{
			if (_status == DataSourceStatus.Running)
			{
				StartStopButton.Image = FindResource("pauseImage");
				StartStopButton.ToolTip = FindResource("pauseTip");
			}
			else
			{
				StartStopButton.Image = FindResource("playImage");
				StartStopButton.ToolTip = FindResource("playTip");
			}

			// Only Unavailable disables the bar; every other status leaves the button usable.
			IsEnabled = _status != DataSourceStatus.Unavailable;
		}

		/// <summary>
		/// Runs on a new thread; Paused calls Start and every other status, including Running,
		/// Stopped and Unavailable, calls Stop. The thread name carries a round-trip timestamp.
		/// </summary>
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
			startStopThread.Name = $"SourceStartStopBubbonBar's StartStop_Click() {DateTime.Now:o}";
			startStopThread.Start();

		}

		/// <summary>
		/// The status is stored on the calling thread and the redraw is queued at Send priority, so
		/// UpdateImage uses whatever status is current when it runs.
		/// </summary>
		public void UpdateStatus(object sender)
		{
			_status = (sender as ISourceStartStop).Status;
			Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new UpdateStartStop(UpdateImage));
		}

		public void UpdatePrintingStatus(object reportSaver)
		{
		}

		/// <summary>
		/// Exceptions from RemoveCallback are swallowed so Dispose never throws, and repeated calls
		/// just try the removal again.
		/// </summary>
		public void Dispose()
		{
			try
			{
                if (_sourceStartStop != null)
                    _sourceStartStop.RemoveCallback(_ownRouter);
            }
            catch
            {
            }
        }

		public string VisibilityPersistenceString => DataSourcePrivileges.STARTSTOP_PRIVILEGE.ToString();

		public void InitializeDone()
		{
		}

		private delegate void UpdateStartStop();
    }
}
