/*
 * Adapts the program's IAppLogger calls to a Serilog logger. Each level method, with or without an
 * exception, passes its message template and property values straight to the wrapped ILogger, so
 * the level filtering and enrichment set up on that logger still apply. The only state is the
 * wrapped logger and an optional object to dispose, which need not be the logger itself.
 */
using System;
using Serilog;

namespace EvsaLix.Diagnostics
{
    /// <summary>
    /// An IAppLogger that writes through a Serilog logger.
    /// </summary>
    public sealed class SerilogAppLogger : IAppLogger, IDisposable
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Null means Dispose does nothing. The factory passes its Serilog Logger here for its own
        /// logger, while loggers made by CreateLogger get none, so disposing them leaves the shared
        /// files open.
        /// </summary>
        private readonly IDisposable _owned;

        public SerilogAppLogger(ILogger logger, IDisposable owned = null)
        {
            // A null logger fails here rather than at the first write.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _owned = owned;
        }

        /// <summary>
        /// Property values fill the template's named holes in order, e.g. Debug("Read {Count}
        /// frames", 12) records Count = 12.
        /// </summary>
        public void Debug(string messageTemplate, params object[] propertyValues) => _logger.Debug(messageTemplate, propertyValues);

        public void Debug(Exception exception, string messageTemplate, params object[] propertyValues) => _logger.Debug(exception, messageTemplate, propertyValues);

        public void Error(string messageTemplate, params object[] propertyValues) => _logger.Error(messageTemplate, propertyValues);

        public void Error(Exception exception, string messageTemplate, params object[] propertyValues) => _logger.Error(exception, messageTemplate, propertyValues);

        public void Fatal(string messageTemplate, params object[] propertyValues) => _logger.Fatal(messageTemplate, propertyValues);

        public void Fatal(Exception exception, string messageTemplate, params object[] propertyValues) => _logger.Fatal(exception, messageTemplate, propertyValues);

        public void Information(string messageTemplate, params object[] propertyValues) => _logger.Information(messageTemplate, propertyValues);

        public void Information(Exception exception, string messageTemplate, params object[] propertyValues) => _logger.Information(exception, messageTemplate, propertyValues);

        public void Verbose(string messageTemplate, params object[] propertyValues) => _logger.Verbose(messageTemplate, propertyValues);

        public void Verbose(Exception exception, string messageTemplate, params object[] propertyValues) => _logger.Verbose(exception, messageTemplate, propertyValues);

        public void Warning(string messageTemplate, params object[] propertyValues) => _logger.Warning(messageTemplate, propertyValues);

        public void Warning(Exception exception, string messageTemplate, params object[] propertyValues) => _logger.Warning(exception, messageTemplate, propertyValues);

        /// <summary>
        /// Closes the files when this is a factory's own logger; a logger of a source context
        /// owns nothing.
        /// </summary>
        public void Dispose() => _owned?.Dispose();
    }
}
