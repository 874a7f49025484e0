/*
 * Holds a region of interest as a pixel width, height, X and Y offset and a binning factor, and
 * converts the size and offsets to and from fractions of a maximum frame size. The constructor
 * does not take the maximums, so they start at zero, and every percent property reads 0 and writes
 * 0 pixels until MaxWidth and MaxHeight are set. X values scale by the maximum width and Y values
 * by the maximum height. Binning is only stored and takes no part in the conversions.
 */
namespace Fenreria.Shared
{
    using System;
    using System.Linq;
    using System.Reactive.Subjects;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Xml.Serialization;
    using Fenreria.Interfaces;
    using Fenreria.Interfaces.DataSource;
    using Fenreria.TreePattern;

    /// <summary>
    /// A region of interest in pixels. The maximums are write-only and only scale the percent
    /// properties.
    /// </summary>
    public class ROIFormat : SingletonRefObject, IROIFormat
    {
        #region Variables
        private int _binning;
        private int _height;
        private int _width;
        private int _offsetX;
        private int _offsetY;
        /// <summary>
        /// Divisor for PercentWidth and PercentXOffset, and multiplier when they are set.
        /// </summary>
        private double _maxWidth;
        private double _maxHeight;
        #endregion
        #region Constructor
        /// <summary>
        /// The maximums stay at zero here.
        /// </summary>
        public ROIFormat(int width, int height, int offsetX, int offsetY, int binning)
        {
            this._width     = width;
            this._height    = height;


            this._offsetX   = offsetX;
            this._offsetY   = offsetY;

            this._binning   = binning;
        }
    #endregion
    #region Properties

        public int Binning
        {
            get { return this._binning;  }
            set { this._binning = value; }
        }
        public int Width
        {
            get
            {
                return this._width;
            }
            set
            {
                this._width = value; 
            }
        }

        public int MaxWidth
        {
            set
            {
                // Negative values clamp to 0, which makes the width and X offset percentages read
                // 0.
                _maxWidth = Math.Max(value, 0);
            }
        }

        /// <summary>
        /// Reads as a fraction of the maximum width, or 0 when no maximum is set. For example, 320
        /// / 640 = 0.5.
        /// </summary>
        public double PercentWidth
        {
            get
            {
                // Returning the zero field avoids dividing by zero.
                if (_maxWidth == 0) return _maxWidth;
                return (double)_width / _maxWidth;
            }
            // Setting scales the fraction by the maximum and rounds it to whole pixels. With a
            // maximum of 640, setting 0.25 sets the width to 160. PercentHeight and both offset
            // percentages work the same way.
            set
            {
                // Math.Round rounds halves to even, so a maximum of 641 with 0.5 gives 320.5,
                // which becomes 320. Fractions above 1 are not limited, so 1.5 with 640 gives 960.
                _width = (int)Math.Round(_maxWidth * value);
            }
        }

        public int Height
        {
            get
            {
                return this._height;
            }
            set
            {
                this._height = value;
            }
        }

        public int MaxHeight
        {
            set
            {
                // As with MaxWidth, negative values clamp to 0, so the height and Y offset
                // percentages read 0.
                _maxHeight = Math.Max(value, 0);
            }
        }

        public double PercentHeight
        {
            get
            {
                if (_maxHeight == 0) return _maxHeight;
                return (double)_height / _maxHeight;
            }
            set
            {
                _height = (int)Math.Round(_maxHeight * value);
            }
        }

        public int XOffset
        {
            get
            {
                return this._offsetX;
            }
            set
            {
                this._offsetX = value;
            }
        }

        public double PercentXOffset
        {
            get
            {
                if (_maxWidth == 0) return _maxWidth;
                // The X offset is measured against the maximum width, so with 640 an offset of 160
                // reads 0.25.
                return (double)_offsetX / _maxWidth;
            }
            set
            {
                _offsetX = (int)Math.Round(_maxWidth * value);
            }
        }

        public int YOffset
        {
            get
            {
                return this._offsetY;
            }
            set
            {
                this._offsetY = value;
            }
        }

        public double PercentYOffset
        {
            get
            {
                if (_maxHeight == 0) return _maxHeight;
                // The Y offset uses the maximum height, so with 480 an offset of 120 reads 0.25.
                return (double)_offsetY / _maxHeight;
            }
            set
            {
                _offsetY = (int)Math.Round(_maxHeight * value);
            }
        }
    }
#endregion
}
