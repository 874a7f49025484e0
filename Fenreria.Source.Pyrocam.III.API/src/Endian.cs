namespace Fenreria.Source.Pyrocam.III.API
{
	/// <summary>
	/// Byte swaps between the camera's byte order (big-endian) and the host's.
	/// </summary>
	public static class Endian
	{
		public static ushort bswap(ushort value)
		{
			return (ushort)((value >> 8) | (value << 8));
		}

		public static uint bswap(uint value)
		{
			return (value >> 24) | ((value >> 8) & 0xFF00) | ((value << 8) & 0xFF0000) | (value << 24);
		}
	}
}
