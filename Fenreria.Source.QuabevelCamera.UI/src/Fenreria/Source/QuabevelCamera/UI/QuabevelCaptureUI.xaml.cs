/*
 * Ribbon panel for the camera's lens, gamma and multi-tap settings, whose own visibility follows
 * the server's capture-on flag. Server changes come through four routers into handlers that read
 * the value, post it to the control with a FiredFromServer flag raised so the control's own change
 * handler ignores it, and set a wait handle. User edits go the other way: the Control_ handlers
 * and the visibility handler write to camera interfaces fetched from the raw data trunk, and
 * failures go to the consumer's CoreErrorHandler. InitializeDone blocks until the first value of
 * each kind has arrived or timed out.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DevComponents.WpfRibbon;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.Quabevel;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.TreePattern.Interfaces;
using RoutedPropertyChangedEventArgs = System.Windows.RoutedPropertyChangedEventArgs<decimal>;

namespace Fenreria.Source.QuabevelCamera.UI
{
	/// <summary>
	/// Interaction logic for QuabevelCaptureUI.xaml
	/// </summary>
	public partial class QuabevelCaptureUI : RibbonBar, IVisibilityPersistence, IInitialized
	{
		#region Member variables

		private readonly ICoreLogicTrunk _lucamTrunk;
		private readonly IConsumer _consumer;
		/// <summary>
		/// Used to stop and restart a running source around a multi-tap change.
		/// </summary>
		private ISourceStartStop _sourceStartStop;
		
		private readonly LensRouter _lensRouter;
		private readonly QuabevelAccessRouter _accessRouter;
		private readonly GammaRouter _gammaRouter;
		private readonly MultiTapRouter _multiTapRouter;
		
		// Variables for blocking the UI when receiving events from the server
		private bool _lensFiredFromServer;
		private bool _gammaFiredFromServer;
		private bool _multiTapFiredFromServer;
		private bool _visibilityFiredFromServer;

		/// <summary>
		/// These start unset and are set by the first dispatched update of each kind; being
		/// manual-reset, they stay set, so InitializeDone returns at once for any value already
		/// received. Either multi-tap handler sets _multiTapEvent.
		/// </summary>
		private readonly ManualResetEvent _lensEvent;
		private readonly ManualResetEvent _gammaEvent;
		private readonly ManualResetEvent _captureOnEvent;
		private readonly ManualResetEvent _multiTapEvent;

		#endregion

		#region Constructor and Destructor

		/// <summary>
		/// Finds the camera's trunk and the consumer in the data source trunk, and follows the
		/// camera's lens, gamma, capture panel and multi-tap, as the other panels follow theirs; the
		/// refresh brings the first values, for which InitializeDone waits.
		/// </summary>
		public QuabevelCaptureUI(ISupportGetInterfaceX dsTrunk)
		{
			InitializeComponent();

			_lucamTrunk = (ICoreLogicTrunk)dsTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString());
			_consumer = (IConsumer)dsTrunk.GetInterfaceX(Interfaces.DataSource.DataSourceInterfaces.CONSUMER.ToString());
			_sourceStartStop = (ISourceStartStop)dsTrunk.GetInterfaceX(Interfaces.DataSource.DataSourceInterfaces.START_STOP_SOURCE.ToString());

			_lensEvent = new ManualResetEvent(false);
			_gammaEvent = new ManualResetEvent(false);
			_captureOnEvent = new ManualResetEvent(false);
			_multiTapEvent = new ManualResetEvent(false);

			IsVisibleChanged += QuabevelCaptureUI_IsVisibleChanged;

			_lensRouter = new LensRouter(nameof(QuabevelCaptureUI));
			_lensRouter.LensChange += LensChanged;
			_gammaRouter = new GammaRouter(nameof(QuabevelCaptureUI));
			_gammaRouter.GammaChange += GammaChanged;
			_accessRouter = new QuabevelAccessRouter(nameof(QuabevelCaptureUI));
			_accessRouter.CaptureOnChange += CaptureOnChanged;
			_multiTapRouter = new MultiTapRouter(nameof(QuabevelCaptureUI));
			_multiTapRouter.MultiTapChange += MultiTapChanged;
			_multiTapRouter.MultiTapEnabledChange += MultiTapEnabledChanged;

			// Each router is registered and then refreshed; the refresh is what first fires the
			// handlers and sets the wait handles.
			foreach (IServerChange router in new IServerChange[] { _lensRouter, _gammaRouter, _accessRouter, _multiTapRouter })
			{
				_lucamTrunk.AddCallback(router);
				_lucamTrunk.EventRefresh(router);
			}
		}

		private void QuabevelCaptureUI_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (_visibilityFiredFromServer)
				return;
			if (_lucamTrunk == null)
				return;
			// Visibility is read here on the UI thread, since the worker thread below may not
			// touch this dependency property.
			var visible = Visibility == Visibility.Visible;
			// The server write runs on its own thread so the UI thread does not wait on it; the
			// thread is named with the handler and a round-trip "o" timestamp.
			new Thread(() =>
			{
				try
				{
					var quabevel = (IQuabevelAccess)_lucamTrunk.GetInterfaceX(QuabevelInterfaces.QUABEVEL_ACCESS.ToString());
					quabevel.CaptureOn = visible;
				}
				catch (System.Runtime.Remoting.RemotingException)
				{
					// We'll just catch this - we aren't able to connect to the server here, but 
					// if we don't catch it, things crash out when putting up a new Hawkeye
					// session
				}
				catch(System.Net.Sockets.SocketException)
				{
					// We'll just catch this - we aren't able to connect to the server here, but 
					// if we don't catch it, things crash out when putting up a new Hawkeye
					// session
				}
				catch (Exception ex)
				{
					// Any other failure is passed to the consumer instead of escaping the thread.
					_consumer.CoreErrorHandler(ex);
				}
			}){Name = "QuabevelCaptureUI_IsVisibleChanged() " + DateTime.Now.ToString("o")}.Start();
		}

		/// <summary>
		/// The persistence key is the capture privilege's name.
		/// </summary>
		public string VisibilityPersistenceString
		{
			get { return QuabevelPrivileges.CAPTURE_PRIVILEGE.ToString(); }
		}

		#endregion

		#region Event handlers

		/// <summary>
		/// A bad sender throws; a failed read is reported and returns before the wait handle is
		/// set, so InitializeDone then waits out its full 10 seconds for it.
		/// </summary>
		private void CaptureOnChanged(object sender)
		{
			var quabevel = sender as IQuabevelAccess;
			if (quabevel == null)
			{
				throw new ArgumentException("IQuabevelAccess expected here");
			}

			bool captureOn;
			try
			{
				captureOn = quabevel.CaptureOn;
			}
			catch (Exception ex)
			{
				_consumer.CoreErrorHandler(ex);
				return;
			}

			Dispatcher.BeginInvoke(
				System.Windows.Threading.DispatcherPriority.Render,
				new ThreadStart(() =>
				                {
					                // Raising the flag around the assignment keeps
					                // QuabevelCaptureUI_IsVisibleChanged, if raised during it,
					                // from writing CaptureOn back to the server.
					                _visibilityFiredFromServer = true;
					                Visibility = captureOn
						                             ? Visibility.Visible
						                             : Visibility.Collapsed;
					                _visibilityFiredFromServer = false;
					                _captureOnEvent.Set();
				                }));
		}

		private void LensChanged(object sender)
		{
			var source = sender as IRawDataSource;
			if (source == null)
			{
				throw new ArgumentException("Expected an IRawDataSource here");
			}

			bool lens;
			try
			{
				lens = source.Lens;
			}
			catch (Exception e)
			{
				_consumer.CoreErrorHandler(e);
				return;
			}

			Dispatcher.BeginInvoke(
				System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(
					() =>
					{
						_lensFiredFromServer = true;
						// The flag keeps Control_LensChanged, if raised by this assignment, from
						// writing the value back to the server.
						_lens.IsChecked = lens;
						_lensFiredFromServer = false;
						_lensEvent.Set();
					}));
		}

		private void Control_LensChanged(object sender, RoutedEventArgs e)
		{
			if (_lensFiredFromServer)
				return;
			if (_lucamTrunk == null)
				return;
			try
			{
				var source = (IRawDataSource)_lucamTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString());
				// A null IsChecked, the indeterminate state, sends nothing.
				if (_lens.IsChecked != null)
				{
					source.Lens = (bool)_lens.IsChecked;
				}
			}
			catch (Exception ex)
			{
				_consumer.CoreErrorHandler(ex);
			}
		}

		private void GammaChanged(object sender)
		{
			var source = sender as IRawDataSource;
			if (source == null)
			{
				throw new ArgumentException("Expecting and IRawDataSource here");
			}

			double gamma;
			try
			{
				gamma = source.Gamma;
			}
			catch (Exception e)
			{
				_consumer.CoreErrorHandler(e);
				return;
			}

			Dispatcher.BeginInvoke(
				System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(
					() =>
					{
						_gammaFiredFromServer = true;
						_spinGamma.Value = (decimal)gamma;
						_gammaFiredFromServer = false;
						_gammaEvent.Set();
					}));
		}

		/// <summary>
		/// Writes the spinner value and reads it back; if the server's gamma is unchanged, the
		/// spinner is reset to the old value. For example, with gamma 1.0 the user enters 3.0: if
		/// the server keeps 1.0, the spinner returns to 1.0, and if it stores 3.0, nothing is
		/// reset.
		/// </summary>
		private void Control_SpinGammaChanged(object sender, RoutedPropertyChangedEventArgs e)
		{
			if (_gammaFiredFromServer)
				return;
			if (_lucamTrunk == null)
				return;
			try
			{
				var source = (IRawDataSource)_lucamTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString());
				double oldGamma = source.Gamma;
				source.Gamma = (double)_spinGamma.Value;
				if(oldGamma == source.Gamma)
					_spinGamma.Value = (decimal)oldGamma;
			}
			catch (Exception ex)
			{
				_consumer.CoreErrorHandler(ex);
			}
		}

		// MULTITAP HANDLERS
		private void MultiTapEnabledChanged(object sender)
		{
			// MultiTapEnabled decides whether the check box can be used, while MultiTapChanged
			// below decides whether it is checked.
			var multiTap = sender as IMultiTap;
			if (multiTap == null)
			{
				throw new ArgumentException("Expected an IMultiTap here");
			}

			bool value;
			try
			{
				value = multiTap.MultiTapEnabled;
			}
			catch (Exception e)
			{
				_consumer.CoreErrorHandler(e);
				return;
			}

			Dispatcher.BeginInvoke(
				System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(
					() =>
					{
						_multiTapFiredFromServer = true;
						_multiTap.IsEnabled = value;
						_multiTapFiredFromServer = false;
						_multiTapEvent.Set();
					}));
		}

		private void MultiTapChanged(object sender)
		{
			var multiTap = sender as IMultiTap;
			if (multiTap == null)
			{
				throw new ArgumentException("Expected an IMultiTap here");
			}

			bool value;
			try
			{
				value = multiTap.MultiTap;
			}
			catch (Exception e)
			{
				_consumer.CoreErrorHandler(e);
				return;
			}

			Dispatcher.BeginInvoke(
				System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(
					() =>
					{
						_multiTapFiredFromServer = true;
						_multiTap.IsChecked = value;
						_multiTapFiredFromServer = false;
						_multiTapEvent.Set();
					}));
		}

		/// <summary>
		/// The method is async void so the waits on the source run off the UI thread while each
		/// await resumes on it; an exception at any step skips the rest and goes to
		/// CoreErrorHandler.
		/// </summary>
		private async void Control_MultiTapChanged(object sender, RoutedEventArgs e)
		{
			if (_multiTapFiredFromServer)
				return;
			if (_lucamTrunk == null)
				return;
			try
			{
				if (_multiTap.IsChecked != null)
				{
					// Running capture is stopped before the mode changes and started again afterwards.
					// Both run off the UI thread so it stays responsive.
					var wasRunning = false;
					await Task.Run(() =>
					{
						// Only a Running source is stopped and later restarted; any other status
						// leaves the source alone.
						if (_sourceStartStop.Status == DataSourceStatus.Running)
						{
							wasRunning = true;
							_sourceStartStop.Stop();
						}
					});
					var multiTap =
						(IMultiTap)_lucamTrunk.GetInterfaceX(RawDataSourceInterfaces.MULTITAP.ToString());
					// Starting multitap capture mode can take a bit of time
					multiTap.MultiTap = (bool)_multiTap.IsChecked;
					if (wasRunning)
						await Task.Run(() => _sourceStartStop.Start());
				}
			}
			catch (Exception ex)
			{
				_consumer.CoreErrorHandler(ex);
			}
		}

		#endregion

		#region IInitialized Members

		/// <summary>
		/// Waits for each first value in turn, up to 10 seconds apiece, so at most 40 seconds in
		/// all; timeouts are ignored and initialization simply proceeds.
		/// </summary>
		public void InitializeDone()
		{
			_lensEvent.WaitOne(10000);
			_gammaEvent.WaitOne(10000);
			_captureOnEvent.WaitOne(10000);
			_multiTapEvent.WaitOne(10000);
		}

		#endregion



	}
}
