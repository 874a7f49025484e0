using Fenreria.Interfaces;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.ResultEngine
{
    /// <summary>
    /// Base class for calculations that work on one dimensional data.
    /// </summary>
    public abstract class Calculation1D : Calculation2D
    {
        /// <summary>
        /// First horizontal scan line of the frame, or null when there is none.
        /// </summary>
        protected IScanLine HorizontalLine { get; set; }

        protected IScanLine VerticalLine { get; set; }

        #region Methods

        /// <summary>
        /// Called each time that data arrives.
        /// </summary>
        /// <param name="frame">The frame.</param>
        public override void ReceiveData(IFrame frame, ILineCollection lines)
        {
            // The base assigns _lines and its Data before lines are read here.
            base.ReceiveData(frame, lines);
            if (lines == null)
            {
                HorizontalLine = VerticalLine = null;
                return;
            }

            // Direction selects which lines LineCount and Lines expose, so it must be set before
            // each read.
            _lines.Direction = Orientation.Horizontal;
            if (_lines.LineCount == 0)
            {
                HorizontalLine = null;
                // With no horizontal line VerticalLine is still read for this frame.
            }
            else
            {
                HorizontalLine = (IScanLine)_lines.Lines[0];
            }

            _lines.Direction = Orientation.Vertical;
            if (_lines.LineCount == 0)
            {
                VerticalLine = null;
                return;
            }

            VerticalLine = (IScanLine)_lines.Lines[0];
        }

        #endregion
    }
}
