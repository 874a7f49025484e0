using EvsaLix.Extensions;
using Fenreria.Interfaces.DataSource;

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// Provides an interface for forward iteration over a line on a frame.
    /// </summary>
    public interface IScanLine : ILineDef, IAcceptData
    {
        /// <summary>
        /// Give the Point representing the current read position on the scan line
        /// </summary>
        System.Windows.Point CurrentPoint { get; }

        /// <summary>
        /// The value of the scanline at the current location.
        /// </summary>
        int Value { get; }

        /// <summary>
        /// Get the value at the current position on the scanline and advance the read position by one.
        /// </summary>
        int GetValueAndAdvance();

        /// <summary>
        /// Advancet he read position by one.
        /// </summary>
        void Advance();

        /// <summary>
        /// Set the read position back to the starting point of the scanline.
        /// </summary>
        void Reset();
    }
}
