/*
 * Declares a change notification for location updates that also carries a unique key.
 */
using System.Runtime.Remoting.Messaging;

using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.BeamMaker
{
	public interface IBeamMakerLocationChange : IServerChange, IUniqueKey
	{
		/// <summary>
		/// With OneWay, a remoting call returns without waiting for the handler or its exceptions.
		/// </summary>
		[OneWay]
		void BeamMakerLocationChanged( object sender );
	}
}
