/*
 * Finds EA-1 power meters on the local network over UDP port 11000 and keeps a live list of them,
 * keyed by serial number. StartWatching opens one sending client per matching IPv4 interface
 * address and one listener socket, then starts a background thread that polls the listener every
 * 10 ms. Discovery replies are dropped unless they arrive within ResponseInterval of the last
 * broadcast, and they add, refresh or remove devices. The same thread matches
 * network-configuration and command replies to waiting callers, which block on a shared key object
 * until pulsed or until one second passes. Broadcasts repeat every BroadcastInterval while no
 * power meter is selected.
 */
using EvsaLix.Extensions;
using Fenreria.Shared;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

using Fenreria.TreePattern;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.Interfaces.Events;
using Fenreria.PowerMeter;
using Fenreria.TreePattern.Interfaces;

namespace Mivelin.PowerMeter.EA1
{
	public class EA1Enumerator : SingletonRefObject, IPowerMeterEnumerator, IDisposable
	{
		/// <summary>
		/// Carries the device info for DeviceAdded and DeviceRemoved.
		/// </summary>
		public class PowerMeterEnumerationEventArgs : EventArgs
		{
			public PMInfo PMInfo;

			public PowerMeterEnumerationEventArgs(PMInfo info) => this.PMInfo = info;
		}
		/// <summary>
		/// Outcome of ConfigureNetwork: TIMEOUT when no matching reply arrived within one second,
		/// otherwise SUCCESS or FAILURE from the reply's error byte.
		/// </summary>
		public enum Status
		{
			FAILURE,
			SUCCESS,
			TIMEOUT
		}

		private const int EA1_PORT = 11000;
		private static readonly Encoding EA1_ENCODING = Encoding.ASCII;

		/// <summary>
		/// The trailing NUL is part of the encoded payload, so the datagram carries it too.
		/// </summary>
		private const string BROADCAST_MSG = "Search Mivelin's devices2\0";
		private static readonly byte[] _ea1DiscoveryBroadcast = EA1_ENCODING.GetBytes(BROADCAST_MSG);
		private const string BROADCAST_RESPONSE = "Mivelin's Sensor";
		private const string CONFIGURE_RESPONSE = "OPHIRMKS";
		private const string COMMAND_RESPONSE = "OPHRSP";
		/// <summary>
		/// Where the discovery goes: the network's broadcast address, unless the EA1_DISCOVERY_ADDRESS
		/// environment variable names another (this machine, where the EA-1 stand-in answers).
		/// </summary>
		private static IPEndPoint _broadcastEndpoint = new IPEndPoint(
			IPAddress.Parse(Environment.GetEnvironmentVariable("EA1_DISCOVERY_ADDRESS") ?? IPAddress.Broadcast.ToString()), EA1_PORT);
		/// <summary>
		/// Holds one client per matching local IPv4 address; it is replaced, never mutated, by
		/// CreateBroadcastClients, and is read under CONFIGURE_LOCK except in SendUDPCommand.
		/// </summary>
		private static List<UdpClient> _broadcastClients = new List<UdpClient>();
		private UdpClient _discoveryClient;
		/// <summary>
		/// Largest value that fits in the three bytes GetCommandKey encodes.
		/// </summary>
		private static int maxCommandKey = 0xFFFFFF;
		/// <summary>
		/// Starts at a random point in 0..0xFFFFFE and counts up, wrapping to 0.
		/// </summary>
		private int nextCommandKey = (new Random()).Next(maxCommandKey);

		public bool AutoReconnect { get; set; } = true;
		public bool SuspendDiscoveryWhileConnected { get; set; } = true;

		/// <summary>
		/// Set only by _pmChangeRouter_PMChanged; while it is non-null no periodic broadcasts are
		/// sent.
		/// </summary>
		private bool IsPowerMeterConnected => _currentPMInfo != null;

		private bool IsWatching => _discoveryClient != null;

		private PowerMeterChangeRouter _pmChangeRouter;
		private IPMInfo _currentPMInfo;
		private IPMInfo _lastConnected;

