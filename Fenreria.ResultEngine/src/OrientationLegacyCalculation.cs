/*
 * Estimates the angle of the major axis of the pixels above a clip level from their second moments
 * around a given centroid. The result is in radians, strictly between −π/2 and π/2, and is 0 when
 * there are no lines.
 */
using System;
using System.Windows;
using Fenreria.Interfaces.ResultEngine;
using System.Threading.Tasks;

namespace Fenreria.ResultEngine
{
	public class OrientationLegacyCalculation : IOrientationLegacyCalculation
	{
		public double Orientation(double centroidX, double centroidY, ILineCollection lines, long clip)
		{
			if (lines == null) return 0.0;

			var data = lines.Data;
			var width = lines.FrameWidth;

			var A = new double[2, 2];

			//concurrent operation inside this lambda
			Parallel.ForEach(lines.Lines, (line) => 
			{
				double Sxx = 0;
				double Sxy = 0;
				double Syy = 0;

				var start = line.Start;
				var end = line.End;

				var y = (int) start.Y;
				var skew = (y - centroidY);
				var Y = skew * skew;

				var lineEnd = (int) end.X + 1;
				var firstX = (int) start.X;
				for (int x = firstX; x < lineEnd; ++x)
				{
					var value = data[y * width + x];
					if (value > clip)
					{
						var dx = x - centroidX;
						Sxx += dx * dx;

						Sxy += dx * skew;

						Syy += Y;
					}
				}

				//Critical section work
				lock (this)
				{
					A[0, 0] += Sxx;
					A[0, 1] += Sxy;
					A[1, 1] += Syy;
				}
			});


			var trace = A[0, 0] + A[1, 1];
			var det = A[0, 0] * A[1, 1] - A[0, 1] * A[0, 1];
			// Gives the largest eigenvalue of the symmetric moment matrix. For example, Sxx 4, Syy
			// 1 and Sxy 0 give trace 5, det 4, discriminant 3 and maxE 4, so the fallback returns
			// 0, along x.
			var discriminant = Math.Sqrt(trace * trace - 4.0 * det);
			var maxE = Math.Max(Math.Abs(trace + discriminant), Math.Abs(trace - discriminant)) / 2.0;

			if( Math.Abs(A[0, 1]) > 0.001 )
				return fixAngle(Math.Atan((-maxE + A[0, 0]) / A[0, 1]));
				
			return (maxE > A[0, 0] ? Math.PI / 2.0 : 0.0);
		}

		private static double fixAngle(double angle)
		{
			double halfPI = Math.PI / 2.0;

			while (angle <= -halfPI)
				angle += Math.PI;

			while (angle >= halfPI)
				angle -= Math.PI;

			return angle;
		}
	}
}
