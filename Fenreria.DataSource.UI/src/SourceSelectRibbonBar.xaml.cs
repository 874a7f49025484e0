/*
 * Ribbon bar that shows the current data source in its header and lets the user switch between the
 * BeamMaker source, the file console source and other sources listed in a drop-down under
 * btnLocal. The constructor takes the source-select connection, the ultracal notifier and the
 * source finder from the trunk. Source change and change-failure callbacks both go through one
 * router to DataSourceChanged, which moves to the dispatcher to refresh the header, the check
 * states and the drop-down. Selecting a source disables the bar, runs the selection on a pool
 * thread and shows an error box on failure. Ultracal status events enable or disable the whole
 * bar.
 */
using EvsaLix.Extensions;
using DevComponents.WpfRibbon;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.Shared.UI;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Image = System.Windows.Controls.Image;

namespace Fenreria.DataSource.UI
{
	/// <summary>
	/// Interaction logic for SourceSelectRibbonBar.xaml
	/// </summary>
	public partial class SourceSelectRibbonBar : IDisposable, IVisibilityPersistence, IInitialized
	{
		private readonly ICoreLogicTrunk _dsTrunk;
		private readonly DevComponents.WpfRibbon.eButtonRole _customhideMenu = (eButtonRole)2; //eButtonRole.customHideMenu
		private readonly IDataSourceFinder _finder;
		/// <summary>
		/// Both the change and change-failed events are wired to DataSourceChanged, so success and
		/// failure refresh the UI the same way.
		/// </summary>
		private readonly DataSourceChangeRouter _router = new DataSourceChangeRouter();
		/// <summary>
		/// Manual-reset event, set the first time DataSourceChanged runs on the UI thread; once set
		/// it stays set, so later InitializeDone calls return at once.
		/// </summary>
		private readonly ManualResetEvent _sourceChangedEvent = new(false);
		private readonly ISourceSelectConnect _sourceSelect;
		private bool _disposed;
		/// <summary>
		/// Holds 0 or 1 and is swapped with Interlocked.Exchange so that only one drop-down fill
		/// runs at a time.
		/// </summary>
		private int _searching;

		public SourceSelectRibbonBar(ICoreLogicTrunk dataSourceTrunk)
		{
			var globalization = SPGlobalization.GetGlobalization();
			DataSource.UI.Properties.Resources.Culture = globalization.GetCulture;
			Thread.CurrentThread.CurrentUICulture = globalization.GetCulture;
			// A null trunk throws ArgumentException before any callback is registered.
			_dsTrunk = dataSourceTrunk ??
									 throw new ArgumentException(
										 "A valid data source trunk is required to create a SourceSelectVC object");
			// The as cast yields null when the trunk returns something else; the constructor and
			// Dispose skip their calls in that case.
			_sourceSelect = _dsTrunk.GetInterfaceX(DataSourceInterfaces.SOURCE_SELECT_CONNECT.ToString()) as ISourceSelectConnect;
			_router.DSChanged += DataSourceChanged;
			_router.DSChangeFailed += DataSourceChanged;
			// Registered before InitializeComponent; DataSourceChanged posts its work to the
			// dispatcher, and UpdateButtonState returns early while btnLocal is still null.
			_sourceSelect?.AddCallback(_router);
			InitializeComponent();

			// Requested after InitializeComponent, so handlers that touch the buttons and the
			// header find the controls in place.
			_sourceSelect?.EventRefresh(_router);
			var uRouter = new UltracalRouter();
			var uNotifier = _dsTrunk.GetInterfaceX(DataSourceInterfaces.ULTRACAL_CLIENT.ToString()) as IUltracalNotification;
			uRouter.StatusChanged += uRouter_StatusChanged;
			// Throws when the notifier is missing or refuses the callback; the source-select
			// callback registered above stays registered at that point.
			if (uNotifier == null || !uNotifier.AddCallback(uRouter))
			{
				throw new InvalidOperationException("Source Select unable to register for ultracal events events");
			}

			_finder = (IDataSourceFinder)_dsTrunk.GetInterfaceX(DataSourceInterfaces.DATA_SOURCE_FINDER.ToString());
			UpdateHeader();
		}

