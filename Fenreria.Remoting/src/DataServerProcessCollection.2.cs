/*
 * Keeps a thread-safe table of running data server handlers keyed by operating system process id,
 * and hands out their instances or looks them up by process id or data source info. AddProcess
 * attaches a nested lifetime notifier to each handler, so a handler that crashes or exits calls
 * HandleCrash or HandleExit and removes its own entry. CleanupStaleProcesses also drops entries
 * whose process is gone, and GetAllInstances runs it before each read. All access to the
 * dictionary goes through one lock object, because handler notifications arrive on background
 * tasks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Fenreria.Interfaces.ConsoleService;

namespace Fenreria.Remoting
{
  public sealed class DataServerProcessCollection : IDisposable
  {
    #region Member Variables

    private readonly IConsoleLogger _logger;
    /// <summary>
    /// Keyed by Instance.ProcessId. AddProcess, the cleanup and both event handlers all use that
    /// same key.
    /// </summary>
    private readonly Dictionary<int, DataServerProcessHandler> _processHandlers;
    private readonly object _handlersLock = new object();
    #endregion

    #region Constructors

    public DataServerProcessCollection(IConsoleLogger logger)
    {
      _logger = logger;
      _processHandlers = new Dictionary<int, DataServerProcessHandler>();
    }
    #endregion

    #region IDisposable Implementation

    public void Dispose()
    {
      lock (_handlersLock)
      {
        // Disposing a handler notifies its exit, which reaches HandleExit and removes the entry
        // from this dictionary. The snapshot keeps that removal from breaking the loop, and the
        // lock can be re-entered because it is on the same thread.
        foreach (DataServerProcessHandler processHandler in _processHandlers.Values.ToList())
        {
          processHandler.Dispose();
        }
      }
    }
    #endregion

    #region Methods

    public IReadOnlyList<DataServerInstance> GetAllInstances(Predicate<DataServerProcessHandler> filter = null)
    {
      // Runs before taking the lock because it takes the same lock itself, so dead processes are
      // dropped before the list is built.
      CleanupStaleProcesses();

      lock (_handlersLock)
      {
        // A null filter includes every handler. The query is materialised inside the lock so
        // callers get a stable copy.
        IEnumerable<DataServerInstance> instances = (from p in _processHandlers where filter?.Invoke(p.Value) ?? true select p.Value.Instance);
        return instances.ToList();
      }
    }

    public void CleanupStaleProcesses()
    {
      lock (_handlersLock)
      {
        // Ids are gathered first and removed after the loop, because a Dictionary cannot be
        // changed while it is being enumerated.
        var processesToRemove = new List<int>();
        foreach (DataServerProcessHandler process in _processHandlers.Values)
        {
          int processId = process.Instance.ProcessId;
          bool exited;
          try
          {
            // GetProcessById throws when no process has that id, and the catch below treats that
            // the same as an exit. Stale entries are only removed here; the handler is not
            // disposed and its notifiers are not called.
            Process processById = Process.GetProcessById(processId);
            exited = processById.HasExited;
          }
          catch
          {
            // Doesn't exist if exception given or if it has exited
            exited = true;
          }
          if (exited)
          {
            processesToRemove.Add(processId);
          }
        }

        foreach (int id in processesToRemove)
        {
          _processHandlers.Remove(id);
        }
      }
    }

    public DataServerProcessHandler FindByProcessId(int processId)
    {
      lock (_handlersLock)
      {
        if (_processHandlers.TryGetValue(processId, out var dataServerProcessHandler))
        {
          return dataServerProcessHandler;
        }
      }
      return null;
    }

    public DataServerProcessHandler FindByDataServer(string dataSourceInfo)
    {
      lock (_handlersLock)
      {
        // Exact string comparison against the request's DsInfo; the first match in dictionary
        // order wins, and null is returned when nothing matches.
        return _processHandlers.Values.FirstOrDefault(ds => ds.Instance.Request.DsInfo == dataSourceInfo);
      }
    }

    public void AddProcess(DataServerProcessHandler process)
    {
      lock (_handlersLock)
      {
        // The notifier is attached before the entry is stored, so a crash or exit reported later
        // can find and remove it.
        process.AddLifetimeNotifier(new DataServerProcessCollectionLifetimeNotifer(this, process));
        // The indexer overwrites any existing handler under the same process id instead of
        // throwing.
        _processHandlers[process.Instance.ProcessId] = process;
      }
    }

    #endregion

    #region Event Handlers

    private void HandleCrash(DataServerProcessHandler processHandler)
    {
      DataServerRequest request = processHandler.Request;
      DataServerInstance instance = processHandler.Instance;
      // Requests without DsInfo are logged under the name "enumeration".
      string friendlyName = request.DsInfo ?? "enumeration";
      _logger.Error($"The data server for {friendlyName} requested by  {request.AppPrefix} {request.AppVersion} with server id {instance.ServerId} and process Id {instance.ProcessId} crashed");
      // Remove it from the handler set
      lock (_handlersLock)
      {
        // The lock is needed because this runs from the handler's background task, not from the
        // caller's thread.
        if (_processHandlers.ContainsKey(processHandler.Instance.ProcessId))
        {
          _processHandlers.Remove(processHandler.Instance.ProcessId);
        }
      }
    }

    private void HandleExit(DataServerProcessHandler processHandler)
    {
      DataServerRequest request = processHandler.Request;
      DataServerInstance instance = processHandler.Instance;
      string friendlyName = request.DsInfo ?? "enumeration";
      _logger.Information($"The data server for {friendlyName} requested by {request.AppPrefix} {request.AppVersion} with server id {instance.ServerId} and process Id {instance.ProcessId} shutdown");

      // Remove it from the handler set
      lock (_handlersLock)
      {
        if (_processHandlers.ContainsKey(processHandler.Instance.ProcessId))
        {
          _processHandlers.Remove(processHandler.Instance.ProcessId);
        }
      }
    }
    #endregion

    #region Nested classes

    /// <summary>
    /// Binds one handler to the collection. The request passed to its callbacks is ignored, and the
    /// captured handler is used to find the entry.
    /// </summary>
    private class DataServerProcessCollectionLifetimeNotifer : IDataServerLifetimeNotifier
    {
      #region Member Variables

      private readonly DataServerProcessCollection _collection;
      private readonly DataServerProcessHandler _process;
      #endregion

      #region Constructors

      public DataServerProcessCollectionLifetimeNotifer(DataServerProcessCollection collection, DataServerProcessHandler process)
      {
        _collection = collection;
        _process = process;
      }
      #endregion

      #region IDataServerLifetimeNotifier Implementation

      public void Crashed(DataServerRequest request)
      {
        _collection.HandleCrash(_process);
      }

      public void Exited(DataServerRequest request)
      {
        _collection.HandleExit(_process);
      }
      #endregion
    }
    #endregion
  }
}
