/*
 * A frame computer and frame receiver tied to a settable partition.
 */
using Fenreria.Interfaces.DataSource;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface IResultProcessor : IFrameComputer, IReceiveFrames, ISupportServerChange
    {
        IPartition Partition { get; set; }
    }
}
