/*
 * Exposes the core logger's per-type file names, on/off switches and subscription mode to
 * automation callers. The constructor resolves the log trunk from the given trunk. The logger and
 * subscription objects are looked up from that trunk lazily, on first use, and then cached. Each
 * public member translates an automation enum value into the matching core property or mode
 * through a switch. Adding a value to ALoggerTypes or ALoggerSubscriptionTypes therefore needs a
 * new case in each switch that handles that enum.
 */
using Fenreria.Interfaces.Logger;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Automation
{
    public class AutomationLogger : SingletonRefObject, IALogger
    {
        private readonly ICoreLogicTrunk _logTrunk;
        private  ILogger _logger;
        private  ILoggerSubscription _subscription;

        public AutomationLogger(ICoreLogicTrunk trunk)
        {
            // Fails at construction when the log trunk is not found, unlike the logger and
            // subscription objects, which are only checked when first used.
            _logTrunk = (ICoreLogicTrunk)trunk.GetInterfaceX( LoggerInterfaces.LOG_TRUNK.ToString());
            if(_logTrunk == null)
                throw new AutomationCoreCorruptionException(LoggerInterfaces.LOG_TRUNK.ToString());
        }
        public void SetLogName(ALoggerTypes loggerType, string name)
        {
            // An ALoggerTypes value with no case here is ignored without error.
            switch(loggerType)
            {
                case ALoggerTypes.BINARY   : Logger.BinaryFileName = name;break;
                case ALoggerTypes.RESULTS  : Logger.ResultsFileName = name;break;
                case ALoggerTypes.SUM      : Logger.SummingFileName = name;break;
                case ALoggerTypes.CURSOR   : Logger.CursorFileName = name;break;
                case ALoggerTypes.ASCII    : Logger.NonBinaryFileName = name;break;
            }
        }
        public string GetLogName(ALoggerTypes loggerType)
        {
            switch(loggerType)
            {
                case ALoggerTypes.BINARY: return Logger.BinaryFileName;
                case ALoggerTypes.RESULTS: return Logger.ResultsFileName;
                case ALoggerTypes.SUM: return Logger.SummingFileName; 
                case ALoggerTypes.CURSOR: return Logger.CursorFileName; 
                case ALoggerTypes.ASCII: return Logger.NonBinaryFileName; 
                // Unmatched types yield an empty string rather than throwing.
                default: return string.Empty;
            }
        }
        public void EnableLogging(ALoggerTypes loggerType, bool onOff)
        {
            // Append mode is set on every call, before the type is checked, so it is also set when
            // turning logging off or for an unmatched type.
            Logger.ExistingLogFileAccessMode = LogFileAccessMode.Append;
            switch(loggerType)
            {
                case ALoggerTypes.BINARY  : Logger.BinaryLoggingOn = onOff; break;
                case ALoggerTypes.RESULTS : Logger.ResultsLoggingOn = onOff; break;
                case ALoggerTypes.SUM     : Logger.SummingLoggingOn = onOff; break;
                case ALoggerTypes.CURSOR  : Logger.CursorLoggingOn = onOff; break;
                case ALoggerTypes.ASCII   : Logger.NonBinaryLoggingOn = onOff; break;
            }
        }
        public bool LoggingEnabled(ALoggerTypes loggerType)
        {
            switch(loggerType)
            {
                case ALoggerTypes.BINARY: return Logger.BinaryLoggingOn;
                case ALoggerTypes.RESULTS: return Logger.ResultsLoggingOn;
                case ALoggerTypes.SUM: return Logger.SummingLoggingOn; 
                case ALoggerTypes.CURSOR: return Logger.CursorLoggingOn; 
                case ALoggerTypes.ASCII: return Logger.NonBinaryLoggingOn; 
                // Unmatched types report logging as off.
                default: return false;
            }
        }

        public ALoggerSubscriptionTypes LoggerSubscription
        {
            get
            {
                // A core mode with no automation counterpart throws rather than returning a
                // default, so a new core mode needs a case here.
                switch (Subscription.LogMode)
                {
                    case LogSubscriptionModes.CONTINUOUS: return ALoggerSubscriptionTypes.CONTINUOUS;
                    case LogSubscriptionModes.NUM_FRAMES: return ALoggerSubscriptionTypes.FRAMES;
                    case LogSubscriptionModes.TIMED: return ALoggerSubscriptionTypes.TIME;
                    default: throw new System.InvalidOperationException("Unknown LogSubscriptionMode returned to AutomationLogger: " + Subscription.LogMode.ToString());
                }

            }
            set
            {
                // Values with no case leave the current mode unchanged.
                switch (value)
                {
                    case ALoggerSubscriptionTypes.CONTINUOUS: Subscription.LogMode = LogSubscriptionModes.CONTINUOUS; break;
                    case ALoggerSubscriptionTypes.FRAMES: Subscription.LogMode = LogSubscriptionModes.NUM_FRAMES; break;
                    case ALoggerSubscriptionTypes.TIME: Subscription.LogMode = LogSubscriptionModes.TIMED; break;
                }
            }
        }

        /// <summary>
        /// Passed straight through to the subscription without any range check.
        /// </summary>
        public uint Frames
        {
            get { return Subscription.NumFrames; }
            set { Subscription.NumFrames = value; }
        }

        public uint Time
        {
            get { return Subscription.Time; }
            set { Subscription.Time = value; }
        }

        /// <summary>
        /// Resolves the core logger on first access and caches it. A failed lookup throws
        /// AutomationCoreCorruptionException, and because nothing is cached it is retried on the
        /// next access.
        /// </summary>
        private ILogger Logger
        {
            get
            {
                if (_logger != null)
                    return _logger;

                _logger = (ILogger)_logTrunk.GetInterfaceX(LoggerInterfaces.LOGGER.ToString());

                if (_logger == null)
                    throw new AutomationCoreCorruptionException(LoggerInterfaces.LOGGER.ToString());

                return _logger;
            }
        }
        /// <summary>
        /// Uses the same lazy resolve-and-cache pattern as Logger, for the subscription settings
        /// that LoggerSubscription, Frames and Time read and write.
        /// </summary>
        private ILoggerSubscription Subscription
        {
            get
            {
                if (_subscription != null)
                    return _subscription;

                _subscription = (ILoggerSubscription)_logTrunk.GetInterfaceX(LoggerInterfaces.LOGGER_SUBSCRIPTION.ToString());

                if (_subscription == null)
                    throw new AutomationCoreCorruptionException(LoggerInterfaces.LOGGER_SUBSCRIPTION.ToString());

                return _subscription;
            }
        }
    }
}
