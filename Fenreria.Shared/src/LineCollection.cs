using System;
using System.Collections.Generic;
using System.Linq;
using Fenreria.Interfaces.ResultEngine;
using System.Windows;
using Fenreria.Interfaces;
using System.Threading.Tasks;

namespace Fenreria.Shared
{
	/// <summary>
	/// Defines the lines in a given frame.
	/// </summary>
	public class LineCollection : ILineCollection, IAcceptData, IAcceptDirection
	{
		#region Private Fields
		private readonly IList<ILineDef> _verticalLines = new List<ILineDef>();
		private readonly IList<ILineDef> _horizontalLines = new List<ILineDef>();
		private Orientation _orientation;
		private int _frameWidth;
		private int _frameHeight;
		private int _allocatedWidth;
		private int _allocatedHeight;
		private int[] _data;
		private static readonly object _pairLock = new object();
		#endregion
		#region Constructors
		public LineCollection(IFrame f, ILimitingFormat format = null)
		{
			if (f == null)
				throw new InvalidOperationException("LineCollection must have a valid IFrame for construction");

			if (format == null)
			{
				double width = f.Width, height = f.Height;
				format = new LimitingFormat(width, height, new Point(width / 2, height / 2), LimitingType.ShowAll, LimitingShape.RECTANGLE, 0);
			}

			Construct(f, format);
		}

