/*
 * One-way notifications that a point-spread error occurred or that availability changed; each
 * passes the sender.
 */
using System.Runtime.Remoting.Messaging;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.DataSource
{
	public interface IPointSpreadErrorChange : IServerChange, IUniqueKey
	{
		[OneWay]
		void ErrorOccurred(object sender);

		[OneWay]
		void AvailabilityChanged(object sender);
	}
}
