using System;

namespace Fenreria.Shared
{
  [Serializable]
  public class InvalidRangeException : InvalidOperationException
  {
    public InvalidRangeException() { }
    public InvalidRangeException(string message) : base(message) { }
    public InvalidRangeException(string message, Exception inner) : base(message, inner) { }

  }

  // Abstract: Used for grouping histogram data together
  // For instance: a range of 0 through 255 can be re-mapped
  // into 10 individual bins, each containing the count (sum)
  // of the number of indices that fell within the range of
  // each bin.
  public class Binner
  {
    private int _lowerBound;
    private int _upperBound;
    private int _numBins;

    public void SetRange(int bits)
    {
      //take the count, shift it, divide it down to the middle
      if (bits < 1)
      { 
        throw new InvalidOperationException((bits).ToString() + " specifies an Invalid Range");
      }

      // bits = 3 gives 16 bins and bounds -8..7. The count stays a positive int only for bits up
      // to 29.
      _numBins = 1 << (bits + 1);
      _lowerBound = _numBins / -2;
      _upperBound = ((_lowerBound * -1) - 1);


    }

    public void GetRange(out int lowerBound, out int upperBound)
    {
      lowerBound = _lowerBound;
      upperBound = _upperBound;
    }
    
    /// <summary>
    /// Setting this changes only the bin count. The indexer then spreads the same bounds over the
    /// new count.
    /// </summary>
    public int NumBins
    {
      get { return _numBins; }
      set { _numBins = value; }
    }

    /// <summary>
    /// Finds the bin where the number would fit.
    /// Returns -1 if it falls outside of range.
    /// </summary>
    public int this[int number]
    {
      get
      {
        // Zero bins means neither SetRange nor a bin count has been set, or 0 was assigned.
        if (_numBins == 0)
        {
          throw new InvalidRangeException("No bins available");
        }

        if (number < _lowerBound || number > _upperBound)
        {
          return -1;
        }

        int num = number;
        // we need to get this to where it starts at 0
        num -= _lowerBound;

        int rangeSum = Math.Abs(_upperBound - _lowerBound + 1);
        double temp = (double)num / (double)rangeSum;
        temp *= _numBins;

        // num is never negative here, so the cast rounds down.
        return (int)temp;
      }
    }

    public int BucketCount
    { 
      // value is a bucket width. A range of 16 with width 5 gives ceil(3.2) = 4 bins.
      set
      {
        // (upper - lower) / numBins
        double numberOfBuckets =  (double)Math.Abs (_upperBound - _lowerBound + 1) / (double)value;        
        _numBins = (int)Math.Ceiling(numberOfBuckets);
      }
    }
  }
}
