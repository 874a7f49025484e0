using System.Collections.Generic;
using System.Linq;
using Fenreria.Interfaces;

namespace Fenreria.Setup
{
    /// <summary>
    /// The names of the processes running on this machine, which the setup manager looks through for
    /// another instance of the program before it clears the isolated storage they share. The main
    /// program's core (004) offers it under PROCESS.
    /// </summary>
    public class ProcessAPI : IProcessAPI
    {
        public List<string> EnumerateProcesses()
        {
            return System.Diagnostics.Process.GetProcesses().Select(p => p.ProcessName).ToList();
        }
    }
}
