using System;
using System.Threading;
using Fenreria.TreePattern;
using Fenreria.Interfaces.DataServer;
using static Fenreria.Interfaces.DataServer.ThreadPatternDelegate;

namespace Fenreria.Shared
{
    /// <summary>
    /// Implements a ThreaPattern Object that creates a Pre/Overwrite/PostWork 
    /// programming pattern wrapped around a thread and delegates for pre, over write, and post interception for overriding behaviors
    /// 
    /// Pre and post are optional... but a RunningFunction or Overridethread override is required when
    /// using this pattern
    /// 
    /// Also... Threads are protected from side crashes from doing anything, and instead report thier
    /// faults/exceptions back to a delegate supplied by the ctor
    /// </summary>
    public sealed class ThreadPattern : SingletonRefObject, IThreadPattern, IDisposable
    {
        /// <summary>
        /// Called only when ThreadPattern is Started
        /// </summary>
        public event TPMethod PreWork;

        /// <summary>
        /// Be sure to implement the PreWork so that a cancellable loop is used so that the
        /// Stop() is responsive
        /// </summary>
        public event TPMethod RunningFunction;

        /// <summary>
        /// Called only when ThreadPattern is stopped
        /// </summary>
        public event TPMethod PostWork;

        /// <summary>
        /// Standard Shared Exception Handler
        /// </summary>
        private event TPExceptionHandler ExceptionHandler;

        /// <summary>
        /// Shared counter across all instances; Interlocked gives each thread a distinct number in
        /// its name.
        /// </summary>
        private static int _threadPatternId;

        /// <summary>
        /// Will auto start the work routine to get everything transitioned to a paused state
        /// so that the client doesn't have to worry about it
        /// 
        /// Note that the exception handler is required to avoid silent failure
        /// </summary>
        /// <param name="name">To help with debugging and type referencing</param>
        /// <param name="handler">Exception handler</param>
        public ThreadPattern(string name, TPExceptionHandler handler)
        {
            CreateThread(name, handler, ThreadPriority.Normal);
        }

        private void CreateThread(string name, TPExceptionHandler handler, ThreadPriority priority)
        {
            // Both checks run before the thread starts, so an invalid argument leaves no thread
            // behind.
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("A name must be supplied for ThreadPattern construction");
            if (handler == null)
                throw new ArgumentNullException(
                        "A delegate for exception handling must be supplied for ThreadPattern construction");
            ExceptionHandler += handler;
            _runningThread = new Thread(ThreadLoop);
            var uniqueId = Interlocked.Increment(ref _threadPatternId);
            ThreadName = "ThreadPattern ID# " + uniqueId + " " + name;
            _runningThread.Name = ThreadName;
            _runningThread.Priority = priority;
            _runningThread.Start();
        }

        public ThreadPattern(string name, TPExceptionHandler handler, ThreadPriority priority)
        {
            CreateThread(name, handler, priority);
        }

        public bool IsRunning
        {
            // True from Run until Pause, Dispose or a caught exception.
            get { return (_stoppedRunningFunction == false); }
        }

        public string ThreadName { get; private set; }

        private Thread _runningThread;
        private readonly ManualResetEventSlim _postWorkDoneEvent = new ManualResetEventSlim(false);
        private readonly ManualResetEventSlim _preWorkDoneEvent = new ManualResetEventSlim(false);
        private readonly ManualResetEventSlim _startEvent = new ManualResetEventSlim(false);
        
        private bool _stoppedRunningFunction = true;
        private bool _stoppedThreadLoop;

        private readonly object _controlGate = new object(); // To deal with simultaneous control calls (Run/Dispose/Pause)
        private readonly object _stateGate = new object(); // To protect fields in isolation of control* safety

        /// <summary>
        /// Will start the running sequence supplied
        /// </summary>
        public void Run()
        {
            lock (_controlGate)
            {
                lock (_stateGate)
                {
                    // Running again while already running does nothing.
                    if (!_stoppedRunningFunction) return;

                    if (_stoppedThreadLoop)
                    {
                        throw new InvalidOperationException("Can't Run a dead thread");
                    }
                    if (RunningFunction == null)
                    {
                        // A missing body is reported to the handler, not thrown, and the pattern
                        // stays paused.
                        ExceptionHandler?.Invoke(new ArgumentNullException("No Thread body supplied"));
                        return;
                    }
                    _preWorkDoneEvent.Reset();
                    _postWorkDoneEvent.Reset();
                    _stoppedRunningFunction = false;
                    // The flag is cleared before the start event so the worker enters the running
                    // loop once PreWork completes.
                    _startEvent.Set();
                }
                // Polls every 200 ms so a worker that died during PreWork cannot hang Run; Run
                // returns only after PreWork finished or the loop stopped.
                while (!_stoppedThreadLoop && !_preWorkDoneEvent.Wait(TimeSpan.FromMilliseconds(200)))
                {
                }
            }
        }

