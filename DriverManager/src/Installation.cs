using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Windows;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using Serilog;

namespace DriverManager
{
    /// <summary>
    /// Finds which driver each series has installed, and installs and removes drivers.
    /// Each series' driver folder (RelativePath, beside this program) holds its setup program
    /// (InstallationEntry) and the Windows Installer packages that the setup program installs.
    /// The installed version is that of the installed products related to those packages.
    /// </summary>
    public class Installation
    {
        private const string CONSOLE_SERVICE_NAME = "Fenreria Console Service";
        /// <summary>
        /// The registry class of the IEEE 1394 host controllers.
        /// </summary>
        private const string IEEE1394_CLASS_KEY = @"SYSTEM\CurrentControlSet\Control\Class\{6bdd1fc1-810f-11d0-bec7-08002be2092f}";
        private static readonly TimeSpan ServiceTimeout = TimeSpan.FromMinutes(1);

        private readonly MainWindow _window;
        private readonly bool _silent;
        private readonly App _app;
        /// <summary>
        /// True while a setup program or msiexec runs; the action buttons stay disabled meanwhile.
        /// </summary>
        internal volatile bool _isInstallationActive;

        public Installation(MainWindow window, bool silent)
        {
            _window = window;
            _silent = silent;
            _app = (App)Application.Current;
        }

        private ILogger Logger => _window.Logger;

        private static string DriverFolder => AppDomain.CurrentDomain.BaseDirectory;

        private static string LogFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "Fenreria", "DriverManager", "Logs");

