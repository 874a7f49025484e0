/*
 * Decides, frame by frame, whether logging should happen under a continuous, frame-count or timed
 * mode and an optional pass/fail filter. It ends a run by turning off every output of the
 * registered logger and, when StopRun is set, stopping the data source. Callers pass each write as
 * an action to LogIfEnabled, which counts frames itself, while a one-second timer ends timed runs.
 * Source status arrives through a start/stop router and logger state through a logger router; both
 * can start, pause or reset the run. Listeners get LogSubscriptionChanged for settings and
 * LogSubscriptionUpdated for the remainder.
 */
using EvsaLix.Extensions;
using Fenreria.Interfaces.Applications;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Logger;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Logger.Properties;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Timers;

namespace Fenreria.Logger
{
    public class LoggerSubscription : ILoggerSubscription, ISupportServerChange
    {
        #region Membership Data

        /// <summary>
        /// With these defaults, every frame is logged whether it passed or failed, until another
        /// mode is chosen.
        /// </summary>
        private LogSubscriptionModes _currMode = LogSubscriptionModes.CONTINUOUS;
        private LogPassFailModes _currPassFailMode = LogPassFailModes.LOG_PASSFAIL_BOTH;

        private readonly ServerChangeCollection<ILoggerSubscriptionChange> _callbackImp =
            new ServerChangeCollection<ILoggerSubscriptionChange>();

        /// <summary>
        /// Source whose status drives _running, and which EndRun stops when StopRun is set.
        /// </summary>
        private ISourceStartStop _sourceStartStop;

        /// <summary>
        /// Backs StopRun: whether the end of a run also stops the source.
        /// </summary>
        private bool _issueStop = true;

        /// <summary>
        /// Target frame count. Its setter rejects 0, and only Reset sets it to 0, for a moment.
        /// </summary>
        private uint _numFrames = 1;

        /// <summary>
        /// Frames or seconds left in the current run, depending on the mode; CONTINUOUS mode leaves
        /// it untouched.
        /// </summary>
        private uint _remaining = 1;

        /// <summary>
        /// Length of a timed run in seconds. A pause leaves it as set; the seconds left stay in
        /// _remaining.
        /// </summary>
        private uint _timeToLog = 10;

        /// <summary>
        /// Ticks once a second while a timed run is active; System.Timers.Timer raises Elapsed on a
        /// thread-pool thread.
        /// </summary>
        private readonly Timer _timer = new Timer(1000);

        private ILogger _logger;

        private readonly LoggerRouter _loggerRouter = new LoggerRouter();

        /// <summary>
        /// Set from the source status; the EventRefresh in the constructor supplies the first
        /// value.
        /// </summary>
        private bool _running = true;

        /// <summary>
        /// Set when EndRun asks the source to stop. While it is set, LogIfEnabled refuses every
        /// frame, and the next status other than Running clears it.
        /// </summary>
        private bool _stopping;
        private ISupportGetInterfaceX _dsTrunk;

        private ISupportGetInterfaceX _resultEngine;
        /// <summary>
        /// Resolved only when a pass/fail filter other than BOTH is chosen; LogIfEnabled reads it
        /// only in that case.
        /// </summary>
        private IMasterPassFail _masterPassFail;
        /// <summary>
        /// Wall-clock start of a timed run, shifted back after a pause.
        /// </summary>
        private DateTime _startTime;

        #endregion Membership Data

        #region Ctr/Dtr

        public LoggerSubscription(ICoreLogicTrunk trunk)
        {
            // The application gives the data source trunk and the result engine. The result engine
            // and the start/stop source are required, and a missing one throws.
            var application =
                ((ISupportGetInterfaceX)trunk).GetInterfaceX(ApplicationInterfaces.MAIN_APPLICATION.ToString()) as
                ISupportGetInterfaceX;

            _dsTrunk = application.GetInterfaceX(DataSourceInterfaces.DATA_SOURCE_TRUNK.ToString()) as
                ISupportGetInterfaceX;

            _resultEngine = application.GetInterfaceX(ResultEngineInterfaces.RESULT_ENGINE.ToString()) as ISupportGetInterfaceX;

            if (_resultEngine == null)
                throw new InvalidOperationException("Logger subscription is unable to get the result engine");

            _sourceStartStop = _dsTrunk.GetInterfaceX(DataSourceInterfaces.START_STOP_SOURCE.ToString()) as
                               ISourceStartStop;

            if (_sourceStartStop == null)
                throw new InvalidOperationException(
                    "LoggerSubscription is unable to find an ISourceStartStop in the trunk");

            // The router turns source status events into calls to
            // _sourceStartStopRouter_SourceStatusChange.
            var starRouter = new SourceStartStopChangeRouter();
            starRouter.SourceStatusChange += _sourceStartStopRouter_SourceStatusChange;
            if (!_sourceStartStop.AddCallback(starRouter))
                throw new InvalidOperationException("LoggerSubscription is unable to register for Source Change Events");

            // Add the initial status
            _sourceStartStop.EventRefresh(starRouter);


            // The handlers are wired here, but the logger router only hears events once a logger
            // is set through RegisteredLogger.
            _loggerRouter.LoggingChange += _loggerRouter_LoggingChange;
            _loggerRouter.LoggingErred += _loggerRouter_LoggingErred;
            _timer.Elapsed += _timer_Elapsed;
        }