		public LineCollection(IList<ILineDef> eHorizontal, IList<ILineDef> eVertical, Int32 frameWidth, Int32 frameHeight)
		{
			// Officially we don't provide allocated dimmensions when constructing a LineCollection from
			// the LineCollection interface.  This is only for the sake of making the constructor below run.
			_allocatedWidth = frameWidth;
			_allocatedHeight = frameHeight;

			_frameWidth = frameWidth;
			_frameHeight = frameHeight;
			_orientation = Orientation.Horizontal;
			_horizontalLines = eHorizontal;
			_verticalLines = eVertical;
		}
		#endregion
		#region Private Methods
		private void Construct(IFrame frame, ILimitingFormat limitingFormat)
		{
			if (!frame.HasData)
				return;

			// Save off the frame dimensions.
			_allocatedWidth = frame.AllocatedWidth;
			_allocatedHeight = frame.AllocatedHeight;
			_frameWidth = frame.Width;
			_frameHeight = frame.Height;

			// We need to create the lines based on the shape.
			switch (limitingFormat.Shape)
			{
				case LimitingShape.RECTANGLE:
			        if (limitingFormat.OnAxis)
			        {
			            // A negative offset pushes the rectangle off the top or left edge, so the
			            // part left of or above zero is cut from the size and the start is clamped
			            // to zero. For example, Major 100 with OffsetX -20 gives 80 columns
			            // starting at X 0.
			            var major = limitingFormat.OffsetX < 0
			                ? Math.Max(0, limitingFormat.Major + limitingFormat.OffsetX)
			                : limitingFormat.Major;
			            var minor = limitingFormat.OffsetY < 0
			                ? Math.Max(0, limitingFormat.Minor + limitingFormat.OffsetY)
			                : limitingFormat.Minor;
			            var startX = Math.Max(limitingFormat.OffsetX, 0);
			            var startY = Math.Max(limitingFormat.OffsetY, 0);

			            // Clip the row and column counts to the frame so no line runs past the
			            // right or bottom edge.
			            var numLines = Math.Min((int)minor, _frameHeight - startY);
						var cols = Math.Min((int)major, _frameWidth - startX);

						// A rectangle wholly outside the frame yields no lines at all. Both lists
						// are then left empty rather than partly filled.
						if (numLines <= 0 || cols <= 0)
						{
							return;
						}

			            // The on-axis rectangle gives one horizontal line per row and one vertical
			            // line per column, all of the same length, in increasing Y and X order.
			            // The + and - operators rely on that order.
			            for (var i = 0; i < numLines; i++)
						    _horizontalLines.Add(new LineDef(new Point(startX, startY + i), cols, Orientation.Horizontal));

					    for (var i = 0; i < cols; i++)
						    _verticalLines.Add(new LineDef(new Point(startX + i, startY), numLines, Orientation.Vertical));

				        break;
                    }

					// A rotated rectangle is rasterised by tracing its four edges and keeping, per
					// row and per column, the outermost pixel reached.
					Point[] corners = FindCorners(limitingFormat);
					// Now... get the extents of the points
					var minX = Int32.MaxValue;
					var maxX = Int32.MinValue;
					var minY = Int32.MaxValue;
					var maxY = Int32.MinValue;
					// If the limiting shape has negative parameters, the line points will reflect negative coordinates since limiting shape can be rotated away from the 0,0 reference
					// this requires adjusting all of the points by the most negative X and Y coordinates shifting to the 0, 0 coordinate system.  This needs to be compensated for in the processing loop below where the
					// point will be transformed back to its actual position
					_frameHeight = frame.Height;
					for (var i = 0; i < corners.Length; i++)
					{
						// Corners are floored so the pixel indices below agree with the integer
						// extents.
						corners[i].X = Math.Floor(corners[i].X);
						corners[i].Y = Math.Floor(corners[i].Y);
						if (corners[i].X < minX)
							minX = (int)corners[i].X;

						if (corners[i].X > maxX)
							maxX = (int)corners[i].X;

						if (corners[i].Y < minY)
							minY = (int)corners[i].Y;

						if (corners[i].Y > maxY)
							maxY = (int)corners[i].Y;
					}

					// Shift every corner so the smallest coordinate is at least zero, so the
					// extents can be used as array indices. For example, a minimum X of -7 gives
					// negativeX 7, and every X is moved right by 7.
					var negativeX = Math.Abs(Math.Min(minX, 0));
					var negativeY = Math.Abs(Math.Min(minY, 0));
					maxX += negativeX;
					maxY += negativeY;
					minX += negativeX;
					minY += negativeY;
					for (var i = 0; i < corners.Length; i++)
					{
						corners[i].X += negativeX;
						corners[i].Y += negativeY;
					}

					// The scan lines span at least the frame width, or the widest shifted corner
					// if that is larger.
					var tempWidth = Math.Max(_frameWidth, maxX + 1);
					var lineDefs = new List<ScanLine>();
					lineDefs.Add(new ScanLine(corners[0], corners[1], tempWidth));
					lineDefs.Add(new ScanLine(corners[1], corners[2], tempWidth));
					lineDefs.Add(new ScanLine(corners[2], corners[3], tempWidth));
					lineDefs.Add(new ScanLine(corners[3], corners[0], tempWidth));

					//Now, create the arrays for track our min and maxes for the entire collection.
					var vStarts = new Int32[maxX + 1];
					var vEnds = new Int32[maxX + 1];
					for (var i = minX; i <= maxX; i++)
					{
						vStarts[i] = Int32.MaxValue;
						vEnds[i] = Int32.MinValue;
					}

					var hStarts = new int[maxY + 1];
					var hEnds = new int[maxY + 1];
					for (var i = minY; i <= maxY; i++)
					{
						hStarts[i] = Int32.MaxValue;
						hEnds[i] = Int32.MinValue;
					}

					// Each ScanLine is a stateful cursor. CurrentPoint and Advance walk its Count
					// pixels once, from the first corner to the second.
					foreach (var l in lineDefs)
					{
						// ...and then iterate over each one.
						var end = l.Count;
						for (var i = 0; i < end; i++)
						{
							var pt = l.CurrentPoint;
							// Undo the shift, so x and y are real frame coordinates. Pixels left
							// of or above the frame are kept out of the column and row tables by
							// the checks below.
							var x = (int)pt.X - negativeX;
							var y = (int)pt.Y - negativeY;
							if (y >= 0)
							{
								if (x < hStarts[y])
									hStarts[y] = x;

								if (x > hEnds[y])
									hEnds[y] = x;
							}

							if (x >= 0)
							{
								if (y < vStarts[x])
									vStarts[x] = y;

								if (y > vEnds[x])
									vEnds[x] = y;
							}
							l.Advance();
						}
					}

					// Return the extents to frame coordinates before clipping them to the frame.
					maxX -= negativeX;
					minX -= negativeX;
					maxY -= negativeY;
					minY -= negativeY;

					maxY = Math.Min(maxY, _frameHeight - 1);
					minY = Math.Max(minY, 0);
					var count = 0;
					for (var i = minY; i <= maxY; i++)
					{
						// Use Max because ScanLine collections can get an extreme negative value that we reset here
						hStarts[i] = Math.Max(hStarts[i], 0);

						// The row length runs from the clamped start to the end clipped at the
						// right edge, both inclusive. For example, a start of 3 and an end of 12
						// in a 10-wide frame give 9 - 3 + 1 = 7.
						count = (Math.Min(hEnds[i], _frameWidth - 1) - hStarts[i]) + 1;
						// A row wholly right of or left of the frame is dropped.
						if (hStarts[i] < _frameWidth && hEnds[i] >= 0)
							_horizontalLines.Add(new LineDef(new Point(hStarts[i], i), count, Orientation.Horizontal));
					}

					maxX = Math.Min(maxX, _frameWidth - 1);
					minX = Math.Max(minX, 0);
					for (var i = minX; i <= maxX; i++)
					{
						//  Use Max because ScanLine collections can get an extreme negative value that we reset here
						vStarts[i] = Math.Max(vStarts[i], 0);

						count = (Math.Min(vEnds[i], _frameHeight - 1) - vStarts[i]) + 1;
						// As for rows, a column wholly below or above the frame is dropped.
						if (vStarts[i] < _frameHeight && vEnds[i] >= 0)
							_verticalLines.Add(new LineDef(new Point(i, vStarts[i]), count, Orientation.Vertical));
					}
					break;
				// Circle here means a crosshair: one full-frame horizontal scan line and one
				// vertical scan line through the centre. They are not pixel runs.
				case LimitingShape.CURSOR:
					var center = limitingFormat.Center;
					if (limitingFormat.Rotation != 0)
					{
						// With rotation, the two arms are cut where the tilted axes leave the
						// frame. FindEnds returns the horizontal arm as points 0-1 and the
						// vertical arm as points 2-3.
						var horzEnds = FindEnds(_frameWidth - 1, _frameHeight - 1, center, limitingFormat.Rotation);
						_horizontalLines.Add(new ScanLine(horzEnds[0], horzEnds[1], _frameWidth));
						_verticalLines.Add(new ScanLine(horzEnds[2], horzEnds[3], _frameWidth));
					}
					else
					{
						_horizontalLines.Add(new ScanLine(new Point(0, center.Y), _frameWidth, _frameWidth, Orientation.Horizontal, true));
						_verticalLines.Add(new ScanLine(new Point(center.X, 0), _frameHeight, _frameWidth, Orientation.Vertical, true));
					}
					break;
				case LimitingShape.ELLIPSE:
					var majAxis = limitingFormat.Major;
					var minAxis = limitingFormat.Minor;
					var rotation = limitingFormat.Rotation;
					// Simplify for angles up to 45 degrees and minor > major (h/v symmetry)
					// narrowing compressed ellipse or wide cigar is symmetric
					double pi_over_4 = Math.PI/4.0, pi_over_2 = Math.PI/2.0;
					// Fold the rotation into [-pi/4, pi/4] by swapping the axes. An ellipse turned
					// by 90 degrees equals the same ellipse with major and minor swapped.
					if (rotation > pi_over_4 || rotation < -pi_over_4)
					{
						majAxis = limitingFormat.Minor;
						minAxis = limitingFormat.Major;
						rotation = (rotation > pi_over_4)
							? rotation - pi_over_2
							: rotation + pi_over_2;
					}

					var ct = Math.Cos(rotation);
					var st = Math.Sin(rotation);
					// Despite the "Sq" names, these are half axes. Their squares follow as the
					// "SqSq" values.
					var majAxisSq = majAxis/2.0;
					var minAxisSq = minAxis/2.0;
					var ctSq = ct*ct;
					var stSq = st*st;
					var minAxisSqSq = minAxisSq*minAxisSq;
					var majAxisSqSq = majAxisSq*majAxisSq;
					// These are the coefficients of the centred conic a*x^2 + e*x*y + b*y^2 + f =
					// 0. c and d are the linear terms, which are zero because the ellipse is
					// centred at the origin.
					var a = minAxisSqSq*ctSq + majAxisSqSq*stSq;
					var b = minAxisSqSq*stSq + majAxisSqSq*ctSq;
					var c = 0.0;
					var d = 0.0;
					var e = 2*ct*st*(minAxisSqSq - majAxisSqSq);
					var f = -majAxisSqSq*minAxisSqSq;
					var a_times_4 = 4*a;
					var discriminant = a_times_4*b - e*e;
					var dx = a_times_4*f;
					// This is the half height of the ellipse, sqrt(-4af / (4ab - e^2)). For
					// example, a circle with Major = Minor = 10 gives a = b = 25, e = 0 and f =
					// -625, so the result is sqrt(62500 / 2500) = 5, and the rows run from
					// Center.Y - 5 to Center.Y + 5.
					var yDiscriminant = Math.Sqrt(-dx/discriminant);
					var yTop = limitingFormat.Center.Y + yDiscriminant;
					var yBottom = limitingFormat.Center.Y - yDiscriminant;
					var frameHeight = frame.Height;
					// Only whole rows lying inside the ellipse are scanned: the top edge is
					// rounded up and the bottom edge rounded down.
					var ytop = (int)Math.Ceiling(yBottom);
					var ybot = (int)Math.Floor(yTop);
					var nLines = ybot - ytop + 1;
					var yStart = ytop;
					maxX = -1;
					minX = int.MaxValue;
					vStarts = new int[frame.Width];
					vEnds = new int[frame.Width];
					// MaxValue and MinValue mark columns that no row has touched yet.
					for (var x = 0; x < frame.Width; x++)
					{
						vStarts[x] = int.MaxValue;
						vEnds[x] = int.MinValue;
					}
					var maxWidth = frame.Width - 1;
					var minMaxLock = new object();

					var tempLines = new LineDef[nLines];

					// Rows are solved in parallel. Each row writes only its own tempLines slot,
					// which keeps row order. The shared column extents and min/max are updated
					// under the lock.
					Parallel.For(0, nLines, y =>
					{
						var lineY = yStart + y;
						if (lineY >= 0 && lineY < frameHeight)
						{
							// y0 is the row offset from the centre. Solving the conic for x on
							// that row gives the left and right crossings. For the circle above at
							// y0 = 0, tv is 62500, so x is -5 and 5 and the row covers Center.X
							// +/- 5.
							var y0 = Math.Ceiling(yBottom + y) - limitingFormat.Center.Y;
							var a_y = a;
							var b_y = c + e*y0;
							var c_y = b*y0*y0 + d*y0 + f;
							var tv = b_y*b_y - 4.0*a_y*c_y;
							var xleft = (-b_y - Math.Sqrt(tv))/(2.0*a_y);
							var xright = (-b_y + Math.Sqrt(tv))/(2.0*a_y);
							var ltmp = (int)Math.Ceiling(limitingFormat.Center.X - xright);

							// A row lying wholly right of the frame is skipped and leaves a null
							// slot.
							if (ltmp >= frame.Width)
								return;

							var lleft = Math.Max(ltmp, 0);
							var rtmp = (int)Math.Floor(limitingFormat.Center.X - xleft);
							var lright = Math.Min(rtmp, maxWidth);

							// A row lying wholly left of the frame is skipped the same way.
							if (lright < 0)
								return;

							// A very thin row can round to an empty span. It is kept as a single
							// pixel at lleft.
							if (lright < lleft)
								lright = lleft;

							tempLines[y] = new LineDef(new Point(lleft, lineY), (lright - lleft + 1), Orientation.Horizontal);
							lock (minMaxLock)
							{
								minX = Math.Min(minX, lleft);
								maxX = Math.Max(maxX, lright);
								// Every pixel in the row extends its column's vertical extent. The
								// ellipse is convex, so each column comes out as one contiguous
								// run.
								for (var l = lleft; l <= lright; l++)
								{
									if (lineY < vStarts[l])
										vStarts[l] = lineY;

									if (lineY > vEnds[l])
										vEnds[l] = lineY;
								}
							}
						}
					});

					// Null slots are rows that were off the frame. Skipping them keeps the
					// remaining rows in increasing Y order.
					for (var i = 0; i < nLines; i++)
					{
						var tempLine = tempLines[i];
						if (tempLine != null)
							_horizontalLines.Add(tempLine);
					}

					// Only columns from minX to maxX were touched by some row, so each of them has
					// valid start and end values.
					for (var i = minX; i <= maxX; i++)
					{
						_verticalLines.Add(new LineDef(new Point(i, vStarts[i]), vEnds[i] - vStarts[i] + 1, Orientation.Vertical));
					}
					break;
				default:
					throw new NotImplementedException("Need to implement LineCollection construction for a " + limitingFormat.Shape);
			}
		}

