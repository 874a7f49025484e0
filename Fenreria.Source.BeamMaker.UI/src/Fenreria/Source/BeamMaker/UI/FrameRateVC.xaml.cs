/*
 * Keeps a ribbon frame-rate spin box and the bar's visibility in step with the server. The
 * constructor reads the allowed range and current rate directly from the frame-rate interface,
 * then registers two routers whose callbacks marshal later server changes to the dispatcher under
 * suppression flags, so the UI handlers do not echo them. Spin edits are written back
 * synchronously on the UI thread, and visibility changes on a background thread. InitializeDone
 * waits for the first rate and visibility callbacks to complete.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using Microsoft.Win32;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces;

namespace Fenreria.Source.BeamMaker.UI 
{
	/// <summary>
	/// Interaction logic for FrameRateVC.xaml
	/// </summary>

	public partial class FrameRateVC : DevComponents.WpfRibbon.RibbonBar, IVisibilityPersistence, IInitialized
	{
		private readonly ICoreLogicTrunk _bmTrunk;
		private readonly Fenreria.Interfaces.DataServer.IConsumer _consumer;
		/// <summary>
		/// True only while server-supplied values are being written into the spin box, so
		/// frameRateSpinEdit_ValueChanged ignores them.
		/// </summary>
		private bool _bFrameRateChangeFiredByServer;
		private bool _bVisibilityFiredByServer;

		readonly FrameRateRouter _rateRouter = new FrameRateRouter(nameof(FrameRateVC));
		readonly BMBeamMakerAccessRouter _accessRouter = new BMBeamMakerAccessRouter(nameof(FrameRateVC));

        private readonly ManualResetEvent _frameRateEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _frameRateOnEvent = new ManualResetEvent(false);

		public FrameRateVC(ICoreLogicTrunk trunk)
		{
			InitializeComponent();

			_bmTrunk = trunk ?? throw new ArgumentException("Valid trunk object required to create FrameRateVC");
            _consumer = _bmTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as Fenreria.Interfaces.DataServer.IConsumer;
			// Visible is set before IsVisibleChanged is subscribed, so the initial state is not
			// sent to the server.
			Visibility = Visibility.Visible;
			IsVisibleChanged+=FrameRateVC_IsVisibleChanged;

            IFrameRate rate = _bmTrunk.GetInterfaceX(RawDataSourceInterfaces.FRAMERATE.ToString()) as IFrameRate;
            double minRate, maxRate, changeRate;
            rate.GetFrameRateRange(out minRate, out maxRate, out changeRate);
            // Raised during setup because setting Minimum, Maximum and Value can raise
            // ValueChanged, which would otherwise write the rate straight back.
            _bFrameRateChangeFiredByServer = true;
            _frameRateSpinEdit.Minimum = (decimal)minRate;
            _frameRateSpinEdit.Maximum = (decimal)maxRate;
            _frameRateSpinEdit.Value = (decimal)rate.FrameRate;
            // The step is one hundredth of the range, e.g. a range of 1 to 101 gives a step of 1.
            _frameRateSpinEdit.Change = (decimal)(maxRate - minRate) / 100;
            _bFrameRateChangeFiredByServer = false;

		    // Handlers are attached before each router is registered and refreshed, so any
		    // callback from the refresh finds them.
		    _rateRouter.FrameRateChange += new Void_Object(FrameRateChange);
		    _accessRouter.FrameRateOnChange += new Void_Object(FrameRateOnChange);

			_bmTrunk.AddCallback(_accessRouter);
			_bmTrunk.EventRefresh(_accessRouter);
			_bmTrunk.AddCallback(_rateRouter);
			_bmTrunk.EventRefresh(_rateRouter);
		}

		private void FrameRateOnChange(object sender)
		{
			if (!(sender is IBeamMakerAccess))
				throw new ArgumentException("IBeamMakerAccess Expected!");

			bool frameRateOn = true;
			IBeamMakerAccess acc = sender as IBeamMakerAccess;
			try
			{
				frameRateOn = acc.FrameRateOn;
			}
			catch (Exception re)
			{
				_consumer.CoreErrorHandler(re);
				return;
			}

			Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render,
				new ThreadStart(delegate
				{
					_bVisibilityFiredByServer = true;
					// True shows the bar and false collapses it; the flag keeps
					// FrameRateVC_IsVisibleChanged from sending this back.
					Visibility = frameRateOn?Visibility.Visible:Visibility.Collapsed;
					_bVisibilityFiredByServer = false;
                    _frameRateOnEvent.Set();
                }
				)
			);
		}

		void FrameRateVC_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (_bVisibilityFiredByServer)
				return;
			if (_bmTrunk == null)
				return;

			// Read on the UI thread, because the worker thread below cannot access the dependency
			// property.
			bool visible = this.Visibility == Visibility.Visible;
			(new Thread(new ThreadStart(delegate
				{
					try
					{
						// Remoting and socket failures are dropped without a report; other
						// exceptions go to the error handler.
						IBeamMakerAccess access = (IBeamMakerAccess)_bmTrunk.GetInterfaceX(BeamMakerInterfaces.BEAMMAKERACCESS.ToString());
						access.FrameRateOn = visible;
					}
					catch (System.Runtime.Remoting.RemotingException)
					{
					}
                    catch (System.Net.Sockets.SocketException)
                    {
                    }
                    catch (Exception re)
					{
						_consumer.CoreErrorHandler(re);
					}
				}
			)) {Name = "FrameRateVC_IsVisibleChanged() " + DateTime.Now.ToString("o")}).Start();
		}

		private void frameRateSpinEdit_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
		{
			if (_bFrameRateChangeFiredByServer)
				return;
			if (_bmTrunk == null)
				return;

			try
			{
			    IFrameRate rate = _bmTrunk.GetInterfaceX(RawDataSourceInterfaces.FRAMERATE.ToString()) as IFrameRate;
			    // e.NewValue is used because it is the value that caused this event.
			    rate.FrameRate = (double)e.NewValue;
			}
			catch (Exception re)
			{
				_consumer.CoreErrorHandler(re);
				return;
			}
		}

		private void FrameRateChange(object sender)
		{
			if (!(sender is IFrameRate))
				throw new ArgumentException("IFrameRate Expected!");

			double frameRate = 0;
			IFrameRate rate = sender as IFrameRate;
			try
			{
				frameRate = rate.FrameRate;
			}
			catch (Exception re)
			{
				_consumer.CoreErrorHandler(re);
				return;
			}

			// Only the plain double crosses to the dispatcher; the interface was already read on
			// the callback thread.
			Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
				new ThreadStart(delegate
				{
					_bFrameRateChangeFiredByServer = true;
					_frameRateSpinEdit.Value = (decimal)frameRate;
					_bFrameRateChangeFiredByServer = false;
                    _frameRateEvent.Set();
                }
				)
			);
		}
		#region IVisibilityPersistence Members

		public string VisibilityPersistenceString
		{
			get { return BeamMakerVisibility.FRAMERATE.ToString(); }
		}

		#endregion

        #region IInitialized Members

        public void InitializeDone()
        {
            // Each wait gives up after 10 s and its result is ignored, so the total wait is at
            // most 20 s.
            _frameRateEvent.WaitOne(10000);
            _frameRateOnEvent.WaitOne(10000);
        }

        #endregion
    }
}
