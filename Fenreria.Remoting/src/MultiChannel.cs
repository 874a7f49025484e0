/*
 * Registers a group of .NET Remoting channels together and publishes services on them under given
 * names. It tracks each published object so that Dispose can disconnect them all and then
 * unregister the channels. Remoting and socket errors during cleanup are swallowed, so Dispose
 * does not throw these two exception types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using Fenreria.Interfaces.ConsoleService;

namespace Fenreria.Remoting
{
  internal sealed class MultiChannel : IRemotingChannel, IDisposable
  {
    #region Member Variables

    private readonly List<IChannel> _channels;
    private readonly List<MarshalByRefObject> _registeredServices;
    #endregion

    #region Constructors

    public MultiChannel(string descriptiveName, params IChannel[] channels)
    {
      DescriptiveName = descriptiveName;
      _registeredServices = new List<MarshalByRefObject>();
      _channels = channels.ToList();
      // Channels are registered in the constructor, with the security flag off, so an instance
      // owns their registration until Dispose.
      _channels.ForEach(c => ChannelServices.RegisterChannel(c, false));
    }
    #endregion

    #region IRemotingChannel Implementation

    public string DescriptiveName { get; }

    public void RegisterService(MarshalByRefObject service, string serviceName)
    {
      // Publishes the object under serviceName as its URI on every registered channel. It is
      // tracked so Dispose can disconnect it.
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
            // Errors are caught per service, so one failed disconnect does not keep the others
            // connected.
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
        _registeredServices.Clear();

        _channels.ForEach(c =>
        {
          // GetChannel returns null for a channel name that is no longer registered. Such channels
          // are skipped, because UnregisterChannel would throw on them.
          var channel = ChannelServices.GetChannel(c.ChannelName);
          if (channel != null)
          {
            ChannelServices.UnregisterChannel(c);
          }
        });
        _channels.Clear();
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