        /// <summary>
        /// Logs the IEEE 1394 host controllers of this machine and the driver each one runs, as the
        /// Point Grey setup installs its 1394 driver beside them.
        /// </summary>
        public void Evaluate1394BusCompatibility()
        {
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default))
            using (RegistryKey controllers = hklm.OpenSubKey(IEEE1394_CLASS_KEY))
            {
                // Each controller is a four-digit subkey; the class key holds others, such as Properties.
                var names = controllers?.GetSubKeyNames().Where(name => name.All(char.IsDigit)).ToList() ?? new List<string>();
                if (names.Count == 0)
                {
                    Logger.Information("No IEEE 1394 host controller found");
                    return;
                }
                foreach (string name in names)
                {
                    using (RegistryKey controller = controllers.OpenSubKey(name))
                    {
                        Logger.Information($"IEEE 1394 host controller {controller?.GetValue("DriverDesc")}: driver {controller?.GetValue("ProviderName")} {controller?.GetValue("DriverVersion")}");
                    }
                }
            }
        }

        /// <summary>
        /// Sets every series' driver state from the installed products that are related to the
        /// packages in its driver folder. Composites take their state from their members.
        /// </summary>
        public void EnumerateInstalledDrivers()
        {
            foreach (CameraSeries series in _app._series.Where(s => !(s is CompositeCameraSeries)))
            {
                series.SetCameraDriverState(null, null);
                if (series.RelativePath == null)
                {
                    continue;
                }
                foreach (ProductInstallation product in GetPackageUpgradeCodes(series).SelectMany(ProductInstallation.GetRelatedProducts))
                {
                    Logger.Information($"{series.GetType().Name}: found {product.ProductName} v{product.ProductVersion} ({product.ProductCode})");
                    series.SetCameraDriverState(product.ProductVersion, product.ProductCode);
                }
            }
        }

        private IEnumerable<string> GetPackageUpgradeCodes(CameraSeries series)
        {
            string folder = Path.Combine(DriverFolder, series.RelativePath);
            if (!Directory.Exists(folder))
            {
                Logger.Warning($"{series.GetType().Name}: driver folder {folder} not found");
                return Enumerable.Empty<string>();
            }
            var upgradeCodes = new List<string>();
            foreach (string package in Directory.GetFiles(folder, "*.msi"))
            {
                using (var database = new Database(package, DatabaseOpenMode.ReadOnly))
                {
                    string upgradeCode = database.ExecutePropertyQuery("UpgradeCode");
                    if (!string.IsNullOrEmpty(upgradeCode) && !upgradeCodes.Contains(upgradeCode))
                        upgradeCodes.Add(upgradeCode);
                }
            }
            return upgradeCodes;
        }

        /// <summary>
        /// Runs the series' setup program, which installs its packages and returns msiexec's code.
        /// </summary>
        /// <param name="series">the series to install</param>
        /// <param name="partOfComposite">true when a composite installs its members: the composite
        /// then refreshes the details itself</param>
        public InstallationResult ExecuteSelectedInstallation(CameraSeries series, bool partOfComposite)
        {
            if (series.RelativePath == null || series.InstallationEntry == null)
            {
                Logger.Information($"{series.GetType().Name} has no driver to install");
                return new InstallationResult(InstallState.Absent);
            }
            string setup = Path.Combine(DriverFolder, series.RelativePath, series.InstallationEntry);
            Logger.Information($"Installing {series.GetType().Name} v{series.Version} with {setup}");
            InstallationResult result = Execute(series, partOfComposite, () =>
            {
                Directory.CreateDirectory(LogFolder);
                // The setup programs take the folder that their msiexec log goes to.
                return Run(setup, $"\"{LogFolder}\"");
            });
            if (!result.Failed && series.RestartConsoleService)
            {
                RestartConsoleService();
            }
            Report("Installation", series, result);
            return result;
        }

        /// <summary>
        /// Removes every installed product of the series with msiexec.
        /// </summary>
        /// <param name="series">the series to remove</param>
        /// <param name="quiet">true when the removal is a step of a larger action (an upgrade or a
        /// composite's removal): msiexec shows no window and no message follows</param>
        /// <param name="partOfComposite">true when a composite removes its members: the composite
        /// then refreshes the details itself</param>
        public InstallationResult ExecuteSelectedRemoval(CameraSeries series, bool quiet, bool partOfComposite)
        {
            InstallationResult result = Execute(series, partOfComposite, () =>
            {
                Directory.CreateDirectory(LogFolder);
                int exitCode = 0;
                foreach (string productCode in series.InstalledProductCode.ToList())
                {
                    Logger.Information($"Removing {series.GetType().Name} v{series.InstalledVersion} ({productCode})");
                    string log = Path.Combine(LogFolder, $"{series.GetType().Name}-Remove-{DateTime.Now:yyyyMMdd-HHmmss}.txt");
                    int code = Run("msiexec", $"/x {productCode} {(quiet || _silent ? "/qn" : "/qb")} /norestart /l*v \"{log}\"");
                    // The first failure is kept; short of one, a reboot request is.
                    if (exitCode == 0 || new InstallationResult(code).Failed && !new InstallationResult(exitCode).Failed)
                        exitCode = code;
                }
                return exitCode;
            });
            if (!quiet)
            {
                Report("Removal", series, result);
            }
            return result;
        }

        private InstallationResult Execute(CameraSeries series, bool partOfComposite, Func<int> action)
        {
            _isInstallationActive = true;
            if (!partOfComposite)
            {
                series.ConfigureActionButtons();
            }
            InstallationResult result;
            try
            {
                result = new InstallationResult(action());
            }
            catch (Exception e)
            {
                Logger.Error(e, $"{series.GetType().Name} could not be changed");
                result = new InstallationResult(InstallState.Broken);
            }
            finally
            {
                _isInstallationActive = false;
            }
            EnumerateInstalledDrivers();
            if (!partOfComposite)
            {
                series.Select();
            }
            return result;
        }

        private int Run(string fileName, string arguments)
        {
            var startInfo = new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, WorkingDirectory = DriverFolder };
            Logger.Information($"Running {fileName} {arguments}");
            using (Process process = Process.Start(startInfo))
            {
                process.WaitForExit();
                Logger.Information($"{fileName} ended with exit code {process.ExitCode}");
                return process.ExitCode;
            }
        }

        private void Report(string action, CameraSeries series, InstallationResult result)
        {
            string message = result.Failed ? $"{action} of {series.DisplayName} failed with code {result.ExitCode}."
                : result.RebootRequired ? $"{action} of {series.DisplayName} requires a restart of the computer." : null;
            if (message == null)
            {
                return;
            }
            Logger.Information(message);
            if (!_silent)
            {
                _window.Dispatcher.Invoke(new Action(() => MessageBox.Show(_window, message, "Driver Manager", MessageBoxButton.OK,
                    result.Failed ? MessageBoxImage.Error : MessageBoxImage.Information)));
            }
        }

        /// <summary>
        /// The console service holds the camera drivers open; a series that asks for it has the
        /// running service restarted so that it loads the new driver.
        /// </summary>
        private void RestartConsoleService()
        {
            using (var service = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == CONSOLE_SERVICE_NAME))
            {
                if (service == null || service.Status != ServiceControllerStatus.Running)
                {
                    return;
                }
                try
                {
                    Logger.Information($"Restarting {CONSOLE_SERVICE_NAME}");
                    service.Stop();
                    service.WaitForStatus(ServiceControllerStatus.Stopped, ServiceTimeout);
                    service.Start();
                    service.WaitForStatus(ServiceControllerStatus.Running, ServiceTimeout);
                }
                catch (Exception e)
                {
                    Logger.Error(e, $"{CONSOLE_SERVICE_NAME} could not be restarted");
                }
            }
        }

        /// <summary>
        /// Opens the user notes of the XEVA cameras, the PDF that the PDF button stands for.
        /// </summary>
        public void OpenPDF(CameraSeries series)
        {
            string path = Path.Combine(Path.GetTempPath(), "UserNotesforXEVACameras.pdf");
            Logger.Information($"Opening {path} for {series?.GetType().Name}");
            File.WriteAllBytes(path, Properties.Resources.UserNotesforXEVACameras);
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }
    }
}
