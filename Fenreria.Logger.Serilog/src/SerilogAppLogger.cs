/*
 * Adapts a Serilog ILogger to the IAppLogger interface by forwarding each level method, with or
 * without an exception, to the matching ILogger call with the same template and property values.
 * The wrapped logger sits behind a Lazy, so subclasses using the parameterless constructor resolve
 * it through GetLogger only on the first log call. GlobalSerilogAppLogger and SerilogAppLogger<T>
 * obtain it from SerilogFactory.DefaultFactory, so SerilogFactory.SetDefaultFactory must run
 * before either writes its first message.
 */
using System;
using Serilog;
using EvsaLix.Diagnostics;

namespace Fenreria.Logger.Serilog
{
    public class SerilogAppLogger : IAppLogger
    {
        /// <summary>
        /// The logger is resolved once on first use and then reused by every level method; Lazy's
        /// default mode makes that first resolution thread-safe.
        /// </summary>
        private readonly Lazy<ILogger> _logger;

        /// <summary>
        /// Wraps an already configured logger, as SerilogAppLoggerFactory.CreateLogger does, so no
        /// factory lookup happens later.
        /// </summary>
        public SerilogAppLogger(ILogger logger)
        {
            _logger = new Lazy<ILogger>(() => logger);
        }

        public SerilogAppLogger()
        {
            // GetLogger is virtual and is called only when Value is first read, so a subclass
            // override runs on a fully constructed object; the base implementation supplies no
            // logger.
            _logger = new Lazy<ILogger>(GetLogger);
        }

        public void Debug(string messageTemplate, params object[] propertyValues)
        {
            _logger.Value.Debug(messageTemplate, propertyValues);
        }

        public void Debug(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            _logger.Value.Debug(exception, messageTemplate, propertyValues);
        }

        public void Error(string messageTemplate, params object[] propertyValues)
        {
            _logger.Value.Error(messageTemplate, propertyValues);
        }

        public void Error(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            _logger.Value.Error(exception, messageTemplate, propertyValues);
        }

        public void Fatal(string messageTemplate, params object[] propertyValues)
        {
            _logger.Value.Fatal(messageTemplate, propertyValues);
        }

        public void Fatal(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            _logger.Value.Fatal(exception, messageTemplate, propertyValues);
        }

        public void Information(string messageTemplate, params object[] propertyValues)
        {
            _logger.Value.Information(messageTemplate, propertyValues);
        }

        public void Information(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            _logger.Value.Information(exception, messageTemplate, propertyValues);
        }

        public void Verbose(string messageTemplate, params object[] propertyValues)
        {
            _logger.Value.Verbose(messageTemplate, propertyValues);
        }

        public void Verbose(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            _logger.Value.Verbose(exception, messageTemplate, propertyValues);
        }

        public void Warning(string messageTemplate, params object[] propertyValues)
        {
            _logger.Value.Warning(messageTemplate, propertyValues);
        }

        public void Warning(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            _logger.Value.Warning(exception, messageTemplate, propertyValues);
        }

        protected virtual ILogger GetLogger()
        {
            return null;
        }
    }

    public class GlobalSerilogAppLogger : SerilogAppLogger
    {
        protected override ILogger GetLogger()
        {
            // Adds SourceContext "Global", the same value SetDefaultFactory gives Serilog's static
            // Log.Logger.
            return SerilogFactory.DefaultFactory.Logger.ForContext("SourceContext", "Global");
        }
    }

    public class SerilogAppLogger<T> : SerilogAppLogger
    {
        protected override ILogger GetLogger()
        {
            // ForContext<T>() sets SourceContext to T's full type name, which fills the
            // {SourceContext} slot of the output template.
            return SerilogFactory.DefaultFactory.Logger.ForContext<T>();
        }
    }
}
