using System;
using System.Threading;
using Fenreria.Interfaces;

namespace Fenreria.Shared
{
    // Adapts a stream so that it can be used by a FrameSource and its method 'GetRawFrame'
    // The process inside is: 
    // Caller calls GetRawFrame passing in the frame to be filled
    // GetRawFrame signals that the frame is available
    // Another thread wakes up in FillFrame and and off to the races
    public sealed class StreamAdapter : IDisposable
    {
        private readonly ManualResetEvent _frameAvailableEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _frameFilledEvent = new ManualResetEvent(false);
        private IRawFrame _frame;        
        private bool _frameAvailable;
        private bool _frameFilled;

        public void Dispose()
        {
            _frameAvailableEvent?.Dispose();
            _frameFilledEvent?.Dispose();
        }

        /// <summary>
        /// Sets both events with the flags cleared, so a blocked UseFrame returns false and the
        /// next FillFrame finds nothing to fill.
        /// </summary>
        public void Cancel()
        {
            _frameFilled = false;
            _frameAvailable = false;
            _frameFilledEvent.Set();
            _frameAvailableEvent.Set();
        }

        /// <summary>
        /// Never blocks: returns false at once unless UseFrame has offered a frame since the last
        /// fill or cancel.
        /// </summary>
        public bool FillFrame(Action<IRawFrame> fill)
        {
            if (fill == null)
                throw new ArgumentNullException(nameof(fill));            
            if(_frameAvailableEvent.WaitOne(0))
            {
                // Reset before checking the flag so one offered frame is filled at most once.
                _frameAvailableEvent.Reset();
                if (_frameAvailable && (_frame != null))
                {
                    _frameAvailable = false;
                    fill(_frame);
                    // The flag is set before the event so the woken UseFrame reads true.
                    _frameFilled = true;
                    _frameFilledEvent.Set();
                    return true;
                }
            }
            return false;
        }

        public bool IsWaitingForFill { get; private set; }

        /// <summary>
        /// Blocks the caller with no timeout until FillFrame fills the frame or Cancel is called;
        /// returns false when cancelled.
        /// </summary>
        public bool UseFrame(IRawFrame frame)
        {
            try
            {
                if (frame == null)
                    throw new ArgumentNullException(nameof(frame));
                // Cleared first so a leftover signal from a previous round or cancel cannot
                // release this wait early.
                _frameFilled = false;
                _frameFilledEvent.Reset();
                _frame = frame;
                _frameAvailable = true;
                IsWaitingForFill = true;
                _frameAvailableEvent.Set();
                _frameFilledEvent.WaitOne();
                return _frameFilled;
            }
            finally
            {
                IsWaitingForFill = false;
            }
        }
    }
}
