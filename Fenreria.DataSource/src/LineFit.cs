using System;
using System.Linq;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;

namespace Fenreria.DataSource
{
	/// <summary>
	/// Models smear along each row or column as a straight line fitted between averages taken at
	/// the two ends of that line, then subtracts it.
	/// </summary>
	public class LineFit : ILineFit
	{
        public SmearCorrectionDirection SmearOrientation;
		private const int DEFAULT_EDGE_SAMPLE_SIZE = 10;
		private const int DEFAULT_ADJACENT_SAMPLE_SIZE = 2;
		private int _edgeSampleSize;
		private int _desiredSampleSize;
		private LineSpec[] _lineSpecs;
		private int _width;
		private int _height;
		private int _lineLength;
		private int _lineCount;
		private int _edgeInc;
		private int _adjInc;
		private int _maxNoise;
		private IFrame _frame;

		public LineFit()
		{
			SampleSize = DEFAULT_EDGE_SAMPLE_SIZE;
			AdjacentSampleSize = DEFAULT_ADJACENT_SAMPLE_SIZE;
		}

        public LineFit(SmearCorrectionDirection orientation)
            : this()
		{
            SmearOrientation = orientation;
		}

		public LineFit(IFrame f)
			: this()
		{
			Frame = f;
		}

		public IFrame Frame
		{
			private get { return _frame; }
			// Setting a frame recomputes all line fits from that frame's edges.
			set
			{
				_frame = value;
				UpdateLineSpecs();
			}
		}

		public int SampleSize
		{
			get { return _edgeSampleSize; }
			set
			{
				_desiredSampleSize = value;
				if (_edgeSampleSize == value)
					return;
				_edgeSampleSize = value;
				UpdateLineSpecs();
			}
		}

		public int AdjacentSampleSize { get; set; }

		private void UpdateLineSpecs()
		{
			if (_frame == null)
				return;

			_width = _frame.Width;
			_height = _frame.Height;
            if (SmearOrientation == SmearCorrectionDirection.Horizontal)
			{
				_lineLength = _width;
				_lineCount = _height;
				_edgeInc = 1;
				_adjInc = _width;
			}
			else
			{
				_lineLength = _height;
				_lineCount = _width;
				_edgeInc = _width;
				_adjInc = 1;
			}

			// The sample is capped at half the line so the two end samples never overlap; the
			// requested size is kept for later frames.
			_edgeSampleSize = Math.Min(_lineLength / 2, _desiredSampleSize); //restrict the sample size to half the row length
			_lineSpecs = new LineSpec[_lineCount];

			var sum0 = new double[_lineCount];
			var sumn = new double[_lineCount];
			_maxNoise = 0;
			for (var i = 0; i < _lineCount; i++)
			{
				var data = _frame.Data;
				var j = i * _adjInc;
				var k = j + _edgeInc * (_lineLength - 1); //index to last pixel on the line
				double sum0Temp = 0;
				double sumnTemp = 0;
				var sample = 0;
				while (sample < SampleSize)
				{
					sum0Temp += data[j];
					sumnTemp += data[k];
					// The largest edge value seen becomes the noise level used for the correction
					// threshold.
					_maxNoise = Math.Max(_maxNoise, data[j]);
					_maxNoise = Math.Max(_maxNoise, data[k]);
					sample++;
					j += _edgeInc;
					k -= _edgeInc;
				}
				sum0[i] = sum0Temp/SampleSize;
				sumn[i] = sumnTemp/SampleSize;
			}

			var adjSampleSize = AdjacentSampleSize;
			//first adjust the averages to get a better sample over the while frame width
			if (adjSampleSize > 0)
			{
				var sum0Temp = new double[_lineCount];
				var sumnTemp = new double[_lineCount];
				var i = 0; //"new front" edge averages
				var j = i - adjSampleSize;
				var k = j - adjSampleSize;
				double sum = 0;
				double sumn2 = 0;
				var count = 0;

				while (j < _lineCount)
				{
					if (i < _lineCount)
					{
						sum += sum0[i];
						sumn2 += sumn[i];
						count++;
					}
					if (j >= 0 && j < _lineCount)
					{
						sum0Temp[j] = sum / count;
						sumnTemp[j] = sumn2 / count;
					}
					if (k >= 0)
					{
						sum -= sum0[k];
						sumn2 -= sumn[k];
						count--;
					}
					i++;
					k++;
					j++;
				}
				sum0 = sum0Temp; //average temp is now the new average
				sumn = sumnTemp; //average end is now the new average
			}

			for (var i = 0; i < _lineCount; i++)
			{
				// The two averages sit at the centres of the end samples, lineLength - SampleSize
				// apart; example: length 100, sample 10, averages 20 and 38 give slope 0.2.
				var slope = (sumn[i] - sum0[i])/(_lineLength - SampleSize);
				// The intercept is moved back from the first sample's centre to pixel 0; with
				// sample 10 and slope 0.2 that is 0.9 below the start average.
				var intercept = sum0[i] - ((SampleSize - 1)/2.0)*slope;
				_lineSpecs[i] = new LineSpec(slope, intercept);
			}
		}

		public void ProcessFrame(IFrame frame)
		{
			// A zero sample size disables correction and also avoids dividing by zero in the
			// averages.
			if (SampleSize == 0)
				return;

			Frame = frame;
			const double factor = .9; // limit of 10% correction used for pixels above the noise
			var threshold = 3 * _maxNoise;

			//the max unsigned value of an int, minus the subtraction offset, the bias offset
			//Int.MaxValue >> 1 is half the int-capacity
			//Int.MaxValue << framenormalizedshift creates a shift left
			//The end result is an A/D count value where the G1 (mostly unity gain) ends
			var g1Max = (Int32.MaxValue << frame.NormalizedShift + 1 & int.MaxValue) - frame.SubtractionOffset; 

			for (var i = 0; i < _lineCount; i++)
			{
				var value = GetOffset(i);
				var slopeInc = GetSlopeIncrement(i);
				var j = 0;
				var HLineIndex = i * _adjInc;
				while (j < _lineLength)
				{
                    if (SmearOrientation == SmearCorrectionDirection.Horizontal)	// horizontal
					{
						// Pixels at or above three times the edge noise are bright signal, so only
						// 90% of the fitted smear is removed from them.
						if (frame.Data[HLineIndex] < threshold)
							frame.Data[HLineIndex] -= (int)value;
						else
							frame.Data[HLineIndex] -= (int)(factor * value);
					}
					else    // Vertical
					{
						if (frame.Data[HLineIndex] < g1Max) //only correct G1-gain - don't mess up saturated pixels - 
							frame.Data[HLineIndex] -= (int)value;
					}
					value += slopeInc;
					j++;
					HLineIndex += _edgeInc;
				}
			}
		}
		
		public double GetSlopeIncrement(int rowIndex)
		{
			return _lineSpecs == null || rowIndex >= _lineSpecs.Length ? 0 : _lineSpecs[rowIndex].Slope;
		}

		public double GetOffset(int rowIndex)
		{
			return _lineSpecs == null || rowIndex >= _lineSpecs.Length ? 0 : _lineSpecs[rowIndex].Intercept;
		}

		private class LineSpec
		{
			public double Slope { get; }

			public double Intercept { get; }

			public LineSpec(double slope, double intercept)
			{
				Slope = slope;
				Intercept = intercept;
			}
		}
	}
}
