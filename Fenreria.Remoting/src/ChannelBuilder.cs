/*
 * Builds .NET Remoting channels in a mode read lazily from the registry: TCP mode pairs two
 * TcpChannels on one port, bound to the IPv4 and IPv6 loopback addresses, and IPC mode pairs two
 * IpcChannels on one pipe name, each pair wrapped in a MultiChannel. Every channel name starts
 * with "fenreria.<channel>.<port>", the prefix that IsChannelRegistered searches for, while
 * GetChannelUri yields the address the built channels listen on. Unique port names come from a
 * port counter kept in static fields and shared under one lock by all instances. Building a
 * channel first unregisters any registered channel of the same name, and the new one is returned
 * without being registered here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Channels.Tcp;
using Fenreria.Interfaces.ConsoleService;
namespace Fenreria.Remoting
{
  public class ChannelBuilder : IChannelBuilder
  {
    private const string NAME_KEY = "name";
    private const string PORT_NAME_KEY = "portName";
    private const string PORT_KEY = "port";
    private const string AUTHORIZED_GROUP = "authorizedGroup";
    private const string USERS_GROUP = "Everyone";
    private const string EXLUSIVE_ADDRESS_USE_KEY = "exclusiveAddressUse";
    private const string MACHINE_NAME_KEY = "machineName";
    private const string BIND_TO_KEY = "bindTo";
    private const string CONNECTION_TIMEOUT_KEY = "connectionTimeout";
    /// <summary>
    /// Sent only to IPC channels, as their connectionTimeout property.
    /// </summary>
    private const int CONNECTION_TIMEOUT = 100;
    private const string LOCALHOST = "localhost";
    /// <summary>
    /// The lock and last port are static, so every instance, including Default, continues the same
    /// port sequence.
    /// </summary>
    private static readonly object PortLock = new object();
    private static int _lastUsedPort;
    private static readonly Lazy<ChannelBuilder> DefaultInstance = new Lazy<ChannelBuilder>(() => new ChannelBuilder());
    /// <summary>
    /// Resolved once per instance on first use, so a later registry change is not seen by that
    /// instance.
    /// </summary>
    private readonly Lazy<ChannelMode> _channelMode;

    public ChannelBuilder()
    {
      this._channelMode = new Lazy<ChannelMode>(() =>
      {
        ChannelMode mode = ChannelRegistryHelper.GetChannelMode(ChannelMode.Tcp);
        RemotingTrace.Source.Information(() => string.Format("channel mode={0}", mode));
        return mode;
      });
    }

    public static ChannelBuilder Default => ChannelBuilder.DefaultInstance.Value;

    /// <summary>
    /// TCP mode takes the next port from the shared sequence and IPC mode uses a new GUID as the
    /// port name, so each call gets a distinct name.
    /// </summary>
    public IRemotingChannel BuildChannel(string channelName)
    {
      switch (this._channelMode.Value)
      {
        case ChannelMode.Tcp:
          int availablePort = ChannelBuilder.GetNextAvailablePort();
          return this.BuildChannel(channelName, availablePort.ToString());
        case ChannelMode.Ipc:
          return this.BuildChannel(channelName, Guid.NewGuid().ToString());
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    /// <summary>
    /// Gives the same kind of unique name as BuildChannel(string) without building a channel.
    /// </summary>
    public string GetUniquePortName()
    {
      switch (this._channelMode.Value)
      {
        case ChannelMode.Tcp:
          return ChannelBuilder.GetNextAvailablePort().ToString();
        case ChannelMode.Ipc:
          return Guid.NewGuid().ToString();
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    internal IRemotingChannel BuildChannel(string channelName, string portName)
    {
      // E.g. channel "dataserver" and port "5000" give "fenreria.dataserver.5000", which is
      // extended to "fenreria.dataserver.5000.localhost.ipv4" and ".ipv6" in TCP mode, or ".1" and
      // ".2" in IPC mode.
      string fullChannelName = ChannelBuilder.GetFullChannelName(channelName, portName);
      switch (this._channelMode.Value)
      {
        case ChannelMode.Tcp:
          string tcpHostName = ChannelBuilder.GetTcpHostName();
          // In TCP mode portName must parse as an integer, or int.Parse throws FormatException.
          int port = int.Parse(portName);
          return new MultiChannel(channelName + "@tcp://" + tcpHostName + ":" + portName, new IChannel[2]
          {
            this.BuildTcpChannel(fullChannelName + "." + tcpHostName + ".ipv4", port, tcpHostName, IPAddress.Loopback),
            this.BuildTcpChannel(fullChannelName + "." + tcpHostName + ".ipv6", port, tcpHostName, IPAddress.IPv6Loopback)
          });
        case ChannelMode.Ipc:
          // The pipe name equals the full channel name, e.g. "fenreria.console.master", and both
          // IPC channels are given it.
          string ipcPortName = "fenreria." + channelName + "." + portName;
          return new MultiChannel(channelName + "@ipc://" + ipcPortName, new IChannel[2]
          {
            this.BuildIpcChannel(fullChannelName + ".1", ipcPortName),
            this.BuildIpcChannel(fullChannelName + ".2", ipcPortName)
          });
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    internal string GetChannelUri(string channelName, string portName)
    {
      switch (this._channelMode.Value)
      {
        case ChannelMode.Tcp:
          return string.Format("tcp://{0}:{1}", ChannelBuilder.GetTcpHostName(), int.Parse(portName));
        case ChannelMode.Ipc:
          // Must match the pipe name built in BuildChannel, or clients would address a pipe nobody
          // listens on.
          return "ipc://fenreria." + channelName + "." + portName;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    internal static int GetNextAvailablePort()
    {
      lock (ChannelBuilder.PortLock)
      {
        // Holding the lock across the read, the search and the store keeps two threads from
        // receiving the same step of the sequence.
        ChannelBuilder._lastUsedPort = PortFinder.GetCCCPort(ChannelBuilder._lastUsedPort);
        return ChannelBuilder._lastUsedPort;
      }
    }

    /// <summary>
    /// Always localhost, used both as the TCP machineName and in every TCP URI.
    /// </summary>
    internal static string GetTcpHostName() => ChannelBuilder.LOCALHOST;

    /// <summary>
    /// A prefix match is needed because registered names carry a ".localhost.ipv4", ".ipv6", ".1"
    /// or ".2" suffix after the full name.
    /// </summary>
    internal bool IsChannelRegistered(string channelName, string portName) => ChannelServices.RegisteredChannels.FirstOrDefault<IChannel>(c => c.ChannelName.StartsWith(ChannelBuilder.GetFullChannelName(channelName, portName))) != null;

    private IChannel BuildIpcChannel(string channelName, string portName)
    {
      RemotingTrace.Source.Information(() => "request build channelName=" + channelName + " portName=" + portName);
      // A same-named channel is unregistered first, here and in BuildTcpChannel, so a rebuild
      // replaces the old channel instead of colliding with it.
      IChannel channel = ChannelServices.GetChannel(channelName);
      if (channel != null)
      {
        RemotingTrace.Source.Information(() => "removing existing channel with name " + channelName);
        ChannelServices.UnregisterChannel(channel);
      }
      // authorizedGroup "Everyone" lets any account open the pipe.
      Hashtable props = new Hashtable()
      {
        ["name"] = channelName,
        ["portName"] = portName,
        ["authorizedGroup"] = "Everyone",
        ["exclusiveAddressUse"] = false,
        ["connectionTimeout"] = CONNECTION_TIMEOUT
      };
      BinaryClientFormatterSinkProvider clientFormatterProvider = new BinaryClientFormatterSinkProvider();
      BinaryServerFormatterSinkProvider serverFormatterProvider = new BinaryServerFormatterSinkProvider();
      // Full lets the server formatter deserialize types that the default Low level rejects, such
      // as object references sent back by clients.
      serverFormatterProvider.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Full;
      RemotingTrace.Source.Information(() => "built channel=" + channelName + Environment.NewLine + RemotingTrace.GetMessageTrace(props));
      return new IpcChannel(props, ChannelBuilder.Trace(clientFormatterProvider), ChannelBuilder.Trace(serverFormatterProvider));
    }

    private IChannel BuildTcpChannel(
      string channelName,
      int port,
      string machineName,
      IPAddress bindAddress)
    {
      RemotingTrace.Source.Information(() => string.Format("request build channel={0} port={1}", channelName, port));
      IChannel channel = ChannelServices.GetChannel(channelName);
      if (channel != null)
      {
        RemotingTrace.Source.Information(() => "removing existing channel with name " + channelName);
        ChannelServices.UnregisterChannel(channel);
      }
      // bindTo limits listening to one loopback address, so the IPv4 and IPv6 channels each take
      // the same port on their own address.
      Hashtable props = new Hashtable()
      {
        ["name"] = channelName,
        ["port"] = port,
        ["machineName"] = machineName,
        ["bindTo"] = bindAddress.ToString()
      };
      BinaryClientFormatterSinkProvider clientFormatterProvider = new BinaryClientFormatterSinkProvider();
      BinaryServerFormatterSinkProvider serverFormatterProvider = new BinaryServerFormatterSinkProvider();
      serverFormatterProvider.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Full;
      RemotingTrace.Source.Information(() => "built channel=" + channelName + Environment.NewLine + RemotingTrace.GetMessageTrace(props));
      return new TcpChannel(props, ChannelBuilder.Trace(clientFormatterProvider), ChannelBuilder.Trace(serverFormatterProvider));
    }

    private static string GetFullChannelName(string channelName, string portName) => "fenreria." + channelName + "." + portName;

    private static IClientChannelSinkProvider Trace(
      IClientChannelSinkProvider provider)
    {
      // With tracing off the formatter provider is returned unchanged.
      if (!RemotingTrace.Source.IsEnabled)
        return provider;
      // The returned trace provider wraps the formatter, and a second trace provider with no inner
      // provider is chained as the formatter's Next.
      TraceClientSinkProvider clientSinkProvider = new TraceClientSinkProvider(provider);
      provider.Next = new TraceClientSinkProvider(null);
      return clientSinkProvider;
    }

    private static IServerChannelSinkProvider Trace(
      IServerChannelSinkProvider provider)
    {
      if (!RemotingTrace.Source.IsEnabled)
        return provider;
      // On the server side the formatter stays first and a trace provider is chained after it.
      provider.Next = new TraceServerSinkProvider(null);
      return provider;
    }
  }
}
