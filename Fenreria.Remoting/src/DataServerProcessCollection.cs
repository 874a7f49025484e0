using System;
using System.Collections.Generic;
using System.Linq;
using Fenreria.Interfaces.ConsoleService;

namespace Fenreria.Remoting
{
	/// <summary>
	/// Thread-safe list of data server handlers; every access happens under _lock.
	/// </summary>
	public class DataServerProcessCollection : IDisposable
	{
		public DataServerProcessCollection(IConsoleLogger logger)
		{
			_logger = logger ?? throw new ArgumentNullException("logger");
		}

		/// <summary>
		/// Handlers are disposed but left in the list.
		/// </summary>
		public void Dispose()
		{
			lock (_lock)
			{
				foreach (var process in _dataServerProcesses)
				{
					process.Dispose();
				}
			}
		}

		/// <summary>
		/// Pruning removes from the list, so enumerating a ToList copy avoids modifying the
		/// collection being iterated. Dead entries are dropped as a side effect.
		/// </summary>
		public List<DataServerInstance> GetAllInstances(Predicate<DataServerProcessHandler> filter)
		{
			lock (_lock)
			{
				// grab a copy of the processes, prune to avoid enumerating already-dead processes
				return _dataServerProcesses.ToList()
					.Where(p => !CleanupTerminatedProcess(p))
					.Where(p => filter(p))
					.Select(p => p.Instance)
					.ToList();
			}
		}

		public void AddProcess(DataServerProcessHandler process)
		{
			lock (_lock)
			{
				_dataServerProcesses.Add(process);
			}
		}

		public DataServerProcessHandler FindByProcessId(int processId)
		{
			lock (_lock)
			{
				return _dataServerProcesses.Find(p => p.Instance.ProcessId == processId);
			}
		}

		/// <summary>
		/// Returns null when no handler serves name. For example, with 1.0 and 2.0 both serving
		/// name, 1.0 is returned.
		/// </summary>
		public DataServerProcessHandler FindByDataServer(string name)
		{
			lock (_lock)
			{
				// use the version with the smallest version number since that will be most likely to interoperate
				// with the greatest range or remote client versions. remote side will always need to take the 'highest'
				// shared version they find and will be forward compatible (maybe).
				return _dataServerProcesses.OrderBy(p => p.Request.AppVersion).FirstOrDefault(p => p.Request.DsInfo == name);
			}
		}

		public void CleanupStaleProcesses()
		{
			lock (_lock)
			{
				// Iterates a copy because CleanupTerminatedProcess removes entries.
				foreach (var process in _dataServerProcesses.ToList())
				{
					CleanupTerminatedProcess(process);
				}
			}
		}

		// returns TRUE if the process has died
		private bool CleanupTerminatedProcess(DataServerProcessHandler process)
		{
			// database client may call Close() on a Dataserver, effectively invalidating it
			// in that case the Dataserver object should release our reference
			if (process.Instance.DataServer is ILifetimeHandle)
			{
				if (((ILifetimeHandle) process.Instance.DataServer).IsLeaseExpired)
				{
					_logger.Information(string.Format("Data server object for process {0} has gone away.", process));
					process.DestroyProcess();
				}
			}

			if (process.RequestProcessTermination)
			{
				_logger.Information(string.Format("Data server process {0} was asked to terminate.", process));
				process.DestroyProcess();
			}

			// Checked after the destroy calls so that an entry destroyed above can be removed in
			// this same pass.
			if (process.IsTerminated)
			{
				_logger.Debug(string.Format("Removing terminated process '{0}'.", process));
				_dataServerProcesses.Remove(process);
				return true;
			}

			return false;
		}

		private readonly object _lock = new object();

		private readonly List<DataServerProcessHandler> _dataServerProcesses = new List<DataServerProcessHandler>();
		private readonly IConsoleLogger _logger;
	}
}