        private void _loggerRouter_LoggingErred(object sender)
        {
            // A logging error while the source runs drops the countdown or frame count: the timer
            // stops and Reset restores the full count or time, so the next run starts over.
            if (_running && _currMode == LogSubscriptionModes.TIMED && _timer.Enabled)
            {
                _timer.Stop();
                Reset();
            }

            if (_running && _currMode == LogSubscriptionModes.NUM_FRAMES)
                Reset();
        }

        private void _loggerRouter_LoggingChange(object sender)
        {
            var logger = sender as ILogger;
            if (logger == null)
                throw new InvalidOperationException("Expected an ILogger here");

            // The timer is started only here, and only for a running source in TIMED mode whose
            // timer is not already ticking; otherwise the change is ignored.
            if (!_running || _currMode != LogSubscriptionModes.TIMED || _timer.Enabled)
                return;

            if (logger.BinaryLoggingOn
                || logger.NonBinaryLoggingOn || logger.ResultsLoggingOn || logger.CursorLoggingOn
                || logger.SummingLoggingOn || logger.Image2DLoggingOn || logger.Image3DLoggingOn)
            {
                // The start time is kept so the remainder comes from wall-clock time rather than
                // from counting ticks. After a pause it is set back by the seconds already logged,
                // so the run goes on with the seconds left.
                _startTime = DateTime.Now.AddSeconds((double)_remaining - _timeToLog);
                // Example: with Time 10 and 4 s left, _startTime lies 6 s in the past, so the next
                // tick computes 10 - 7 = 3 s left.
                _timer.Start();
            }
        }

        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The remaining time comes from the clock, so late ticks do not stretch the run. The
            // cast truncates: with 10 s set and 9.4 s elapsed, 0.6 becomes 0 and the run ends on
            // that tick.
            double remaining = _timeToLog - (DateTime.Now - _startTime).TotalSeconds;
            _remaining = (uint)Math.Max(0, remaining);

            if (_remaining == 0)
            {
                // EndRun disables the outputs and resets the time before the timer stops. The
                // listeners told below therefore already see the full time restored by Reset.
                EndRun();
                _timer.Stop();
            }

            _callbackImp.CallAll(cb => cb.LogSubscriptionUpdated(this));
        }

        private void _sourceStartStopRouter_SourceStatusChange(object sender)
        {
            var start = sender as ISourceStartStop;
            if (start == null)
                throw new InvalidOperationException("Expecting a ISourceStartStop here");

            // Any status other than Running counts as not running.
            _running = start.Status == DataSourceStatus.Running;

            if (!_running)
            {
                _timer.Stop();
                // A stop (the source gone: Unavailable) restores the full count or time. A pause
                // (Paused, what the source's Stop, its Pause button, leaves) keeps the count or
                // seconds left, so a 10 s run paused with 4 s left resumes with 4 s to go, and
                // the time to log stays 10 s.
                if (start.Status == DataSourceStatus.Unavailable)
                    Reset();

                // Clearing the flag here lets frames through again the next time the source runs,
                // after a stop that EndRun requested.
                _stopping = false;
                return;
            }

            // With no logger registered, there is nothing to resume.
            if (_logger == null)
                return;

            // When the source returns to Running, a timed run whose logger still has outputs on
            // restarts its countdown from the seconds left.
            _loggerRouter_LoggingChange(_logger);
        }

        private void Reset()
        {
            // Each field is zeroed first so the property setter's equality check cannot return
            // early; the setter then restores _remaining and notifies listeners. Example:
            // NumFrames 5 with 2 left goes to 0, then NumFrames = 5 sets _remaining back to 5.
            // CONTINUOUS has nothing to reset.
            switch (_currMode)
            {
                case LogSubscriptionModes.NUM_FRAMES:
                    uint numFrames = _numFrames;
                    _numFrames = 0;
                    NumFrames = numFrames;
                    break;
                case LogSubscriptionModes.TIMED:
                    uint time = _timeToLog;
                    _timeToLog = 0;
                    Time = time;
                    break;
            }
        }

