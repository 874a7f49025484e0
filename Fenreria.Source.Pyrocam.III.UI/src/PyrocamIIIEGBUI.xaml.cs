/*
 * Ties the exposure and gain spin editors of a ribbon panel to the camera's EGB object in both
 * directions. User edits are written to the EGB setters. Server notifications come through router
 * callbacks: each reads the new value on the calling thread, then applies it on the UI dispatcher
 * while a per-setting flag is raised, so the ValueChanged events this causes are not sent back.
 * Trigger method notifications refresh the gain maximum and enable exposure editing only in pulse
 * mode, and InitializeDone waits on reset events set by the callbacks.
 */
#region using

using Fenreria.Interfaces.Pyrocam.III;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.DataServer;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces;
using Fenreria.Shared;
using DevComponents.WpfRibbon;

#endregion using

namespace Fenreria.Source.Pyrocam.III.UI
{
	/// <summary>
	/// Interaction logic for PyrocamIIIEGBUI.xaml
	/// </summary>
	public partial class PyrocamIIIEGBUI : RibbonBar, IVisibilityPersistence, IInitialized
	{
		private readonly ICoreLogicTrunk _pyrocamIIICoreLogicTrunk;
		private readonly IConsumer _consumer;
		/// <summary>
		/// Raised while server-driven code writes the exposure controls, so Control_ExposureChanged
		/// drops the ValueChanged events those writes raise; _gainFiredByServer does the same for
		/// gain.
		/// </summary>
		private bool _exposureFiredByServer;
		private bool _gainFiredByServer;
		/// <summary>
		/// Manual-reset events that are never reset here, so after the first gain, exposure and
		/// trigger method callbacks each has set its event, every later wait in InitializeDone
		/// returns at once.
		/// </summary>
		private readonly ManualResetEvent _gainEvent = new ManualResetEvent(false);
		private readonly ManualResetEvent _exposureEvent = new ManualResetEvent(false);
		private readonly ManualResetEvent _triggerMethodEvent = new ManualResetEvent(false);
		/// <summary>
		/// True only while the constructor runs; the editor handlers check it so values written
		/// during setup never reach the EGB.
		/// </summary>
		private readonly bool _constructing;

		public PyrocamIIIEGBUI(ISupportGetInterfaceX trunk)
		{
			_constructing = true;

			InitializeComponent();

			// A hard cast, so a trunk object of another type throws here, while the consumer
			// lookup below uses as and may yield null.
			_pyrocamIIICoreLogicTrunk = (ICoreLogicTrunk)trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString());
            _consumer = _pyrocamIIICoreLogicTrunk
                .GetInterfaceX(Fenreria.Interfaces.DataSource.DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;

			spinEditExposure.ValueChanged += Control_ExposureChanged;
			spinEditGain.ValueChanged += Control_GainChanged;
			
			InitExposureControl();
			InitGainControl();

			EGBRouter er = new EGBRouter("PyrocamIIIEGBUI");
			er.GainChange += GainChanged;
			er.ExposureChange += ExposureChanged;
			er.ExposureRangeChange += ExposureRangeChange;
			
			TriggerMethodRouter tmr = new TriggerMethodRouter("PyrocamIIIEGBUI");
			tmr.TriggerMethodChange += TriggerMethodChanged;
			
			// Each router is registered and then refreshed in turn; if the exposure/gain router
			// fails, the trigger method router is never added, and construction still completes
			// after the error is reported.
			try
			{
				_pyrocamIIICoreLogicTrunk.AddCallback(er);
				_pyrocamIIICoreLogicTrunk.EventRefresh(er);
				_pyrocamIIICoreLogicTrunk.AddCallback(tmr);
				_pyrocamIIICoreLogicTrunk.EventRefresh(tmr);
			}
			catch (Exception x)
			{
				_consumer.CoreErrorHandler(x);
			}

			_constructing = false;
		}

		#region Initialization

		/// <summary>
		/// On a read failure the error is reported and the editor keeps its XAML defaults. Only the
		/// limits are rounded to two decimals, e.g. a maximum of 12.346 becomes 12.35; the
		/// increment and the current gain are used as read.
		/// </summary>
		private void InitGainControl()
		{
			double min, max, increment, gain;
			string units;

			try
			{
				EGB.GetGainRange(out min, out max, out increment, out units);
				gain = EGB.Gain;
			}
			catch (Exception m)
			{
				_consumer.CoreErrorHandler(m);
				return;
			}

			_gainFiredByServer = true;

			spinEditGain.Minimum = (decimal)(Math.Round(min, 2));
			spinEditGain.Maximum = (decimal)(Math.Round(max, 2));
			spinEditGain.Change = (decimal)increment;
			spinEditGain.Value = (decimal)gain;
			gainUnits.Text = units;

			_gainFiredByServer = false;
		}

		private void InitExposureControl()
		{
			double min, max, increment, exposure;
			string units;

			try
			{
				EGB.GetExposureRange(out min, out max, out increment, out units);
				exposure = EGB.Exposure;
			}
			catch (Exception m)
			{
				_consumer.CoreErrorHandler(m);
				return;
			}

			_exposureFiredByServer = true;

			spinEditExposure.Minimum = (decimal)(Math.Round(min, 2));
			spinEditExposure.Maximum = (decimal)(Math.Round(max, 2));
			spinEditExposure.Change = (decimal)increment;
			spinEditExposure.Value = (decimal)exposure;
			exposureUnits.Text = units;

			_exposureFiredByServer = false;
		}
		#endregion Initialization