		/// <summary>
		/// Corners are listed in cyclic order around the rectangle, so consecutive pairs form its
		/// edges. Each corner is then rotated by -Rotation about the centre.
		/// </summary>
		private Point[] FindCorners(ILimitingFormat format)
		{
			var ptArray = new Point[4];

			double halfMajor = format.Major / 2.0;
			double halfMinor = format.Minor / 2.0;
			ptArray[0] = new Point(format.Center.X + halfMajor, format.Center.Y + halfMinor);
			ptArray[1] = new Point(format.Center.X - halfMajor, format.Center.Y + halfMinor);
			ptArray[2] = new Point(format.Center.X - halfMajor, format.Center.Y - halfMinor);
			ptArray[3] = new Point(format.Center.X + halfMajor, format.Center.Y - halfMinor);
			var sin = Math.Sin(-format.Rotation);
			var cos = Math.Cos(-format.Rotation);
			for (var i = 0; i < 4; i++)
			{

				ptArray[i].X -= format.Center.X;
				ptArray[i].Y -= format.Center.Y;

				double x = (ptArray[i].X * cos) - (ptArray[i].Y * sin);
				double y = (ptArray[i].X * sin) + (ptArray[i].Y * cos);

				ptArray[i].X = x + format.Center.X;
				ptArray[i].Y = y + format.Center.Y;
			}
			return ptArray;
		}