		public void Dispose()
		{
			if (!_disposed)
			{
				_sourceSelect?.RemoveCallback(_router);
			}

			_disposed = true;
		}

		/// <summary>
		/// Blocks the calling thread for up to 10 seconds, returning as soon as the first source
		/// change has been handled on the UI thread.
		/// </summary>
		public void InitializeDone()
		{
			// initialization may take the data source a while.  This lets us delay the user from changing source
			// until that time has happened.
			_sourceChangedEvent.WaitOne(10000);
		}

		public string VisibilityPersistenceString => DataSourcePrivileges.SOURCESELECTCONNECT_RIBBONBAR_PRIVILEGE.ToString();

		private async void BM_Click(object sender, RoutedEventArgs e)
		{
			await SelectSource(KnownDataSources.BeamMaker);
		}

		private void CheckSourceButton_Execute(object sender, RoutedEventArgs e)
		{
			UpdateButtonState();
		}

		/// <summary>
		/// Checks btnBM or btnDataFile from the current DataSourceInfo and checks btnLocal when
		/// neither matches; for example, with the file console selected, btnDataFile is checked and
		/// btnLocal is not. Each drop-down item is then checked when its Tag is the current source.
		/// </summary>
		private void UpdateButtonState()
		{
			if (btnLocal == null)
			{
				// haven't been initialized yet
				return;
			}
			// No raw trunk means no source is connected, so all three buttons are cleared.
			if (_sourceSelect.RawDataSourceTrunk == null)
			{
				btnBM.IsChecked = false;
				btnDataFile.IsChecked = false;
				btnLocal.IsChecked = false;
				return;
			}

			try
			{
				var raw = (IRawDataSource)_sourceSelect.RawDataSourceTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString());

				btnBM.IsChecked = _sourceSelect.DataSourceInfo.IsBeamMaker();
				btnDataFile.IsChecked = _sourceSelect.DataSourceInfo.IsFileConsole();
				// IsChecked is a nullable bool, so comparing with true treats null as unchecked.
				btnLocal.IsChecked = !(btnBM.IsChecked == true) && !(btnDataFile.IsChecked == true);

				btnLocal.Items.OfType<ButtonDropDown>().ToList().ForEach(button =>
				{
					button.IsChecked = Selected(button.Tag as IDSInfo);
				});
			}
			catch (Exception ex)
			{
				ErrorDisplay.DisplayBoxWindowOwner(Application.Current.MainWindow, DisplayBoxWindowOwnerMessage.None, ex.Message,
					Properties.Resources.dataSourceUnavailable, MessageBoxButton.OK, MessageBoxImage.Error);

				UpdateHeader();
			}
		}

		/// <summary>
		/// The IDSInfo is stored in Tag, where SourceMenuItem_Click and Selected read it back.
		/// </summary>
		private void CreateDataSourceMenuItem(IDSInfo dataSourceInfo)
		{
			ButtonDropDown button = new ButtonDropDown
			{
				Role = _customhideMenu,
				Header = dataSourceInfo.DisplayName(false),
				Tag = dataSourceInfo,
				Image = new Image() { Source = ccd_16.Source }
			};
			button.Click += SourceMenuItem_Click;
			btnLocal.Items.Add(button);
			button.IsCheckable = true;
			if (Selected(dataSourceInfo))
			{
				button.IsChecked = true;
			}
			else
			{
				UpdateHeader();
			}
		}

		private async void DataFile_Click(object sender, RoutedEventArgs e)
		{
			await SelectSource(KnownDataSources.FileConsole);
		}

