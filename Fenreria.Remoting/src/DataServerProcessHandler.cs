/*
 * Starts one data server process and watches its redirected standard output until it reports that
 * it is running. It then wraps the process in a DataServerInstance that is reached over a
 * DataServerChannel. Output lines set flags for a fatal error, a successful start or a shutdown
 * notice. When the process exits later, those flags decide whether registered lifetime notifiers
 * get Crashed or Exited. Notifiers are held under a lock and are called outside it, and each list
 * of notifiers is handed out only once. Dispose kills the process and reports an exit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Fenreria.Interfaces.ConsoleService;

namespace Fenreria.Remoting
{
  public sealed class DataServerProcessHandler : IDisposable
  {
    #region Static Fields

    private static readonly TimeSpan DefaultResponseTimeout = TimeSpan.FromSeconds(5);
    #endregion

    #region Member Variables

    private readonly string _dataServerPath;
    private readonly IConsoleLogger _logger;
    private readonly List<IDataServerLifetimeNotifier> _lifetimeNotifiers;
    /// <summary>
    /// Set once either notification has been sent. After that, AddLifetimeNotifier answers new
    /// notifiers at once instead of storing them.
    /// </summary>
    private bool _exited;
    private bool _crashed;
    private bool _disposed;
    private Process _dataServerProcess;
    private readonly object _notifierGate = new object();
    #endregion

    #region Constructors

    public DataServerProcessHandler(string dataServerPath, DataServerRequest request, IConsoleLogger logger)
    {
      _lifetimeNotifiers = new List<IDataServerLifetimeNotifier>();
      _dataServerPath = dataServerPath;
      Request = request;
      _logger = logger;
      ResponseTimeout = DefaultResponseTimeout;
    }
    #endregion

    #region IDisposable Implementation

    public void Dispose()
    {
      if (_disposed)
      {
        return;
      }

      // Set before Kill so the process Exited handler returns early and does not send a second,
      // crash-style notification alongside the exit reported below.
      _disposed = true;
      // First kill it
      Kill();
      NotifyOfExit();
    }
    #endregion

    #region Properties

    public DataServerInstance Instance { get; private set; }

    public DataServerRequest Request { get; }

    public TimeSpan ResponseTimeout { get; set; }
    #endregion

    #region Methods

    public void AddLifetimeNotifier(IDataServerLifetimeNotifier lifetimeNotifier)
    {
      bool alreadyCrashed;
      lock (_notifierGate)
      {
        // Until an exit has been reported, the notifier is queued. Otherwise it is told the final
        // outcome right away, outside the lock.
        if (!_exited)
        {
          _lifetimeNotifiers.Add(lifetimeNotifier);
          return;
        }

        alreadyCrashed = _crashed;
      }

      if (alreadyCrashed)
      {
        lifetimeNotifier.Crashed(Request);
      }
      else
      {
        lifetimeNotifier.Exited(Request);
      }
    }

    private void NotifyOfExit()
    {
      List<IDataServerLifetimeNotifier> localNotifiers;

      lock (_notifierGate)
      {
        // The list is copied and cleared under the lock, so a second notification finds nothing to
        // send. The callbacks run outside the lock because they may take other locks, such as the
        // collection's.
        localNotifiers = _lifetimeNotifiers.ToList();
        _lifetimeNotifiers.Clear();
        _exited = true;
      }

      localNotifiers.ForEach(n =>
      {
        try
        {
          n.Exited(Request);
        }
        catch (Exception ex)
        {
          // One failing notifier is logged and does not stop the rest from being called.
          _logger.Error($@"Lifetime notifier failed during exit notification: {ex}");
        }
      });
    }

    private void NotifyOfCrash()
    {
      List<IDataServerLifetimeNotifier> localNotifiers;

      lock (_notifierGate)
      {
        localNotifiers = _lifetimeNotifiers.ToList();
        _lifetimeNotifiers.Clear();
        _exited = true;
        _crashed = true;
      }

      localNotifiers.ForEach(n =>
      {
        try
        {
          n.Crashed(Request);
        }
        catch (Exception ex)
        {
          _logger.Error($@"Lifetime notifier failed during crash notification: {ex}");
        }
      });
    }

    public DataServerInstance GetDataServerInstance(string serverId)
    {
      // An instance is created at most once; later calls return it even when a different serverId
      // is passed.
      if (Instance != null)
      {
        return Instance;
      }
      using (var waitEvent = new ManualResetEventSlim(false))
      {
        string friendlyName;
        if (Request.DsInfo == null)
        {
          friendlyName = $"[DS-E][{Request.AppPrefix}@{Request.AppVersion}]";
        }
        else
        {
          // DsInfo is split on '~'. For example "a~b~c~d~e" has five parts and gives
          // "[DS-c#d][prefix@version]", and a four-part "a~b~c~d" gives "[DS-b#c]...".
          string[] values = Request.DsInfo.Split('~');
          if (values.Length == 5) // New protocol
          {
            friendlyName = $"[DS-{values[2]}#{values[3]}][{Request.AppPrefix}@{Request.AppVersion}]";
          }
          else if (values.Length == 4) // Old protocol
          {
            friendlyName = $"[DS-{values[1]}#{values[2]}][{Request.AppPrefix}@{Request.AppVersion}]";
          }
          else if (values.Length == 1) // Data Server Tag, not a data source description
          {
            friendlyName = $"[DS-{values[0]}]";
          }
          else
          {
            friendlyName = $"[DS-Unknown][{Request.AppPrefix}@{Request.AppVersion}]";
          }
        }

        bool successful = false;
        bool gotShutdownNotice = false;
        bool crashed = false;
        var dataServerProcess = new Process
        {
          StartInfo =
            {
              FileName = _dataServerPath,
              Arguments = serverId,
              RedirectStandardOutput = true,
              UseShellExecute = false
            }
        };
        var outputBuilder = new StringBuilder();

        dataServerProcess.OutputDataReceived += (sender, args) =>
        {
          string output = args.Data;
          if (output == null)
          {
            return;
          }

          // A line starting with '[' begins a new entry, so the text gathered so far is dropped.
          if (output.StartsWith("["))
          {
            outputBuilder.Clear();
          }

          outputBuilder.AppendFormat("\t{0}{1}", output, Environment.NewLine);

          // Something bad could have happened while creating the data source or initializing the DS
          if (output.IndexOf("fatal", StringComparison.OrdinalIgnoreCase) > -1)
          {
            crashed = true;
            outputBuilder.Clear();
          }

          // Success needs both the running message and the exact serverId at the end of the line,
          // so output from another server id does not count.
          if (output.IndexOf("data server running", StringComparison.OrdinalIgnoreCase) > -1 && output.EndsWith(serverId))
          {
            successful = true;
            waitEvent.Set();
            outputBuilder.Clear();
          }

          // A shutdown notice also releases the waiter, but successful is still false, so the wait
          // below fails and the process is killed.
          if (output.IndexOf("shut down", StringComparison.OrdinalIgnoreCase) > -1)
          {
            gotShutdownNotice = true;
            waitEvent.Set();
            outputBuilder.Clear();
          }
        };

        // Must be set before Start so the Exited event is raised for this process.
        dataServerProcess.EnableRaisingEvents = true;
        dataServerProcess.Start();
        // Asynchronous line reading starts only after the handler is attached, so no output line
        // is missed.
        dataServerProcess.BeginOutputReadLine();

        // Now wait for it to let us know it's ready, up to the response timeout.
        if (waitEvent.Wait(ResponseTimeout) && successful && !dataServerProcess.HasExited)
        {
          dataServerProcess.Exited += (sender, args) =>
          {
            // Dispose has already reported an exit, so nothing more is sent.
            if (_disposed)
            {
              return;
            }

            // Wait a bit for the data server shutdown
            Task.Run(() =>
            {
              // The process may exit before its last output line is handled. Waiting up to
              // ResponseTimeout for the shutdown notice tells a clean exit from a crash, and a
              // process that exits silently is reported as crashed.
              if (SpinWait.SpinUntil(() => gotShutdownNotice, ResponseTimeout))
              {
                if (crashed)
                {
                  NotifyOfCrash();
                }
                else
                {
                  NotifyOfExit();
                }
              }
              else
              {
                NotifyOfCrash();
              }
            }).ContinueWith(t =>
            {
              try
              {
                t.Wait();
              }
              catch
              {
                // ignored
              }
            }, TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.ExecuteSynchronously);
          };

          var channel = new DataServerChannel(serverId);
          object dataServerReference = channel.GetDataServer();
          _dataServerProcess = dataServerProcess;
          // Instance is assigned only after the process field, so Kill, which checks both, finds
          // them set together.
          Instance = new DataServerInstance(Request, serverId, dataServerProcess.Id, dataServerReference);
          return Instance;
        }

        // Failed, kill it now and inform caller
        try
        {
          if (!dataServerProcess.HasExited)
          {
            // Reached on timeout, on a shutdown notice, or when the process has already exited.
            dataServerProcess.Kill();
          }
          // Lets its output reader reach the end before the process is disposed below.
          dataServerProcess.WaitForExit();
        }
        catch (Exception ex)
        {
          _logger.Error($"The data server didn't respond and killing it was not successful: {ex}");
        }
        finally
        {
          // This needs to be called to be able to query exited status.
          dataServerProcess.Dispose();
        }

        // Signal the request was not properly handled
        throw new InvalidDataSourceException("A data server could not be provided for the request");
      }
    }

    /// <summary>
    /// Does nothing until GetDataServerInstance has succeeded. Any error, such as the process being
    /// gone already, is swallowed.
    /// </summary>
    private void Kill()
    {
      try
      {
        if (Instance == null || _dataServerProcess == null)
        {
          return;
        }

        if (!_dataServerProcess.HasExited)
        {
          _dataServerProcess.Kill();
        }
      }
      catch
      {
        // May not exist, pretend all is good
      }
    }

    /// <summary>
    /// Calls to this method are compiled in only in DEBUG builds.
    /// </summary>
    [Conditional("DEBUG")]
    [DebuggerStepThrough]
    private void ForwardDataSourceOutputToConsole(string prefix, string output)
    {
      if (string.IsNullOrEmpty(output?.Trim()))
      {
        return;
      }

      output = output.TrimEnd();

      // Tags are checked in this order and only the first match is used. Output with none of the
      // four tags is dropped.
      if (output.Contains("[Information]"))
      {
        _logger.InformationConsoleOnly(prefix + Environment.NewLine + output);
      }
      else if (output.Contains("[Warning]"))
      {
        _logger.WarningConsoleOnly(prefix + Environment.NewLine + output);
      }
      else if (output.Contains("[Error]"))
      {
        _logger.ErrorConsoleOnly(prefix + Environment.NewLine + output);
      }
      else if (output.Contains("[Debug]"))
      {
        _logger.DebugConsoleOnly(prefix + Environment.NewLine + output);
      }
    }
    #endregion
  }
}