		private Point[] FindEnds(int width, int height, Point center, double angle)
		{
			var ptArray = new Point[4];

			double tempX, tempY, x1, x2, y1, y2;
			double pi_over_4 = Math.PI / 4;
			double pi_over_2 = Math.PI / 2;

			// Fold the angle into [-pi/4, pi/4] the same way as for the ellipse.
			if (angle > pi_over_4)
				angle -= pi_over_2;
			else if (angle < -pi_over_4)
				angle += pi_over_2;

			// Do the vertical diagonal calculations
			double slope = Math.Tan(pi_over_2 - angle);
			// invSlope is the Y change per X step for the tilted horizontal arm. slope converts an
			// overshoot past the top or bottom back into an X offset.
			double invSlope = -Math.Tan(angle);
			// Handle the left side first
			x1 = 0;
			x2 = width;
			// Calculate crossing on left side
			y1 = invSlope * -center.X + center.Y;
			// Handle top and bottom if crossing occurs there
			if (y1 < 0)   // Xing top
			{
				x1 = slope * y1;
				y1 = 0;
			}
			else if (y1 > height)   // Xing bottom
			{
				x1 = slope * (y1 - height);
				y1 = height;
			}
			// Calculate crossing on right hand side with zero as origin
			// Have ot compensate causing the initial calculations to be weighted to the
			// left of center
			tempY = invSlope * (width - center.X) + center.Y;
			// Now handle the top and bottom crossings
			if (tempY > height)  // Xing bottom
			{
				x2 = width + slope * (tempY - height);   // Must adjust for center weighting of xing location
				tempY = height;
			}
			else if (tempY < 0)       // Xing top
			{
				x2 = width + slope * tempY;    // Must adjust for center weighting of xing location
				tempY = 0;
			}
			// Order each arm so that its first point is the left-most one for the horizontal arm,
			// and the top-most one for the vertical arm further down.
			if (x1 < x2)   // Choose top/left most point as first one
			{
				ptArray[0] = new Point(x1, y1);
				ptArray[1] = new Point(x2, tempY);
			}
			else   // Otherwise reverse them
			{
				ptArray[0] = new Point(x2, tempY);
				ptArray[1] = new Point(x1, y1);
			}

			// Now do the horizontal calculations
			y1 = 0;
			y2 = height;
			// Calculate crossing on top
			x1 = invSlope * center.Y + center.X;
			// Handle left and right crossings
			if (x1 < 0)  // Xing left
			{
				y1 = -slope * x1;
				x1 = 0;
			}
			else if (x1 > width)  // Xing right
			{
				y1 = -slope * (x1 - width);
				x1 = width;
			}
			// Calculate crossing on bottom
			tempX = invSlope * (-height + center.Y) + center.X;
			// Now handle the left and right crossings
			if (tempX > width)  // Xing right
			{
				y2 = height - slope * (tempX - width);
				tempX = width;
			}
			else if (tempX < 0)       // Xing left
			{
				y2 = height - slope * tempX;
				tempX = 0;
			}
			if (y1 < y2)
			{
				ptArray[2] = new Point(x1, y1);
				ptArray[3] = new Point(tempX, y2);
			}
			else
			{
				ptArray[2] = new Point(tempX, y2);
				ptArray[3] = new Point(x1, y1);
			}
			return ptArray;
		}
		#endregion
		#region Public Properties
		/// <summary>
		/// Gets/sets the current orientation of the collection.
		/// </summary>
		/// <remarks>
		/// Since lines can be either) vertical or horizontal, the orientation can be set so that the
		/// lines can be accessed appropriately.
		/// </remarks>
		public Orientation Direction
		{
			get { return _orientation; }
			set
			{
				_orientation = value;
			}
		}

