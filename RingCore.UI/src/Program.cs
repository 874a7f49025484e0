/*
 * Starts the RingCore profiler as a single desktop instance and runs its composition host. A
 * second launch finds the running copy, brings it to the front and exits with code 2. When the
 * lock is free, the host is built from the RingCore shell builder and run until it ends. The
 * finally block disposes the default dispatcher scheduler on every exit path, including
 * exceptions.
 */
using EvsaLix.Composition;
using EvsaLix.Extensions;
using RingCoreProfiler.UI.Composition;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace RingCoreProfiler.UI;

public static class Program
{
    [STAThread]
    public static async Task<int> Main(string[] args)
    {
        try
        {
            // The using block releases the instance lock only after the host has returned, so a
            // launch made while the profiler is still running always fails Lock().
            using (var singleInstance = new SingleInstanceApplication("Fenreria.RingCoreProfiler.Instance", false))
            {
                if (!singleInstance.Lock())
                {
                    var thisProcess = Process.GetCurrentProcess();
                    // The running copy is matched by process name, and the current process is
                    // excluded by Id. If none is found, nothing is brought forward and the exit
                    // code is still 2.
                    var alreadyRunning = Process.GetProcessesByName(thisProcess.ProcessName).FirstOrDefault(p => p.Id != thisProcess.Id);
                    alreadyRunning?.BringToFront();
                    return 2;
                }

                return await ProcessHost.RunHostAsync(args, "RingCoreProfiler", hostBuilder =>  RingCoreAnalyzerCompositionHostBuilder.BuildRingCoreShell(hostBuilder).Build()).ConfigureAwait(false);
            }
        }
        finally
        {
            DispatcherTaskScheduler.DisposeDefaultScheduler();
        }
    }
}
