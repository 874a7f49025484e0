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
        /// The names of the processes running now; one that ends while the list is read has no name
        /// to read, and is left out.
        /// </summary>
        public List<string> EnumerateProcesses() => Process.GetProcesses().Select(NameOf).Where(name => name != null).ToList();

        private static string NameOf(Process process)
        {
            try
            {
                return process.ProcessName;
            }
            catch (System.InvalidOperationException)
            {
                return null;
            }
        }
    }
}