		private ICoreLogicTrunk _EA1CoreLogicTrunk;
		/// <summary>
		/// Keyed by the serial chosen in ParseResponse, which is either the digits from the device
		/// name or the device's IP address text.
		/// </summary>
		private readonly Dictionary<string, EA1Info> _discoveredDevices = new Dictionary<string, EA1Info>();
		public List<EA1Info> DiscoveredDevices => _discoveredDevices.Values.ToList();

		/// <summary>
		/// Remembered filters, so the parameterless overload and the rebuild in SendBroadcast reuse
		/// the last options.
		/// </summary>
		private string _cachedPattern;
		private Collection<System.Net.NetworkInformation.NetworkInterfaceType> _cachedNetworkTypes;
		private Collection<AddressFamily> _cachedAddressFamilies;

		/// <summary>
		/// Serialises the listener socket and broadcast client list between the worker thread,
		/// StartWatching, StopWatching and SendBroadcast.
		/// </summary>
		private readonly object CONFIGURE_LOCK = new object();

		public int BroadcastInterval = 10000;      // ms
		public int ResponseInterval = 500;         // ms
		/// <summary>
		/// Starts at the earliest file time, so the first elapsed-time check in the worker finds
		/// the interval long past.
		/// </summary>
		private DateTime lastBroadcast = DateTime.FromFileTimeUtc(0);

		// number of missed Broadcasts until Device is removed
		private int _timeoutMultiplier = 3;

		/// <summary>
		/// A configuration datagram is 8 prefix bytes, 6 MAC bytes, 2 zero bytes, 4 random bytes, 4
		/// function bytes, then five 4-byte blocks: 8 + 6 + 2 + 4 + 4 + 20 = 44.
		/// </summary>
		private const int CONFIG_BYTE_COUNT = 44;
		private const int CONFIG_ERROR_OFFSET = 41;
		/// <summary>
		/// Mask applied to byte 41, the second byte of the last 4-byte block; any set bit among
		/// these three means the device reported failure.
		/// </summary>
		private const int CONFIG_ERROR_BIT = 1 << 5 | 1 << 3 | 1; // 0b101001
		private const int CONFIG_REPLY_OFFSET = 20;
		private const int CONFIG_REPLY_VALUE = 2;
		private const int CONFIG_MAC_OFFSET = 8;
		/// <summary>
		/// Holds the request bytes per MAC until ParseConfigureResponse overwrites them with the
		/// 44-byte reply.
		/// </summary>
		private Dictionary<PhysicalAddress, List<byte>> ConfigureRequests = new Dictionary<PhysicalAddress, List<byte>>();
		/// <summary>
		/// Maps a pending command key to its reply text; the empty string means no reply yet.
		/// </summary>
		private Dictionary<string, string> CommandRequests = new Dictionary<string, string>();

		public event EventHandler<PowerMeterEnumerationEventArgs> DeviceAdded;
		public event EventHandler<PowerMeterEnumerationEventArgs> DeviceRemoved;

		/// <summary>
		/// Watching starts at once, and because no meter is selected yet this also broadcasts and
		/// sleeps for ResponseInterval before returning.
		/// </summary>
		public EA1Enumerator(ICoreLogicTrunk trunk = null)
		{
			_EA1CoreLogicTrunk = trunk;

			// ENES190 - we always need a bracket around to handle the autoconnect and the disconnection 
			StartWatching();
		}

		/// <summary>
		/// Tracks the selection; the last non-null selection is kept in _lastConnected so AddDevice
		/// can reselect it when it reappears.
		/// </summary>
		private void _pmChangeRouter_PMChanged(System.Object sender)
		{
			// Clear selected when power meter changed to None
			var selectConn = sender as IPowerMeterSelectConnect;
			if (selectConn != null)
			{
				_currentPMInfo = selectConn.SelectedPowerMeterInfo;
			}

			if (_currentPMInfo != null)
			{
				_lastConnected = _currentPMInfo;
			}
		}

