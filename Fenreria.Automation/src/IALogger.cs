/*
 * Automation contract for log types, file names, on/off switches and subscription mode,
 * implemented by AutomationLogger.
 */
namespace Fenreria.Automation
{
    public enum ALoggerTypes { BINARY, RESULTS, SUM, CURSOR, ASCII }
    /// <summary>
    /// AutomationLogger maps FRAMES to the NUM_FRAMES core mode and TIME to TIMED.
    /// </summary>
    public enum ALoggerSubscriptionTypes { CONTINUOUS, FRAMES, TIME }
    public interface IALogger
    {
        void SetLogName(ALoggerTypes loggerType, string name);
        string GetLogName(ALoggerTypes loggerType);
        void EnableLogging(ALoggerTypes loggerType, bool OnOff);
        bool LoggingEnabled(ALoggerTypes loggerType);
        ALoggerSubscriptionTypes LoggerSubscription { get; set; }
        uint Frames { get; set; }
        uint Time { get; set; }
    }
}
