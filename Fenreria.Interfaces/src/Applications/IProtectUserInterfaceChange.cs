/*
 * Holds two notification callbacks. Because they are [OneWay], a remoting caller does not wait for
 * the handler to return or see its exceptions.
 */
using System.Runtime.Remoting.Messaging;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.Applications
{
    public interface IProtectUserInterfaceChange : IServerChange, IUniqueKey
	{
        [OneWay]
        void ProtectUserInterfaceChanged(object sender);

        [OneWay]
        void DockWindowLayoutChanged(object sender);
	}
}
