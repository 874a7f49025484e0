using System;

namespace EvsaLix.Diagnostics
{
    public interface IAppLoggerFactory
    {
      /// <summary>
      /// Setting this changes the level of every logger that the factory made.
      /// </summary>
      AppLogLevel LogLevel { get; set; }

        /// <summary>
        /// The factory's own logger, with no source context of a type.
        /// </summary>
        IAppLogger Logger { get; }

        IAppLogger CreateLogger(Type type);
        IAppLogger CreateLogger<T>();
        IAppLogger CreateLogger(string context);
    }
}
