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
      this._uri = new Lazy<string>(() => ChannelBuilder.Default.GetChannelUri("dataserver", this.PortName) + "/" + this.PortName + "/CCC_VCC.rem");
    }

    public string PortName { get; }

    public object GetDataServer()
    {
      RemotingTrace.Source.Information(() => "data server uri=" + this._uri.Value);
      object dataServer = Activator.GetObject(typeof (ILoadDataServer), this._uri.Value);
      if (Type.GetType("Mono.Runtime") == null)
        return dataServer;
      // Under Mono a well-known proxy that the console service hands on casts, at its client, to every
      // interface, IObjectReference too, so the client can't unmarshal it; the server's own reference
      // can be. A server that doesn't answer keeps the well-known one.
      try
      {
        return RemotingServices.Unmarshal(((MarshalByRefObject) dataServer).CreateObjRef(typeof (MarshalByRefObject)));
      }
      catch (Exception ex) when (ex is RemotingException || ex is System.Net.Sockets.SocketException)
      {
        return dataServer;
      }
    }

    public static IRemotingChannel Create(string portName) => ChannelBuilder.Default.BuildChannel("dataserver", portName);
  }
}
