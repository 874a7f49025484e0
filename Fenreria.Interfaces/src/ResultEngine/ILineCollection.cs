using EvsaLix.Extensions;
using System.Collections.Generic;

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// Hub for delivering pixel data from ILimit regions and cursors.  Created in 
    /// ILimitingFormat.GetLineCollection
    /// </summary>
    public interface ILineCollection : IAcceptData, IAcceptDirection
    {
        /// <summary>
        /// The number of lines
        /// </summary>
        int LineCount { get; }

        /// <summary>
        /// Access the lines as a list of line definitions
        /// </summary>
        IList<ILineDef> Lines { get; }

        /// <summary>
        /// The frame width for the lines.  This is the width of the partition, not the width of the cursor or aperture.
        /// </summary>
        int FrameWidth { get; }

        /// <summary>
        /// The frame height for the lines.  This is the height of the partition, not the height of the cursor or aperture.
        /// </summary>
        int FrameHeight { get; }

        /// <summary>
        /// Set all index variables back to 0, undone working lines
        /// </summary>
        void Reset();
    }
}
