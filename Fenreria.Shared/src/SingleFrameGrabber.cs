/*
 * Fetches one frame by registering a private frame computer with the frame computer manager and
 * blocking until the manager delivers a frame to it. The first GetFrame creates and registers the
 * computer. Later calls reuse it and return the latest frame without waiting, because the event
 * stays set. Dispose unregisters and disposes the computer, so a following GetFrame registers a
 * fresh one.
 */
using System;
using System.Threading;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;

namespace Fenreria.Shared
{
    // Grabs a single frame for when all you need to know about is some metadata, e.g. camera width and height
    // or pixelformat
    public sealed class SingleFrameGrabber : IDisposable
    {
        private SingleFrameComputer _computer;
        private readonly IManageFrameComputers _frameComputerManager;

        public SingleFrameGrabber(IManageFrameComputers frameComputerManager)
        {
            if (frameComputerManager == null)
                throw new ArgumentNullException("frameComputerManager");
            _frameComputerManager = frameComputerManager;
        }

        private sealed class SingleFrameComputer : IFrameComputer
        {
            private IFrame _frame;
            private bool _isDisposed;
            private readonly ManualResetEvent _frameEvent = new ManualResetEvent(false);
            private readonly object _disposeLock = new object();

            #region IFrameComputer Members

            public SingleFrameComputer()
            {
                UniqueKey = Guid.NewGuid().ToString();                
            }

            public void ReceiveFrame(IFrame frame)
            {
                // Each delivered frame overwrites the stored one. The lock keeps Set from touching
                // an event that Dispose has already released.
                _frame = frame;
                lock(_disposeLock)
                {
                    if (!_isDisposed)
                        _frameEvent.Set();
                }
            }

            public string UniqueKey { get; }

            public FrameComputingPriority ComputingPriority
            {
                // Reports Ignore priority, and ComputeFrame does nothing, so this computer only
                // captures the frames it is handed.
                get { return FrameComputingPriority.Ignore; }
            }

            public void ComputeFrame()
            {                
            }

            #endregion

            public IFrame GetFrame()
            {
                // Blocks with no timeout until ReceiveFrame has run at least once.
                _frameEvent.WaitOne();
                return _frame;
            }

            public void Dispose()
            {
                lock (_disposeLock)
                {
                    _frameEvent.Dispose();
                    _isDisposed = true;
                }
            }
        }

        public void Dispose()
        {
            if (_computer != null)
            {
                // Removed from the manager before disposal so it stops being a delivery target.
                _frameComputerManager.RemoveFrameComputer(_computer);
                _computer.Dispose();
                _computer = null;
            }
        }

        public IFrame GetFrame()
        {            
            if (_computer == null)
            {
                _computer = new SingleFrameComputer();
                _frameComputerManager.AddFrameComputer(_computer);
            }
            return _computer.GetFrame();
        }
    }
}
