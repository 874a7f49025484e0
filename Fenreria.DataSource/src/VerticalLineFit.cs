/*
 * Fits a straight line down each column of a frame from the mean of its top and bottom SampleSize
 * rows, and serves each column's slope and intercept. Setting Frame, or changing SampleSize while
 * a frame is set, rebuilds the whole per-column table; before any frame, both getters return 0.
 */
using System;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;

namespace Fenreria.DataSource
{
	public class VerticalLineFit : IVerticalLineFit
	{
		LineSpec[] _lineSpecs;

		int _width;
		int _height;
		const int DEFAULT_SAMPLE_SIZE = 10;
		int _sampleSize;
		int _desiredSampleSize;
		IFrame _frame;

		public VerticalLineFit()
		{
			SampleSize = DEFAULT_SAMPLE_SIZE;
		}
		public VerticalLineFit( IFrame f )
		{
			SampleSize = DEFAULT_SAMPLE_SIZE;
			Frame = f;
		}

		public IFrame Frame
		{
			private get
			{
				return _frame;
			}
			set
			{
				_frame = value;
				UpdateLineSpecs();
			}
		}

		public int SampleSize
		{
			get
			{
				return _sampleSize;
			}
			set
			{
				_desiredSampleSize = value;
				if( _sampleSize == value )
					return;
				_sampleSize = value;
				UpdateLineSpecs();
			}
		}

		void UpdateLineSpecs()
		{
			if( _frame == null )
				return;
			_width = _frame.Width;
			_height = _frame.Height;
			// Caps the band at half the height so the top and bottom bands never overlap; height
			// 12 with 10 requested gives 6, while the request stays saved for a taller frame.
			_sampleSize = Math.Min( _height/2, _desiredSampleSize );
			_lineSpecs = new LineSpec[ _width ];
			for( int i = 0; i < _width; i++ )
				_lineSpecs[i] = CalcLineSpecs( i );
		}

		LineSpec CalcLineSpecs( int column )
		{
			var data = Frame.Data;
			int i1 = column;
			int i2 = column + _width*(_height-1);
			double sum1 = 0;
			double sum2 = 0;
			for( int i = 0; i < SampleSize; i++ )
			{
				sum1 += data[i1];
				sum2 += data[i2];
				i1 += _width;
				i2 -= _width;
			}
			double avg1 = sum1/SampleSize;
			double avg2 = sum2 / SampleSize;
			// The two band means sit at rows (S-1)/2 and height-1-(S-1)/2, which are height-S
			// apart.
			double avgslope = (avg2-avg1)/(_height-SampleSize);
			 
			// Steps back from the top band's centre row to row 0.
			double intercept =
				( avg1 + -(SampleSize-1)/2.0 * avgslope );
			
			return new LineSpec( avgslope, intercept );
		}

		public double GetSlopeIncrement( int lineIndex )
		{
			if( _lineSpecs == null || lineIndex >= _lineSpecs.Length )
				return 0;
			return _lineSpecs[lineIndex].Slope;
		}

		public double GetOffset( int lineIndex )
		{
			if( _lineSpecs == null || lineIndex >= _lineSpecs.Length )
				return 0;
			return _lineSpecs[lineIndex].Intercept;
		}

		class LineSpec
		{
			public double Slope { get; set; }
			public double Intercept { get; set; }
			public LineSpec( double slope, double intercept )
			{
				Slope = slope;
				Intercept = intercept;
			}
		}
	}
}