		/// <summary>
		/// Gets the line count from this collection.
		/// </summary>
		public int LineCount
		{
			get
			{
				return _orientation == Orientation.Horizontal ?
					_horizontalLines.Count : _verticalLines.Count;
			}
		}
		#endregion
		#region Indexer Properties

		public IList<ILineDef> Lines
		{
			get
			{
				return _orientation == Orientation.Horizontal ? _horizontalLines : _verticalLines;
			}
		}

		#endregion
		#region Public Methods

		public int[] Data
		{
			get { return _data; }
			set
			{
				_data = value;

				// Only the first vertical line's type is checked. The code assumes a collection
				// holds either all plain LineDefs or all data-accepting lines.
				if (_verticalLines.Count > 0)
				{
					if (_verticalLines[0] is IAcceptData)
					{
						foreach (IAcceptData vertLine in _verticalLines) vertLine.Data = value;
						foreach (IAcceptData horzLine in _horizontalLines) horzLine.Data = value;
					}
				}
			}
		}

		#endregion
		#region Public Static Methods

		/// <summary>
		/// Performs the addition operation on two collections.
		/// </summary>
		/// <param name="lines1">The first collection to add.</param>
		/// <param name="lines2">The second collection to add.</param>
		/// <returns>This operation will not attempt to "augment" the two sets of lines, but return a third collection.</returns>
		/// <remarks>Operation assumes to collections have the same allocated frame area.</remarks>
		public static LineCollection operator +(LineCollection lines1, LineCollection lines2)
		{
			// Despite its name, + returns the intersection of the two regions, row by row and
			// column by column.
			if (lines1 == null || lines2 == null)
				throw new InvalidOperationException("Cannot add a null LineCollection");

			// A shared lock is taken first, then lines1 and then lines2.
			lock (_pairLock)
			lock (lines1)
			{
				lock (lines2)
				{
					// If the sizes don't match return an empty collection with the dimensions of lines1.
					if (lines1._allocatedWidth != lines2._allocatedWidth)
						return new LineCollection(new List<ILineDef>(), new List<ILineDef>(), lines1._allocatedWidth, lines1._allocatedHeight);

					// If there are no lines in one of the collections return the other.
					if (lines1.LineCount == 0)
						return lines1;
					if (lines2.LineCount == 0)
						return lines2;

					// Remember the original orientation since we need to return the objects in the original condition.
					Orientation lineOrientation1 = lines1._orientation, lineOrientation2 = lines2._orientation;
					// We reset so that the lines pointers are on the first ILineDef for each list.
					// This is to handle any proper ordering.
					lines1.Reset();
					lines2.Reset();

					// Need to handle cases where we're adding a cursor and lines together.
					if (lines1.LineCount == 1 && lines1.Lines[0] is IScanLine)
						return AddCursorLines(lines1, lines2);
					if (lines2.LineCount == 1 && lines2.Lines[0] is IScanLine)
						return AddCursorLines(lines2, lines1);

					var collection1 = lines1;
					var collection2 = lines2;

					// We need to operate on the horizontal lines.
					collection1.Direction = Orientation.Horizontal;
					collection2.Direction = Orientation.Horizontal;

					var retLines1 = new List<ILineDef>();
					/* Because all lines are sorted in increasing *_Start it's only necessary to compare lines on opposite collections under following condition:
						   line_1[k]._Start <= limes_2[i]._START < line_1[k] <= lines_2[j] 
						   For the lines1 (collection1 is lines1) if k-th line start is less than i-th line the lines assumded as not intersecting,
						   for the lines2 (collection2 is lines2) if k-th line start is greater than i-th line then scan subsequent lines and compare with i-th line until interception found or all lines enumerated.
						   Exmple:
						   collection1:
							1			6					15
							2					10	12
						collection2:
								3	4		9
								3			9
							3				9
						The initial pointers are defined by see label 1.
					*/
					if (collection1._horizontalLines[0].Start.Y > collection2._horizontalLines[0].Start.Y)
						Swap(ref collection1, ref collection2); // we need only to discover single incidence of this situation (and it is indicated by the if statement above)
					//The index of lines in collection2 where interception analys shoud be started
					int start2 = (int)collection1._horizontalLines[collection1.LineCount - 1].Start.Y + 1;//label 2
					//The index of the line in collection1 where interception analys shoud be started
					int start1 = (int)collection2._horizontalLines[0].Start.Y - (int)collection1._horizontalLines[0].Start.Y;//label 1
					/* Compare all lines between label1 and label 2 */
					if (start1 < start2)
					{
						// Compare only the rows the two collections share. The loop is bounded
						// both by the rows left in collection1 and by the length of collection2.
						var endTest = Math.Min(start2 - (int)collection2._horizontalLines[0].Start.Y, collection2._horizontalLines.Count);
						for (int k = 0; k < endTest; k++)
						{
							ILineDef line1 = collection1._horizontalLines[start1];
							ILineDef line2 = collection2._horizontalLines[k];
							if (line1.Start.X > line2.Start.X)
								Swap(ref line1, ref line2);
							// After the local swap, line1 starts first. The overlap runs from
							// line2's start to whichever end comes first.
							if (line1.Count + line1.Start.X >= line2.Start.X)
								// determined that there are sufficient conditions  to interception
								retLines1.Add(new LineDef(line2.Start, (int)(Math.Min(line2.Count, line1.Count - line2.Start.X + line1.Start.X)), Orientation.Horizontal));

							start1++; // we do not care about index correctness, because loop is limited by the endTest
						}
					}

					// Now we do the identical process for vertical lines. Again, we normalize them so that
					// collection1 contains the smallest vertical line value.
					collection1.Direction = Orientation.Vertical;
					collection2.Direction = Orientation.Vertical;
					var retLines2 = new List<ILineDef>();
					// Same alignment for columns. It assumes one vertical line per consecutive X.
					if (collection1._verticalLines[0].Start.X > collection2._verticalLines[0].Start.X)
						Swap(ref collection1, ref collection2);

					start2 = (int)collection1._verticalLines[collection1.LineCount - 1].Start.X + 1;
					start1 = (int)collection2._verticalLines[0].Start.X - (int)collection1._verticalLines[0].Start.X;
					if (start1 < start2)
					{
						var endTest = Math.Min(start2 - (int)collection2._verticalLines[0].Start.X, collection2._verticalLines.Count);
						for (int k = 0; k < endTest; k++)
						{
							ILineDef line1 = collection1._verticalLines[start1];
							ILineDef line2 = collection2._verticalLines[k];
							if (line1.Start.Y > line2.Start.Y)
								Swap(ref line1, ref line2);
							if (line1.Count + line1.Start.Y >= line2.Start.Y)
								// determined that there are sufficient conditions  to interception
								retLines2.Add(new LineDef(line2.Start, (int)(Math.Min(line2.Count, line1.Count - line2.Start.Y + line1.Start.Y)), Orientation.Vertical));
							start1++; // we do not care about index correctness, because loop is limited by the endTest
						}
					}

					// Restore orientations.
					lines1.Reset();
					lines2.Reset();
					lines1._orientation = lineOrientation1;
					lines2._orientation = lineOrientation2;

					// Return a completely different instance and not just a mutation of lines1.
					return new LineCollection(retLines1, retLines2, collection1._frameWidth, collection1._frameHeight);
				}
			}
		}

