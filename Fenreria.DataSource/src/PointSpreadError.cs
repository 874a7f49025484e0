/*
 * Holds a point-spread error code and its descriptive text, both fixed at construction and
 * read-only afterwards.
 */
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.TreePattern;

namespace Fenreria.DataSource
{
	public class PointSpreadError : SingletonRefObject, IPointSpreadError
	{
		public PointSpreadErrors Error { get; }
		public string Info { get; }

		public PointSpreadError(PointSpreadErrors errorEnum, string info)
		{
			Error = errorEnum;
			Info = info;
		}
	}
}
