using System;
using System.IO;
using System.ServiceProcess;

namespace Fenreria.UI.Client.Controllers
{
    /// <summary>
    /// Restarts the console service (085) through the Windows service manager, as the user allows it after a
    /// connection found it not running.
    /// </summary>
    public static class ConsoleServiceHelper
    {
        public const string ServiceName = "Fenreria Console Service";

        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Throws FileNotFoundException when the service is not installed.
        /// </summary>
        public static ConsoleServiceStatus RestartConsoleService()
        {
            using (var service = new ServiceController(ServiceName))
            {
                try
                {
                    if (service.Status != ServiceControllerStatus.Stopped)
                    {
                        service.Stop();
                        service.WaitForStatus(ServiceControllerStatus.Stopped, Timeout);
                    }
                }
                catch (InvalidOperationException ex)
                {
                    throw new FileNotFoundException($"The {ServiceName} is not installed.", ex);
                }

                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, Timeout);
                service.Refresh();
                return new ConsoleServiceStatus(service.Status == ServiceControllerStatus.Running);
            }
        }
    }

    public sealed class ConsoleServiceStatus
    {
        public ConsoleServiceStatus(bool isServiceRunning)
        {
            IsServiceRunning = isServiceRunning;
        }

        public bool IsServiceRunning { get; }
    }
}
