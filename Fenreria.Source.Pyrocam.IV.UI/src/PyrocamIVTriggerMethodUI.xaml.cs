/*
 * Shows and edits a camera trigger's mode (pulsed or chopped), chopper speed, pre-trigger delay
 * and rate on a ribbon bar. The constructor takes the consumer and trigger from the raw data
 * source trunk and registers routers, so server-side changes call TriggerTypeChange,
 * TriggerInChange and TriggerRateChange, which queue control updates onto the UI thread. While
 * those updates run, flags make the click and value-changed handlers ignore them, so server values
 * are not written straight back. Each user edit is written to the trigger on a newly started
 * thread, with errors sent to the consumer. InitializeDone blocks until the first mode and
 * pre-trigger updates have been applied, or until it times out.
 */
using System;
using System.Threading;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Fenreria.Shared;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Pyrocam.IV;
using Fenreria.Interfaces.Pyrocam.III;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataServer;
using Fenreria.Shared.UI;
using DevComponents.WpfRibbon;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Shared;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Pyrocam.IV;
using Fenreria.Interfaces.Pyrocam.III;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Source.Pyrocam.IV.UI.Properties;
namespace Fenreria.Source.Pyrocam.IV.UI
{
	public partial class PyrocamIVTriggerMethodUI : DevComponents.WpfRibbon.RibbonBar,IVisibilityPersistence, IInitialized
	{
		/// <summary>
		/// Receives every error this control reports, including exceptions thrown by trigger writes
		/// on background threads.
		/// </summary>
		private readonly IConsumer _consumer;
		/// <summary>
		/// Both events start unsignalled and are set by the UI-thread part of TriggerInChange and
		/// TriggerTypeChange; nothing here resets them.
		/// </summary>
		private readonly ManualResetEvent _triggerMethodEvent;
		private readonly ManualResetEvent _triggerTypeEvent;
		private readonly IPyrocamTrigger _trigger;
		/// <summary>
		/// True only while server values are being copied into the controls, so the user-edit
		/// handlers return early during that time.
		/// </summary>
		private bool _bTriggerMethodFiredFromServer;
		private bool _bTriggerTypeFiredFromServer;
		public PyrocamIVTriggerMethodUI(ISupportGetInterfaceX trunk)
		{
			_triggerMethodEvent = new ManualResetEvent(false);
			_triggerTypeEvent = new ManualResetEvent(false);
			UniqueKey = Guid.NewGuid().ToString();
			// Set before InitializeComponent so that localized strings, such as the pulsed and
			// chopped headers, come from the configured culture.
			Properties.Resources.Culture = SPGlobalization.GetGlobalization().GetCulture;
			InitializeComponent();
			ICoreLogicTrunk col = (ICoreLogicTrunk) trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString());

            _consumer = col.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;

			// A single router forwards both trigger-in and trigger-type changes to this control.
			TriggerRouter tr = new TriggerRouter("PyrocamIVTriggerMethodUI");
			tr.TriggerInChange += TriggerInChange;
			tr.TriggerTypeChange += TriggerTypeChange;
			_trigger = (IPyrocamTrigger) col.GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString());
			if(_trigger == null)
			{
				 _consumer.CoreErrorHandler(new InvalidOperationException("PyrocamIVTriggerMethodUI is unable to find the trigger object"));
			}
			IPyrocamIVInfo cinfo = (IPyrocamIVInfo) col.GetInterfaceX(PIVDataSourceInterfaces.CAMERA_INFO.ToString());
			if (cinfo != null)
			{
				// Without a chopper, only pulsed mode is offered, so the method button is hidden
				// and a pulsed-only marker is shown instead.
				if(!cinfo.ChopperAvailable)
				{
					pulsedOnly.Visibility = Visibility.Visible;
					btnTriggerMethod.Visibility = Visibility.Collapsed;
				}
			}
			// After registering, EventRefresh pushes the current state at once, which is what lets
			// the two events awaited in InitializeDone become set.
			if(!(_trigger as ISupportServerChange).AddCallback(tr))
			{
				_consumer.CoreErrorHandler(new InvalidOperationException("PyrocamIVTriggerMethodUI is unable to register for trigger changes"));
			}
			(_trigger as ISupportServerChange).EventRefresh(tr);