        /// <summary>
        /// Will cleanly shut down the running funciton and give the calling thread locks on the
        /// shared data the function operates on
        /// 
        /// Two usages: Call this at the end of all client operations, or use the Stop/Start to provide
        /// mutual exclusion
        /// </summary>
        public void Pause()
        {
            // Taking the control lock keeps Pause from interleaving with Run or Dispose.
            lock (_controlGate)
            {
                lock (_stateGate)
                {
                    if (_stoppedRunningFunction || (_runningThread == null))
                    {
                        return;
                    }
                    // Reset before the flag so after PostWork the worker blocks again instead of
                    // looping into another PreWork.
                    _startEvent.Reset();
                    _stoppedRunningFunction = true;
                }
                // Blocks until PostWork finished, so on return the body is not executing and the
                // caller may touch shared data.
                while (!_stoppedThreadLoop && !_postWorkDoneEvent.Wait(TimeSpan.FromMilliseconds(200)))
                {
                }
            }
        }

        /// <summary>
        /// Will unblock any loops and thread processing in progress and thus thread status may change and
        /// PostWork may not be called.
        /// 
        /// Expected use: When client is done with thread.
        /// </summary>
        public void Dispose()
        {
            lock (_controlGate)
            {
                lock (_stateGate)
                {
                    // Repeated Dispose, or Dispose after a fault, only sets the start event so a
                    // worker still waiting can exit.
                    if (_stoppedThreadLoop)
                    {
                        _startEvent.Set();
                        return;
                    }
                }
                // Pause runs first so PostWork normally runs before the loop is ended; the control
                // lock is reentrant, so this nested call does not deadlock.
                Pause();
                lock (_stateGate)
                {
                    _stoppedThreadLoop = true;
                    _stoppedRunningFunction = true;
                    // Wakes the worker from its start wait so it sees the stop flag and leaves;
                    // Join then waits for it with no timeout.
                    _startEvent.Set();
                }
                _runningThread?.Join();
            }
        }

        #region Thread Operations
        /// <summary>
        /// The (low level/OS specific thread object.  Use this instead of a slot based thread implementation
        /// </summary>
        private void ThreadLoop()
        {
            // One pass is one Run/Pause cycle: wait for start, PreWork, repeat the body, PostWork.
            while (!_stoppedThreadLoop)
            {
                _startEvent.Wait();
                lock (_stateGate)
                {
                    // Checked under the lock after waking, because Dispose sets the start event
                    // only to end the loop.
                    if (_stoppedThreadLoop)
                        break;
                }
                if(PreWork != null)
                {
                    try
                    {
                        PreWork();
                    }
                    catch (Exception ex)
                    {
                        //See exception comment below
                        TryExceptionAndStop(ex);
                    }
                }
                // Set even when PreWork threw, so Run is released; the running loop then does not
                // run because the fault set the stop flag.
                _preWorkDoneEvent.Set();
                while (!_stoppedRunningFunction)
                {
                    try
                    {                        
                        RunningFunction?.Invoke(); // Notice resource lock -- the use of ManualResetEvents is to manage syncronization of resources.  So, this function will spend some
                        // time waiting for resource locks to reach consistency and then as they come available in the stream of operations 
                    }
                    catch(Exception ex)
                    {
                        //See exception comment below
                        TryExceptionAndStop(ex);
                    }
                    // Yields between calls so a body that returns at once does not monopolise the
                    // CPU.
                    Thread.Yield();
                }
                if (PostWork != null)
                {
                    try
                    {
                        PostWork();
                    }
                    catch (Exception ex)
                    {
                        //See exception comment below
                        TryExceptionAndStop(ex);
                    }
                }
                // Set even after a fault so a Pause waiting for PostWork is released.
                _postWorkDoneEvent.Set();
            }
            _stoppedThreadLoop = true;
        }

        // There is no normal case for a barfing thread... so the assumption is when it barfs its time to shut it down
        // Thats the purpose for this helper method
        private void TryExceptionAndStop(Exception ex)
        {
            // Any exception from PreWork, the body or PostWork ends the thread for good;
            // afterwards Run throws InvalidOperationException.
            lock (_stateGate)
            {
                _stoppedRunningFunction = true;
                _stoppedThreadLoop = true;
            }
            try
            {
                // Exceptions from the handler are swallowed so they cannot escape and crash the
                // worker thread.
                ExceptionHandler?.Invoke(ex);
            }
            catch
            {
            }
        }

        #endregion
    }
}
