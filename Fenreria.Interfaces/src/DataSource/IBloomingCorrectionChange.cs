/*
 * Callbacks for changes to the blooming correction's wavelength, availability or enabled state;
 * none is marked one-way, so remoting callers wait for each to return.
 */
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.DataSource
{
	public interface IBloomingCorrectionChange : IServerChange, IUniqueKey
	{
		void WaveLengthChanged(object sender);
		void IsAvailableChanged(object sender);
		void EnableChanged(object sender);
	}
}