		/// <summary>
		/// Reached from router callbacks on any thread and with null from PerformSourceSelection; a
		/// sender that is not an ISourceSelectConnect is ignored. DataSourceInfo is read on the
		/// calling thread before the UI work is queued.
		/// </summary>
		private void DataSourceChanged(object sender)
		{
			var ds = sender as ISourceSelectConnect;
			if (ds == null) return;

			var dsInfo = ds.DataSourceInfo;
			Dispatcher.InvokeAsync(() =>
																										 {
																											 UpdateHeader();
																											 UpdateButtonState();
																											 _sourceChangedEvent.Set();

																											 if (ShouldDisplayInDropDownList(dsInfo))
																											 {
																												 var buttons = btnLocal.Items.OfType<ButtonDropDown>().ToList();
																												 // Adds an item only when no existing item's Tag
																												 // equals the new source, so a change to a listed
																												 // source does not duplicate it.
																												 if (!buttons.Any(b => Equals(b.Tag, dsInfo)))
																												 {
																													 CreateDataSourceMenuItem(dsInfo);
																													 DataSourceStatusItem.Visibility = Visibility.Collapsed;
																												 }
																											 }
																										 }).Task.Forget();
		}

		/// <summary>
		/// Runs EnumerateDataSources on a pool thread; a null result or one that is not an
		/// IReadOnlyList&lt;IDSInfo&gt; becomes an empty list. On an exception an error box is
		/// shown and an empty list is returned, which the caller reports as no sources.
		/// </summary>
		private async Task<IReadOnlyList<IDSInfo>> GetSources()
		{
			try
			{
				var sources = await Task.Run(() => _finder.EnumerateDataSources() as IReadOnlyList<IDSInfo> ?? new List<IDSInfo>());
				return sources;
			}
			catch (Exception ex)
			{
				ErrorDisplay.DisplayBoxWindowOwner(Application.Current.MainWindow, DisplayBoxWindowOwnerMessage.None, ex.Message,
					Properties.Resources.consoleServiceUnavailable, MessageBoxButton.OK, MessageBoxImage.Error);
			}

			return new List<IDSInfo>();
		}

		private async void Local_Click(object sender, EventArgs e)
		{
			await FillSourceMenuItems();
		}

		private async Task FillSourceMenuItems()
		{
			try
			{
				// A second click while a search is running returns here without touching the menu.
				if (Interlocked.Exchange(ref _searching, 1) != 0) return;
				DataSourceStatusItem.Header = Properties.Resources.LookingForDataSources;
				DataSourceStatusItem.Visibility = Visibility.Visible;

				var modSources = new List<IDSInfo>();
				var sources = await GetSources();
				await Task.Run(() =>
				{
					foreach (var dsInfo in sources)
					{
						if (ShouldDisplayInDropDownList(dsInfo))
						{
							modSources.Add(dsInfo);
						}
					}
				});
				// Removes every item after the first, so the list is rebuilt on each open while
				// the first item stays.
				while (btnLocal.Items.Count > 1)
				{
					btnLocal.Items.RemoveAt(1);
				}

				if (modSources.Count == 0)
				{
					DataSourceStatusItem.Header = Properties.Resources.NoSourcesAvailable;
					DataSourceStatusItem.Visibility = Visibility.Visible;
				}
				else
				{
					DataSourceStatusItem.Visibility = Visibility.Collapsed;
					foreach (var dsInfo in modSources)
					{
						CreateDataSourceMenuItem(dsInfo);
					}
				}
			}
			finally
			{
				Interlocked.Exchange(ref _searching, 0);
			}
		}

		/// <summary>
		/// BeamMaker and file console sources have their own buttons and are kept out of the
		/// drop-down; null is excluded too.
		/// </summary>
		private static bool ShouldDisplayInDropDownList(IDSInfo dsInfo)
		{
			if (dsInfo == null) return false;
			return !(dsInfo.IsBeamMaker() || dsInfo.IsFileConsole());
		}

