/*
 * Pairs a PointSpreadErrors code with free-text info.
 */
using Fenreria.Interfaces.RawDataSource;

namespace Fenreria.Interfaces.DataSource
{
	public interface IPointSpreadError
	{
		PointSpreadErrors Error { get; }
		string Info { get; }
	}
}
