/*
 * Lets the user switch the logger's binary, ASCII, summing, cursor and results logging and pick
 * which result partitions are logged, and keeps the ribbon's controls in step with the logger. The
 * constructor pulls every service it needs from the trunk and throws InvalidOperationException as
 * soon as one is missing. It then registers router callbacks whose handlers hand UI work to the
 * Dispatcher. Click handlers only write to the logger or partition logger; the checked states are
 * rewritten from the logger in lRouter_LoggingChange. InitializeDone blocks until that handler's
 * first UI pass has run, or ten seconds pass.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using EvsaLix.Application;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Applications;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Logger;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Logger.UI.Properties;
using Fenreria.Shared;
using DevComponents.WpfRibbon;
using Fenreria.Shared.Routers;
using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.Shared.UI;
using Fenreria.TreePattern.Interfaces;


namespace Fenreria.Logger.UI
{
	/// <summary>
	/// Interaction logic for LoggerRibbonBar.xaml
	/// </summary>
	public partial class LoggerRibbonBar : RibbonBar, IVisibilityPersistence, IInitialized
	{
		Fenreria.Interfaces.Logger.ILogger _logger;
		ILoggerSubscription _lSubscription;
		IAsciiPersister _asciiPersister;
		private IPartitionManager _partitionManager;
		private IPartitionLogger _partitionLogger;
		/// <summary>
		/// Starts unsignaled and is set only at the end of the dispatched block in
		/// lRouter_LoggingChange. It is never reset, so once the first pass has run, every later
		/// InitializeDone returns at once.
		/// </summary>
		private readonly ManualResetEvent _loggingChangeInited = new ManualResetEvent(false);


		public LoggerRibbonBar(ICoreLogicTrunk trunk)
		{
			// The culture is set on this thread before InitializeComponent, so resource lookups
			// made while building the XAML and in the code below use the globalized culture.
			var globalization = SPGlobalization.GetGlobalization();
			var culture = globalization.GetCulture;
			Thread.CurrentThread.CurrentCulture = culture;
			Thread.CurrentThread.CurrentUICulture = culture;

			InitializeComponent();

			/* Logger interface */
			_logger = trunk.GetInterfaceX(LoggerInterfaces.LOGGER.ToString()) as Fenreria.Interfaces.Logger.ILogger;
			if (_logger == null)
			{
				throw new InvalidOperationException("Logging Data panel not able to get the logger");
			}

			/* partition logger interface */
			_partitionLogger =
				trunk.GetInterfaceX(LoggerInterfaces.PARTITION_LOGGER.ToString()) as
				IPartitionLogger;

			if (_partitionLogger == null)
				throw new InvalidOperationException("LoggerRibbon was unable to find the Partition Logger");


			

			// and register for partition logging change events
			PartitionLoggingChangeRouter partitionLoggingChangeRouter = new PartitionLoggingChangeRouter();
			partitionLoggingChangeRouter.PartitionLoggingChange +=
				new Void_Object(PartitionLoggingChange);

			if (!(_partitionLogger as ISupportServerChange).AddCallback(partitionLoggingChangeRouter))
				throw new
					InvalidOperationException(
						"LoggerRibbonBar is unable to register for Partition logging change events");

			



			/* persister factory interface */
			var factory = trunk.GetInterfaceX(LoggerInterfaces.LOGGING_PERSISTER_FACTORY.ToString()) as ILoggingPersisterFactory;
			if (factory == null)
			{
				throw new InvalidOperationException("Logging Data panel not able to get logging persister factory");
			}
			// Asked for with LogType.NONBINARY; both logAscii_Click and the ASCII branch of
			// lRouter_LoggingChange write its Ascii flag.
			_asciiPersister = factory.GetPersister(LogType.NONBINARY, null) as IAsciiPersister;

			var lRouter = new LoggerRouter();
			lRouter.LoggingChange += lRouter_LoggingChange;

			var loggingSupport = _logger as ISupportServerChange;
			if (loggingSupport == null)
				throw new InvalidOperationException("The logger needs to support server changes");

			// The router is registered first, and EventRefresh is then handed the same router.
			if (!loggingSupport.AddCallback(lRouter))
				throw new InvalidOperationException("LoggerRibbonBar Data is unable to register for logger changes");
			loggingSupport.EventRefresh(lRouter);


			/* subscription interface */
			_lSubscription = trunk.GetInterfaceX(LoggerInterfaces.LOGGER_SUBSCRIPTION.ToString()) as ILoggerSubscription;
			if (_lSubscription == null)
			{
				throw new InvalidOperationException("Logging Controls panel not able to get the loggerSupscription");
			}

			/* get the app interface */
			IApplicationInfo appInfo = trunk.GetInterface<IApplicationInfo>(ApplicationInterfaces.APPLICATION_INFO.ToString());
			// For scripting applications, four toggles are hidden and _partitionManager stays
			// null, which PartitionLoggingChange checks for. SetPartitionList is also never wired,
			// so logResults gets no partition items.
			if (appInfo.ApplicationType == ApplicationTypes.Scripting)
			{
				//Disable all the logging options for scripting application
				logAscii.Visibility = Visibility.Collapsed;
				logBinary.Visibility = Visibility.Collapsed;
				logCursor.Visibility = Visibility.Collapsed;
				logSums.Visibility = Visibility.Collapsed;
			}
			else
			{
				/* grab the partition manager */
				var trans = trunk.GetInterfaceX(ResultEngineInterfaces.RESULT_TRANSLATOR.ToString()) as ISupportGetInterfaceX;
				if (trans == null)
					throw new InvalidOperationException("LoggerRibbonBar is unable to get the translator trunk");

				var re = trans.GetInterfaceX(ResultEngineInterfaces.RESULT_ENGINE.ToString()) as ISupportGetInterfaceX;

				if (re == null)
					throw new InvalidOperationException("LoggerRibbonBar is unable to get the result engine");

				_partitionManager = re.GetInterfaceX(ResultEngineInterfaces.PARTITION_MANAGER.ToString()) as IPartitionManager;
				if (_partitionManager == null)
					throw new InvalidOperationException("LoggerRibbonBar is unable to find the Partition Manager");




				var rtCallback = new PartitionsChangeRouter();
				rtCallback.NumPartitionsChange += SetPartitionList;
				rtCallback.PartitionNameChange += SetPartitionList;

				// Here EventRefresh comes before AddCallback, the reverse of the logger
				// registration above.
				_partitionManager.EventRefresh(rtCallback);

				if (!_partitionManager.AddCallback(rtCallback))
					throw new InvalidOperationException("LoggerRibbonBar is unable to register for partition change events");
			}
		}

		private void PartitionLoggingChange(object sender)
		{
			// Partition IDs are turned into names on the calling thread, and the names list is
			// captured by the UI lambda below.
			var pl = sender as IPartitionLogger;
			if (pl == null)
				throw new InvalidOperationException("Expecting a IPartitionLogger here");

			// The scripting application has no partition manager and no per-partition items.
			if (_partitionManager == null)
				return;

			//get the names
			IList<String> loggingNames = new List<string>();
			foreach (string id in pl.LoggingPartitions)
				loggingNames.Add(_partitionManager.NameOf(_partitionManager.GetPartition(id)));


			// DispatcherPriority.Send is the highest dispatcher priority, so this runs ahead of
			// other queued UI work.
			Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send,
			                       new ThreadStart(() =>
				                                       {
					                                       logResults.IsChecked = false;
					                                       foreach (ButtonDropDown pLogButton in logResults.Items)
					                                       {
						                                       var name = (string) pLogButton.Header;
						                                       
						                                       // The select-all item is checked only when every
						                                       // partition is logged. With 3 partitions, 3 logged
						                                       // names check it and 2 leave it clear. Other items
						                                       // are checked when their header is among the logged
						                                       // names.
						                                       pLogButton.IsChecked = name == Properties.Resources.selectAll ? 
																loggingNames.Count == _partitionManager.NumPartitions : 
																loggingNames.Contains(name);
							                                    

						                                       // logResults is cleared first and checked again if
						                                       // any item, select-all included, ends up checked.
						                                       if (pLogButton.IsChecked == true)
						                                       {
							                                       logResults.IsChecked = true;
														           
						                                       }
					                                       }
				                                       }));
		}

		private void SetPartitionList(object sender)
		{
			// Rebuilds the logResults drop-down whenever the partition count or a partition name
			// changes.
			var pm = sender as IPartitionManager;
			if (pm == null)
				throw new InvalidOperationException("Expecting a IPartitionManager here");

			IList<String> pNames = pm.GetPartitionNames();

			Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send,
				new ThreadStart(() =>
				{

					logResults.Items.Clear();

					// With zero or one partition, logResults stays a plain checkable top-level
					// button with no sub-items. With two or more, it becomes a sub-item host. For
					// example, names [A, B] give the items [select all, A, B], all unchecked.
					bool inline = pNames.Count > 1;
					logResults.IsCheckable = !inline;
					logResults.InlineExpand = inline;
					logResults.Role = inline ? eButtonRole.SubItemsHost : eButtonRole.TopLevelItem;

					if (!inline)
						return;
					logResults.ExpandPosition = eExpandPosition.Bottom;
					logResults.PopupType = eDropDownType.MenuItem;

					var all = new ButtonDropDown();
					all.Header = Properties.Resources.selectAll;
					all.IsCheckable = true;
					all.StaysOpenOnClick = true;
					all.Role = eButtonRole.SubItem;
					all.Click += LogAllPartitionsClick;
					all.IsChecked = false;
					logResults.Items.Add(all);
					foreach (String name in pNames)
					{
						var pLogButton = new ButtonDropDown();
						pLogButton.Header = name;
						pLogButton.IsCheckable = true;
						pLogButton.StaysOpenOnClick = true;
						pLogButton.Role = eButtonRole.SubItem;
						pLogButton.Click += PartitionLogClick;
						pLogButton.IsChecked = false;
						logResults.Items.Add(pLogButton);
					}

				}));

		}


		private void LogAllPartitionsClick(object sender, RoutedEventArgs e)
		{
			// The setters below run on a new thread, so the UI thread does not wait on them.
			// Handled keeps handlers further along the route, which skip handled events, from also
			// reacting.
			var on = (sender as ButtonDropDown).IsChecked;

			new Thread(() =>
				{
					_partitionLogger.LogAllPartitions = on; 
					_logger.ResultsLoggingOn = on;
				}).Start();

			e.Handled = true;
		}

		private void PartitionLogClick(object sender, RoutedEventArgs e)
		{
			// The header text is mapped back to a partition ID, so it must match a name the
			// partition manager knows.
			var on = (sender as ButtonDropDown).IsChecked;
			var id = _partitionManager.NameToID((string) ((sender as ButtonDropDown).Header));

			var loggingEnabled = false;
			// This scan runs on the UI thread before the worker starts and covers every item,
			// select-all included.
			foreach (ButtonDropDown pLogButton in logResults.Items)
			{
				if(pLogButton.IsChecked)
				{
					loggingEnabled = true;
					break; // no need to waste cycles.
				}

			}

			new Thread(
				() =>
					{
						_partitionLogger.LogPartition(id, on);

						// Checking any partition turns results logging on. Unchecking turns it off
						// when no item is still checked, or when it was already off. For example,
						// unchecking B while A stays checked leaves results logging on.
						if (on) 
							_logger.ResultsLoggingOn = on;
						else if (!_logger.ResultsLoggingOn || !loggingEnabled)
						{
							_logger.ResultsLoggingOn = false;
						}
					}).Start();

			e.Handled = true;

		}

		private void logResults_Click(object sender, RoutedEventArgs e)
		{
			// Just turn on the logging, Partitions will be logged inside the ResultEngine
			_logger.ResultsLoggingOn = !_logger.ResultsLoggingOn;
		}

		



		 
		private void lRouter_LoggingChange(object sender)
		{
			var logger = sender as Fenreria.Interfaces.Logger.ILogger;
			if (logger == null)
				throw new InvalidOperationException("Expecting an ILogger here");

			// Uses the default dispatcher priority, unlike the Send priority of the partition
			// handlers. Each toggle is set from the logger's flag, and its tooltip shows the
			// matching on or off text.
			Dispatcher.BeginInvoke(new ThreadStart(() =>
			{
				logBinary.IsChecked = logger.BinaryLoggingOn;

				if (logBinary.IsChecked == true)
				{
					logBinaryTip.Header = Properties.Resources.binLogOn;
					logBinaryTip.Content = Properties.Resources.click_disable;
				}
				else
				{
					logBinaryTip.Header = Properties.Resources.binLogOff;
					logBinaryTip.Content = Properties.Resources.click_enable;
				}

				logResults.IsChecked = logger.ResultsLoggingOn;

				if (logResults.IsChecked == true)
				{
					logResultsTip.Header = Properties.Resources.resultsLogOn;
					logResultsTip.Content = Properties.Resources.click_disable;
				}
				else
				{
					logResultsTip.Header = Properties.Resources.resultsLogOff;
					logResultsTip.Content = Properties.Resources.click_enable;
				}

				logSums.IsChecked = logger.SummingLoggingOn;

				if (logSums.IsChecked == true)
				{
					logSumsTip.Header = Properties.Resources.sumLogOn;
					logSumsTip.Content = Properties.Resources.click_disable;
				}
				else
				{
					logSumsTip.Header = Properties.Resources.sumLogOff;
					logSumsTip.Content = Properties.Resources.click_enable;
				}

				logCursor.IsChecked = logger.CursorLoggingOn;

				if (logCursor.IsChecked == true)
				{
					logCursorTip.Header = Properties.Resources.cursorLogOn;
					logCursorTip.Content = Properties.Resources.click_disable;
				}
				else
				{
					logCursorTip.Header = Properties.Resources.cursorLogOff;
					logCursorTip.Content = Properties.Resources.click_enable;
				}

				logAscii.IsChecked = logger.NonBinaryLoggingOn;

				if (logAscii.IsChecked == true)
				{
					logAsciiTip.Header = Properties.Resources.asciiLogOn;
					logAsciiTip.Content = Properties.Resources.click_disable;
				}
				else
				{
					// Only the off branch writes the persister's flag, passing the checkbox's
					// false value. The on branch relies on logAscii_Click having set it to true.
					_asciiPersister.Ascii = logAscii.IsChecked;
					logAsciiTip.Header = Properties.Resources.asciiLogOff;
					logAsciiTip.Content = Properties.Resources.click_enable;
				}

				// Signalled after all five controls are updated, so a waiting InitializeDone
				// returns only once the UI shows the logger's state.
				_loggingChangeInited.Set();
			}));
		}




		//Implementation for IVisibilityPersistance
		public string VisibilityPersistenceString => LoggerPrivileges.LOGGER_RIBBONBAR_PRIVILEGE.ToString();


		#region RIBBON.XAML EVENTS



		private void logBinary_Click(object sender, RoutedEventArgs e)
		{
			// These toggles read the logger's current flag and write its inverse; the checkboxes
			// are not touched here.
			_logger.BinaryLoggingOn = !_logger.BinaryLoggingOn;
		}

		private void logSums_Click(object sender, RoutedEventArgs e)
		{
			_logger.SummingLoggingOn = !_logger.SummingLoggingOn;
		}

		private void logCursor_Click(object sender, RoutedEventArgs e)
		{
			_logger.CursorLoggingOn = !_logger.CursorLoggingOn;

		}

		private void logAscii_Click(object sender, RoutedEventArgs e)
		{
			// Ascii is set to true before both switching on and switching off. When non-binary
			// logging ends up off, lRouter_LoggingChange sets it back to false.
			_asciiPersister.Ascii = true;
			_logger.NonBinaryLoggingOn = !_logger.NonBinaryLoggingOn;
		}

		private void pfModeSelection_Click(object sender, RoutedEventArgs e)
		{
			// Each pass/fail mode item must carry a boxed LogPassFailModes value in its Tag, or
			// this unboxing cast throws InvalidCastException.
			_lSubscription.PassFailMode = (LogPassFailModes)(sender as ButtonDropDown).Tag;
		}



		#endregion RIBBON.XAML EVENTS

		public void InitializeDone()
		{
			// Waits at most 10000 ms. The result of WaitOne is not checked, so after a timeout
			// startup goes on with controls that may not yet match the logger.
			_loggingChangeInited.WaitOne(10000);			
		}
	}
}
