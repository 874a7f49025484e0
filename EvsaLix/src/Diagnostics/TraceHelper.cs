using System;
using System.Diagnostics;

namespace EvsaLix.Diagnostics
{
    /// <summary>
    /// Writes to a TraceSource, building each message only when the source's switch lets its level
    /// through (the switch and listeners come from the program's .config file).
    /// </summary>
    public sealed class TraceHelper
    {
        private readonly TraceSource _source;

        public TraceHelper(TraceSource source)
        {
            _source = source ?? throw new ArgumentNullException(nameof(source));
        }

        public bool IsEnabled => _source.Switch.Level != SourceLevels.Off;

        public void Error(Func<string> message) => Trace(TraceEventType.Error, message);

        public void Information(Func<string> message) => Trace(TraceEventType.Information, message);

        public void InformationIf(bool condition, Func<string> message)
        {
            if (condition)
            {
                Information(message);
            }
        }

        public void Verbose(Func<string> message) => Trace(TraceEventType.Verbose, message);

        private void Trace(TraceEventType eventType, Func<string> message)
        {
            if (_source.Switch.ShouldTrace(eventType))
            {
                _source.TraceEvent(eventType, 0, message());
            }
        }
    }
}
