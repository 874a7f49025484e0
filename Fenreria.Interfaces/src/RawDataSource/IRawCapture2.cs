/*
 * Extends IRawCapture with a read-only Running flag.
 */
namespace Fenreria.Interfaces.RawDataSource
{
	public interface IRawCapture2 : IRawCapture
	{
		bool Running
		{
			get;
		}
	}
}
