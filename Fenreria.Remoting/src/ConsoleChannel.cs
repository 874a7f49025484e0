/*
 * Hands clients remoting proxies to the console service's AppServer.rem and ServiceAgent.rem
 * objects and builds the service's own channel through Create. The mode comes lazily from the
 * registry, and the object URIs are derived lazily through ChannelBuilder.Default.GetChannelUri.
 * In TCP mode the console port comes from PortFinder; in IPC mode the fixed port name "master" is
 * used. Create, GetUri and IsRegistered all use the same channel and port pair, so the host and
 * its clients agree on one address. Each proxy getter checks that the service is reachable first
 * and throws instead of returning a proxy when it is not.
 */
using System;
using System.Runtime.Remoting;
using Fenreria.Interfaces.ConsoleService;

namespace Fenreria.Remoting
{
  public class ConsoleChannel : IConsoleChannel
  {
    public const string CHANNEL_NAME = "console";
    public const string PORT_NAME = "master";
    public const string APP_SERVER_NAME = "AppServer.rem";
    public const string SERVICE_AGENT_NAME = "ServiceAgent.rem";
    /// <summary>
    /// One shared instance, created on first access to Default.
    /// </summary>
    private static readonly Lazy<IConsoleChannel> DefaultInstance = new Lazy<IConsoleChannel>(() => new ConsoleChannel());
    private readonly Lazy<string> _appServerUri;
    private readonly Lazy<ChannelMode> _channelMode;
    private readonly Lazy<string> _serviceAgentUri;

    public ConsoleChannel()
    {
      this._channelMode = new Lazy<ChannelMode>(() =>
      {
        ChannelMode mode = ChannelRegistryHelper.GetChannelMode(ChannelMode.Tcp);
        RemotingTrace.Source.Information(() => string.Format("console channel mode={0}", mode));
        return mode;
      });
      this._appServerUri = new Lazy<string>(() => this.GetUri() + "/AppServer.rem");
      this._serviceAgentUri = new Lazy<string>(() => this.GetUri() + "/ServiceAgent.rem");
    }

    public static IConsoleChannel Default => ConsoleChannel.DefaultInstance.Value;

    public IAutomationAppManager GetAutomationAppManager()
    {
      this.CheckForRunningConsoleService();
      RemotingTrace.Source.Information(() => "automation app manager uri=" + this._appServerUri.Value);
      // Activator.GetObject only builds a proxy without contacting the server, which is why
      // availability is checked beforehand.
      return (IAutomationAppManager) Activator.GetObject(typeof (IAutomationAppManager), this._appServerUri.Value);
    }

    public IServiceAgent2 GetServiceAgent()
    {
      this.CheckForRunningConsoleService();
      RemotingTrace.Source.Information(() => "service agent uri=" + this._serviceAgentUri.Value);
      return (IServiceAgent2) Activator.GetObject(typeof (IServiceAgent2), this._serviceAgentUri.Value);
    }

    public static IRemotingChannel Create()
    {
      // Reads the registry directly on each call instead of using an instance's cached mode.
      switch (ChannelRegistryHelper.GetChannelMode(ChannelMode.Tcp))
      {
        case ChannelMode.Tcp:
          return ChannelBuilder.Default.BuildChannel("console", PortFinder.GetConsoleServicePort().ToString());
        case ChannelMode.Ipc:
          return ChannelBuilder.Default.BuildChannel("console", "master");
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    private void CheckForRunningConsoleService()
    {
      // A matching channel registered in this process counts as a running service, and the service
      // status query is skipped.
      if (this.IsRegistered())
      {
        RemotingTrace.Source.Information(() => "console service is registered in process");
      }
      else
      {
        ConsoleServiceStatus consoleServiceStatus = ConsoleServiceHelper.GetConsoleServiceStatus();
        if (consoleServiceStatus.IsRunning)
        {
          RemotingTrace.Source.Information(() => "console service is running");
        }
        else
        {
          // The checks run in order: not installed gives ConsoleServiceUnavailableException, a
          // status with IsServiceRunning but not IsRunning is an invalid state, and anything else
          // is installed but stopped.
          if (!consoleServiceStatus.IsServiceInstalled)
          {
            RemotingTrace.Source.Error(() => "console service is not installed");
            throw new ConsoleServiceUnavailableException("The console service is not available on this machine.");
          }
          if (consoleServiceStatus.IsServiceRunning)
          {
            RemotingTrace.Source.Error(() => "console service in invalid state");
            throw new ConsoleServiceNotRunningException("The console service is in an invalid state.");
          }
          RemotingTrace.Source.Error(() => "console service is installed but not running");
          throw new ConsoleServiceNotRunningException("The console service is installed but not running.");
        }
      }
    }

    private string GetUri()
    {
      switch (this._channelMode.Value)
      {
        case ChannelMode.Tcp:
          return ChannelBuilder.Default.GetChannelUri("console", PortFinder.GetConsoleServicePort().ToString());
        case ChannelMode.Ipc:
          return ChannelBuilder.Default.GetChannelUri("console", "master");
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    private bool IsRegistered()
    {
      switch (this._channelMode.Value)
      {
        case ChannelMode.Tcp:
          return ChannelBuilder.Default.IsChannelRegistered("console", PortFinder.GetConsoleServicePort().ToString());
        case ChannelMode.Ipc:
          return ChannelBuilder.Default.IsChannelRegistered("console", "master");
        default:
          throw new ArgumentOutOfRangeException();
      }
    }
  }
}
