/*
 * Writes log messages to the console in a colour for each level, and copies error, warning and
 * information messages to a Windows event log. The event log is created lazily, on the first
 * write, and a nullable flag remembers whether writing to it worked. After the first failure,
 * event log writes stop for the rest of the logger's life. The console-only methods skip the event
 * log entirely, and both debug methods write nothing.
 */
using System;
using System.Diagnostics;
using Fenreria.Interfaces.ConsoleService;

namespace Fenreria.Remoting
{
  public sealed class Logger : IConsoleLogger
  {
    #region Member Variables

    private readonly Lazy<EventLog> _eventLog;
    /// <summary>
    /// Null means no write has been tried yet, true means a write worked, and false turns event log
    /// writes off for good.
    /// </summary>
    private bool? _eventLogAvailable;
    #endregion

    #region Constructors

    public Logger(Lazy<EventLog> eventLog)
    {
      _eventLog = eventLog;
    }
    #endregion

    #region IConsoleLogger Implementation

    public void Error(string message)
    {
      WriteToConsoleWithColor("[ERROR] " + message, ConsoleColor.DarkRed);
      TryWriteToEventLog(EventLogEntryType.Error, message);
    }

    public void Information(string message)
    {
      WriteToConsoleWithColor("[INFORMATION] " + message, ConsoleColor.DarkCyan);
      TryWriteToEventLog(EventLogEntryType.Information, message);
    }

    public void Warning(string message)
    {
      WriteToConsoleWithColor("[WARN] " + message, ConsoleColor.DarkYellow);
      TryWriteToEventLog(EventLogEntryType.Warning, message);
    }

    [DebuggerStepThrough]
    public void Debug(string message)
    {
      // Event log does not support debug logging
    }

    [DebuggerStepThrough]
    public void DebugConsoleOnly(string message)
    {
    }

    [DebuggerStepThrough]
    public void ErrorConsoleOnly(string message)
    {
      WriteToConsoleWithColor("[ERROR] " + message, ConsoleColor.DarkRed);
    }

    [DebuggerStepThrough]
    public void InformationConsoleOnly(string message)
    {
      WriteToConsoleWithColor("[INFORMATION] " + message, ConsoleColor.DarkCyan);
    }

    [DebuggerStepThrough]
    public void WarningConsoleOnly(string message)
    {
      WriteToConsoleWithColor("[WARNING] " + message, ConsoleColor.DarkYellow);
    }
    #endregion

    #region Methods

    private void WriteToConsoleWithColor(string output, ConsoleColor color)
    {
      // The previous colour is restored in finally, so an exception while writing does not leave
      // the console in this colour.
      ConsoleColor originalColor = Console.ForegroundColor;
      try
      {
        Console.ForegroundColor = color;
        Console.WriteLine(output);
      }
      finally
      {
        Console.ForegroundColor = originalColor;
      }
    }

    private void TryWriteToEventLog(EventLogEntryType type, string message)
    {
      if (_eventLogAvailable.HasValue && !_eventLogAvailable.Value)
      {
        return;
      }

      try
      {
        // Reading Value creates the EventLog on first use. A null value writes nothing but still
        // marks the log as available.
        _eventLog.Value?.WriteEntry(message, type);
        _eventLogAvailable = true;
      }
      catch
      {
        // The flag is set before calling Error, so Error's own event log attempt returns at once
        // instead of recursing.
        _eventLogAvailable = false;
        Error("Unable to create an event log. Maybe not running as administrator?");
      }
    }
    #endregion
  }
}
