using System;

namespace EvsaLix.Diagnostics
{
    /// <summary>
    /// A logger that drops every message, for code that runs before a real logger is there.
    /// </summary>
    public sealed class EmptyAppLogger : IAppLogger
    {
        /// <summary>
        /// The logger keeps no state, so one shared instance serves every caller.
        /// </summary>
        public static EmptyAppLogger Default { get; } = new EmptyAppLogger();

        /// <summary>
        /// Every level, with or without an exception, returns at once without reading its
        /// arguments, so a null template, exception or value array never throws here.
        /// </summary>
        public void Debug(string messageTemplate, params object[] propertyValues) { }

        public void Debug(Exception exception, string messageTemplate, params object[] propertyValues) { }

        public void Error(string messageTemplate, params object[] propertyValues) { }

        public void Error(Exception exception, string messageTemplate, params object[] propertyValues) { }

        public void Fatal(string messageTemplate, params object[] propertyValues) { }

        public void Fatal(Exception exception, string messageTemplate, params object[] propertyValues) { }

        public void Information(string messageTemplate, params object[] propertyValues) { }

        public void Information(Exception exception, string messageTemplate, params object[] propertyValues) { }

        public void Verbose(string messageTemplate, params object[] propertyValues) { }

        public void Verbose(Exception exception, string messageTemplate, params object[] propertyValues) { }

        public void Warning(string messageTemplate, params object[] propertyValues) { }

        public void Warning(Exception exception, string messageTemplate, params object[] propertyValues) { }
    }
}
