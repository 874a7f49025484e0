/*
 * Decides, frame by frame, whether a frame is logged, and ends a logging run by turning off the
 * logger's outputs and, when StopRun is set, stopping the data source. Continuous mode logs every
 * frame, NumFrames mode counts frames down, and Time mode uses a one-second timer that counts
 * seconds down from the moment the data source is running and some logging output is on. Data
 * source status, logger changes and logger errors arrive through router callbacks and start, stop
 * or reset the countdown. An optional pass/fail filter reads the result engine's master pass/fail
 * state. Every settings change and countdown tick is sent to registered ILoggerSubscriptionChange
 * callbacks.
 */
using EvsaLix.Application;
using EvsaLix.Diagnostics.Logger;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Applications;
using Fenreria.Interfaces.EvsaLix.Threads;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.Logger;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Logger.Properties;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace Fenreria.Logger
{
    public class LoggerSubscription : ILoggerSubscription, ISupportServerChange
    {
        LogSubscriptionModes _currMode = LogSubscriptionModes.Continuous;
        LogPassFailModes _currPassFailMode = LogPassFailModes.None;

        ISourceStartStop _sourceStartStop;
        ILogger _logger;
        /// <summary>
        /// Mirrors whether the data source last reported Running; the timer only starts and errors
        /// only reset while this is true.
        /// </summary>
        bool _running = true;
        bool _issueStop = true;

        /// <summary>
        /// Set just before EndRun asks the data source to stop and cleared when the source reports
        /// it is no longer running, so frames arriving in between are not logged.
        /// </summary>
        bool _stopping;
        ISupportGetInterfaceX _dsTrunk;
        ISupportGetInterfaceX _resultEngine;
        IMasterPassFail _masterPassFail;

        uint _numFrames = 1;
        /// <summary>
        /// Frames or seconds left in the current run; Remainder exposes it, and a mode change or
        /// Reset sets it back to the configured amount.
        /// </summary>
        uint _remaining = 1;

        uint _timeToLog = 10;
        DateTime _startTime;

        /// <summary>
        /// Fires every 1000 ms while a timed run is active; _timer_Elapsed recomputes the seconds
        /// left from _startTime.
        /// </summary>
        System.Timers.Timer _timer = new System.Timers.Timer(1000);
        LoggerRouter _loggerRouter = new LoggerRouter();
        ServerChangeCollection<ILoggerSubscriptionChange> _callbackImp = new ServerChangeCollection<ILoggerSubscriptionChange>();

        public LoggerSubscription(ICoreLogicTrunk trunk)
        {
            ISupportGetInterfaceX appTrunk = trunk.GetInterfaceX(ApplicationInterfaces.IApplication.ToString()) as ISupportGetInterfaceX;
            _dsTrunk = appTrunk.GetInterfaceX(DataSourceInterfaces.IDataSourceCoreLogicTrunk.ToString()) as ISupportGetInterfaceX;
            _resultEngine = appTrunk.GetInterfaceX(ResultEngineInterfaces.IResultEngineCoreLogicTrunk.ToString()) as ISupportGetInterfaceX;
            // A missing result engine is fatal here because PassFailMode needs it to find the
            // master pass/fail state.
            if (null == _resultEngine) throw new InvalidOperationException("Logger subscription is unable to get the result engine");

            _sourceStartStop = _dsTrunk.GetInterfaceX(DataSourceInterfaces.IDataSourceManager.ToString()) as ISourceStartStop;
            if (_sourceStartStop == null)
                throw new InvalidOperationException("LoggerSubscription is unable to find an ISourceStartStop in the trunk");
            SourceStartStopChangeRouter router = new SourceStartStopChangeRouter();
            router.SourceStatusChange += new Fenreria.Interfaces.Events.Void_Object(_sourceStartStopRouter_SourceStatusChange);
            if (!_sourceStartStop.AddCallback(router))
                throw new InvalidOperationException("LoggerSubscription is unable to register for Source Change Events");
            // Asks the data source to refresh this router, so the handler can learn the current
            // status without waiting for the next change.
            _sourceStartStop.EventRefresh(router);

            _loggerRouter.LoggingChange += new Fenreria.Interfaces.Events.Void_Object(_loggerRouter_LoggingChange);
            _loggerRouter.LoggingErred += new Fenreria.Interfaces.Events.Void_Object(_loggerRouter_LoggingErred);
            _timer.Elapsed += new ElapsedEventHandler(_timer_Elapsed);
        }

        void _loggerRouter_LoggingErred(object sender)
        {
            // In Time mode a logging error stops the countdown and restores the full time, and in
            // NumFrames mode it restores the full frame count.
            if (_running && _currMode == LogSubscriptionModes.Time && _timer.Enabled)
            {
                _timer.Stop();
                Reset();
            }
            if (_running && _currMode == LogSubscriptionModes.NumFrames)
            {
                Reset();
            }
        }

        void _loggerRouter_LoggingChange(object sender)
        {
            ILogger logger = sender as ILogger;
            if (null == logger) throw new InvalidOperationException("Expected an ILogger here");
            // Starts a timed run only while the source is running in Time mode and no countdown is
            // already active.
            if (!_running || _currMode != LogSubscriptionModes.Time || _timer.Enabled) return;
            if (logger.BinaryLoggingOn ||
                logger.NonBinaryLoggingOn ||
                logger.ResultsLoggingOn ||
                logger.CursorLoggingOn ||
                logger.SummingLoggingOn ||
                logger.Image2DLoggingOn ||
                logger.Image3DLoggingOn)
            {
                _startTime = DateTime.Now;
                _timer.Start();
            }
        }

        void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // For example, with _timeToLog 10 and 3.6 s elapsed this gives 6.4, stored as 6; after
            // 10.4 s it gives -0.4, clamped to 0, which ends the run.
            double remaining = (double)_timeToLog - System.DateTime.Now.Subtract(_startTime).TotalSeconds;
            _remaining = (uint)Math.Max(0, remaining);

            if (_remaining == 0)
            {
                EndRun();
                _timer.Stop();
            }

            // Listeners get an update every tick, including the tick that ends the run.
            _callbackImp.CallAll(cb => { cb.LogSubscriptionUpdated(this); });
        }

        void _sourceStartStopRouter_SourceStatusChange(object sender)
        {
            ISourceStartStop sm = sender as ISourceStartStop;
            if (null == sm) throw new InvalidOperationException("Expecting a ISourceStartStop here");

            _running = sm.Status == DataSourceStatus.Running;
            if (!_running)
            {
                _timer.Stop();
                // A stopped source cancels the current run, restores the full count or time, and
                // allows logging again for the next run.
                Reset();
                _stopping = false;
            }
            else
            {
                if (_logger == null)
                    return;
                // Back in the running state, a timed countdown may start if logging outputs are
                // already on.
                _loggerRouter_LoggingChange(_logger);
            }
        }

        /// <summary>
        /// Assigning through the property setters instead of the fields makes the setters reset
        /// _remaining and notify listeners. Zeroing the field first gets past each setter's
        /// equality check, and the stored value is never 0, because NumFrames rejects 0 and Time
        /// raises it to at least 1.
        /// </summary>
        void Reset()
        {
            switch (_currMode)
            {
                case LogSubscriptionModes.NumFrames:
                    {
                        uint timeBack = _numFrames;
                        _numFrames = 0;
                        NumFrames = timeBack;
                    }
                    break;
                case LogSubscriptionModes.Time:
                    {
                        uint timeBack = _timeToLog;
                        _timeToLog = 0; //forces change event
                        Time = timeBack;
                    }
                    break;
            }
        }

        /// <summary>
        /// Switches every logger output off, clears Overwrite only when the logger's ClearOverwrite
        /// is set, and then restores the run's count or time.
        /// </summary>
        void DisableLogging()
        {
            if (_logger == null)
                return;

            _logger.BinaryLoggingOn = false;
            _logger.NonBinaryLoggingOn = false;
            _logger.ResultsLoggingOn = false;
            _logger.CursorLoggingOn = false;
            _logger.SummingLoggingOn = false;
            _logger.Image2DLoggingOn = false;
            _logger.Image3DLoggingOn = false;
            if (_logger.ClearOverwrite)
                _logger.Overwrite = false;
            Reset();
        }

        public Dictionary<LogSubscriptionModes, string> SupscriptionModes
        {
            get
            {
                Dictionary<LogSubscriptionModes, string> modes = new Dictionary<LogSubscriptionModes, string>();
                modes[LogSubscriptionModes.Continuous] = Resources.logSubscriptionModesContinuous;
                modes[LogSubscriptionModes.NumFrames] = Resources.logSubscriptionModesNumFrames;
                modes[LogSubscriptionModes.Time] = Resources.logSubscriptionModesTimed;
                return modes;
            }
        }
        public LogSubscriptionModes LogMode
        {
            get { return _currMode; }
            set
            {
                // Continuous mode leaves _remaining as it was; the other two modes load their
                // configured amount.
                if (_currMode == value) return;

                _currMode = value;
                // A timed run's timer stops when the mode is left, so it cannot end a run of
                // another mode; coming back to timed starts it again if logging is on.
                _timer.Stop();
                switch (_currMode)
                {
                    case LogSubscriptionModes.NumFrames:
                        _remaining = _numFrames;
                        break;
                    case LogSubscriptionModes.Time:
                        _remaining = _timeToLog;
                        if (_logger != null)
                            _loggerRouter_LoggingChange(_logger);
                        break;
                }
                _callbackImp.CallAll(cb => { cb.LogSubscriptionChanged(this); });
            }
        }
        public Dictionary<LogPassFailModes, string> PassFailModes
        {
            get
            {
                Dictionary<LogPassFailModes, string> modes = new Dictionary<LogPassFailModes, string>();
                modes[LogPassFailModes.None] = Resources.logPassFailModesBoth;
                modes[LogPassFailModes.PassOnly] = Resources.logPassFailModesPassOnly;
                modes[LogPassFailModes.FailOnly] = Resources.logPassFailModesFailOnly;
                return modes;
            }
        }
        public LogPassFailModes PassFailMode
        {
            get { return _currPassFailMode; }
            set
            {
                if (_currPassFailMode == value) return;
                _currPassFailMode = value;
                if (_currPassFailMode != LogPassFailModes.None)
                {
                    _masterPassFail = _resultEngine.GetInterfaceX(ResultEngineInterfaces.IMasterPassFail.ToString()) as IMasterPassFail;
                    if (null == _masterPassFail)
                    {
                        // The mode reverts before the exception, so LogIfEnabled only reads
                        // _masterPassFail while a filter mode is set and the interface was found.
                        _currPassFailMode = LogPassFailModes.None;
                        throw new InvalidOperationException("LoggerSubscription is unable to determine pass/fail status");
                    }
                }
                _callbackImp.CallAll(cb => { cb.LogSubscriptionChanged(this); });
            }
        }

        public bool StopRun
        {
            get { return _issueStop; }
            set
            {
                if (_issueStop == value) return;

                _issueStop = value;
                _callbackImp.CallAll(cb => { cb.LogSubscriptionChanged(this); });
            }
        }
        public uint NumFrames
        {
            get { return _numFrames; }
            set
            {
                // Zero is ignored, so the frame count is always at least 1.
                if (value == 0 || _numFrames == value) return;

                _numFrames = value;
                if (_currMode == LogSubscriptionModes.NumFrames)
                    _remaining = _numFrames;
                _callbackImp.CallAll(cb => { cb.LogSubscriptionChanged(this); });
            }
        }

        public uint Time
        {
            get { return _timeToLog; }
            set
            {
                if (_timeToLog == value) return;
                // Values below 1 become 1; the equality check runs on the raw value, so setting 0
                // when the time is already 1 still raises a change event.
                value = Math.Max(value, 1);

                _timeToLog = value;
                if (_currMode == LogSubscriptionModes.Time)
                    _remaining = _timeToLog;
                _callbackImp.CallAll(cb => { cb.LogSubscriptionChanged(this); });
            }
        }

        /// <summary>
        /// Ask the logger what to do on the new frame
        /// </summary>
        /// <returns>T:save the frame  F:just ignore it</returns>
        public bool LogIfEnabled(Action logAction)
        {
            //do not save if the DS is stopping
            if (_stopping) 
                return false;
            bool okToLog = true;
            if (_currPassFailMode != LogPassFailModes.None)
            {
                //true: logPassFailModesFailOnly; false: logPassFailModesPassOnly
                okToLog = (_currPassFailMode == LogPassFailModes.FailOnly) ?
                        !_masterPassFail.Passed : _masterPassFail.Passed;
            }

            if (!okToLog)
                return false;

            bool issueLog = false;
            bool issueEndRun = false;

            switch (_currMode)
            {
                case LogSubscriptionModes.Continuous:
                    {
                        issueLog = true;
                        break;
                    }
                case LogSubscriptionModes.NumFrames:
                    {
                        if (_remaining > 0)
                        {
                            issueLog = true;
                        }
                        // With NumFrames 3, frames 1 and 2 log and bring _remaining to 2 and 1;
                        // frame 3 logs, brings it to 0 and ends the run, and EndRun's Reset loads
                        // 3 again.
                        if (--_remaining == 0)
                            issueEndRun = true;

                        _callbackImp.CallAll(cb => { cb.LogSubscriptionUpdated(this); });
                        break;
                    }
                case LogSubscriptionModes.Time:
                    {
                        // Time mode only checks the countdown; the timer, not this method, ends
                        // the run.
                        issueLog = _remaining != 0;
                        break;
                    }
            }
            // The frame is logged before EndRun switches the outputs off, so the last counted
            // frame is still written.
            if (issueLog)
                logAction.Invoke();
            if (issueEndRun)
                EndRun();
            return issueLog;
        }

        private void EndRun()
        {
            DisableLogging();
            if (_issueStop)
            {
                // The stop runs on a Task.Run task that is not waited for, so EndRun returns to
                // the frame or timer thread without blocking. _stopping is set inside that task,
                // just before the stop request.
                Task.Run(() =>
                {
                    _stopping = true;
                    _sourceStartStop.Stop();
                }).Forget();
            }
        }

        public uint Remainder
        {
            get { return _remaining; }
        }

        public ILogger RegisteredLogger
        {
            set
            {
                //Remove self as callback from old logger
                if (_logger != null)
                {
                    // Detaches from the previous logger so its events no longer drive this
                    // subscription.
                    _logger.RemoveCallback(_loggerRouter);
                }
                if (!value.AddCallback(_loggerRouter))
                    throw new InvalidOperationException("LoggerSubscription is unable to register for log change events");
                _logger = value;
                // A newly registered logger whose outputs are already on can start a timed run at
                // once.
                _loggerRouter_LoggingChange(_logger);
            }
        }
        #region ISupportServerChange
        public bool AddCallback(IServerChange callback)
        {
            // A callback that is not an ILoggerSubscriptionChange is passed on as null.
            return _callbackImp.AddCallback(callback as ILoggerSubscriptionChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbackImp.RemoveCallback(callback as ILoggerSubscriptionChange);
        }

        public void EventRefresh(IServerChange callback)
        {
            ILoggerSubscriptionChange cbo = callback as ILoggerSubscriptionChange;
            if (cbo != null)
            {
                // A new listener gets both the settings and the current countdown; other callback
                // types get nothing.
                cbo.LogSubscriptionChanged(this);
                cbo.LogSubscriptionUpdated(this);
            }
        }
        #endregion
    }
}
