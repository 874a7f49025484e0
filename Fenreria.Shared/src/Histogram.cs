using System;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.Shared
{
    public class Histogram : IHistogram
    {
        private int _sampleSize;
        private int _shift;
        private Int32 _minValue;
        private Int32 _maxValue;
        private Binner _binner; //For normalization and buckets

        private int _lower;
        private int[] _history; // Mapped according to DataEncoding
        private int[] _fullHistory; // The internal history
        private int _offset; // If we use signed int32
        private int _firstFound;

        /// <summary>
        /// Rebuilds buffers from the frame's bit depth on every call, then counts each pixel into
        /// the full history.
        /// </summary>
        public void Set(IFrame f)
        {
            // Make sure the sizes are correct
            SetBPP(f);

            var data = f.Data;
            _sampleSize = data.Length;
            _minValue = Int32.MaxValue;
            _maxValue = Int32.MinValue;

            var outliers = 0;
            for (var i = 0; i < _sampleSize; i++)
            {
                int pixel = data[i];        // Data has already been normalized
                pixel >>= _shift;           // We still need to shift for 12 and 14 bit images since these are stored as int16
                _minValue = Math.Min(_minValue, pixel);
                _maxValue = Math.Max(_maxValue, pixel);

                var bucketID = _binner[pixel];

                // If an illegal value has been thrown at us, just toss it.
                if(bucketID == -1)
                {
                    // A pixel outside the binner range aborts the whole histogram rather than
                    // being skipped.
                    throw new InvalidOperationException("Invalid Pixel value detected");
                }

                pixel = _lower + _binner[pixel];

                var index = pixel + _offset;

                if( index >= 0 && index < _fullHistory.Length)
                {
                    _fullHistory[index]++;
                }
                else
                {
                    // This should NOT be happening with a 16-bit image.
                    outliers++;
                }
            }
            // Pixels that fell outside the full history are left out of the sample size so
            // DoHistory's sum can reach it.
            _sampleSize -= outliers; // remove the outliers

            // Next we build the history (reduced, sequential, full)
            DoHistory();
        }

        // This was all in Set(IFrame f) - it needs to be called at least once to establish buffers
        private void SetBPP(IFrame f)
        {
            // Are we working with 16 bit data?
            // bpp is 16 if NOT AutoX
            // bpp is 18 for X2 (32 data values
            _bpp = f.OriginalBitsPerPixel;

            // the amount we need to shift to normalize the data
            _shift = f.NormalizedShift;

            // Depths above 16 bits are shifted down, e.g. 18 bits adds 2 to the shift and leaves
            // 16 bits.
            if( _bpp > 16 )
            {
                _shift += _bpp - 16;    // Shift to 16 bit
                _bpp = 16;              // Reset to 16 as max
            }

            // offset for signed int32
            _offset = 1 << (_bpp - 1);

            if (f.Signed)
                _bpp--;        // For custom histogram 

            // the binner works in [bpp]
            _binner = new Binner();
            _binner.SetRange(_bpp);

            // Dimension history to the size we need
            // full bpp + 1 for 16 bits
            // + 2 for 12 bits (x4 sample averaging) 
            // + 4 for 8 bits (x16 sample averaging) 
            var size = 1 << (_bpp + 1); // this is the double

            _fullHistory = new int[size];

            if (_binning > 1)
                size = (int)Math.Ceiling(size / (double)_binning);

            _binner.GetRange(out _lower, out var _);        // this is bucket count

            _binner.BucketCount = _binning;

            // The lower bound is scaled to buckets, e.g. a lower bound of -32768 with 4 bins per
            // bucket becomes -8192.
            _lower = (int)Math.Floor(_lower / (double)_binning);
        }

        // Helper function to build the history - This supports pixel binning so that we might
        // have 256 levels for 8 bit YAG rather than than 253. 129 for x10 noise reduction
        // might get reduced to 128 using 2 bins per bucket. We need bins per bucket to be
        // a power of 2 (or note has to be more than the max value)
        private void DoHistory()
        {
            // With no counted samples the history is empty, which also keeps the next scans from
            // running past the table.
            if (_sampleSize <= 0)
            {
                _history = new int[0];
                return;
            }

            // Find 1st fullHistory index with a value.
            // Subsequent indexs will then be dimensioned
            for (_firstFound = 0; _fullHistory[_firstFound++] == 0;) ;
            _firstFound--;

            // So my histogram MIGHT start with - say - 1024 values
            // We can pack this into fewer elements by counting up from _firstFound
            var count = 0;
            var pixels = 0;
            // Counts entries from the first non-zero one until all samples are covered, so the
            // compact history ends at the last used value.
            do
            {
                pixels += _fullHistory[_firstFound + count];
                count++;
            }
            while (pixels < _sampleSize); // sum all the pixels

            // The exact copy would be count = 1024
            // But obviously we have less elements than in the full history buffer
            // We need to add the first value "Z" dithered 1, and then 1 more for luck
            _history = new int[count + 2];

            int from = _firstFound;
            for (int i = 1; i <= count; i++)
            {
                _history[i] = _fullHistory[from++];
            }
        }

        // For lines
        public void InitForLines(IFrame f)
        {
            // Init the internal data
            SetBPP(f);
        }

        /// <summary>
        /// Needs InitForLines first to set up the buffers; counts only pixels on the given lines,
        /// and unlike Set(IFrame) has no range check on the table index and does not update the
        /// maximum.
        /// </summary>
        public void Set(ILineCollection lines)
        {
            // Sanity check
            if (_binner == null)
            {
                throw new InvalidOperationException("Histogram must be initialized with frame info (InitForLines) before calling set");
            }

            _sampleSize = 0;
            _minValue = Int32.MaxValue;
            Array.Clear(_fullHistory, 0, _fullHistory.Length);

            var data = lines.Data;
            var frameWidth = lines.FrameWidth;

            foreach (var item in lines.Lines)
            {
                _sampleSize += item.Count; // one row per line

                var start = item.Start;
                var y = (int)start.Y;
                // Line end X is inclusive, so one is added for the loop bound.
                var end = (int)item.End.X + 1;

                for (var x = (int)start.X; x < end; x++)
                {
                    int pixel = data[y * frameWidth + x];   // Data has already been normalized
                    pixel >>= _shift;   // still need to reduce 12 and 14 bit
                    _minValue = Math.Min(_minValue, pixel);

                    var bucketID = _binner[pixel];

                    // If an illegal value has been thrown at us, just toss it.
                    if (bucketID == -1)
                    {
                        throw new InvalidOperationException("Invalid Pixel value detected");
                    }

                    pixel = _lower + bucketID;
                    _fullHistory[pixel + _offset]++;
                }
            }
            DoHistory();
        }

        #region IHistogram

        public int Offset => _firstFound;
        public int MinValue => _minValue;
        public int SampleSize => _sampleSize;

        private int _bpp = 16;
        private int _binning = 1;
        public int BinsPerBucket
        {
            get => _binning;
            // Values of zero or less are ignored; values above the range size are clamped, e.g.
            // 65536 for 16 bits.
            set {
                var max = 1 << _bpp;
                if (value > max)    // We have 16 as MAXIMUM for 16 bit images: 65536 
                {
                    _binning = max;
                }
                else if (value > 0)
                {
                    _binning = value;
                }
            }
        }
        public int Resolution => this._bpp;

        public int Count => _history == null ? 0 : _history.Length;

        /// <summary>
        /// Out-of-range keys read as 0 instead of throwing.
        /// </summary>
        public int this[int key]
        {
            get
            {
                int retval = 0;
                if( _history != null)
                {
                    try {
                        retval = _history[key];
                    }
                    catch( IndexOutOfRangeException ) {
                    }
                }
                return retval;
            }
        }

        #endregion
    }
}
