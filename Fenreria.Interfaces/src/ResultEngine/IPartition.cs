using System.Windows;
using EvsaLix.Results;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// IPartition is a spatial subset of the whole frame, more abstractly.  The subset is always some rectangular region of the frame.
    /// As such, it is an ILimit.
    /// </summary>
    public interface IPartition : ILimit, ISupportServerChange
    {
        /// <summary>
        /// Names the partition in the keys of its result engine interfaces ("AUTO_APERTURE.&lt;Id&gt;").
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Width of the partition, in pixels.  Note that this value may exceed the actual width of the frame.  In that case it will be 
        /// limited during use.
        /// </summary>
        double Width { get; set; }
        
        /// <summary>
        /// Height of the partition, in pixels.  Note that this value may exceed the actual height of the frame.  In that case it will be 
        /// limited during use.
        /// </summary>
        double Height { get; set; }

        /// <summary>
        /// The OffsetX of the partition in relation to a frame defined in PartitionManager
        /// </summary>
        double OffsetX { get; set; }
        
        /// <summary>
        /// The OffsetY of the partition in relation to a frame defined in PartitionManager
        /// </summary>
        double OffsetY { get; set; }

        /// <summary>
        /// The width of the width partition, in pixels.
        /// </summary>
        int MaxWidth { get; }

        /// <summary>
        /// The height of the width partition, in pixels.
        /// </summary>
        int MaxHeight { get; }

        /// <summary>
        /// Sets the frame width and height for this partition
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        void SetFrameFormat(int width, int height);
    }
}