		/// <summary>
		/// Performs the subtraction operation on two collections.
		/// </summary>
		/// <param name="lines1">The first collection to subtract.</param>
		/// <param name="lines2">The second collection to subtract.</param>
		/// <returns>This operation will not attempt to "augment" the two sets of lines, but return a third collection.</returns>
		/// <remarks>Operation assumes to collections have the same allocated frame area.</remarks>
		public static LineCollection operator -(LineCollection lines1, LineCollection lines2)
		{
			if (lines1 == null)
				throw new InvalidOperationException("Cannot subtract from a null LineCollection");
			if (lines2 == null)
				return lines1;

			// The same shared lock as + is taken first, then lines1 and then lines2.
			lock (_pairLock)
			lock (lines1)
			{
				lock (lines2)
				{
					// If the sizes don't match return an empty collection with the dimensions of lines1.
					if (lines1._allocatedWidth != lines2._allocatedWidth)
						return new LineCollection(new List<ILineDef>(), new List<ILineDef>(), lines1._allocatedWidth, lines1._allocatedHeight);

					// If there are no lines in one of the collections return the other.
					if (lines1.LineCount == 0 || lines2.LineCount == 0)
						return lines1;

					// Remember the original orientation since we need to return the objects in the original condition.
					// We reset so that the lines pointers are on the first ILineDef for each list.
					// This is to handle any proper ordering.
					Orientation lineOrientation1 = lines1._orientation, lineOrientation2 = lines2._orientation;
					lines1.Reset();
					lines2.Reset();

					var collection1 = lines1;
					var collection2 = lines2;

					// We need to operate on the horizontal lines.
					collection1.Direction = Orientation.Horizontal;
					collection2.Direction = Orientation.Horizontal;

					var lineIndex1 = 0;
					var lineIndex2 = 0;
					var horzLines = new List<ILineDef>();

					// This would be the horizontal loop.
					while (lineIndex1 < collection1.LineCount && lineIndex2 < collection2.LineCount)
					{
						var horzLine1 = collection1._horizontalLines[lineIndex1];
						var horzLine2 = collection2._horizontalLines[lineIndex2];

						// If line2 is before line1, bump to next line2
						if (horzLine1.Start.Y > horzLine2.Start.Y)
							lineIndex2++;
						// If line1 is before line2, add it and bump to next line 1
						else if (horzLine1.Start.Y < horzLine2.Start.Y)
						{
							horzLines.Add(horzLine1);
							lineIndex1++;
						}
						// Otherwise y's are equal.
						else
						{
							// If line2 is entirely after line1, copy line1 and bump
							if (horzLine1.End.X < horzLine2.Start.X || horzLine1.Start.X > horzLine2.End.X)
								horzLines.Add(horzLine1);

							// Otherwise keep those start and end values that don't overlap (i.e. degenerate to np)
							else
							{
								// This is the left piece up to line2's start. For example, line1
								// covering X 0..9 minus line2 covering X 3..5 leaves a count of 3
								// starting at 0.
								if (horzLine2.Start.X > horzLine1.Start.X)
									horzLines.Add(new LineDef(new Point(horzLine1.Start.X, horzLine1.Start.Y), (int)(horzLine2.Start.X - horzLine1.Start.X), Orientation.Horizontal));
								// This is the right piece after line2's end. For the same example
								// it gives a count of 9 - 5 = 4 starting at 6.
								if (horzLine2.End.X < horzLine1.End.X)
									horzLines.Add(new LineDef(new Point(horzLine2.End.X + 1, horzLine2.End.Y), (int)(horzLine1.End.X - horzLine2.End.X), Orientation.Horizontal));
							}
							// ...and then bump line2 and line1 ahead since we've handled this line entirely.
							lineIndex1++;
							lineIndex2++;
						}
					}

					// Rows of lines1 that come after all of lines2 have nothing removed and are
					// copied as they are.
					while (lineIndex1 < collection1.LineCount) // copy the rest of lines1 because lines2 is finished
						horzLines.Add(collection1._horizontalLines[lineIndex1++]);

					// Now we do the identical process for vertical lines.
					collection1.Direction = Orientation.Vertical;
					collection2.Direction = Orientation.Vertical;
					lineIndex1 = lineIndex2 = 0;
					var vertLines = new List<ILineDef>();

					while (lineIndex1 < collection1.LineCount && lineIndex2 < collection2.LineCount)
					{
						var vertLine1 = collection1._verticalLines[lineIndex1];
						var vertLine2 = collection2._verticalLines[lineIndex2];

						if (vertLine1.Start.X > vertLine2.Start.X)
							lineIndex2++;
						else if (vertLine1.Start.X < vertLine2.Start.X)
						{
							vertLines.Add(vertLine1);
							lineIndex1++;
						}
						//Otherwise x's are equal
						else
						{
							if (vertLine1.End.Y < vertLine2.Start.Y || vertLine1.Start.Y > vertLine2.End.Y)
								vertLines.Add(vertLine1);
							else
							{
								if (vertLine2.Start.Y > vertLine1.Start.Y)
									vertLines.Add(new LineDef(new Point(vertLine1.Start.X, vertLine1.Start.Y), (int)(vertLine2.Start.Y - vertLine1.Start.Y), Orientation.Vertical));
								if (vertLine2.End.Y < vertLine1.End.Y) // set start and end 
									vertLines.Add(new LineDef(new Point(vertLine2.End.X, vertLine2.End.Y + 1d), (int)(vertLine1.End.Y - vertLine2.End.Y), Orientation.Vertical));
							}
							lineIndex1++;
							lineIndex2++;
						}
					}

					while (lineIndex1 < collection1.LineCount) // copy the rest of lines1 because lines2 is finished
						vertLines.Add(collection1._verticalLines[lineIndex1++]);

					// Restore orientations.
					lines1.Reset();
					lines2.Reset();
					lines1._orientation = lineOrientation1;
					lines2._orientation = lineOrientation2;

					// Return a completely different instance and not just a mutation of lines1.
					return new LineCollection(horzLines, vertLines, collection1._frameWidth, collection1._frameHeight);
				}
			}
		}

