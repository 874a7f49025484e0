/*
 * Declares an integer X, Y pixel position comparable with other IBadPixel instances for ordering.
 */
using System;

namespace Fenreria.Interfaces
{
	public interface IBadPixel : IComparable< IBadPixel >
	{
		int X
		{
			get;
			set;
		}

		int Y
		{
			get;
			set;
		}
	}
}