		/// <summary>
		/// If the range read fails, the error is reported and the zero defaults and empty units are
		/// still applied below.
		/// </summary>
		private void ExposureRangeChange(object sender)
		{
			if (!(sender is IEGB eGB))
			{
				throw new InvalidOperationException("Expected an IEGB here");
			}

			double max = 0.0;
			double min = 0.0;
			double increment = 0.0;
			string units = string.Empty;

			try
			{
				eGB.GetExposureRange(out min, out max, out increment, out units);
			}
			catch (Exception ex)
			{
				_consumer.CoreErrorHandler(ex);
			}

			Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(() =>
			{
				_exposureFiredByServer = true;

				spinEditExposure.Maximum = (decimal)max;
				spinEditExposure.Minimum = (decimal)min;
				spinEditExposure.Change = (decimal)increment;
				exposureUnits.Text = units;

				_exposureFiredByServer = false;
			}));
		}

		#region EditControl Handlers

		/// <summary>
		/// Forwards a user edit to EGB.Exposure; edits made during construction or by server-driven
		/// updates are ignored.
		/// </summary>
		public void Control_ExposureChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
		{
			if (_constructing)
			{
				return;
			}
			if (_exposureFiredByServer)
			{
				return;
			}

			if (_pyrocamIIICoreLogicTrunk == null)
			{
				return;
			}

			double newExposure = (double)e.NewValue;

			try
			{
				EGB.Exposure = newExposure;
			}
			catch (Exception m)
			{
				_consumer.CoreErrorHandler(m);
			}
		}

		/// <summary>
		/// Rounds the server value to two decimals, e.g. 3.14159 becomes 3.14, and copies the
		/// editor's value to the slider so both match. The event is set only after the UI update
		/// has run, at Render priority.
		/// </summary>
		private void ExposureChanged(object sender)
		{
		    if (!(sender is IEGB eGB))
		    {
		        throw new Exception("IEGB expected");
		    }

		    double exposure;

		    try
		    {
		        exposure = eGB.Exposure;
		    }
		    catch (Exception m)
		    {
		        _consumer.CoreErrorHandler(m);
		        return;
		    }

		    exposureSlider.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(() =>
		    {
		        _exposureFiredByServer = true;

		        spinEditExposure.Value = (decimal)Math.Round(exposure, 2);
		        exposureSlider.Value = (double)spinEditExposure.Value;

		        _exposureFiredByServer = false;

		        _exposureEvent.Set();
		    }));
		}

		/// <summary>
		/// Gain counterpart of Control_ExposureChanged, writing to EGB.Gain.
		/// </summary>
		public void Control_GainChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
		{
			if (_constructing)
			{
				return;
			}
			if (_gainFiredByServer)
			{
				return;
			}

			if (_pyrocamIIICoreLogicTrunk == null)
			{
				return;
			}

			double newGain = (double)e.NewValue;

			try
			{
				EGB.Gain = newGain;
			}
			catch (Exception m)
			{
				_consumer.CoreErrorHandler(m);
			}
		}

		/// <summary>
		/// Same flow as ExposureChanged but queued at Send priority.
		/// </summary>
		private void GainChanged(object sender)
		{
		    if (!(sender is IEGB eGB))
		    {
		        throw new Exception("IEGB expected");
		    }

		    double gain;
		    try
		    {
		        gain = eGB.Gain;
		    }
		    catch (Exception m)
		    {
		        _consumer.CoreErrorHandler(m);
		        return;
		    }

		    gainSlider.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(() =>
		    {
		        _gainFiredByServer = true;

		        spinEditGain.Value = (decimal)Math.Round(gain, 2);
		        gainSlider.Value = (double)spinEditGain.Value;

		        _gainFiredByServer = false;

		        _gainEvent.Set();
		    }));
		}
		#endregion EditControl Handlers

		/// <summary>
		/// Only the gain maximum is taken from the range. A sender that is not an
		/// IPyrocamIIIRawDataSource yields a null reference, which is caught and reported, so no
		/// event is set. Unlike the other callbacks, _triggerMethodEvent is set once the UI update
		/// is queued, not after it runs.
		/// </summary>
		private void TriggerMethodChanged(object sender)
		{
			double max;
			PyrocamConsoleStructTriggerMethod triggerMethod;

			try
			{
				EGB.GetGainRange(out _, out max, out _, out _);
				triggerMethod = (sender as IPyrocamIIIRawDataSource).TriggerMethod;
			}
			catch (Exception m)
			{
				_consumer.CoreErrorHandler(m);
				return;
			}

			Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(() =>
			{
				spinEditGain.Maximum = (decimal)(Math.Round(max, 2));

				bool b = triggerMethod == PyrocamConsoleStructTriggerMethod.PULSE;

				exposureSlider.IsEnabled = b;
				spinEditExposure.IsEnabled = b;
			}));

			_triggerMethodEvent.Set();
		}

		public string VisibilityPersistenceString => PyrocamIIIPrivileges.EGB_PRIVILEGE.ToString();

		/// <summary>
		/// The waits run one after another, so this can block for up to thirty seconds; the WaitOne
		/// results are ignored and a timeout simply moves on.
		/// </summary>
		public void InitializeDone()
		{
			_gainEvent.WaitOne(10000);
			_exposureEvent.WaitOne(10000);
			_triggerMethodEvent.WaitOne(10000);
		}

		private IEGB _egb;
		/// <summary>
		/// Looked up on first use and cached; a failed lookup throws and is not cached, so the next
		/// access tries again.
		/// </summary>
		private IEGB EGB
		{
			get
			{
				if (_egb != null)
				{
					return _egb;
				}

				_egb = _pyrocamIIICoreLogicTrunk.GetInterfaceX(RawDataSourceInterfaces.EGB.ToString()) as IEGB;
				if (_egb == null)
				{
					throw new InvalidOperationException("Unable to find the EGB object");
				}

				return _egb;
			}
		}
	}
}