		/// <summary>
		/// The crosshair's horizontal arm is cut to the columns of the region, and its vertical arm
		/// to the rows. The first list passed to the constructor becomes the horizontal lines.
		/// </summary>
		private static LineCollection AddCursorLines(LineCollection cursorLines, LineCollection lines)
		{
			if (lines.LineCount == 1 && lines.Lines[0] is IScanLine)
				throw new NotImplementedException("We currently don't allow the addition of two cursors");

			Orientation lineOrientationSave = lines._orientation;
			Orientation cursorOrientationSave = cursorLines._orientation;

			cursorLines.Direction = Orientation.Horizontal;

			var vertLines = new List<ILineDef>();
			vertLines.Add(TrimHorizontalLine((IScanLine)cursorLines.Lines[0], lines));

			var horzLines = new List<ILineDef>();
			cursorLines.Direction = Orientation.Vertical;
			horzLines.Add(TrimVerticalLine((IScanLine)cursorLines.Lines[0], lines));

			// Reset the orientations
			cursorLines._orientation = cursorOrientationSave;
			lines._orientation = lineOrientationSave;

			return new LineCollection(vertLines, horzLines, lines._frameWidth, lines._frameHeight);
		}

		/// <summary>
		/// Walks the horizontal arm across the region's vertical lines, which are taken one per X.
		/// The arm is cut to the stretch whose pixels fall inside each column's Y run.
		/// </summary>
		private static IScanLine TrimHorizontalLine(IScanLine axis, LineCollection lines)
		{
			// We always expect the reference line to be vertical.
			lines._orientation = Orientation.Vertical;
			IList<ILineDef> lineDefs = lines.Lines;

			//Start the search at the start of the reference line in case it extends the cursor lines
			Point startPt = axis.CurrentPoint;
			Point endPt = axis.End;

			int iLine = 0;
			ILineDef lineDef = lineDefs[iLine];
			if (lineDef.Start.X < axis.Start.X)
			{
				// Jump straight to the column at the arm's start X. This relies on the columns
				// being consecutive.
				iLine = (int)(axis.Start.X - lineDef.Start.X);
				if (iLine >= lines.LineCount)
					return axis;

				lineDef = lineDefs[iLine];
			}

			// Advance the arm to the first column of the region when the region starts to its
			// right.
			var initAdvance = (int)(lineDef.Start.X - axis.Start.X);
			for (var i = 0; i < initAdvance; ++i)
				axis.Advance();

			// Skip columns where the arm passes outside the column's run. If no column is ever
			// hit, the untouched axis is returned after a reset.
			while (axis.CurrentPoint.Y < lineDef.Start.Y ||
				Math.Round(axis.CurrentPoint.Y) > lineDef.End.Y)
			{
				axis.Advance();

				// Get the next line if we've incremented to the end of the current line.
				if (iLine == lines.LineCount - 1)
				{
					axis.Reset();
					return axis;
				}

				lineDef = lineDefs[++iLine];
			}

			startPt = axis.CurrentPoint;
			// Extend the end for as long as consecutive columns contain the arm. The first miss
			// ends the trimmed line.
			while (true)
			{
				if (axis.CurrentPoint.Y < lineDef.Start.Y)
					break;

				// Because of the discrete nature of the pixel grid we can't accept a line end that exactly equals the end point of the axis.
				var ay = Math.Round(axis.CurrentPoint.Y);
				if (ay > lineDef.End.Y)
					break;

				endPt = axis.CurrentPoint;

				axis.Advance();

				// Get the next line if we've incremented to the end of the current line.
				if (++iLine == lineDefs.Count)
					break;
				lineDef = lineDefs[iLine];
			}

			// The axis is a shared cursor, so it is rewound before being handed back.
			axis.Reset();

			// Start and end have been determined by line overlap.
			return new ScanLine(startPt, endPt, lines._frameWidth);
		}