        private void DisableLogging()
        {
            if (_logger == null)
                return;

            // All seven outputs go off; these are the same seven that _loggerRouter_LoggingChange
            // checks.
            _logger.BinaryLoggingOn = false;
            _logger.NonBinaryLoggingOn = false;
            _logger.ResultsLoggingOn = false;
            _logger.CursorLoggingOn = false;
            _logger.SummingLoggingOn = false;
            _logger.Image2DLoggingOn = false;
            _logger.Image3DLoggingOn = false;

            // When the logger asks for it, the access mode goes back to ACCESS_ERROR.
            // LoggingPersisterBase.InitializeFile answers that mode with FILE_EXISTS for a file
            // already on disk.
            if (_logger.ResetExistingLogFileAccessMode)
                _logger.ExistingLogFileAccessMode = LogFileAccessMode.ACCESS_ERROR;

            // Restores the full count or time for the next run.
            Reset();
        }

        #endregion Ctr/Dtr

        #region ILoggerSubscription Members

        public Dictionary<LogSubscriptionModes, string> SupscriptionModes
        {
            get
            {
                // Each call builds a new dictionary mapping every mode to its text from the
                // resources.
                var result = new Dictionary<LogSubscriptionModes, string>();
                result[LogSubscriptionModes.CONTINUOUS] = Resources.logSubscriptionModesContinuous;
                result[LogSubscriptionModes.NUM_FRAMES] = Resources.logSubscriptionModesNumFrames;
                result[LogSubscriptionModes.TIMED] = Resources.logSubscriptionModesTimed;

                return result;
            }
        }

        public LogSubscriptionModes LogMode
        {
            get
            {
                return _currMode;
            }

            set
            {
                if (_currMode == value)
                    return;

                _currMode = value;
                // A timed run's timer stops when the mode is left, so it cannot end a run of
                // another mode; coming back to timed starts it again if logging is on.
                _timer.Stop();
                // Switching mode reloads _remaining from that mode's target, so a partly used
                // count or time starts over; CONTINUOUS keeps the old value.
                switch (_currMode)
                {
                    case LogSubscriptionModes.NUM_FRAMES:
                        _remaining = _numFrames;
                        break;
                    case LogSubscriptionModes.TIMED:
                        _remaining = _timeToLog;
                        // Entering TIMED with outputs already on starts the full countdown at
                        // once.
                        if (_logger != null)
                            _loggerRouter_LoggingChange(_logger);
                        break;
                }

                _callbackImp.CallAll(cb => cb.LogSubscriptionChanged(this));
            }
        }

        public Dictionary<LogPassFailModes, string> PassFailModes
        {
            get
            {
                var result = new Dictionary<LogPassFailModes, string>();
                result[LogPassFailModes.LOG_PASSFAIL_BOTH] = Resources.logPassFailModesBoth;
                result[LogPassFailModes.LOG_PASSFAIL_PASS_ONLY] = Resources.logPassFailModesPassOnly;
                result[LogPassFailModes.LOG_PASSFAIL_FAIL_ONLY] = Resources.logPassFailModesFailOnly;

                return result;
            }
        }

        public LogPassFailModes PassFailMode
        {
            get
            {
                return _currPassFailMode;
            }

            set
            {
                if (_currPassFailMode == value)
                    return;

                _currPassFailMode = value;
                // Filtering needs the result engine's master pass/fail, which is fetched on every
                // change to a filtering mode.
                if (_currPassFailMode != LogPassFailModes.LOG_PASSFAIL_BOTH)
                {
                    _masterPassFail =
                        _resultEngine.GetInterfaceX(ResultEngineInterfaces.MASTER_PASSFAIL.ToString()) as
                        IMasterPassFail;
                    if (_masterPassFail == null)
                    {
                        // The mode falls back to BOTH before the throw, so LogIfEnabled never
                        // reads a missing _masterPassFail, and listeners are not told of the
                        // failed change.
                        _currPassFailMode = LogPassFailModes.LOG_PASSFAIL_BOTH;
                        throw new InvalidOperationException(
                            "LoggerSubscription is unable to determine pass/fail status");
                    }
                }

                _callbackImp.CallAll(cb => cb.LogSubscriptionChanged(this));
            }
        }

        public bool StopRun
        {
            get
            {
                return _issueStop;
            }

            set
            {
                if (_issueStop == value)
                    return;

                _issueStop = value;
                _callbackImp.CallAll(cb => cb.LogSubscriptionChanged(this));
            }
        }

