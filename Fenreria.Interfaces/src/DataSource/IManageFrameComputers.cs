/*
 * Registers frame computers and hands frames to them, with switches to suspend frames, stop them,
 * and give frames priority.
 */
namespace Fenreria.Interfaces.DataSource
{
    public interface IManageFrameComputers
    {
        void AddFrameComputer(IFrameComputer frameComputer);
        void RemoveFrameComputer(IFrameComputer frameComputer);
        void ComputeFrame(IFrame f);
        bool SuspendFrames { get; set; }
        void StopFrames();
        bool FramePriority { get; set; }
    }
}
