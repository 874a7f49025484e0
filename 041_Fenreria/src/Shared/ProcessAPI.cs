using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Fenreria.Interfaces;

namespace Fenreria.Setup
{
    /// <summary>
    /// The machine's running processes (PROCESS), which the programs' trunks (004, 047) register and the setup manager
    /// reads to tell whether another instance shares its isolated storage.
    /// </summary>
    public class ProcessAPI : IProcessAPI
    {
        /// <summary>
        /// The names of the processes running now.
        /// </summary>
        public List<string> EnumerateProcesses() => Process.GetProcesses().Select(p => p.ProcessName).ToList();
    }
}
