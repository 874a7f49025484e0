/*
 * Takes delivery of one frame; IFrameComputer builds on it.
 */
namespace Fenreria.Interfaces.DataSource
{
    public interface IReceiveFrames
    {
        void ReceiveFrame(IFrame frame);
    }
}
