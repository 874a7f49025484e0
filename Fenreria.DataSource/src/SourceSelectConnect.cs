/*
 * Selects, connects to and tracks one data source for a consumer, and saves and restores that
 * selection. UpdateState restores a saved selection, or picks the first enumerated source when
 * none was saved, and passes it to SelectDataSource. SelectDataSource tries the requested source,
 * then the same source under this machine's name, and finally the single compatible source of the
 * same model. Connect gets a provider through a data server obtained from the console channel,
 * then attaches routers that report online and license changes. DataSourceInfo and _connected
 * together describe the current connection, and Reset clears both. Registered callbacks are told
 * of changing, changed, failed and on/offline events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting;
using System.Threading.Tasks;
using EvsaLix.Application;
using EvsaLix.Configuration;
using EvsaLix.Diagnostics;
using EvsaLix.Extensions;
using Fenreria.DataSource.Properties;
using Fenreria.Interfaces.ConsoleService;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.Setup;
using Fenreria.Interfaces.Events;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.DataSource
{
	/// <summary>
	///     The SourceSelectConnect is the base data source implementation. It maintains a connection to a data source and
	///     allows for selecting a new data source. It provides a data source trunk to work with a particular data source.
	/// </summary>
	public class SourceSelectConnect : SingletonRefObject, ISourceSelectConnect, IPersistentUpdate, ISourceSelectConnectFailed
	{
		private readonly EvsaLix.Application.IApplicationInfo _applicationInfo;
		private readonly IConsoleChannel _consoleChannel;
		private readonly EvsaLix.Diagnostics.IAppLogger _logger;
		private readonly ICoreLogicTrunk _dataSourceTrunk;
		/// <summary>
		/// True only after Connect succeeded inside TryToConnect. A failed attempt and Reset clear
		/// it, and GetState saves the selection only while it is set.
		/// </summary>
		private bool _connected;
		private readonly IConsumer _consumer;
		private bool _disposed;
		private bool _online;
		/// <summary>
		/// Listeners for data source events. AddCallback and RemoveCallback lock this collection;
		/// the CallAll calls in this class do not take that lock.
		/// </summary>
		protected readonly ServerChangeCollection<IDataSourceChange> _callbacks = new ServerChangeCollection<IDataSourceChange>();
		/// <summary>
		/// Model numbers for which IsAlreadyConnected matches on serial number and the local
		/// machine name, not on the requested machine and data source name.
		/// </summary>
		private readonly List<string> _nonNetworkCameras = new List<string>();

		/// <summary>
		/// Both routers are attached to the raw data source trunk on every successful Connect. They
		/// forward online and license events to CameraOnlineChanged and CameraLicenseChanged.
		/// </summary>
		private readonly RawDataSourceRouter _frameFormatCallback;
		private readonly RawDataSourceLicenseRouter _licenseCallback;

		/// <summary>
		/// The logger is optional and every log call is null-conditional; the other four
		/// dependencies throw ArgumentNullException when null.
		/// </summary>
		public SourceSelectConnect(ICoreLogicTrunk dataSourceTrunk, IConsumer consumer, IConsoleChannel consoleChannel,
			EvsaLix.Application.IApplicationInfo applicationInfo, EvsaLix.Diagnostics.IAppLogger logger = null)
		{
			_logger = logger;
			this._applicationInfo = applicationInfo ?? throw new ArgumentNullException(nameof(applicationInfo));
			_consoleChannel = consoleChannel ?? throw new ArgumentNullException("consoleChannel");
			_dataSourceTrunk = dataSourceTrunk ?? throw new ArgumentNullException("dataSourceTrunk");
			_consumer = consumer ?? throw new ArgumentNullException("consumer");

			_frameFormatCallback = new RawDataSourceRouter(nameof(SourceSelectConnect));
			_frameFormatCallback.CameraOnlineChange += CameraOnlineChanged;
			_licenseCallback = new RawDataSourceLicenseRouter();
			_licenseCallback.CameraLicenseChange += CameraLicenseChanged;

			_nonNetworkCameras.Add("OSI_182000");
			_nonNetworkCameras.Add("Pyrocam_IV");
			_nonNetworkCameras.Add("Pyrocam_IVs");
			_nonNetworkCameras.Add("Pyrocam_III_HR");
		}

		/// <summary>
		///     Create a snapshot of this object's state.
		/// </summary>
		/// <returns>The current object state.</returns>
		public IPersistentStateDictionary GetState()
		{
			// The keys written here are the ones UpdateState reads back: SELECTED_DATA_SOURCE as a
			// string, and DATA_SOURCE and SUBSCRIPTION_RATE as nested dictionaries.
			IPersistentStateDictionary dictionary = new PersistentStateDictionary();
			if (_connected && DataSourceInfo != null)
			{
				dictionary.Add("SELECTED_DATA_SOURCE", DataSourceInfo.ToString());
			}

			// Only socket and remoting failures are caught and logged, so the dictionary built so
			// far is still returned; other exceptions propagate.
			try
			{
				var consumer = _consumer;

				// Exit immediately because we don't have an Data Source moniker to work with.
				if (consumer.Provider == null) { return dictionary; }

				// Trunk state is saved only when the trunk implements IPersistent, and the
				// subscription rate is saved only in that case too.
				var persistent = consumer.RawDataSourceTrunk as IPersistent;
				if (persistent != null)
				{
					dictionary.Add("DATA_SOURCE", persistent.GetState());
					if (consumer.SubscriptionRate != null)
					{
						dictionary.Add("SUBSCRIPTION_RATE", (consumer.SubscriptionRate as IPersistent)?.GetState());
					}
				}
			}
			catch (Exception ex) when (ex is SocketException || ex is RemotingException)
			{
				_logger?.Error(ex, "Failed to get the data source state");
			}

			return dictionary;
		}

		/// <summary>
		///     Restore the object to a previously saved state.
		/// </summary>
		/// <param name="nodes">A state to restore.</param>
		public void SetState(IPersistentStateDictionary nodes)
		{
		}

		/// <summary>
		/// Restores in two phases: it selects a data source, then pushes the saved trunk and
		/// subscription rate state into the new provider unless the data server already had one.
		/// Does nothing when nodes is null or the current trunk exposes an IP_INVALID interface.
		/// </summary>
		public void UpdateState(IPersistentStateDictionary nodes)
		{
			if (nodes == null || _consumer.RawDataSourceTrunk?.GetInterfaceX("IP_INVALID") != null) { return; }

			if (nodes["SELECTED_DATA_SOURCE"] != null)
			{
				object selectedDataSource = nodes["SELECTED_DATA_SOURCE"];
				IDSInfo dsInfo;
				// The saved selection may be a DataSourceInfo, the string form written by
				// GetState, or a DSInfo. Anything else throws InvalidOperationException before any
				// connection attempt.
				switch (selectedDataSource)
				{
					case DataSourceInfo dsInfo_data:
						dsInfo = dsInfo_data;
						break;
					case string stringData:
						dsInfo = Shared.DataSourceInfo.FromString(stringData);
						break;
					case DSInfo dsInfo_legacy:
						dsInfo = dsInfo_legacy;
						break;
					default:
						throw new InvalidOperationException("The selected data source state was not in a recognized format.");
				}

				try
				{
					// BeamMaker and FileConsole entries are rebound to this machine's name, so a
					// state saved on another computer selects the local instance.
					if (dsInfo.DataSourceName == "BeamMaker" || dsInfo.DataSourceName == "FileConsole")
						dsInfo = dsInfo.ChangeMachineName(Environment.MachineName);
					SelectDataSource(dsInfo);
				}
				catch (Exception e)
				{
					// Only MultipleLikeDataSourcesException escapes; any other selection failure
					// is swallowed and the restore continues.
					if (e is MultipleLikeDataSourcesException)
						throw;
				}
			}
			else
			{
				try
				{
					// With no saved selection, the first enumerated source that is neither
					// BeamMaker nor FileConsole is selected. An empty list or a missing finder
					// selects nothing.
					IList<IDSInfo> list = (_dataSourceTrunk.GetInterfaceX("DATA_SOURCE_FINDER") as IDataSourceFinder)
					                      ?.EnumerateDataSources() ?? new List<IDSInfo>();
					if (list.Count > 0)
					{
						foreach (IDSInfo item in list)
						{
							if (item.DataSourceName != "BeamMaker" && item.DataSourceName != "FileConsole")
							{
								SelectDataSource(item);
								break;
							}
						}
					}
				}
				catch (Exception e)
				{
					if (e is MultipleLikeDataSourcesException)
						throw;
				}
			}

			// When the data server already hosted a provider for this source, that provider's live
			// state is kept and the saved state is not applied.
			if (ProviderConnected) { return; }

			IPersistent persistent = null;

			try
			{
				var consumer = _consumer;

				if (consumer.Provider != null)
				{
					persistent = consumer.RawDataSourceTrunk as IPersistent;
				}

				// Stops when no trunk state was saved or no provider is present, for example after
				// a failed selection.
				if (nodes["DATA_SOURCE"] == null || persistent == null)
				{
					return;
				}

				persistent.SetState((IPersistentStateDictionary)nodes["DATA_SOURCE"]);
				(consumer.SubscriptionRate as IPersistent)?.SetState((IPersistentStateDictionary)nodes["SUBSCRIPTION_RATE"]);
			}
			catch (RemotingException)
			{
				// A lost connection while restoring state drops the selection and resets the
				// consumer.
				Reset();
			}
			catch (SocketException)
			{
				Reset();
			}
		}

		/// <summary>
		/// Returns true only when Connect succeeds. DataSourceInfo is set to dsInfo before Connect
		/// and cleared in the finally on failure, so on return it is either dsInfo with _connected
		/// true, or null.
		/// </summary>
		private bool TryToConnect(IDSInfo dsInfo)
		{
			IDataServer dataServer = null;
			var providerExists = false;

			try
			{
				// Get a data server.

				dataServer = GetDataServer(dsInfo);

				// Look for an existing provider in the data server.
				try
				{
					// A failure here is logged and treated as no existing provider.
					providerExists = IsProviderAvailable(dataServer, dsInfo);
				}
				catch (Exception ex)
				{
					_logger?.Error(ex, "Failed to check for existing provider for {DataSource}", dsInfo);
				}

				// Make a connection to the data source.

				try
				{
					ProviderConnected = providerExists;
					DataSourceInfo = dsInfo;
					_connected = Connect(dsInfo, dataServer);
					return _connected;
				}
				catch (Exception ex)
				{
					_connected = false;
					DataSourceInfo = null;
					_logger?.Error(ex, "Failed to connect to {DataSource}", dsInfo);
					// FileNotFoundException is rethrown after the state is cleared; any other
					// connect failure makes the method return false.
					if (ex is FileNotFoundException) { throw; }
				}
			}
			finally
			{
				// A data server that did not already host the provider is shut down when the
				// attempt fails; one that did host it is left running.
				if (!providerExists && !_connected && dataServer != null)
				{
					dataServer.ShutDown();
				}
				if (!_connected)
					DataSourceInfo = null;
			}

			return _connected;
		}

		private bool IsProviderAvailable(IDataServer dataServer, IDSInfo dsInfo)
		{
			// A null data server yields false, and errors are logged and also yield false; the out
			// value is discarded.
			if (dataServer == null) { return false; }
			try
			{
				return dataServer.ProviderExists(dsInfo?.ToString(), out _);
			}
			catch (Exception ex)
			{
				_logger?.Error(ex, "Failed to check for existing provider for {DataSource}", dsInfo);
			}

			return false;
		}

		/// <summary>
		/// A null dsInfo disconnects. Otherwise raises DataSourceChanging and tries the given
		/// source, then the same source on this machine, then the one compatible source. Throws
		/// ProviderUnavailableException when enumeration fails or no alternate exists, and
		/// MultipleLikeDataSourcesException when several exist.
		/// </summary>
		public virtual void SelectDataSource(IDSInfo dsInfo)
		{
			if (object.Equals(dsInfo, DataSourceInfo) && _consumer.Provider != null)
			{
				// Light camera does not receive serial number in FrameFormat so instantly DataSourceInfo is not equal to new dataSource info.
				// It causes connecting process to be restarted. To avoid this we can check for null Provider.
				// If Provider has already been started then return from the method.
				return;
			}

			if (dsInfo == null)
			{
				// Disconnect data source.
				var wasConnected = DataSourceInfo != null;
				// DataSourceChanging is raised only if something was selected, and no
				// DataSourceChanged follows on this disconnect path.
				if (wasConnected)
				{
					_callbacks.CallAll(cb => cb.DataSourceChanging(this));
				}
				Reset();
				return;
			}

			_callbacks.CallAll(cb => cb.DataSourceChanging(this));

			// DataSourceChanging has already been raised at this point. Returning early for an
			// already connected source still raises the matching DataSourceChanged.
			if (IsAlreadyConnected(dsInfo))
			{
				UpdateMonitors();
				return;
			}

			// Read before the consumer reset so the subscription rate survives the switch. The
			// finally reapplies it only if a connection succeeded.
			var subsState = TryGetSubscriptionRateState();

			// Runs the consumer reset on the thread pool and blocks until it completes.
			Task.Run(() => _consumer.Reset()).GetAwaiter().GetResult();

			// First give it a try, or fail fast and never call anybody else.
			try
			{
				if (TryToConnect(dsInfo)) { return; }

				// try again with localhost name
				if (dsInfo.MachineName != Environment.MachineName)
				{
					_logger?.Warning("Searching the local machine for matching serial number");

					dsInfo = dsInfo.ChangeMachineName(Environment.MachineName);
					if (TryToConnect(dsInfo)) { return; }
				}
				
				// now try with alternate serial number
				_logger?.Warning("Searching the local machine for matching model number");
				
				// First, get the CompatibleDataSources, if any are available...
				IDataServer enumerator = null;
				try
				{
					// A separate enumerating data server lists the sources that the source's file
					// can provide. It is disposed in the finally in all cases.
					enumerator = GetEnumeratingDataServer();

					try
					{
						// Notice that by default this will not find alternate machines
						var exePath = Assembly.GetExecutingAssembly().GetRunningDirectory();
						var file = new FileInfo(Path.Combine(exePath, dsInfo.FileName));
						// Candidates must have the same model number and a different serial
						// number, because the exact serial number was already tried.
						CompatibleDataSources = enumerator.EnumerateParentDll(file)
						                                  .Where(ds => ds.ModelNumber == dsInfo.ModelNumber &&
						                                               ds.SerialNumber != dsInfo.SerialNumber).ToList();
					}
					catch (Exception e)
					{
						// On enumeration failure, listeners get DataSourceChangeFailed and the
						// error is wrapped; the outer finally still runs.
						_callbacks.CallAll(cb => cb.DataSourceChangeFailed(this));
						throw new ProviderUnavailableException("Data Server non responsive", e);
					}
				}
				finally
				{
					enumerator?.TryDispose();
				}

				_logger?.Warning("Looking for alternate data source");

				// select the only available data source
				// or throw an exception in case of multiple available DS of the same type

				dsInfo = GetAlternateDS();
				if (dsInfo != null)
				{
					// The result is not checked here; success shows through _connected in the
					// finally below.
					TryToConnect(dsInfo);
				}
			}
			finally
			{
				if (_connected && subsState != null)
					(_consumer.SubscriptionRate as IPersistent)?.SetState(subsState);
			}
		}

		/// <summary>
		/// Serial numbers must match. For models in _nonNetworkCameras the connected source must
		/// also be on this machine; otherwise machine and data source names must both match.
		/// Example: a connected Pyrocam_IV with serial X on this machine matches a request for
		/// serial X from any machine. Any exception counts as not connected.
		/// </summary>
		private bool IsAlreadyConnected(IDSInfo dsInfo)
		{
			if (RawDataSourceTrunk == null) { return false; }
			try
			{
				if (RawDataSourceTrunk.GetInterfaceX("RAW_DATA_SOURCE") is IRawDataSource rawDataSource)
				{
					var connectedDS = rawDataSource.DataSourceInfo;
					if (connectedDS.SerialNumber == dsInfo.SerialNumber)
					{
						if (_nonNetworkCameras.Contains(connectedDS.ModelNumber))
						{
							if (connectedDS.MachineName == Environment.MachineName)
								return true;
						}
						else if (connectedDS.MachineName == dsInfo.MachineName &&
						         connectedDS.DataSourceName == dsInfo.DataSourceName)
							return true;
					}
				}
			}
			catch
			{
				// ignored
			}

			return false;
		}

		private IPersistentStateDictionary TryGetSubscriptionRateState()
		{
			// Returns null when the subscription rate is not IPersistent or reading it fails, and
			// logs the failure as a warning.
			IPersistentStateDictionary subsState = null;
			if (_consumer.SubscriptionRate is IPersistent persistent)
				try
				{
					subsState = persistent.GetState();
				}
				catch (Exception e)
				{
					_logger?.Warning(e, "Failed to get subscription rate");
				}

			return subsState;
		}

		public virtual IDSInfo DataSourceInfo { get; private set; }

		public bool ProviderConnected { get; private set; }

		/// <summary>
		/// Null while the consumer has no provider, even if the consumer exposes a trunk.
		/// </summary>
		public ICoreLogicTrunk RawDataSourceTrunk => _consumer.Provider != null ? _consumer.RawDataSourceTrunk : null;

		/// <summary>
		/// Filled by SelectDataSource only after both direct attempts fail, and read by
		/// GetAlternateDS.
		/// </summary>
		public IList<IDSInfo> CompatibleDataSources { get; private set; }

		public void Dispose()
		{
			// Disconnects on the first call only; later calls do nothing.
			if (!_disposed)
			{
				_disposed = true;
				SelectDataSource(null);
			}
		}

		public bool AddCallback(IServerChange callback)
		{
			lock (_callbacks)
			{
				// A callback that is not an IDataSourceChange reaches the collection as null.
				return _callbacks.AddCallback(callback as IDataSourceChange);
			}
		}

		public bool RemoveCallback(IServerChange callback)
		{
			lock (_callbacks)
			{
				return _callbacks.RemoveCallback(callback as IDataSourceChange);
			}
		}

		/// <summary>
		/// Sends DataSourceChanged to the one given callback only, so it can read the current
		/// state.
		/// </summary>
		public void EventRefresh(IServerChange callback)
		{
			(callback as IDataSourceChange)?.DataSourceChanged(this);
		}

		public FileManagerStatus ReasonForFailure { get; private set; }

		public bool Online
		{
			get => _online;
			private set
			{
				// Callbacks get DataSourceOnOfflineChanged only when the value actually changes.
				if (_online == value) { return; }

				_online = value;
				_callbacks.CallAll(cb => cb.DataSourceOnOfflineChanged(this));
			}
		}

		/// <summary>
		///     A callback added to the <see cref="RawDataSourceTrunk" /> in order to monitor for data source license changes.
		/// </summary>
		/// <param name="sender">The data source.</param>
		protected virtual void CameraLicenseChanged(object sender)
		{
		}

		/// <summary>
		///     A callback added to the <see cref="RawDataSourceTrunk" /> in order to monitor for data source OnOff line changes.
		/// </summary>
		/// <param name="sender">The data source.</param>
		protected virtual void CameraOnlineChanged(object sender)
		{
			try
			{
				// Reads the online flag from the trunk's raw data source; a missing interface
				// counts as offline.
				var raw = _consumer.RawDataSourceTrunk.GetInterfaceX("RAW_DATA_SOURCE") as IRawDataSource;
				Online = raw?.IsOnline ?? false;
				var info = DataSourceInfo;
				if (info != null)
				{
					var model = info.ModelNumber;
					var sn = info.SerialNumber;
					if (!Online)
					{
						_logger?.Warning("The data source is offline: " + model + ", S/N: " + sn);
					}
					else
					{
						_logger?.Information("The data source is online: " + model + ", S/N: " + sn);
					}
				}
			}
			catch (Exception e)
			{
				// A lost connection starts a consumer reset on the thread pool without waiting for
				// it.
				if (e is RemotingException || e is SocketException)
					Task.Run(() => _consumer.Reset()).Forget();
			}
		}

		/// <summary>
		///     Connect to the selected data source.
		/// </summary>
		/// <param name="info">The info.</param>
		/// <param name="dataServer">The data server.</param>
		/// <returns>True if connect was successful, and viceversa.</returns>
		private bool Connect(IDSInfo info, IDataServer dataServer)
		{
			var consumer = _consumer ?? throw new InvalidOperationException("The consumer is not available.");
			try
			{
				// When a provider is granted, attaches both routers and an executable launcher to
				// the trunk, raises DataSourceChanged, and sets Online, which notifies only if it
				// was false.
				if (dataServer.RequestProvider(consumer, info))
				{
					var rdst = _consumer.RawDataSourceTrunk;
					rdst.AddCallback(_frameFormatCallback);
					rdst.AddCallback(_licenseCallback);
					rdst.AddInterfaceX("EXECUTABLE_LAUNCHER", new ExecutableLauncher());
					UpdateMonitors();
					Online = true;
					return true;
				}
			}
			catch (Exception ex)
			{
				_logger?.Error(ex, "Failed to connect to {DataSource}", info);
				// Any failure records DS_ERROR in ReasonForFailure; only FileNotFoundException
				// propagates.
				ReasonForFailure = FileManagerStatus.DS_ERROR;
				if (ex is FileNotFoundException) { throw; }
			}

			return false;
		}

		private IDSInfo GetAlternateDS()
		{
			if (CompatibleDataSources.Count == 0)
			{
				// Listeners get DataSourceChangeFailed before the exception for an empty list, and
				// the exception message depends on ReasonForFailure.
				_callbacks.CallAll(cb => cb.DataSourceChangeFailed(this));
				if (ReasonForFailure == FileManagerStatus.USB_SPEED)
					throw new ProviderUnavailableException(Resources.USB3InUSB2PortError);
				throw new ProviderUnavailableException(Resources.DataSourceLoadFailureMessage);
			}
			
			// if there is only one item available - select it
			if (CompatibleDataSources.Count > 1) throw new MultipleLikeDataSourcesException("Multiple like data sources available");
			return CompatibleDataSources[0];
		}

		private IDataServer GetDataServer(IDSInfo dsInfo)
		{
			IServiceAgent2 servicePort = _consoleChannel.GetServiceAgent();
			IApplicationInfo applicationInfo = this._applicationInfo;
			// The request is built from the source's string form, the application prefix and the
			// data server version; Version.Parse throws on a malformed version string.
			var dsAttributes = DataServerRequest.CreateForDataSource
			(
				dsInfo.ToString(),
				applicationInfo.Prefix,
				Version.Parse(applicationInfo.GetDataServerVersion())
			);
			var dataServer = servicePort.RequestDataServer(dsAttributes, GetDataSourceLifetimeNotifier()) as IDataServer;

			return dataServer;
		}

		private DataServerLifetimeNotifier GetDataSourceLifetimeNotifier()
		{
			// Each call creates a new notifier bound to this object and the consumer, with a PGR
			// notifier from the console service agent chained in.
			var pgrNotifier = new PGRDataServerLifetimeNotifier(_consoleChannel.GetServiceAgent());
			var notifier = new DataServerLifetimeNotifier(this, _consumer, new IDataServerLifetimeNotifier[] { pgrNotifier });
			return notifier;
		}

		private IDataServer GetEnumeratingDataServer()
		{
			IServiceAgent2 servicePort = _consoleChannel.GetServiceAgent();
			IApplicationInfo applicationInfo = this._applicationInfo;
			return servicePort.RequestDataServer
				(DataServerRequest.CreateForEnumeration
					(applicationInfo.Prefix, Version.Parse(applicationInfo.GetDataServerVersion())),
					GetDataSourceLifetimeNotifier()) as IDataServer;
		}

		private void Reset()
		{
			// Clears the selection and the connection flag and resets the consumer synchronously;
			// no callbacks are notified here.
			DataSourceInfo = null;
			_connected = false;
			_consumer.Reset();
		}

		private void UpdateMonitors()
		{
			// Raises DataSourceChanged on every registered listener.
			_callbacks.CallAll(cb => cb.DataSourceChanged(this));
		}
	}
}
