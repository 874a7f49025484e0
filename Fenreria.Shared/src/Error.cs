using System;
using System.IO;
using System.Reflection;
using EvsaLix.Extensions.Diagnostics;
using Fenreria.Interfaces;

namespace Fenreria.Shared
{
    /// <summary>
    /// Logs the error, then shows it through a display type loaded at runtime; each failing step
    /// ends quietly.
    /// </summary>
    public class Error
    {
        #region Construction

        public Error(ErrorCriticality criticality, Exception e, ErrorMessage msg)
        {
            // The message is logged before any display attempt, so it survives a display failure.
            Log.WriteLine(e.Message);

            // Now, try to display it
            Assembly displayAssembly = null;

            // first, start at the current directory
            var currentDir = String.Empty;
            try
            {
                currentDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
                // output will be messed, but the least the dev sees the trace
            catch
            {
                return;
            }

            // try to load the assembly
            try
            {
                // The UI assembly is loaded by path from beside this assembly, so this library
                // needs no reference to it.
                displayAssembly = Assembly.LoadFrom(Path.Combine(currentDir, "Fenreria.Shared.UI.dll"));
            }
                // current uncertain if assembly is available
            catch
            {
                return;
            }

            try
            {
                var display = displayAssembly.CreateInstance("Fenreria.Shared.UI.ConcreteErrorDisplay", true) as IErrorDisplay;
                display.ShowError(criticality, e, msg);
            }
                // an error occurred during display, hmmm
            catch
            {
            }
        }
        #endregion
    }
}
