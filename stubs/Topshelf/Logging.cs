// Stand-in for Topshelf's host log (Topshelf is not served): the log writer that 085's RestartHost
// writes to, here the console.
using System;

namespace Topshelf.Logging
{
    public static class HostLogger
    {
        public static LogWriter Get<T>() => new LogWriter(typeof(T).Name);
    }

    public sealed class LogWriter
    {
        private readonly string _name;

        internal LogWriter(string name)
        {
            _name = name;
        }

        public void InfoFormat(string format, params object[] args) => Console.WriteLine($"[{_name}] {string.Format(format, args)}");

        public void ErrorFormat(string format, params object[] args) => Console.Error.WriteLine($"[{_name}] {string.Format(format, args)}");

        public void Error(object message, Exception exception) => Console.Error.WriteLine($"[{_name}] {message} {exception}");
    }
}
