/*
 * Replaces the result-engine values with its own two-pass fit when the manual aperture is off and
 * the partition is the full frame. The first pass subtracts half the peak from every pixel and
 * finds the centroid, optional orientation and knife-edge widths. Those numbers build a rectangle
 * six widths wide, which limits the second pass over the raw frame. The knife-edge step sums
 * pixels along lines set at the rotation angle in two directions. It then takes the distance
 * between the 10% and 90% points of each cumulative sum. Outside that mode, the base class drives
 * the aperture from subscribed results.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using EvsaLix.Diagnostics;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.Shared.ResultEngine;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.ResultEngine
{
	public class AutoApertureEnhanced : AutoAperture
	{
		private IManualAperture _manualAperture;

		private double _total;

		private double _peak;

		private double _centroidX;

		private double _centroidY;

		private double _1090X;

		private double _1090Y;

		private ILineCollection _lines;

		private double _maxXVal;

		private double _maxYVal;

		private int[] _data;

		/// <summary>
		/// Per-line sums indexed by starting row, built by LoadTotalArrayHorizontal; used for the Y
		/// width when unrotated.
		/// </summary>
		private long[] _topLeftTotals;

		/// <summary>
		/// Per-line sums indexed by starting column, built by LoadTotalArrayVertical; used for the
		/// X width when unrotated.
		/// </summary>
		private long[] _topRightTotals;

		private int _left;

		private int _right;

		private int _top;

		private int _bottom;

		private int _frameWidth;

		/// <summary>
		/// Row [0,i] holds one less than scan line i's first x and row [1,i] one more than its last
		/// x, so pixels strictly between them are inside the line.
		/// </summary>
		private int[,] _lineXBounds;

		/// <summary>
		/// Scales the first-pass widths into the sides of the second pass's limiting rectangle.
		/// </summary>
		private const double FIRST_PASS_LIMITING_MULTIPLIER = 6.0;

		private IOrientationLegacyCalculation _calculate;

		private bool Enhanced
		{
			// Reads _manualAperture, which SetEnabledState assigns only when enabling.
			get
			{
				if (!_manualAperture.IsEnabled)
				{
					return _activePartitionId == "." + MasterFrameName.FULL_FRAME;
				}
				return false;
			}
		}

		public AutoApertureEnhanced(ISupportGetInterfaceX resultEngine, string partitionId)
			: base(resultEngine, partitionId)
		{
			_calculate = (_engine.GetInterfaceX("LEGACY_ORIENTATION") as IOrientationLegacyCalculation);
			if (_calculate == null)
			{
				throw new InvalidOperationException("AutoApertureEnhanced failed to get the legacy orientation calculation");
			}
		}

		protected override void SetEnabledState(bool enabled)
		{
			base.SetEnabledState(enabled);
			if (!enabled)
			{
				return;
			}
			_manualAperture = (_engine.GetInterfaceX(ResultEngineInterfaces.MANUAL_APERTURE.ToString() + _activePartitionId) as IManualAperture);
			if (_manualAperture == null)
			{
				throw new InvalidOperationException("AutoAperture failed to find the manual aperture");
			}
		}

		public override void ReceiveFrame(IFrame frame)
		{
			if (!Enhanced)
			{
				base.ReceiveFrame(frame);
				return;
			}
			_maxHeight = frame.Height;
			_maxWidth = frame.Width;
			_lines = new LineCollection(frame, null)
			{
				Data = frame.Data
			};
			// Centroids above these limits, half a pixel past the last index, are treated as
			// outside the frame.
			_maxXVal = (double)frame.Width - 0.5;
			_maxYVal = (double)frame.Height - 0.5;
			CalculatePeakCentroid();
			IFrame thresholdFrame = new Frame(frame.Width, frame.Height);
			int[] sourceData = frame.Data;
			_data = thresholdFrame.Data;
			double halfPeak = _peak / 2.0;
			int i = 0;
			int dataLength = _data.Length;
			for (; i < dataLength; i++)
			{
				// For a peak of 200, 100 is subtracted, so 150 becomes 50 and 80 becomes 0.
				_data[i] = Math.Max(sourceData[i] - (int)halfPeak, 0);
			}
			_lines.Data = _data;
			if (!_onAxis)
			{
				// Orientation is measured on the thresholded data and only when the indicator
				// reports off axis.
				base.Rotation = _calculate.Orientation(_centroidX, _centroidY, _lines, 0L);
			}
			// Recomputed on the thresholded data so the centroid and total match the data the
			// knife edge sums.
			CalculatePeakCentroid();
			CalculateKnifeEdge();
			ManualAperture manualAperture = new ManualAperture();
			manualAperture.ReceiveFrame(thresholdFrame);
			manualAperture.Shape = ApertureShape.Rectangle;
			manualAperture.CenterX = _centroidX;
			manualAperture.CenterY = _centroidY;
			manualAperture.IsEnabled = true;
			// For a first-pass width of 12 the limiting rectangle is 72 wide.
			manualAperture.Width = _1090X * FIRST_PASS_LIMITING_MULTIPLIER;
			manualAperture.Height = _1090Y * FIRST_PASS_LIMITING_MULTIPLIER;
			manualAperture.Rotation = base.Rotation;
			_lines = new LineCollection(frame, manualAperture.LimitingFormat)
			{
				Data = frame.Data
			};
			// The second pass works on the raw frame but only inside the limiting rectangle, so
			// _data and _lines must point at the same array again.
			_data = frame.Data;
			CalculatePeakCentroid();
			base.CenterX = _centroidX;
			base.CenterY = _centroidY;
			CalculateKnifeEdge();
			base.Width = _1090X * BeamWidthMultiplier;
			base.Height = _1090Y * BeamWidthMultiplier;
		}

		/// <summary>
		/// Sums each scan line in parallel and merges the line sums under a lock. For one row
		/// holding 10 at x=2 and 30 at x=4, the total is 40 and X is (20+120)/40 = 3.5. A zero
		/// total, or a centroid outside the frame, leaves the centroid at (0,0).
		/// </summary>
		private void CalculatePeakCentroid()
		{
			double totalCounts = 0.0;
			double totalX = 0.0;
			double totalY = 0.0;
			long maxValue = int.MinValue;
			long minValue = int.MaxValue;
			int[] result_Data = _lines.Data;
			int frameWidth = _lines.FrameWidth;
			Parallel.ForEach(_lines.Lines, delegate(ILineDef line)
			{
				long result_totalCounts = 0L;
				long result_totalX = 0L;
				long result_totalY = 0L;
				int lineMax = int.MinValue;
				int lineMin = int.MaxValue;
				Point start = line.Start;
				int y = (int)start.Y;
				int endX = (int)line.End.X + 1;
				int x = (int)start.X;
				for (; x < endX; x++)
				{
					int pixel = result_Data[y * frameWidth + x];
					result_totalCounts += pixel;
					// Products are widened to long so large counts times large coordinates do not
					// overflow.
					result_totalX += (long)x * pixel;
					result_totalY += (long)y * pixel;
					lineMax = Math.Max(pixel, lineMax);
					lineMin = Math.Min(pixel, lineMin);
				}
				lock (this)
				{
					totalCounts += result_totalCounts;
					totalX += result_totalX;
					totalY += result_totalY;
					maxValue = Math.Max(maxValue, lineMax);
					minValue = Math.Min(minValue, lineMin);
				}
			});
			_peak = maxValue;
			_total = totalCounts;
			_centroidX = 0.0;
			_centroidY = 0.0;
			if (totalCounts <= 0.0)
			{
				return;
			}
			double centroidX = totalX / totalCounts;
			double centroidY = totalY / totalCounts;
			if (!(centroidX < 0.0) && !(centroidY < 0.0) && !(centroidX > _maxXVal) && !(centroidY > _maxYVal))
			{
				_centroidX = centroidX;
				_centroidY = centroidY;
			}
		}

		private void CalculateKnifeEdge()
		{
			_frameWidth = _lines.FrameWidth;
			LoadTotalArraysOffAxis(out var rowDistance);
			// GetDistance gives the 10%–90% span in line steps. Multiplying by rowDistance
			// converts it to perpendicular pixel spacing, and it is then scaled by 1.561.
			double topRightDistance = GetDistance(0.1, _topRightTotals, _total) * rowDistance * 1.561;
			double topLeftDistance = GetDistance(0.1, _topLeftTotals, _total) * rowDistance * 1.561;
			bool notRotated = Math.Abs(base.Rotation) < double.Epsilon;
			// Unrotated, the column sums give X and the row sums give Y. Rotated, the larger span
			// is taken as X and the smaller as Y.
			_1090X = (notRotated ? topRightDistance : Math.Max(topRightDistance, topLeftDistance));
			_1090Y = (notRotated ? topLeftDistance : Math.Min(topRightDistance, topLeftDistance));
		}

		/// <summary>
		/// Finds the bounding columns and rows of the scan lines, turns the rotation into a slope,
		/// and sizes the total arrays. It then fills both arrays in parallel before returning.
		/// </summary>
		private void LoadTotalArraysOffAxis(out double rowDistance)
		{
			if (_lines.LineCount == 0)
			{
				rowDistance = 0.0;
				return;
			}
			// Switching to horizontal scanning gives column lines, whose first and last starts
			// give _left and _right. It is switched back because the loops below index
			// _lineXBounds by row.
			_lines.Direction = Orientation.HorizontalScanLine;
			int columnCount = _lines.Lines.Count;
			_left = (int)_lines.Lines[0].Start.X;
			_right = (int)_lines.Lines[_lines.Lines.Count - 1].Start.X;
			_lines.Direction = Orientation.VerticalScanLine;
			int rowCount = _lines.Lines.Count;
			_top = (int)_lines.Lines[0].Start.Y;
			_bottom = (int)_lines.Lines[_lines.Lines.Count - 1].Start.Y;
			double angle = base.Rotation;
			if (angle < 0.0)
			{
				// A negative angle is moved into the first quadrant, for example -0.3 becomes
				// about 1.271.
				angle += Math.PI / 2.0;
			}
			double slope = Math.Tan(angle);
			int iterations = Math.Max(GetIterationCount(columnCount, rowCount, slope), GetIterationCount(rowCount, columnCount, slope)) + 1;
			_topLeftTotals = new long[iterations];
			_topRightTotals = new long[iterations];
			int advanceLength = Math.Max(columnCount, rowCount);
			bool[] moveOver = GetAdvanceArray(advanceLength, slope);
			int lineCount = _lines.LineCount;
			_lineXBounds = new int[2, lineCount];
			for (int i = 0; i < lineCount; i++)
			{
				ILineDef lineDef = _lines.Lines[i];
				_lineXBounds[0, i] = (int)lineDef.Start.X - 1;
				_lineXBounds[1, i] = (int)lineDef.End.X + 1;
			}
			if (slope > 1.0)
			{
				// Sine or cosine gives the perpendicular spacing between neighbouring lines for
				// steep or shallow slopes respectively.
				rowDistance = Math.Sin(angle);
				// Both children are attached to the outer task, so Wait returns only after both
				// arrays are filled.
				Task.Factory.StartNew(delegate
				{
					Task.Factory.StartNew(delegate
					{
						LoadTotalArrayVertical(moveOver, backward: false);
					}, CancellationToken.None, TaskCreationOptions.AttachedToParent, TaskScheduler.Default);
					Task.Factory.StartNew(delegate
					{
						LoadTotalArrayHorizontal(moveOver, backward: true);
					}, CancellationToken.None, TaskCreationOptions.AttachedToParent, TaskScheduler.Default);
				}).Wait();
			}
			else
			{
				rowDistance = Math.Cos(angle);
				Task.Factory.StartNew(delegate
				{
					Task.Factory.StartNew(delegate
					{
						LoadTotalArrayVertical(moveOver, backward: true);
					}, CancellationToken.None, TaskCreationOptions.AttachedToParent, TaskScheduler.Default);
					Task.Factory.StartNew(delegate
					{
						LoadTotalArrayHorizontal(moveOver, backward: false);
					}, CancellationToken.None, TaskCreationOptions.AttachedToParent, TaskScheduler.Default);
				}).Wait();
			}
		}

		/// <summary>
		/// For w=100, h=50 and slope 0.5 this gives 100 + (int)(25 - 1e-9) = 124. The small offset
		/// keeps an exact product from adding one more line.
		/// </summary>
		private int GetIterationCount(int w, int h, double slope)
		{
			int result = w;
			int other = h;
			if (slope > 1.0)
			{
				slope = 1.0 / slope;
				result = h;
				other = w;
			}
			return result + (int)((double)other * slope - 1E-09);
		}

		/// <summary>
		/// Marks, Bresenham style, which steps along a line shift by one pixel, using the slope
		/// scaled to 32767. For slope 0.5 the error starts at -1, so the pattern is false, true,
		/// false, true, and half the steps shift.
		/// </summary>
		private bool[] GetAdvanceArray(int length, double slope)
		{
			if (slope < 0.0)
			{
				slope *= -1.0;
			}
			if (slope > 1.0)
			{
				slope = 1.0 / slope;
			}
			int scale = 32767;
			bool[] array = new bool[length];
			int rise = (int)(slope * (double)scale);
			int run = scale;
			int stepKeep = 2 * rise;
			int error = stepKeep - run;
			int stepMove = error - run;
			for (int j = 0; j < length; j++)
			{
				if (error < 0)
				{
					error += stepKeep;
					array[j] = false;
				}
				else
				{
					error += stepMove;
					array[j] = true;
				}
			}
			return array;
		}

		/// <summary>
		/// Each line starts at row _top+line and walks across the columns, moving up one row
		/// wherever moveOver is set. The first step never moves, and a line stops once it climbs
		/// above _top. Rows below _bottom are skipped, which lets lines that start below the area
		/// still collect pixels once they climb into it.
		/// </summary>
		private void LoadTotalArrayHorizontal(IReadOnlyList<bool> moveOver, bool backward)
		{
			int left = _left;
			int right = _right + 1;
			int step = 1;
			int startIndex = 0;
			if (backward)
			{
				left = _right;
				right = _left - 1;
				step = -1;
				startIndex = _right - _left;
			}
			int line = 0;
			int lineTotal = _topLeftTotals.Length;
			while (line < lineTotal)
			{
				int moveIndex = startIndex;
				int y = _top + line;
				int x = left;
				while (x != right)
				{
					if (moveIndex != startIndex && moveOver[moveIndex])
					{
						y--;
						if (y < _top)
						{
							break;
						}
					}
					moveIndex += step;
					if (y <= _bottom)
					{
						// Treats row y-_top as the index of the scan line covering row y.
						int row = y - _top;
						if (x > _lineXBounds[0, row] && x < _lineXBounds[1, row])
						{
							_topLeftTotals[line] += _data[_frameWidth * y + x];
						}
					}
					x += step;
				}
				line++;
			}
		}

		/// <summary>
		/// Each line starts at column _left+line and walks down the rows, moving left one column
		/// wherever moveOver is set. It stops only at column 0, and columns past _right are
		/// skipped.
		/// </summary>
		private void LoadTotalArrayVertical(IReadOnlyList<bool> moveOver, bool backward)
		{
			int top = _top;
			int bottom = _bottom + 1;
			int step = 1;
			int startIndex = 0;
			if (backward)
			{
				top = _bottom;
				bottom = _top - 1;
				step = -1;
				startIndex = _bottom - _top;
			}
			int line = 0;
			int lineTotal = _topRightTotals.Length;
			while (line < lineTotal)
			{
				int moveIndex = startIndex;
				int x = _left + line;
				int y = top;
				while (y != bottom)
				{
					if (moveIndex != startIndex && moveOver[moveIndex])
					{
						x--;
						if (x < 0)
						{
							break;
						}
					}
					moveIndex += step;
					if (x <= _right)
					{
						int row = y - _top;
						if (x > _lineXBounds[0, row] && x < _lineXBounds[1, row])
						{
							_topRightTotals[line] += _data[_frameWidth * y + x];
						}
					}
					y += step;
				}
				line++;
			}
		}

		/// <summary>
		/// The shared counter and running total make the 90% search continue from where the 10%
		/// search stopped. For sums [0,10,20,40,20,10] and a total of 100, the edges are 1 and 4,
		/// giving 3.
		/// </summary>
		private double GetDistance(double low, IReadOnlyList<long> lineSum, double frameTotal)
		{
			double lowBoundary = frameTotal * low;
			double highBoundary = frameTotal * (1.0 - low);
			int counter = -1;
			long total = 0L;
			double lowEdge = FindEdge(lowBoundary, lineSum, ref total, ref counter);
			double highEdge = FindEdge(highBoundary, lineSum, ref total, ref counter);
			return highEdge - lowEdge;
		}

		/// <summary>
		/// Adds line sums until the boundary is reached or the last line is used, then steps back
		/// by the overshoot. For a total of 95, a boundary of 90 and a last line of 20, the edge is
		/// counter minus 0.25. A non-positive total yields 0.
		/// </summary>
		private double FindEdge(double boundary, IReadOnlyList<long> lineSum, ref long total, ref int counter)
		{
			if (total < boundary)
			{
				do
				{
					total += lineSum[++counter];
				}
				while (total < boundary && counter < lineSum.Count - 1);
			}
			if (total <= 0)
			{
				return 0.0;
			}
			double fraction = 0.0;
			if (Math.Abs((double)total - boundary) > double.Epsilon && lineSum[counter] > 0)
			{
				fraction = ((double)total - boundary) / (double)lineSum[counter];
			}
			return (double)counter - fraction;
		}
	}
}
