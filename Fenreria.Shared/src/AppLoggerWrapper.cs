/*
 * Forwards every log call to a replaceable inner IAppLogger, so callers can keep one logger
 * reference while the target behind it changes. Each Debug, Error, Fatal, Information, Verbose and
 * Warning overload passes its arguments through unchanged. With no inner logger set, the call is
 * silently dropped. AppLoggerFactoryWrapper calls Wrap to retarget wrappers it has already handed
 * out.
 */
using EvsaLix.Diagnostics;
using System;

namespace Fenreria.Shared
{
  public class AppLoggerWrapper : IAppLogger
  {
    /// <summary>
    /// Target of every forwarded call. It is replaced in place by Wrap rather than fixed at
    /// construction, and null is allowed.
    /// </summary>
    private IAppLogger _wrappingLogger;

    /// <summary>
    /// Starts with no target, so logging does nothing until Wrap is called.
    /// </summary>
    public AppLoggerWrapper() : this(null)
    {

    }

    /// <summary>
    /// Routes through Wrap so that construction and retargeting set the target the same way.
    /// </summary>
    public AppLoggerWrapper(IAppLogger wrappingLogger)
    {
      Wrap(wrappingLogger);
    }

    public void Debug(string messageTemplate, params object[] propertyValues)
    {
      // The null-conditional drops the message when no target is set, and every overload below
      // follows the same pattern.
      _wrappingLogger?.Debug(messageTemplate, propertyValues);
    }

    public void Debug(Exception exception, string messageTemplate, params object[] propertyValues)
    {
      _wrappingLogger?.Debug(exception, messageTemplate, propertyValues);
    }

    public void Error(string messageTemplate, params object[] propertyValues)
    {
      _wrappingLogger?.Error(messageTemplate, propertyValues);
    }

    public void Error(Exception exception, string messageTemplate, params object[] propertyValues)
    {
      _wrappingLogger?.Error(exception, messageTemplate, propertyValues);
    }

    public void Fatal(string messageTemplate, params object[] propertyValues)
    {
      _wrappingLogger?.Fatal(messageTemplate, propertyValues);
    }

    public void Fatal(Exception exception, string messageTemplate, params object[] propertyValues)
    {
      _wrappingLogger?.Fatal(exception, messageTemplate, propertyValues);
    }

    public void Information(string messageTemplate, params object[] propertyValues)
    {
      _wrappingLogger?.Information(messageTemplate, propertyValues);
    }

    public void Information(Exception exception, string messageTemplate, params object[] propertyValues)
    {
      _wrappingLogger?.Information(exception, messageTemplate, propertyValues);
    }

    public void Verbose(string messageTemplate, params object[] propertyValues)
    {
      _wrappingLogger?.Verbose(messageTemplate, propertyValues);
    }

    public void Verbose(Exception exception, string messageTemplate, params object[] propertyValues)
    {
      _wrappingLogger?.Verbose(exception, messageTemplate, propertyValues);
    }

    public void Warning(string messageTemplate, params object[] propertyValues)
    {
      _wrappingLogger?.Warning(messageTemplate, propertyValues);
    }

    public void Warning(Exception exception, string messageTemplate, params object[] propertyValues)
    {
      _wrappingLogger?.Warning(exception, messageTemplate, propertyValues);
    }

    /// <summary>
    /// Only calls made after the swap reach the new target. Messages sent earlier are not replayed.
    /// </summary>
    public void Wrap(IAppLogger wrappingLogger)
    {
      _wrappingLogger = wrappingLogger;
    }
  }
}
