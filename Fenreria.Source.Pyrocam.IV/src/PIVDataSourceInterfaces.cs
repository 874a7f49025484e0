/*
 * Enumerates five interface keys for the Pyrocam IV data source, as plain values.
 */
namespace Fenreria.Source.Pyrocam.IV
{
	public enum PIVDataSourceInterfaces
	{
		TEST,
		CAMERA_INFO,
		VOLTAGE,
		DIE,
		SW_TRIGGER
	}
}