		/// <summary>
		/// This mirrors TrimHorizontalLine, using the region's horizontal lines, taken one per Y,
		/// against the vertical arm.
		/// </summary>
		private static IScanLine TrimVerticalLine(IScanLine axis, LineCollection lines)
		{
			// We always expect the reference line to be horizontal.
			lines._orientation = Orientation.Horizontal;
			// Get the lines
			IList<ILineDef> lineDefs = lines.Lines;
			//Start the search at the start of the reference line in case it extends the cursor lines
			Point startPt = axis.CurrentPoint;
			Point endPt = axis.End;

			int iLine = 0;
			ILineDef lineDef = lineDefs[iLine];
			if (lineDef.Start.Y < axis.Start.Y)
			{
				iLine = (int)(axis.Start.Y - lineDef.Start.Y);
				if (iLine >= lines.LineCount)
					return axis;

				lineDef = lineDefs[iLine];
			}

			var initAdvance = (int)(lineDef.Start.Y - axis.Start.Y);
			for (var i = 0; i < initAdvance; ++i)
				axis.Advance();

			while (axis.CurrentPoint.X < lineDef.Start.X ||
				Math.Round(axis.CurrentPoint.X) > lineDef.End.X)
			{
				axis.Advance();

				// Get the next line if we've incremented to the end of the current line.
				if (iLine == lines.LineCount - 1)
				{
					axis.Reset();
					return axis;
				}

				lineDef = lineDefs[++iLine];
			}

			startPt = axis.CurrentPoint;
			while (true)
			{
				if (axis.CurrentPoint.X < lineDef.Start.X)
					break;

				// Because of the discrete nature of the pixel grid we can't accept a line end that exactly equals the end point of the axis.
				var ax = Math.Round(axis.CurrentPoint.X);
				if (ax > lineDef.End.X)
					break;

				endPt = axis.CurrentPoint;

				axis.Advance();

				// Get the next line if we've incremented to the end of the current line.
				if (++iLine == lineDefs.Count)
					break;
				lineDef = lineDefs[iLine];
			}

			axis.Reset();

			// Start and end have been determined by line overlap.
			return new ScanLine(startPt, endPt, lines._frameWidth);
		}

		private static void Swap(ref ILineDef l1, ref ILineDef l2)
		{
			ILineDef temp = l1;
			l1 = l2;
			l2 = temp;
		}

		private static void Swap(ref LineCollection lines1, ref LineCollection lines2)
		{
			LineCollection temp = lines1;
			lines1 = lines2;
			lines2 = temp;
		}

		#endregion
		#region Public Methods
		/// <summary>
		/// Reset also sets Direction to Horizontal, so callers that care about orientation must
		/// save and restore it themselves.
		/// </summary>
		public void Reset()
		{
			// Not that we need to be resetting lines our of direction, but we should guarantee that
			// nothing goes wrong...
			Direction = Orientation.Horizontal;
			// Only need to reset ScanLines
			if (_horizontalLines.Count > 0)
			{
				// Only the first line's type is checked. Scan lines are rewound for both
				// directions.
				if (_horizontalLines[0] is IScanLine)
				{
					foreach (IScanLine horzLine in _horizontalLines) horzLine.Reset();
					foreach (IScanLine vertLine in _verticalLines) vertLine.Reset();
				}
			}
		}

		public int FrameWidth
		{
			get { return _frameWidth; }
		}

		public int FrameHeight
		{
			get { return _frameHeight; }
		}

		#endregion
	}
}
