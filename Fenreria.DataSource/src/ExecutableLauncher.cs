using System;
using System.Diagnostics;

using EvsaLix.Diagnostics;

using Fenreria.Interfaces.DataSource;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Sys;
using trace = Fenreria.DataSource.DataSourceTrace;
using Process = Fenreria.Sys.Process;

namespace Fenreria.DataSource
{
    /// <summary>
    /// Starts external programs through the trunk's process object, or one of its own without a
    /// trunk, and passes user messages on to registered callbacks.
    /// </summary>
    public class ExecutableLauncher :  SingletonRefObject, IExecutableLauncher, ISupportServerChange
    {
        private readonly ICoreLogicTrunk _trunk;
        public ExecutableLauncher() :   this(null) { }
        protected ServerChangeCollection<IDisplayUserMessageChange> _callbackImp = new ServerChangeCollection<IDisplayUserMessageChange>("C:\\agent-2\\_work\\426\\s\\Common\\Source\\Fenreria.DataSource\\ExecutableLauncher.cs");

        public ExecutableLauncher(ICoreLogicTrunk trunk)
        {
            _trunk = trunk;
        }
        
        #region IExecutableLauncher

        /// <summary>
        /// Launches an external executable that is referenced by Name.
        /// </summary>
        /// <param name="executableName">an external executable name using NO arguments</param>
        public bool Launch(string executableName)
        {
            return Launch(executableName, null);
        }

        /// <summary>
        /// Launches an external executable that is referenced by Name using an optional set of arguments.
        /// </summary>
        /// <param name="executableName">The executable to launch</param>
        /// <param name="arguments">The arguments to be submitted to the executable</param>
        public bool Launch(string executableName, string arguments)
        {
            // A launcher built without a trunk starts the program on a process object of its own.
            var process = _trunk != null
                              ? (_trunk as ISupportGetInterfaceX).GetInterfaceX(SysInterfaces.PROCESS.ToString()) as IProcess
                              : new Process();

            // The trunk may hold no process interface, or one of another type, and both cases
            // throw.
            if (process == null)
                throw new InvalidOperationException("No Fenreria.Process object was found in the trunk");

            process.StartInfo.FileName = executableName;
            // A null argument string leaves the StartInfo arguments unchanged.
            if (arguments != null) process.StartInfo.Arguments = arguments;
            // A start failure is returned as false with the exception message in
            // FailureDescription, not thrown.
            try
            {
                process.Start();
            }
            catch (Exception e)
            {
                FailureDescription = e.Message;
                return false;
            }

            // ExitCode is read straight after Start, so success here means an exit code of zero.
            if (process.ExitCode == 0) return true;
            FailureDescription = "Process returned the a non-zero exitcode: " + process.ExitCode;
            return false;
        }

        /// <summary>
        /// Set only when Launch returns false, and a later success does not clear it.
        /// </summary>
        public string FailureDescription { get; private set; }

        #endregion
        
        #region ISupportServerChange

        /// <summary>
        /// Write-only: each assignment is sent to every registered IDisplayUserMessageChange
        /// callback.
        /// </summary>
        public string DisplayUserMessage
        {
            set
            {
                _callbackImp.CallAll(cb => cb.DisplayUserMessage(value));
            }
        }

        /// <summary>
        /// A callback that is not an IDisplayUserMessageChange is passed on as null.
        /// </summary>
        public bool AddCallback(IServerChange callback)
        {
            return _callbackImp.AddCallback(callback as IDisplayUserMessageChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbackImp.RemoveCallback(callback as IDisplayUserMessageChange);
        }

        public void EventRefresh(IServerChange callback)
        {
        }

        #endregion ISupportServerChange
    }
}
