using System;
using System.Threading;
using Fenreria.Shared.Routers;
using Fenreria.Interfaces;

namespace Fenreria.Shared
{
    /// <summary>
    /// A WaitHandle that signals when the TaskCanceler gets canceled
    /// </summary>
    public class TaskCancelerWaitHandle : WaitHandle
    {
        // This router will send a cancel message to anyone who
        // wishes to receive.
        private readonly CancelRouter _router = new CancelRouter();
        private IDisposable _registrationDisposable;
        
        private ManualResetEventSlim _waitEvent = new ManualResetEventSlim(false);

        /// <summary>
        /// Creates a wait handle based on a cancelator
        /// </summary>
        public TaskCancelerWaitHandle(TaskCanceler taskCanceler)
        {
            // The base handle shares the slim event's kernel handle, so WaitHandle.WaitAny and
            // similar APIs see the same signal as WaitOne.
            SafeWaitHandle = _waitEvent.WaitHandle.SafeWaitHandle;
            _router.Canceled += (sender, args) =>
                                {
                                    // A cancel can arrive from another thread after Dispose; the
                                    // null check and catch make that late signal harmless.
                                    try
                                    {
                                        _waitEvent?.Set();
                                    }
                                    catch (ObjectDisposedException)
                                    {
                                        // Do not care if we've been disposed
                                    }
                                };
            _registrationDisposable = taskCanceler.Register(_router);
        }

        /// <summary>
        /// The TaskCanceler is a bit complicated in its detection.  Instead of worrying about it, let 
        /// the event signal and then just walk away.
        /// </summary>
        /// <param name="millisecondsTimeout">Time to wait for the event</param>
        /// <param name="exitContext">Ignored</param>
        /// <returns>true if the event handle was set, false if a timeout occurred</returns>
        public override bool WaitOne(int millisecondsTimeout, bool exitContext)
        {
            // Waits on the slim event directly, which can spin briefly before blocking;
            // exitContext is ignored.
            return _waitEvent.Wait(millisecondsTimeout);
        }

        protected override void Dispose(bool explicitDisposing)
        {
            if (explicitDisposing)
            {
                // The registration is removed before the event is disposed to narrow the window
                // for a late Set.
                _registrationDisposable?.Dispose();
                _waitEvent?.Dispose();
                _waitEvent = null;
                _registrationDisposable = null;
            }
            base.Dispose(explicitDisposing);
        }
    }
}
