/*
 * Square filter that holds Size × Size integer weights and a results buffer of doubles of the same
 * size. Callers fill the buffer before computing a statistic from it.
 */
namespace Fenreria.Factory.BadPixelFinder
{
    public abstract class FilterBase
    {
        private int _size;
        private int[] _weights;
        private double[] _resultsBuff;

        protected FilterBase(int size)
        {
            _size = size;
            _weights = new int[size * size];
            _resultsBuff = new double[size * size];
        }

        /// <summary>
        /// Weight (i, j) is stored at j * Size + i, so j selects the row stride. With Size 5, (1,
        /// 2) is element 11.
        /// </summary>
        public int this[int i, int j]
        {
            get
            {
                var index = RowColToIndex(i, j);
                return _weights[index];
            }
            set
            {
                var index = RowColToIndex(i, j);
                if (_weights[index] != value)
                {
                    _weights[index] = value;
                }
            }
        }

        public int this[int index]
        {
            get
            {
                return _weights[index];
            }
            set
            {
                if (_weights[index] != value)
                {
                    _weights[index] = value;
                }
            }
        }

        public int Size
        {
            get
            {
                return _size;
            }
        }

        /// <summary>
        /// Weights and ResultsBuff return the live arrays, so writing through them changes this
        /// filter directly.
        /// </summary>
        public int[] Weights
        {
            get
            {
                return _weights;
            }
        }

        public double[] ResultsBuff
        {
            get
            {
                return _resultsBuff;
            }
        }

        private int RowColToIndex(int i, int j)
        {
            return (j * _size) + i;
        }
    }
}
