/*
 * Keeps a running average of the N smallest and the N largest numbers pushed into it. Each list's
 * boundary value is cached, so a new number only touches a list when it beats that boundary.
 */
using System;
using System.Collections.Generic;
using Fenreria.Interfaces.DataSource;

namespace Fenreria.DataSource
{
	public class MinMaxAverager : IMinMaxAverager
	{
		#region Fields
		
		private readonly List<double> _maxList = new List<double>();

		private readonly List<double> _minList = new List<double>();

		private readonly uint _numElements;

		private double _largestMinValue;

		private double _smallestMaxValue;

		#endregion Fields


		#region Constructors

		public MinMaxAverager( uint numElements)
		{
			_numElements = numElements;
		}

		#endregion Constructors


		#region Properties

		public double AddNumber
		{
			set
			{
				// The first number seeds both boundaries, so the Max and Min calls during filling
				// compare against a real value.
				if ( _maxList.Count == 0)
				{
					_largestMinValue = _smallestMaxValue = value;
				}

				// still filling out the lisits, lets keep going
				if ( _maxList.Count < _numElements)
				{
					_largestMinValue = Math.Max( _largestMinValue, value);
					_smallestMaxValue = Math.Min( _smallestMaxValue, value);

					_maxList.Add( value);
					_minList.Add( value);
				}
				else // we are at our max size for the list, lets do the calculations
				{
					// Example with N = 2 and inputs 5, 1, 3: filling leaves both lists at [5,1],
					// with largest minimum 5 and smallest maximum 1. The 3 evicts 5 from the
					// minima, giving [1,3] with boundary 3, and evicts 1 from the maxima, giving
					// [5,3] with boundary 3, so Min is 2 and Max is 4.
					if ( value < _largestMinValue)
					{
						_minList.Remove( _largestMinValue);

						_largestMinValue = value;
						foreach ( double currentMin in _minList)
						{
							_largestMinValue = Math.Max( currentMin, _largestMinValue);
						}

						_minList.Add( value);
					}

					if ( value > _smallestMaxValue)
					{
						_maxList.Remove( _smallestMaxValue);

						_smallestMaxValue = value;
						foreach ( double currentMax in _maxList)
						{
							_smallestMaxValue = Math.Min( currentMax, _smallestMaxValue);
						}

						_maxList.Add( value);
					}
				}
			}
		}

		/// <summary>
		/// Returns the mean of the retained largest values, or 0 when no number has been added.
		/// </summary>
		public double Max
		{
			get
			{
				double max = 0.0;
				if ( _maxList.Count == 0)
				{
					return max;
				}
				
				foreach ( double currentMax in _maxList)
				{
					max += currentMax;
				}

				return max / _maxList.Count;
			}
		}

		public double Min
		{
			get
			{
				double min = 0.0;
				if ( _minList.Count == 0)
				{
					return min;
				}
				
				foreach ( double currentMin in _minList)
				{
					min += currentMin;
				}

				return min / _minList.Count;
			}
		}

		#endregion Properties
	}
}