        /// <remarks>
        /// Setting the number of frames to 0 is illogal and will cause nothing to happen
        /// </remarks>
        public uint NumFrames
        {
            get
            {
                return _numFrames;
            }

            set
            {
                // 0 is ignored, so outside Reset a frame run always has at least one frame.
                if (value == 0)
                    return;

                if (_numFrames == value)
                    return;

                _numFrames = value;
                // In another mode only the target changes; _remaining takes it up when NUM_FRAMES
                // is next selected.
                if (_currMode == LogSubscriptionModes.NUM_FRAMES)
                    _remaining = _numFrames;
                _callbackImp.CallAll(cb => cb.LogSubscriptionChanged(this));
            }
        }

        public uint Time
        {
            get
            {
                return _timeToLog;
            }

            set
            {
                if (_timeToLog == value)
                    return;

                // The equality check comes before the clamp, so Time = 0 with 10 set stores 1 s.
                value = Math.Max(value, 1);
                _timeToLog = value;
                // As with NumFrames, _remaining follows the new value only in TIMED mode.
                if (_currMode == LogSubscriptionModes.TIMED)
                    _remaining = _timeToLog;
                _callbackImp.CallAll(cb => cb.LogSubscriptionChanged(this));
            }
        }

        public bool LogIfEnabled(Action logAction)
        {
            // A stop requested by EndRun is still pending, so frames that arrive before the source
            // stops are dropped.
            if (_stopping)
                return false;

            var logging = true;
            // FAIL_ONLY logs failed frames and PASS_ONLY logs passed frames, according to the
            // master pass/fail at the moment of the call.
            if (_currPassFailMode != LogPassFailModes.LOG_PASSFAIL_BOTH)
            {
                logging = (_currPassFailMode == LogPassFailModes.LOG_PASSFAIL_FAIL_ONLY)
                              ? !_masterPassFail.Passed
                              : _masterPassFail.Passed;
            }

            if (!logging)
                return false;

            var doLog = false;
            var done = false;
            switch (_currMode)
            {
                case LogSubscriptionModes.CONTINUOUS:
                    doLog = true;
                    break;
                case LogSubscriptionModes.NUM_FRAMES:
                    // Example with NumFrames 3: calls one and two log. Call three logs, brings
                    // _remaining to 0 and ends the run after the action.
                    if (_remaining > 0)
                        doLog = true;

                    if (--_remaining == 0)
                        done = true;

                    // Listeners see the new remainder after every counted frame.
                    _callbackImp.CallAll(cb => cb.LogSubscriptionUpdated(this));
                    break;
                case LogSubscriptionModes.TIMED:
                    // Timed runs only check the remainder here; the timer is what ends them.
                    doLog = _remaining != 0;
                    break;
            }

            // The action runs before EndRun, so the last frame of a counted run is still written
            // before the outputs turn off.
            if (doLog)
                logAction();

            if (done)
                EndRun();

            return doLog;
        }

        private void EndRun()
        {
            // Outputs go off first. The stop then runs on a thread-pool task, so the caller,
            // whether the timer or the frame path, does not wait for the source.
            DisableLogging();

            if (_issueStop)
                Task.Run(() =>
                {
                    // _stopping is set before Stop, so frames arriving while the source shuts down
                    // are refused; the status handler clears it again.
                    _stopping = true;
                    _sourceStartStop.Stop();
                }).Forget();
        }

        /// <summary>
        /// Frames or seconds left; in CONTINUOUS mode it keeps whatever value it last held.
        /// </summary>
        public uint Remainder
        {
            get
            {
                return _remaining;
            }
        }

        public ILogger RegisteredLogger
        {
            set
            {
                // The router moves from the old logger to the new one, so events from a replaced
                // logger no longer reach this subscription.
                if (_logger != null)
                {
                    _logger.RemoveCallback(_loggerRouter);
                }
                if (!value.AddCallback(_loggerRouter))
                {
                    throw new InvalidOperationException("LoggerSubscription is unable to register for log change events");
                }

                _logger = value;
                // The new logger is checked at once, so a timed run starts if its outputs are
                // already on.
                _loggerRouter_LoggingChange(_logger);
            }
        }

        #endregion ILoggerSubscription Members

        #region ISupportServerChange Members

        public bool AddCallback(IServerChange callback)
        {
            var lsc = callback as ILoggerSubscriptionChange;
            return _callbackImp.AddCallback(lsc);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            var lsc = callback as ILoggerSubscriptionChange;

            return _callbackImp.RemoveCallback(lsc);
        }

        public void EventRefresh(IServerChange callback)
        {
            // A new listener gets both the settings and the current remainder; other callback
            // types are ignored.
            var lsc = callback as ILoggerSubscriptionChange;
            if (lsc != null)
            {
                lsc.LogSubscriptionChanged(this);
                lsc.LogSubscriptionUpdated(this);
            }
        }

        #endregion ISupportServerChange Members
    }
}
