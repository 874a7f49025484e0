/*
 * Declares the logging calls that loggers from IAppLoggerFactory expose: one pair of methods for
 * each AppLogLevel value from Verbose to Fatal, and none for None, which stands for logging
 * nothing. Callers choose the severity by the method they call instead of passing a level.
 */
namespace EvsaLix.Diagnostics
{
    /// <summary>
    /// Each level takes a message template plus values to fill it, with an overload that also
    /// records an exception.
    /// </summary>
    public interface IAppLogger
    {
        void Debug(string messageTemplate, params object[] propertyValues);

        /// <summary>
        /// Because the exception is the first parameter, a call that passes a string first resolves
        /// to the plain overload instead.
        /// </summary>
        void Debug(System.Exception exception, string messageTemplate, params object[] propertyValues);

        void Error(string messageTemplate, params object[] propertyValues);

        void Error(System.Exception exception, string messageTemplate, params object[] propertyValues);

        void Fatal(string messageTemplate, params object[] propertyValues);

        void Fatal(System.Exception exception, string messageTemplate, params object[] propertyValues);

        void Information(string messageTemplate, params object[] propertyValues);

        void Information(System.Exception exception, string messageTemplate, params object[] propertyValues);

        void Verbose(string messageTemplate, params object[] propertyValues);

        void Verbose(System.Exception exception, string messageTemplate, params object[] propertyValues);

        void Warning(string messageTemplate, params object[] propertyValues);

        void Warning(System.Exception exception, string messageTemplate, params object[] propertyValues);
    }
}
