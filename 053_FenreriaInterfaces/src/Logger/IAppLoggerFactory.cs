using System;

namespace Fenreria.Interfaces.Logger
{
    public interface IAppLoggerFactory
    {
      /// <summary>
      /// Setting this is expected to raise LogLevelChanged with the new level.
      /// </summary>
      AppLogLevel LogLevel { get; set; }

        IAppLogger CreateLogger(Type type);
        IAppLogger CreateLogger<T>();
        IAppLogger CreateLogger(string context);
        event EventHandler<AppLogLevelEventArgs> LogLevelChanged; 
    }
}