		/// <summary>
		/// On first use with a trunk, subscribes to selection changes through a router and syncs
		/// the current selection, then enumerates with the cached filters.
		/// </summary>
		public IList<IPMInfo> EnumeratePowerMeters()
		{
			if (_pmChangeRouter == null)
			{
				PowerMeterSelectConnect pmSelectConnect = _EA1CoreLogicTrunk?.GetInterfaceX("POWERMETER_PARENT") as PowerMeterSelectConnect;
				if (pmSelectConnect != null)
				{
					// Register for Power Meter change events
					_pmChangeRouter = new PowerMeterChangeRouter();
					_pmChangeRouter.PMChanged += _pmChangeRouter_PMChanged;

					if (!pmSelectConnect.AddCallback(_pmChangeRouter))
					{
						throw new InvalidOperationException("Failed to register for power meter change events");
					}

					// Set initial PM State
					_pmChangeRouter_PMChanged(pmSelectConnect);
				}
			}

			return EnumeratePowerMeters(_cachedPattern, _cachedNetworkTypes, _cachedAddressFamilies);
		}

		/// <summary>
		/// Restarts watching when the filters differ, comparing the collections by reference, so
		/// passing a new but equal collection still restarts.
		/// </summary>
		public IList<IPMInfo> EnumeratePowerMeters(string pattern = null, Collection<System.Net.NetworkInformation.NetworkInterfaceType> networkTypes = null, Collection<AddressFamily> addressFamilies = null)
		{
			if (!IsWatching || pattern != _cachedPattern || networkTypes != _cachedNetworkTypes || addressFamilies != _cachedAddressFamilies)
			{
				StartWatching(pattern, networkTypes, addressFamilies);
			}

			List<IPMInfo> discoveredDevices = new List<IPMInfo>();

			foreach (EA1Info item in _discoveredDevices.Values)
			{
				discoveredDevices.Add(item.PMInfo);
			}

			// Without a trunk nothing handles reconnection, so the sockets are closed after each
			// enumeration and the next call reopens them and waits again.
			if (_EA1CoreLogicTrunk == null)
			{
				StopWatching();
			}

			return discoveredDevices;
		}

		/// <summary>
		/// Closes any earlier sockets first, then binds the listener before starting the thread so
		/// the loop sees IsWatching as true.
		/// </summary>
		private void StartWatching(string pattern = null, Collection<System.Net.NetworkInformation.NetworkInterfaceType> networkTypes = null, Collection<AddressFamily> addressFamilies = null)
		{
			if (IsWatching)
			{
				StopWatching();
			}

			// Setup listeners
			lock (CONFIGURE_LOCK)
			{
				// Stored under the lock so the worker's rebuild in SendBroadcast cannot see a
				// half-updated set of filters.
				_cachedPattern = pattern;
				_cachedNetworkTypes = networkTypes;
				_cachedAddressFamilies = addressFamilies;

				// Setup the broadcast clients based on the options specified
				_broadcastClients = CreateBroadcastClients(pattern, networkTypes, addressFamilies);

				// Setup the EA-1 discovery listening socket
				UdpClient discoveryClient = new UdpClient();
				discoveryClient.EnableBroadcast = true;
				discoveryClient.DontFragment = true;
				discoveryClient.ExclusiveAddressUse = false;
				// Address reuse lets this listener share port 11000 with other sockets bound to it
				// on this machine.
				discoveryClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
				discoveryClient.Client.Bind(new IPEndPoint(IPAddress.Any, EA1_PORT));
				_discoveryClient = discoveryClient;
			}

			// Start responses monitoring in a separate thread
			var thread = new Thread(HandleDiscoveryResponse)
			{
				Name = "EA-1 Discovery",
				IsBackground = true
			};
			thread.Start();

			// Blocking for ResponseInterval lets a synchronous EnumeratePowerMeters return replies
			// to this first broadcast.
			if (!IsPowerMeterConnected)
			{
				// Send discovery broadcast message
				SendDiscoveryBroadcast();

				// Time for discovery responses
				Thread.Sleep(ResponseInterval);
			}
		}

		/// <summary>
		/// Setting _discoveryClient to null ends the worker loop on its next check of IsWatching.
		/// </summary>
		private void StopWatching()
		{
			if (!IsWatching)
				return;

			lock (CONFIGURE_LOCK)
			{
				_discoveryClient.Client.Shutdown(SocketShutdown.Both);
				_discoveryClient.Close();
				_discoveryClient = null;

				foreach (var client in _broadcastClients)
				{
					client.Client.Shutdown(SocketShutdown.Both);
					client.Close();
				}

				_broadcastClients.Clear();
			}

			return;
		}

