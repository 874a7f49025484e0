/*
 * Hands out logger wrappers that can be created before any real logger factory exists and are
 * retargeted once one arrives. Wrappers are cached per type and per context string, so repeated
 * requests return the same AppLoggerWrapper instance. Until Wrap supplies a factory, each new
 * wrapper holds an EmptyAppLogger. Wrap with a non-null factory re-points every cached wrapper at
 * a logger from that factory, so references callers already hold start logging through it.
 */
using EvsaLix.Diagnostics;
using System;
using System.Collections.Concurrent;

namespace Fenreria.Shared
{
  public class AppLoggerFactoryWrapper : IAppLoggerFactory
  {
    private readonly ConcurrentDictionary<string, AppLoggerWrapper> _customContextLoggerWrappers;
    private readonly ConcurrentDictionary<Type, AppLoggerWrapper> _typeLoggerWrappers;
    /// <summary>
    /// Null until Wrap is called. Wrap(null) clears it for later calls but leaves existing wrappers
    /// on their current loggers.
    /// </summary>
    private IAppLoggerFactory _factory;

    public AppLoggerFactoryWrapper()
    {
      _customContextLoggerWrappers = new ConcurrentDictionary<string, AppLoggerWrapper>();
      _typeLoggerWrappers = new ConcurrentDictionary<Type, AppLoggerWrapper>();
    }

    public AppLogLevel LogLevel
    {
      get
      {
        return _factory != null ? _factory.LogLevel : AppLogLevel.None;
      }
      set
      {
        if (_factory != null)
        {
          _factory.LogLevel = value;
        }
      }
    }

    public IAppLogger Logger
    {
      // Reads straight through to the wrapped factory, so it needs Wrap to have set a non-null
      // factory first.
      get { return _factory.Logger; }
    }

    public IAppLogger CreateLogger(Type type)
    {
      // Under concurrent first requests GetOrAdd may build more than one wrapper, but only one is
      // stored and returned to every caller.
      return _typeLoggerWrappers.GetOrAdd(type, _ => new AppLoggerWrapper(_factory?.CreateLogger(type) ?? new EmptyAppLogger()));
    }

    public IAppLogger CreateLogger<T>()
    {
      return CreateLogger(typeof(T));
    }

    public IAppLogger CreateLogger(string context)
    {
      return _customContextLoggerWrappers.GetOrAdd(context, _ => new AppLoggerWrapper(_factory?.CreateLogger(context) ?? new EmptyAppLogger()));
    }

    public void Wrap(IAppLoggerFactory factory)
    {
      _factory = factory;
      if (_factory != null)
      {
        foreach (var kvp in _customContextLoggerWrappers)
        {
          kvp.Value.Wrap(_factory?.CreateLogger(kvp.Key) ?? new EmptyAppLogger());
        }
        foreach (var kvp in _typeLoggerWrappers)
        {
          kvp.Value.Wrap(_factory?.CreateLogger(kvp.Key) ?? new EmptyAppLogger());
        }
      }
    }
  }
}
