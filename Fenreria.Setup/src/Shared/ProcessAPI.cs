using System;
using System.Collections.Generic;
using System.Diagnostics;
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
        /// The names of the processes running now; one that ends while they are read has no name left and is passed over.
        /// </summary>
        public List<string> EnumerateProcesses()
        {
            var names = new List<string>();
            foreach (var process in Process.GetProcesses())
            {
                try
                {
                    names.Add(process.ProcessName);
                }
                catch (InvalidOperationException)
                {
                }
            }

            return names;
        }
    }
}