		private static List<UdpClient> CreateBroadcastClients(string pattern = null, Collection<System.Net.NetworkInformation.NetworkInterfaceType> networkTypes = null, Collection<AddressFamily> addressFamilies = null)
		{
			var broadcastClients = new List<UdpClient>();

			// Find all connection interfaces that are operational and match the search criteria
			foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
			{
				if (networkInterface.OperationalStatus == OperationalStatus.Up)
				{
					if (pattern == null || networkInterface.Name.CaseInsensitiveContains(pattern))
					{
						if (networkTypes == null || networkTypes.Contains(networkInterface.NetworkInterfaceType))
						{
							foreach (var ipAddress in networkInterface.GetIPProperties().UnicastAddresses)
							{
								// Only consider IPv4 addresses that are not the loop back address
								if (!IsLoopback(ipAddress.Address) && IsIPv4(ipAddress.Address))
								{
									if (addressFamilies == null || addressFamilies.Contains(ipAddress.Address.AddressFamily))
									{
										// create the broadcast client for this interface + ip address
										broadcastClients.Add(new UdpClient(new IPEndPoint(ipAddress.Address, 0)) { EnableBroadcast = true, DontFragment = true });
									}
								}
							}
						}
					}
				}
			}

			return broadcastClients;
		}

		private static bool IsLoopback(IPAddress address)
		{
			byte[] bytes = address.GetAddressBytes();

			return bytes.Length == 4 && 
				bytes[0] == 127 && 
				bytes[1] == 0 && 
				bytes[2] == 0 && 
				bytes[3] == 1;
		}

		private static bool IsIPv4(IPAddress address)
		{
			return address.GetAddressBytes().Length == 4;
		}

		/// <summary>
		/// Stale devices are checked only here, so devices age out only while broadcasts are being
		/// sent.
		/// </summary>
		private void SendDiscoveryBroadcast()
		{
			SendBroadcast(_ea1DiscoveryBroadcast);
			lastBroadcast = DateTime.Now;

			CheckForRemovedDevices();
		}

		/// <summary>
		/// Sends one copy of the message from each local address to _broadcastEndpoint.
		/// </summary>
		private void SendBroadcast(byte[] message)
		{
			lock (CONFIGURE_LOCK)
			{
				foreach (var broadcastClient in _broadcastClients)
				{
					// On the first send that throws, the client list is rebuilt and the remaining
					// clients do not send this message.
					try
					{
						broadcastClient.Send(message, message.Length, _broadcastEndpoint);
					}
					catch (Exception)
					{
						// Adapter was yanked at random? Recreate broadcast clients
						_broadcastClients = CreateBroadcastClients(_cachedPattern, _cachedNetworkTypes, _cachedAddressFamilies);
						return;
					}
				}
			}
		}

