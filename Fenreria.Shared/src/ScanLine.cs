using System;
using System.Windows;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.Shared
{
	/// <summary>
	/// A line of pixels read one at a time from its start to its end, at any angle: a cursor's arm
	/// or the edge of a rotated region. The frame's data is indexed by row times the frame width
	/// plus column, at the pixel nearest the current point.
	/// </summary>
	public class ScanLine : IScanLine
	{
		private readonly int _frameWidth;
		private readonly double _stepX;
		private readonly double _stepY;
		private int _index;

		/// <summary>
		/// From start to end, both included: one pixel per step along the longer of the two axes.
		/// </summary>
		public ScanLine(Point start, Point end, int frameWidth)
		{
			_frameWidth = frameWidth;
			Start = start;
			End = end;
			var steps = (int)Math.Round(Math.Max(Math.Abs(end.X - start.X), Math.Abs(end.Y - start.Y)));
			Count = steps + 1;
			if (steps > 0)
			{
				_stepX = (end.X - start.X) / steps;
				_stepY = (end.Y - start.Y) / steps;
			}
		}

		/// <summary>
		/// A row or column of count pixels; onPixel moves the start to the nearest whole pixel, as a
		/// cursor's centre need not lie on one.
		/// </summary>
		public ScanLine(Point start, int count, int frameWidth, Orientation orientation, bool onPixel)
			: this(onPixel ? new Point(Math.Round(start.X), Math.Round(start.Y)) : start,
				count, frameWidth, orientation)
		{
		}

		private ScanLine(Point start, int count, int frameWidth, Orientation orientation)
			: this(start, orientation == Orientation.Horizontal
				? new Point(start.X + count - 1, start.Y)
				: new Point(start.X, start.Y + count - 1), frameWidth)
		{
		}

		public Point Start { get; }
		public Point End { get; }
		public int Count { get; }
		public int[] Data { get; set; }

		public Point CurrentPoint => new Point(Start.X + _index * _stepX, Start.Y + _index * _stepY);

		/// <summary>
		/// Zero past the end of the line, outside the frame or without data.
		/// </summary>
		public int Value
		{
			get
			{
				if (Data == null || _index >= Count)
				{
					return 0;
				}

				var point = CurrentPoint;
				var x = (int)Math.Round(point.X);
				var y = (int)Math.Round(point.Y);
				var i = y * _frameWidth + x;
				return x < 0 || x >= _frameWidth || y < 0 || i >= Data.Length ? 0 : Data[i];
			}
		}

		public int GetValueAndAdvance()
		{
			var value = Value;
			Advance();
			return value;
		}

		public void Advance()
		{
			_index++;
		}

		public void Reset()
		{
			_index = 0;
		}
	}
}
