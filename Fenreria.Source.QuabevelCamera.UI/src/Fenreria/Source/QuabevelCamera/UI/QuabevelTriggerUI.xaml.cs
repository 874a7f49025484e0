/*
 * A WPF ribbon panel that shows and edits a camera trigger's mode, input delay and on/off state,
 * which are held by a source reached through the trunk. Changes from the source arrive through two
 * router callbacks and are applied on the dispatcher. While those updates run, flags are set so
 * the controls' own change handlers do not send the values back. User edits to the combo box, the
 * delay spinner and the panel's visibility are written to the source on background threads, and
 * failures go to the consumer's error handler. InitializeDone waits for both routers to report
 * once.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.Remoting;
using System.Reactive.Linq;
using System.Windows.Threading;
using Fenreria.Controls;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Quabevel;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.QuabevelCamera.UI
{
	public partial class QuabevelTriggerUI : IVisibilityPersistence, IInitialized
	{
		/// <summary>
		/// Throws if the trunk does not supply the Quabevel source or its consumer.
		/// </summary>
		public QuabevelTriggerUI(ISupportGetInterfaceX trunk)
		{
			InitializeComponent();
			_lucamTrunk = (ICoreLogicTrunk) trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString());
			if (_lucamTrunk == null)
			{
				throw new ArgumentException("LucamTriggerUI unable to get RawDataSourceTrunk out of trunk");
			}
			_consumer = (IConsumer) _lucamTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString());
			if (_consumer == null)
			{
				throw new InvalidOperationException("LucamTriggerUI unable to get Consumer from trunk");
			}

			IsVisibleChanged += QuabevelTriggerUI_IsVisibleChanged;
			// Spinner changes are wrapped in an observable and throttled to 300 ms, so a quick run
			// such as 1, 12, 120 sends only 120. Throttle emits on a scheduler thread, so
			// _spinTriggerDelay_ValueChanged runs off the UI thread.
			var throttled = Observable.Create<decimal>(obs =>
			{
				RoutedPropertyChangedEventHandler<decimal> handler = (sender, e) => obs.OnNext(e.NewValue);
				_spinTriggerDelay.ValueChanged += handler;
				return () => _spinTriggerDelay.ValueChanged -= handler;
			});
			throttled.Throttle(TimeSpan.FromMilliseconds(300)).Subscribe(x => _spinTriggerDelay_ValueChanged(x));

			_cameraTriggerSelection.SelectionChanged += SelectionChanged;
			_triggerRouter.TriggerInChange += TriggerChange;
			_triggerRouter.TriggerOutChange += TriggerChange;
			// Each router's change handler is attached before the router is added as a callback
			// and refreshed.
			_lucamTrunk.AddCallback(_triggerRouter);
			_lucamTrunk.EventRefresh(_triggerRouter);
			_accessRouter.TriggerOnChange += _accessRouter_TriggerOnChange;
			_lucamTrunk.AddCallback(_accessRouter);
			_lucamTrunk.EventRefresh(_accessRouter);
		}
		
		private void _accessRouter_TriggerOnChange(object sender)
		{
			var access = sender as IQuabevelAccess;
			if (access == null)
				throw new ArgumentException("Expecting an IQuabevelAccess here");
			bool triggerOn;
			try
			{
				// If TriggerOn cannot be read, the error is reported and the method returns. The
				// visibility stays unchanged and _triggerOnEvent is not set.
				triggerOn = access.TriggerOn;
			}
			catch (Exception ex)
			{
				_consumer.CoreErrorHandler(ex);
				return;
			}
			Dispatcher.BeginInvoke(DispatcherPriority.Render, new ThreadStart(
				delegate
				{
					// While this flag is true, QuabevelTriggerUI_IsVisibleChanged returns without
					// writing TriggerOn back to the source.
					_visibilityFiredByServer = true;
					Visibility = triggerOn ? Visibility.Visible : Visibility.Collapsed;
					_visibilityFiredByServer = false;
					_triggerOnEvent.Set();
				}));
		}

		private void TriggerChange(object sender)
		{
			var triggerInfo = sender as IQuabevelTrigger;

			if (triggerInfo == null)
				throw new InvalidOperationException("Expecting and ITrigger here");

			// Both values are read on the callback thread, so the dispatched delegate only uses
			// local copies.
			var triggerDelay = triggerInfo.TriggerInDelay;
			var mode = triggerInfo.TriggerMode;

			_cameraTriggerSelection.Dispatcher.BeginInvoke(DispatcherPriority.Render, new ThreadStart(
				delegate
				{
					_triggerTypeFiredByServer = true;
					_triggerDelayFiredByServer = true;

					// The delay row is shown only for the level modes. Index 1 means LevelHi, 2
					// means LevelLo, and any other mode selects index 0.
					_delayStack.Visibility = mode == QuabevelTriggerMode.LevelHi || mode == QuabevelTriggerMode.LevelLo
						? Visibility.Visible
						: Visibility.Collapsed;

					if (_delayStack.Visibility == Visibility.Visible)
					{
						_spinTriggerDelay.Value = (decimal)triggerDelay;
					}

					switch (mode)
					{
						case QuabevelTriggerMode.LevelHi:
							_cameraTriggerSelection.SelectedIndex = 1;
							break;
						case QuabevelTriggerMode.LevelLo:
							_cameraTriggerSelection.SelectedIndex = 2;
							break;
						default:
							_cameraTriggerSelection.SelectedIndex = 0;
							break;
					}

					_triggerTypeFiredByServer = false;
					_triggerDelayFiredByServer = false;
					_triggerEvent.Set();
				}));
		}

		private void SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// The handler skips selections set by TriggerChange and selections made while an
			// earlier write is still running. A skipped selection is not reverted in the combo
			// box.
			if (_triggerTypeFiredByServer)
				return;
			if (_lucamTrunk == null)
				return;
			if (_triggerThreadRunning)
				return;
			// The item is matched by its Name. Only "_triggerInItem" turns TriggerIn on, and every
			// other item turns it off.
			var selection = (_cameraTriggerSelection.SelectedItem as ComboBoxItem).Name;
			_triggerThreadRunning = true;
			new Thread(delegate()
			           	{
			           		try
			           		{
			           			// The help bookmark is set synchronously on the UI thread at Send
			           			// priority before the trigger is written.
			           			Application.Current.Dispatcher.Invoke(DispatcherPriority.Send,
			           				new ThreadStart(() => SetValue(AttachedProperties.WhatsThisBookmark, "SourceCameraTrigger")));

			           			if (selection == "_triggerInItem")
			           				Trigger.TriggerIn = true;

			           			else
			           				Trigger.TriggerIn = false;
			           			_triggerThreadRunning = false;
			           		}
			           		catch (Exception x)
			           		{
								_triggerThreadRunning = false;
								_consumer.CoreErrorHandler(x);
							}
			           	}){Name = "Quabevel Trigger Thread"}.Start();
		}

		/// <summary>
		/// The trigger privilege name is the key under which this panel's visibility is stored.
		/// </summary>
		public string VisibilityPersistenceString
		{
			get { return QuabevelPrivileges.TRIGGER_RIBBONBAR_PRIVILEGE.ToString(); }
		}

		void QuabevelTriggerUI_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Visibility set by _accessRouter_TriggerOnChange is not echoed back to the source.
			if (_visibilityFiredByServer)
				return;
			if (_lucamTrunk == null)
				return;
			var visible = Visibility == Visibility.Visible;
			new Thread(delegate()
			           	{
			           		try
			           		{
			           			// The access interface is looked up again on every change rather
			           			// than cached.
			           			var access =
			           				_lucamTrunk.GetInterfaceX(QuabevelInterfaces.QUABEVEL_ACCESS.ToString()) as
			           				IQuabevelAccess;
			           			access.TriggerOn = visible;
			           		}
			           		catch (RemotingException)
			           		{
			           			// the service is gone
			           		}
							catch (SocketException)
							{
								// the service is gone
							}
							catch (Exception x)
			           		{
			           			_consumer.CoreErrorHandler(x);
			           		}
			           	}){Name = "QuabevelTriggerUI_IsVisibleChanged() " + DateTime.Now.ToString("o")}.Start();
		}

		void _spinTriggerDelay_ValueChanged(decimal changeValue)
		{
			// Reading Trigger.TriggerMode can throw, and the outer catch reports that. Failures of
			// the delay write itself are caught inside the worker thread.
			if (_triggerDelayFiredByServer)
				return;
			if (_lucamTrunk == null)
				return;
			try
			{
				var value = (double)changeValue;
				var mode = Trigger.TriggerMode;
				// The delay is sent only when the current mode is LevelHi or LevelLo.
				if (mode == QuabevelTriggerMode.LevelHi || mode == QuabevelTriggerMode.LevelLo)
					new Thread(() =>
					{
						try
						{
							Trigger.TriggerInDelay = value;
						}
						catch (Exception x)
						{
							_consumer.CoreErrorHandler(x);
						}
					}).Start();
			}
			catch(Exception ex)
			{
				_consumer.CoreErrorHandler(ex);
			}
		}

		public void InitializeDone()
		{
			// Each wait lasts at most 10 seconds, so this can block for up to 20 seconds. It
			// returns even if an event was never set.
			_triggerOnEvent.WaitOne(10000);
			_triggerEvent.WaitOne(10000);
		}

		private readonly ICoreLogicTrunk _lucamTrunk;
		private readonly TriggerRouter _triggerRouter = new TriggerRouter("QuabevelTriggerUI");
		private readonly QuabevelAccessRouter _accessRouter = new QuabevelAccessRouter("QuabevelTriggerUI");
		private readonly IConsumer _consumer;
		/// <summary>
		/// These flags are read and written on both the UI thread and worker threads.
		/// </summary>
		private bool _triggerTypeFiredByServer, _triggerThreadRunning, _triggerDelayFiredByServer, _visibilityFiredByServer;
		private readonly ManualResetEvent _triggerOnEvent = new ManualResetEvent(false);
		private readonly ManualResetEvent _triggerEvent = new ManualResetEvent(false);

		private IQuabevelTrigger _trigger;

		private IQuabevelTrigger Trigger
		{
			get
			{
				// The trigger is fetched lazily and cached. After a failed lookup nothing is
				// cached, so the next access tries again and throws again if it still fails.
				if (_trigger != null)
					return _trigger;
				_trigger = _lucamTrunk.GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString()) as IQuabevelTrigger;
				if (_trigger == null)
					throw new InvalidOperationException("Unable to get the trigger");
				return _trigger;
			}
		}
	}
}