		/// <summary>
		/// Builds a 44-byte request, records it by MAC, sends it, then waits up to one second for
		/// ParseConfigureResponse to pulse the same MAC object.
		/// </summary>
		public Status ConfigureNetwork(PhysicalAddress ea1MACAddress, bool useDNS, IPAddress ipAddress = null, IPAddress subnetMask = null, IPAddress gateway = null)
		{
			List<byte> broadcast = new List<byte>();

			broadcast.AddRange(EA1_ENCODING.GetBytes(CONFIGURE_RESPONSE));
			broadcast.AddRange(ea1MACAddress.GetAddressBytes());
			broadcast.Add(0);
			broadcast.Add(0);

			// Four random bytes sit between the MAC and the function block, at offsets 16 to 19.
			byte[] delimiter = new byte[4];
			Random random = new Random();
			random.NextBytes(delimiter);
			broadcast.AddRange(delimiter);

			// Byte 20 is 1 in the request; a reply is recognised when byte 20 masked with 0x3
			// equals 2, so an unreplaced request reads as TIMEOUT.
			byte[] func = new byte[] { 1, 0, 0, 0 };
			broadcast.AddRange(func);

			IPAddress name = null;

			broadcast.AddRange((ipAddress ?? IPAddress.Any).GetAddressBytes());
			broadcast.AddRange((subnetMask ?? IPAddress.Any).GetAddressBytes());
			broadcast.AddRange((gateway ?? IPAddress.Any).GetAddressBytes());
			broadcast.AddRange((name ?? IPAddress.Any).GetAddressBytes());

			// Last block, offsets 40 to 43: its first byte is 6 when useDNS is true and 5
			// otherwise.
			byte[] DHCP = new byte[4];
			if (useDNS)
			{
				DHCP[0] = 6;
			}
			else
			{
				DHCP[0] = 5;
			}

			broadcast.AddRange(DHCP);

			lock (ConfigureRequests)
			{
				ConfigureRequests[ea1MACAddress] = broadcast;
			}

			// Opens sockets just for this call when not already watching, and closes them again
			// afterwards.
			bool needToReset = !IsWatching;
			if (needToReset)
			{
				StartWatching();
			}

			SendBroadcast(broadcast.ToArray());

			// The caller's MAC instance is the monitor; ParseConfigureResponse finds and pulses
			// this same instance through the dictionary key.
			lock (ea1MACAddress)
			{
				Monitor.Wait(ea1MACAddress, 1000);
			}

			if (needToReset)
			{
				StopWatching();
			}

			// If the entry was replaced by a reply, byte 20 masked with 0x3 is 2 and byte 41
			// decides the result; otherwise the stored request still holds 1 there.
			if ((ConfigureRequests[ea1MACAddress][CONFIG_REPLY_OFFSET] & 0x3) == CONFIG_REPLY_VALUE)
			{
				bool success = ((ConfigureRequests[ea1MACAddress][CONFIG_ERROR_OFFSET] & CONFIG_ERROR_BIT) == 0);
				ConfigureRequests.Remove(ea1MACAddress);
				return success ? Status.SUCCESS : Status.FAILURE;
			}

			ConfigureRequests.Remove(ea1MACAddress);
			return Status.TIMEOUT;
		}

		/// <summary>
		/// Sends "OPHCMD", a 4-character key, the command and a carriage return to port 11000 on
		/// the target, then waits up to one second for a reply carrying that key.
		/// </summary>
		private string SendUDPCommand(string command, IPAddress targetAddress)
		{
			string commandKey = GetCommandKey();
			string message = "OPHCMD" + commandKey + command + "\r";

			byte[] content = EA1_ENCODING.GetBytes(message);
			IPEndPoint target = new IPEndPoint(targetAddress, EA1_PORT);

			// Registers the key before sending so a fast reply finds it in CommandRequests.
			CommandRequests[commandKey] = string.Empty;

			// we could save this information, but all that would do is trigger a double handling of the resposne
			foreach (var client in _broadcastClients)
			{
				try { client.Send(content, content.Length, target); }
				catch (Exception) { }
			}

			// The key string is the monitor; ParseCommandResponse pulses the instance stored as
			// the dictionary key, which is this one.
			lock (commandKey)
			{
				Monitor.Wait(commandKey, 1000);
			}

			// An empty string here means no reply arrived in time, and the method returns null.
			var response = CommandRequests[commandKey];
			CommandRequests.Remove(commandKey);

			if (response != string.Empty)
			{
				return response;
			}

			return null;
		}

		/// <summary>
		/// Encodes the counter as three big-endian bytes in Base64, always 4 characters; for
		/// example 0x010203 gives bytes 01 02 03 and the key "AQID".
		/// </summary>
		private string GetCommandKey()
		{
			// Command key must be between 0 and 0xFFFFFF
			int keyNumber = nextCommandKey++;
			if (nextCommandKey > maxCommandKey)
				nextCommandKey = 0;

			byte[] keyBytes = new byte[3];
			for (int i = 0; i < 3; i++)
			{
				keyBytes[2 - i] = (byte)((keyNumber >> (8 * i)) & 0xFF);
			}

			return Convert.ToBase64String(keyBytes);
		}

