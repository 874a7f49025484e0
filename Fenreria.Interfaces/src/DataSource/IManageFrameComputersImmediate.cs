/*
 * Separate immediate variants of adding and removing a frame computer.
 */
namespace Fenreria.Interfaces.DataSource
{
    public interface IManageFrameComputersImmediate
    {
        void AddFrameComputerImmediate(IFrameComputer computer);
        void RemoveFrameComputerImmediate(IFrameComputer computer);
    }
}
