/*
 * Describes a horizontal or vertical run of points by its start and count, computing the inclusive
 * end point once in the constructor; slanted orientation is rejected.
 */
using System;
using System.Windows;
using Fenreria.Interfaces.ResultEngine;


namespace Fenreria.Shared
{
	public class LineDef : ILineDef
	{
		public LineDef( Point start, int count, Orientation orientation )
		{
			if( orientation == Orientation.SLANTED )
			{
				throw new InvalidOperationException( "LineDef does not support Orientation.SLANTED." );
			}

			_startPoint = start;
			
			_count = count;
			if( orientation == Orientation.X )
			{
				// The end is inclusive, so a start of (2,5) with count 3 gives an end of (4,5).
				_endPoint = new Point( start.X + ( count - 1 ), start.Y);
			}
			else
			{
				_endPoint = new Point( start.X, start.Y + ( count - 1 ) );
			}
		}

		#region ILineDef

		public Point Start
		{
			get
			{
				return _startPoint;
			}
		}

		public Point End
		{
			get
			{
				return _endPoint;
			}
		}

		public int Count
		{
			get
			{
				return _count;
			}
		}

		#endregion

		private readonly Point _startPoint;
		private readonly Point _endPoint;

		private readonly int _count;
	}
}