		/// <summary>
		/// Runs on the background thread until StopWatching clears the listener, handling at most
		/// one datagram per pass.
		/// </summary>
		private void HandleDiscoveryResponse()
		{
			// Discovery loop
			while (IsWatching)
			{
				lock (CONFIGURE_LOCK)
				{
					// Check for responses
					if (_discoveryClient != null && _discoveryClient.Available > 0)
					{
						byte[] response;

						// Get the response
						IPEndPoint sender = new IPEndPoint(IPAddress.Any, EA1_PORT);
						try
						{
							response = _discoveryClient.Receive(ref sender);
						}
						catch (SocketException)
						{
							continue;	// thrown if no response available, and maybe other things?
						}

						// Did we take too long and are discarding the response?
						string message = EA1_ENCODING.GetString(response);
						// Only discovery replies are time-limited; configuration and command
						// replies are handled whenever they arrive.
						if (message.StartsWith(BROADCAST_RESPONSE) && DateTime.Now.Subtract(lastBroadcast).TotalMilliseconds > ResponseInterval)
						{
							continue;
						}

						// Is it a discovery response?
						if (message.StartsWith(BROADCAST_RESPONSE))
						{
							ParseResponse(message);
						}
						else if (message.StartsWith(CONFIGURE_RESPONSE) && response.Length == CONFIG_BYTE_COUNT && (response[CONFIG_REPLY_OFFSET] & 0x3) == CONFIG_REPLY_VALUE)
						{
							// Reached only for an "OPHIRMKS" datagram of exactly 44 bytes whose
							// byte 20 masked with 0x3 equals 2.
							ParseConfigureResponse(response, sender.Address);
						}
						else if (message.StartsWith(COMMAND_RESPONSE))
						{
							ParseCommandResponse(response, sender.Address);
						}
					}
				}

				// Periodic rediscovery runs only while no power meter is selected.
				if (IsWatching && !IsPowerMeterConnected)
				{
					// Broadcast every broadcast interval
					if (DateTime.Now.Subtract(lastBroadcast).TotalMilliseconds > BroadcastInterval)
					{
						// Broadcast EA-1 Discovery
						SendDiscoveryBroadcast();
					}
				}

				// Worker refresh
				Thread.Sleep(10);
			}
		}

		/// <summary>
		/// Expects newline-separated fields: prefix, model, serial, IP address, name, and an
		/// optional MAC in a sixth field.
		/// </summary>
		private void ParseResponse(string response)
		{
			string[] lines = response.Split('\n');
			// Require at least the first 5 lines, and the first line must match the prefix
			if (lines.Length > 4 && lines[0] == BROADCAST_RESPONSE)
			{
				// the Manufacturer is Mivelin, and invariant
				string modelNumber = lines[1];
				string serialNumber = lines[2];
				IPAddress macAddress;
				// A fourth field that does not parse as an IP address drops the whole reply.
				if (!IPAddress.TryParse(lines[3], out macAddress))
				{
					return;
				}
				string name = lines[4];

				// Some models include the serial number in the device name between parenthesis at the end
				Regex nameRegex = new Regex(@"\(S/N:(?<serial>\d+?)\)$");
				// The IP address text is the fallback key; a name such as "EA-1 (S/N:12345)" ends
				// with the pattern and gives "12345" instead.
				string serial = macAddress.ToString();
				MatchCollection matches = nameRegex.Matches(name);
				if (matches.Count == 1)
				{
					// Parse serial number from device name
					Match match = matches[0];
					serial = match.Groups["serial"].Value;
				}

				// Check if the received MAC address is valid
				PhysicalAddress physicalAddress = null;
				// The MAC field is optional; an unparsable value leaves physicalAddress null
				// rather than rejecting the reply.
				if (lines.Length > 5)
				{
					try
					{
						var physAddr = PhysicalAddress.Parse(lines[5]);
						if (physAddr != null)
						{
							physicalAddress = physAddr;
						}
					}
					catch (FormatException)
					{
						// continue
					}
				}

				// A model containing "NOHEAD" removes any device already listed under this serial
				// instead of adding it.
				if (modelNumber.Contains("NOHEAD"))
				{
					if (_discoveredDevices.ContainsKey(serial))
					{
						RemoveDevice(_discoveredDevices[serial]);
					}
				}
				else
				{
					// The device model is always reported as EA-1
					EA1Info info = new EA1Info("Mivelin", "EA-1", serial, false, "Mivelin.PowerMeter.EA1.dll", macAddress, physicalAddress);

					// Add channel info
					PMInfo pmInfo = info.PMInfo;
					IList<IChannelInfo> channels = new List<IChannelInfo>();
					ChannelInfo channel = new ChannelInfo();
					channel.IDString = modelNumber;
					channel.NameString = "";
					channel.SerialNumber = serialNumber;
					channels.Add(channel);
					pmInfo.ChannelInfo = channels;

					AddDevice(info);
				}
			}
		}

