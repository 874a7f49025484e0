/*
 * Tracks whether a set of registered result processors is busy by comparing how many have finished
 * the current run with how many are registered. All processors report through one shared router,
 * whose start and finish events carry a DateTime naming the run. Listeners added through
 * AddCallback hear ProcessingStarted as a run begins and ProcessingFinished once the count shows
 * idle. Counts and run time change under one lock, and listeners are called after it is released.
 */
using System;

using Fenreria.TreePattern.Interfaces;
using Fenreria.Shared;
using Fenreria.Shared.Routers.ResultEngine;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.ResultEngine
{
    public class ProcessorMonitor : IMonitorProcesses, ISupportServerChange
    {
        private readonly ServerChangeCollection<IResultProcessingChange> _monitors = new ServerChangeCollection<IResultProcessingChange>();
        private DateTime? _currDatetime;
        /// <summary>
        /// Processing is derived from these two and never stored: busy while _numFinished &lt;
        /// _numRegistered.
        /// </summary>
        private int _numFinished;
        private int _numRegistered;

        private readonly object _processingLock = new object();
        private readonly ResultProcessingChangeRouter _router = new ResultProcessingChangeRouter();

        #region constructors

        public ProcessorMonitor()
        {
            _router.ProcessingStart += ProcessingStart;
            _router.ProcessingFinish += ProcessingFinish;            
        }

        #endregion

        #region ISupportServerChange Members

        public bool AddCallback(IServerChange callback)
        {
            return _monitors.AddCallback(callback as IResultProcessingChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _monitors.RemoveCallback(callback as IResultProcessingChange);
        }

        /// <summary>
        /// Sends one listener only the current state: ProcessingFinished when idle,
        /// ProcessingStarted when busy. A null callback returns with no call.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            IResultProcessingChange cb = (IResultProcessingChange)callback;
            if (cb == null)
            {
                return;
            }
            if (Processing == false)
            {
                cb.ProcessingFinished(this);
            }
            else
            {
                cb.ProcessingStarted(this);
            }
        }

        #endregion

        #region IMonitorProcesses Members

        public void Register(ISupportServerChange processor)
        {
            if (processor.AddCallback(_router) == false)
            {
                throw new InvalidOperationException("ProcessorMonitor failed to register with the result processor");
            }
            lock (_processingLock)
            {
                // Example: busy at 1 finished of 2, registering gives 1 of 3, so the run also
                // waits for the new processor; idle at 2 of 2 gives 3 of 3.
                bool idle = Processing == false;
                ++_numRegistered;
                // A new processor counts as already finished when idle, so registering while idle
                // does not make Processing true.
                if (idle)
                {
                    ++_numFinished;
                }
            }
        }

        /// <summary>
        /// Counts change only if the router was actually removed. Removing can end a run: 1
        /// finished of 2 becomes 1 of 1, so the run time is cleared and ProcessingFinished is sent.
        /// _numFinished is not lowered, so idle 2 of 2 becomes 2 of 1.
        /// </summary>
        public void UnRegister(ISupportServerChange processor)
        {
            if (processor.RemoveCallback(_router))
            {
                bool finished = false;
                lock (_processingLock)
                {
                    bool wasProcessing = Processing;
                    --_numRegistered;
                    if (wasProcessing && Processing == false)
                    {
                        _currDatetime = null;
                        finished = true;
                    }
                }
                if (finished)
                {
                    _monitors.CallAll(cb => cb.ProcessingFinished(this));
                }
            }
        }

        public bool Processing
        {
            get
            {
                return _numFinished < _numRegistered;
            }
        }
        #endregion

 

        /// <summary>
        /// A finish counts only if its DateTime matches the current run; a non-DateTime sender
        /// reads as DateTime.MinValue. Whenever the counts then show idle, listeners hear
        /// ProcessingFinished, even if this event was not counted. Example: run T, 2 registered;
        /// the first finish(T) gives 1 of 2 and no call, the second gives 2 of 2 and notifies.
        /// </summary>
        private void ProcessingFinish(object sender)
        {
            bool processing = false;            

            lock(_processingLock)
            {
                DateTime dTime = sender as DateTime? ?? DateTime.MinValue;
                DateTime? currTime = _currDatetime;
                if (dTime == currTime)
                {
                    ++_numFinished;
                }
                if (Processing == false)
                {
                    _currDatetime = null;
                    processing = true;
                }
            }
            
            if (processing)
            {
                _monitors.CallAll(cb => cb.ProcessingFinished(this));
            }
        }

        /// <summary>
        /// A new DateTime starts a new run: _numFinished drops to 0, so earlier finishes stop
        /// counting. ProcessingStarted goes out if the monitor was idle before the event or is
        /// still idle after it, as with nobody registered; a repeat start while busy sends nothing.
        /// </summary>
        private void ProcessingStart(object sender)
        {
            bool processing = false;
            try
            {
                lock (_processingLock)
                {
                    DateTime dTime = sender as DateTime? ?? DateTime.MinValue;

                    DateTime? currTime = _currDatetime;
                    if (currTime != dTime)
                    {
                        if (Processing == false)
                        {
                            processing = true;
                        }
                        _numFinished = 0;
                        _currDatetime = dTime;
                    }
                    if (Processing == false)
                    {
                        processing = true;
                    }
                }
            }
            finally
            {
                if (processing)
                {
                    _monitors.CallAll(cb => cb.ProcessingStarted(this));
                }
            }
        }
    }
}
