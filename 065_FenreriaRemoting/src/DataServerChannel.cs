using System;
using System.Runtime.Remoting;
using Fenreria.Interfaces.ConsoleService;

namespace Fenreria.Remoting
{
  public class DataServerChannel : IDataServerChannel
  {
    public const string SERVICE_NAME = "CCC_VCC.rem";
    private readonly Lazy<string> _uri;

    public DataServerChannel(string portName)
    {
      this.PortName = portName;
      this._uri = new Lazy<string>((Func<string>) (() => ChannelBuilder.Default.GetChannelUri("dataserver", this.PortName) + "/CCC_VCC.rem"));
    }

    public string PortName { get; }

    public object GetDataServer()
    {
      RemotingTrace.Source.Information(() => "data server uri=" + this._uri.Value);
      return Activator.GetObject(typeof (ILoadDataServer), this._uri.Value);
    }

    public static IRemotingChannel Create(string portName) => ChannelBuilder.Default.BuildChannel("dataserver", portName);
  }
}