		/// <summary>
		/// Stores the whole reply in place of the matching request and wakes ConfigureNetwork; on
		/// success it also drops the device at the sender's address from the list.
		/// </summary>
		private void ParseConfigureResponse(byte[] response, IPAddress sender)
		{
			// Bytes 8 to 13 of the reply carry the MAC the request was addressed to.
			PhysicalAddress address = new PhysicalAddress(response.SubArray(CONFIG_MAC_OFFSET, 6));
			bool success = ((response[CONFIG_ERROR_OFFSET] & CONFIG_ERROR_BIT) == 0);

			bool configRequestFound = false;
			lock (ConfigureRequests)
			{
				foreach (var key in ConfigureRequests.Keys)
				{
					if (key.Equals(address))
					{
						ConfigureRequests[key] = response.ToList();
						configRequestFound = true;
						address = key; // we need a reference on which to call Monitor.Pulse, and which persists
						break;
					}
				}
			}

			if (!configRequestFound)
				return;

			// Pulsing the stored key instance, not the freshly parsed address, wakes the thread
			// waiting in ConfigureNetwork.
			lock (address)
			{
				Monitor.Pulse(address);
			}

			if (!success)
				return;

			// The device is dropped without raising DeviceRemoved, so it reappears only when a
			// later discovery reply adds it again.
			string removed = null;
			lock (_discoveredDevices)
			{
				foreach (KeyValuePair<string, EA1Info> dev in _discoveredDevices)
				{
					if (dev.Value.IPAddress == sender)
					{
						removed = dev.Key;
						break;
					}
				}
				if (removed != null)
				{
					_discoveredDevices.Remove(removed);
				}
			}
		}

		/// <summary>
		/// Reads the key at characters 6 to 9, checks whether byte 10 is '*', and treats everything
		/// after byte 10 as the reply text.
		/// </summary>
		private void ParseCommandResponse(byte[] response, IPAddress sender)
		{
			// Trimming removes the trailing carriage return, so the reply text excludes it; the
			// offsets still line up because only the end is trimmed unless the datagram starts
			// with whitespace.
			string message = EA1_ENCODING.GetString(response).Trim();

			// Prefix (6), command key (4) and status marker (1) are required
			if (message.Length < 11 || response.Length < 11)
				return;

			string commandKey = message.Substring(6, 4);

			bool finished = (response[10] == '*');

			string commandResponse = message.Substring(11);

			bool configRequestFound = false;
			lock (ConfigureRequests)
			{
				// A reply whose key is not pending, for example one arriving after the one-second
				// wait, is ignored.
				foreach (var key in CommandRequests.Keys)
				{
					if (key.Equals(commandKey))
					{
						CommandRequests[key] = commandResponse;

						configRequestFound = true;
						commandKey = key; // we need a reference on which to call Monitor.Pulse, and which persists
						break;
					}
				}
			}

			if (!configRequestFound)
				return;

			lock (commandKey)
			{
				Monitor.Pulse(commandKey);
			}

			// A '*' marker also drops the device at the sender's address from the list without
			// raising DeviceRemoved.
			if (!finished)
				return;

			string removed = null;
			lock (_discoveredDevices)
			{
				foreach (KeyValuePair<string, EA1Info> dev in _discoveredDevices)
				{
					if (dev.Value.IPAddress == sender)
					{
						removed = dev.Key;
						break;
					}
				}
				if (removed != null)
				{
					_discoveredDevices.Remove(removed);
				}
			}
		}

