/*
 * Reports whether blooming correction is supported, with a point-spread error and change
 * notification.
 */
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.DataSource
{
	public interface IPointSpreadCoordinator : ICanError, ISupportServerChange
	{
		bool BloomingCorrectionIsSupported { get; }
	}
}