		/// <summary>
		/// True only when a raw trunk exists and CompareTo returns 0 against the current source;
		/// any exception counts as not selected.
		/// </summary>
		private bool Selected(IDSInfo dsInfo)
		{
			if (dsInfo == null)
			{
				return false;
			}
			try
			{
				return _sourceSelect.RawDataSourceTrunk != null
						&& dsInfo.CompareTo(_sourceSelect.DataSourceInfo) == 0;
			}
			catch
			{
				// the client machine did not respond for some reason
				return false;
			}
		}

		/// <summary>
		/// Calls SelectDataSource on a pool thread under a lock on the connection and keeps any
		/// exception; the error box is shown after the await, back on the UI thread.
		/// </summary>
		private async Task PerformSourceSelection(IDSInfo source)
		{
			Exception error = null;
			if (Selected(source))
			{
				//based on ActivityLogger-171 don't reselect an already selected source
				return;
			}

			await Task.Run(() =>
				{
					try
					{
						// don't allow client disconnects to interfere select changes.
						lock (_sourceSelect)
						{
							_sourceSelect.SelectDataSource(source);
						}
					}
					catch (Exception ex)
					{
						error = ex;
						DataSourceChanged(null);
					}
				});

			if (error != null)
			{
				ErrorDisplay.DisplayBoxWindowOwner(Application.Current.MainWindow, DisplayBoxWindowOwnerMessage.None, error.Message,
					Properties.Resources.dataSourceUnavailable, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// The bar stays disabled and the wait cursor shown for the whole selection; finally
		/// re-enables the bar even when the selection throws.
		/// </summary>
		private async Task SelectSource(IDSInfo source)
		{
			using (MouseCursorOverride.Wait)
			{
				try
				{
					IsEnabled = false;
					await PerformSourceSelection(source);
				}
				finally
				{
					IsEnabled = true;
				}
			}
		}

		/// <summary>
		/// Exceptions from the selection are shown in an error box and the header is refreshed.
		/// </summary>
		private async void SourceMenuItem_Click(object sender, RoutedEventArgs e)
		{
			if (sender is not ButtonDropDown button)
			{
				return;
			}

			var mSource = (IDSInfo)button.Tag;
			try
			{
				await SelectSource(mSource);
			}
			catch (Exception ex)
			{
				ErrorDisplay.DisplayBoxWindowOwner(Application.Current.MainWindow, DisplayBoxWindowOwnerMessage.None, ex.Message,
						Properties.Resources.dataSourceUnavailable, MessageBoxButton.OK, MessageBoxImage.Error);

				UpdateHeader();
			}
		}

		/// <summary>
		/// Builds the header as the source resource text, a colon and the display name, or the
		/// unavailable text when no source is set. In the catch, the SelectDataSource(null) call is
		/// not guarded, so an exception from it reaches the caller.
		/// </summary>
		private void UpdateHeader()
		{
			try
			{
				// the data source may have gone away because bm went away.
				var ds = _sourceSelect.DataSourceInfo;
				Header = ds != null ? $"{Properties.Resources.source}: {ds.DisplayName(false)}" : Properties.Resources.sourceUnavailable;
			}
			catch
			{
				// the client machine did not respond for some reason
				Header = Properties.Resources.sourceUnavailable;
				// if the current data source from the server doesn't have a valid server on the other end
				// it raises an exception and we need to deselect it here because UpdateHeader is only called
				// one time (in the constructor

				_sourceSelect.SelectDataSource(null);
			}
		}

		/// <summary>
		/// Throws when the sender is not an IUltracalNotification; otherwise queues at Send
		/// priority a step that disables the bar while UltracalInProcess is true.
		/// </summary>
		private void uRouter_StatusChanged(object sender)
		{
			var uNotifier = sender as IUltracalNotification;

			if (uNotifier == null)
			{
				throw new InvalidOperationException("Expected and IUltracalNotification here");
			}

			// UltracalInProcess is read when the queued delegate runs on the UI thread, not when
			// the event arrives.
			Dispatcher.InvokeAsync(() => IsEnabled = !uNotifier.UltracalInProcess, System.Windows.Threading.DispatcherPriority.Send).Task.Forget();
		}
	}
}