		/// <summary>
		/// Adds a new device, or refreshes an existing one's timestamp and channel info, and may
		/// start an automatic reselect.
		/// </summary>
		private void AddDevice(EA1Info info)
		{
			lock (_discoveredDevices)
			{
				// remove the info if it exists, but the IP Address is different
				if (_discoveredDevices.ContainsKey(info.SerialNumber) && !Equals(_discoveredDevices[info.SerialNumber].IPAddress, info.IPAddress))
				{
					// Removed without raising DeviceRemoved, so the new entry with its new address
					// is added just below and DeviceAdded is raised for it.
					_discoveredDevices.Remove(info.SerialNumber);
				}

				// An existing entry with the same address is kept, so any reference handed out
				// earlier stays current.
				if (!_discoveredDevices.ContainsKey(info.PMInfo.SerialNumber))
				{
					_discoveredDevices[info.PMInfo.SerialNumber] = info;
					DeviceAdded?.Invoke(this, new PowerMeterEnumerationEventArgs(info.PMInfo));
				}

				// Reselects only when no meter is selected, AutoReconnect is on, and the device
				// equals the last selected one.
				if (!IsPowerMeterConnected && AutoReconnect && info.PMInfo.Equals(_lastConnected))
				{
					var connectable = _EA1CoreLogicTrunk?.GetInterfaceX("POWERMETER_PARENT");
					var PMSC = connectable as PowerMeterSelectConnect;
					if (PMSC != null)
					{
						// Must be done asynchronously to avoid deadlocking this object
						Task.Run(() => 
						{
							// Runs on a thread-pool task, so the selection happens after
							// _discoveredDevices is unlocked.
							info.IsAutoReconnecting = AutoReconnect;
							PMSC.SelectPowerMeter(info.PMInfo);
						});
					}
				}

				// Keep device alive
				_discoveredDevices[info.PMInfo.SerialNumber].LastCommunication = DateTime.Now;

				// Check for update of power meter info
				if (IsDifferent(info.PMInfo.ChannelInfo[0], _discoveredDevices[info.PMInfo.SerialNumber].PMInfo.ChannelInfo[0]))
				{
					// Only channel 0 is compared, by serial and ID string, before the whole
					// channel list is swapped.
					_discoveredDevices[info.PMInfo.SerialNumber].PMInfo.ChannelInfo = info.PMInfo.ChannelInfo;
				}
			}
		}

		/// <summary>
		/// Two channels count as different when serial number or ID string differ.
		/// </summary>
		private bool IsDifferent(IChannelInfo info1, IChannelInfo info2)
		{
			return info1.SerialNumber != info2.SerialNumber || info1.IDString != info2.IDString;
		}

		/// <summary>
		/// Raises DeviceRemoved only if the serial was actually present in the list.
		/// </summary>
		public void RemoveDevice(EA1Info info)
		{
			lock (_discoveredDevices)
			{
				if (_discoveredDevices.Remove(info.PMInfo.SerialNumber))
				{
					DeviceRemoved?.Invoke(this, new PowerMeterEnumerationEventArgs(info.PMInfo));
				}
			}
		}

		private void CheckForRemovedDevices()
		{
			lock (_discoveredDevices)
			{
				DateTime now = DateTime.Now;

				List<EA1Info> staleDevices = new List<EA1Info>();

				foreach (EA1Info info in _discoveredDevices.Values)
				{
					double msSinceLastCommunication = now.Subtract(info.LastCommunication).TotalMilliseconds;
					// With the defaults, a device is stale after 3 × 10000 = 30000 ms without a
					// discovery reply.
					if (msSinceLastCommunication > _timeoutMultiplier * BroadcastInterval)
					{
						staleDevices.Add(info);
					}
				}

				// We must iterate separately as we can't modify the _discoveredDevices collection while we are iterating it
				foreach (EA1Info info in staleDevices)
				{
					RemoveDevice(info);
				}
			}
		}

		/// <summary>
		/// Matches on both serial and model; returns null when no listed device matches.
		/// </summary>
		public EA1Info GetInfo(IPMInfo pmInfo)
		{
			foreach (EA1Info info in _discoveredDevices.Values)
			{
				if (info.PMInfo.SerialNumber == pmInfo.SerialNumber &&
					info.PMInfo.ModelNumber == pmInfo.ModelNumber)
				{
					return info;
				}
			}

			return null;
		}

		/// <summary>
		/// Closes the sockets, which also ends the worker thread's loop.
		/// </summary>
		public void Dispose()
		{
			StopWatching();
		}
	}
}
