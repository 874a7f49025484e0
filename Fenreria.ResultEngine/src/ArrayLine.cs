/*
 * Wraps a caller-supplied int array and a matching array of points as a scan line, with a cursor
 * that walks both in step. Reads at or past the end give 0 instead of throwing.
 */
using System;
using System.Windows;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.ResultEngine
{
	public class ArrayLine : IScanLine
	{
		private int _currentIndex;

		private int[] _data;

		private readonly int _dataLength;

		private readonly Point[] _points;

		private readonly Point _start = new Point(0.0, 0.0);

		private readonly Point _end;

		public ArrayLine(int[] data, Point[] points)
		{
			_data = data;
			_dataLength = data.Length;
			_points = points;
			if (data.Length != points.Length)
			{
				throw new InvalidOperationException("data and points should have same length");
			}
			// The end point is the last index on the x axis, so a 5-element line runs from (0,0)
			// to (4,0).
			_end = new Point(_dataLength - 1, 0.0);
		}

		public Point Start => _start;

		public Point End => _end;

		public int Count
		{
			get
			{
				return _dataLength;
			}
		}

		public Point CurrentPoint
		{
			get
			{
				// _points is indexed with no bounds check, so this holds only while the cursor is
				// below Count.
				return _points[_currentIndex];
			}
		}

		public int Value
		{
			get
			{
				// Both lengths are checked because the Data setter can swap in an array shorter
				// than the one given to the constructor.
				if (_currentIndex < _dataLength && _currentIndex < _data.Length)
				{
					return _data[_currentIndex];
				}
				return 0;
			}
		}

		public int GetValueAndAdvance()
		{
			if (_currentIndex < _dataLength && _currentIndex < _data.Length)
			{
				return _data[_currentIndex++];
			}
			return 0;
		}

		public void Advance()
		{
			// The cursor is not bounded here, so repeated calls can move it past Count.
			_currentIndex++;
		}

		public int[] Data
		{
			get
			{
				return _data;
			}
			set
			{
				_data = value;
			}
		}

		public void Reset()
		{
			_currentIndex = 0;
		}

		public Orientation Direction
		{
			get
			{
				return Orientation.VerticalScanLine;
			}
			// Assignments are ignored, so Direction always reports VerticalScanLine.
			set
			{
			}
		}
	}
}
