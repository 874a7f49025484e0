/*
 * Defers building the real frame-computer manager until one of its members is first used, then
 * forwards each call and property access unchanged to that single instance.
 */
using System;
using Fenreria.Interfaces.DataSource;

namespace Fenreria.DataSource
{
    public class LazyFrameComputerManager : IManageFrameComputers
    {
        /// <summary>
        /// Lazy built from a delegate uses its default thread-safe mode, so the builder runs at
        /// most once even if several threads arrive first together; the result is kept for this
        /// object's lifetime.
        /// </summary>
        readonly Lazy<IManageFrameComputers> _frameComputerManager;

        public LazyFrameComputerManager(Func<IManageFrameComputers> managerBuilder)
            => _frameComputerManager = new Lazy<IManageFrameComputers>(managerBuilder);

        /// <summary>
        /// The first read of this property runs the builder; later reads return the same manager.
        /// </summary>
        IManageFrameComputers FrameComputerManager => _frameComputerManager.Value;

        public void AddFrameComputer(IFrameComputer frameComputer)
        {
            FrameComputerManager.AddFrameComputer(frameComputer);
        }

        public void RemoveFrameComputer(IFrameComputer frameComputer)
        {
            FrameComputerManager.RemoveFrameComputer(frameComputer);
        }

        public void ComputeFrame(Interfaces.IFrame f)
        {
            FrameComputerManager.ComputeFrame(f);
        }

        public bool SuspendFrames
        {
            get { return FrameComputerManager.SuspendFrames; }
            set { FrameComputerManager.SuspendFrames = value; }
        }

        public void StopFrames()
        {
            FrameComputerManager.StopFrames();
        }

        public bool FramePriority
        {
            get { return FrameComputerManager.FramePriority; }
            set { FrameComputerManager.FramePriority = value; }
        }
    }
}