			// The rate router is registered without a refresh, so the rate labels and spinner
			// range are filled only when a rate change is reported.
			TriggerRateRouter trr = new TriggerRateRouter("PyrocamIVTriggerMethodUI");
			trr.TriggerRateChange += TriggerRateChange;
			if(!(_trigger as ISupportServerChange).AddCallback(trr))
			{
				_consumer.CoreErrorHandler(new InvalidOperationException("PyrocamIVTriggerMethodUI is unable to register for trigger rate changes"));
			}
		}

		private void TriggerTypeChange(object sender)
		{
			IPyrocamTrigger trigger = sender as IPyrocamTrigger;
			if(trigger == null)
			{
				_consumer.CoreErrorHandler(new ArgumentException("Expected an IPyrocamTrigger Here"));
			}
			// The mode is read on the calling thread, and only that captured value is used inside
			// the UI-thread delegate.
			PyrocamTriggerModes triggerMode = trigger.TriggerMode;
			btnTriggerMethod.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(delegate()
			{
				_bTriggerTypeFiredFromServer = true;
				if(triggerMode == PyrocamTriggerModes.PULSED)
				{
					btnTriggerMethod.Header = Properties.Resources.pulsed;
					(btnTriggerMethod.Image as Image).Source = (FindResource("Pulsed") as Image).Source;
					PulsedGrid.Visibility = Visibility.Visible;
					ChoppedGrid.Visibility = Visibility.Collapsed;
					foreach(ButtonDropDown b in btnTriggerMethod.Items)
					{
						// Items are matched by their Header text, which must be exactly "Pulsed"
						// or "Chopped" for a check mark to appear.
						b.IsChecked = (b.Header as string).Equals("Pulsed");
					}
				}
				else
				{
					btnTriggerMethod.Header = Properties.Resources.chopped;
					(btnTriggerMethod.Image as Image).Source = (FindResource("Chopped") as Image).Source;
					PulsedGrid.Visibility = Visibility.Collapsed;
					ChoppedGrid.Visibility = Visibility.Visible;
					foreach(ButtonDropDown b in btnTriggerMethod.Items)
					{
						b.IsChecked = (b.Header as string).Equals("Chopped");
					}
				}
				_bTriggerTypeFiredFromServer = false;
				_triggerTypeEvent.Set();
			}));
		}

		private void TriggerRateChange(object sender)
		{
			IPyrocamTrigger trigger = sender as IPyrocamTrigger;
			if (sender == null)
			{
				 _consumer.CoreErrorHandler(new System.InvalidOperationException("Expecting an IPyrocamTrigger here"));
			}
			double rate = 0;
			int min = 0;
			int max = 0;
			int incr = 0;
			// If reading the rate or the pre-trigger range throws, the method returns and the
			// controls keep their old values.
			try
			{
				rate = System.Math.Round(trigger.TriggerRate, 2);
				trigger.PreTriggerRange(out min, out max, out incr);
			}
			catch
			{
				return;
			}
			// Invariant formatting always uses a point as the separator; for example, a rate of
			// 12.3456 becomes "12.35".
			string sRate = rate.ToString("0.00", CultureInfo.InvariantCulture);
			pulsedRateLabel.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(delegate()
			{
				pulsedRateLabel.Text = sRate;
				rateLabel.Text = sRate;
				_spinTriggerInDelay.Minimum = min;
				_spinTriggerInDelay.Maximum = max;
				// The step can never be zero or negative: an incr of 0 gives 0.001, and an incr of
				// 5 gives 5.
				_spinTriggerInDelay.Change = (decimal)System.Math.Max(incr, 0.001);
				// Only a value below the new minimum is moved up; a value above the new maximum is
				// not changed here.
				if(_spinTriggerInDelay.Value < min)
				{
					_spinTriggerInDelay.Value = min;
				}
			}));
		}
		private void TriggerInChange(object sender)
		{
			IPyrocamTrigger trigger = sender as IPyrocamTrigger;
			if(trigger == null)
			{
				 _consumer.CoreErrorHandler(new ArgumentException("Expected an IPyrocamTrigger Here"));
			}
			// Any chopper speed other than 25 Hz is shown as "50 Hz".
			string rate = (trigger.ChopperSpeed == PyrocamChopperSpeeds.CHOPPER_SPEED_25) ? "25 Hz" : "50 Hz";
			btnTriggerMethod.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(delegate()
			{
				_bTriggerMethodFiredFromServer = true;
				// The pre-trigger is read on the UI thread and truncated to an int; if the read
				// fails, the spinner keeps its value.
				try{_spinTriggerInDelay.Value = (int)trigger.PreTrigger;}
				catch{}
				foreach(ButtonDropDown b in btnChopRate.Items)
				{
					b.IsChecked = (b.Header as string).Equals(rate);
				}
				_bTriggerMethodFiredFromServer = false;
				_triggerMethodEvent.Set();
			}));
		}

		private void TriggerMethod_Click(object sender, RoutedEventArgs e)
		{
			// A Tag of "Pulsed" selects PULSED mode, and any other Tag selects CHOPPED.
			if(_trigger == null || _bTriggerTypeFiredFromServer)
			{
				return;
			}
			string triggerMethod = (((Control) sender).Tag as string);
			// The setter runs on a new thread, so the UI thread returns at once; an exception from
			// the trigger goes to the consumer.
			Thread t = new Thread(new ThreadStart(delegate()
			{
				try
				{
					PyrocamTriggerModes tmode = ((triggerMethod == "Pulsed")? PyrocamTriggerModes.PULSED : PyrocamTriggerModes.CHOPPED);
					_trigger.TriggerMode = tmode;
				}
				catch(Exception err)
				{
					 _consumer.CoreErrorHandler(err);
				}
			}));
			t.Start();
		}

		private void ChopRate_Click(object sender, RoutedEventArgs e)
		{
			if(_bTriggerMethodFiredFromServer)
			{
				return;
			}
			if(_trigger == null)
			{
				return;
			}
			// The chop rate comes from the Header, not the Tag: only "25 Hz" exactly gives 25 Hz,
			// and anything else gives 50 Hz.
			string chopRate = (sender as ButtonDropDown).Header as string;
			Thread t = new Thread(new ThreadStart(delegate()
			{
				try
				{
					_trigger.ChopperSpeed =	(chopRate == "25 Hz")? 
						PyrocamChopperSpeeds.CHOPPER_SPEED_25:
                        PyrocamChopperSpeeds.CHOPPER_SPEED_50;
				}
				catch(Exception err)
				{
					_consumer.CoreErrorHandler(err);
				}
			}));
			t.Start();
		}

		#region IVisibilityPersistence Members
		public string VisibilityPersistenceString
		{
			// Visibility is stored under the Pyrocam III trigger-method privilege name.
			get{return PyrocamIIIPrivileges.TRIGGERMETHOD_PRIVILEGE.ToString();}
		}
		#endregion

		/// <summary>
		/// Assigned once, as a new GUID, in the constructor.
		/// </summary>
		public string UniqueKey
		{
			get;
		}

		public void InitializeDone()
		{
			// Each wait lasts at most 10,000 ms, so this can block for up to 20 s; a timeout is
			// not reported.
			_triggerMethodEvent.WaitOne(1000 * 10);
			_triggerTypeEvent.WaitOne(1000 * 10);
		}

		private void _spinTriggerInDelay_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
		{
			if(_trigger == null || _bTriggerMethodFiredFromServer)
			{
				return;
			}
			// The decimal value is truncated, so 12.7 is written as 12; a failing write is
			// ignored.
			int delay = (int)_spinTriggerInDelay.Value;
			Thread t = new Thread(new ThreadStart(delegate()
			{
				try
				{
					_trigger.PreTrigger = delay;
				}
				catch{}
			}));
			t.Start();
		}
	}
}
