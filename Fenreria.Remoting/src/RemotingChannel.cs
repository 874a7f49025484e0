/*
 * Registers one .NET Remoting channel and publishes services on it by name. Dispose disconnects
 * every published service and then unregisters the channel. Remoting and socket errors during
 * cleanup are swallowed.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using Fenreria.Interfaces.ConsoleService;

namespace Fenreria.Remoting
{
  internal sealed class RemotingChannel : IRemotingChannel, IDisposable
  {
    #region Member Variables

    private readonly IChannel _channel;
    private readonly List<MarshalByRefObject> _registeredServices;
    #endregion

    #region Constructors

    public RemotingChannel(IChannel channel, string descriptiveName)
    {
      _channel = channel;
      DescriptiveName = descriptiveName;
      _registeredServices = new List<MarshalByRefObject>();
      // Registration happens at construction, with the security flag off. The channel stays
      // registered until Dispose.
      ChannelServices.RegisterChannel(_channel, false);
    }
    #endregion

    #region IRemotingChannel Implementation

    public string DescriptiveName { get; }

    public void RegisterService(MarshalByRefObject service, string serviceName)
    {
      // Publishes the object under serviceName on registered channels, and tracks it for Dispose.
      RemotingServices.Marshal(service, serviceName);
      _registeredServices.Add(service);
    }

    public void Dispose()
    {
      try
      {
        foreach (MarshalByRefObject registeredService in _registeredServices)
        {
          try
          {
            // Caught per service, so a failed disconnect does not skip the rest or the
            // unregistration.
            RemotingServices.Disconnect(registeredService);
          }
          catch (RemotingException)
          {
            // Drop this exception
          }
          catch (SocketException)
          {
            // Drop this one too
          }
        }
        // Unregistering a channel that is not registered throws RemotingException, which the outer
        // catch absorbs.
        ChannelServices.UnregisterChannel(_channel);
      }
      catch (RemotingException)
      {
        // Drop this exception
      }
      catch (SocketException)
      {
        // Drop this one too
      }
    }
    #endregion
  }
}
