/*
 * Starts the application: it checks for administrator rights, builds the logger, parses the
 * command line, and either exits with code 0 for help or builds the main window and one object for
 * each driver series. Composite series are then given the complete series list, and the
 * Installation object checks the 1394 bus and enumerates installed drivers before upgrades are
 * highlighted. In silent mode the command-line work runs on the startup thread and its return
 * value becomes the process exit code. Otherwise the window is shown, the SP932U entry is
 * preselected, and the same work runs on a background task. CameraSeries objects reach back into
 * _series and Installation through Application.Current, so both must be set before any series
 * installs or configures its buttons.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace DriverManager
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            // The same check runs again in OnStartup, so a process without elevation is stopped
            // before any window or logger exists.
            CheckAdministrativePrivilege();
        }
        /// <summary>
        /// Check if the application has administrator privileges.
        /// </summary>
        private bool IsAdministrator
        {
            get
            {
                // Under UAC this role check succeeds only for an elevated process, not merely for
                // a user who belongs to the Administrators group.
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
        }
        /// <summary>
        /// Internal because CameraSeries looks up sibling series here, for example the Talnezo
        /// entry when it decides whether the PDF button is shown.
        /// </summary>
        internal List<CameraSeries> _series;
        /// <summary>
        /// Set in OnStartup; CameraSeries routes every install, removal and upgrade through this
        /// object and reads its active-installation flag.
        /// </summary>
        internal Installation Installation;

        /// <summary>
        /// Stays null until OnStartup builds it, so nothing that runs earlier, such as the
        /// privilege check, can log.
        /// </summary>
        internal ILogger Logger
        {
            get;
            private set;
        }
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            CheckAdministrativePrivilege();

            string logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Fenreria", "DriverManager", "Logs", "Application-Log-{Date}.txt");

            // The logger is built before the arguments are parsed, so help output and shutdown
            // messages are written to the log file.
            Logger = SerilogFactory.BuildLogger(logPath, "[{Timestamp:yyyyMMdd:HH:mm:ss.fff}][{Level}][{ThreadId:D4}][{SourceContext}] {Message}{NewLine}{Exception}", 209715200, 15);
            ArgumentParser argumentParser = new ArgumentParser();
            argumentParser.Parse(e.Args);

            if (argumentParser.Help)
            {
                int replyCode = 0;
                // Help text is sent to the log rather than to a console or a window.
                Logger.Information(DriverManager.Properties.Resources.CommandLineHelp);
                Logger.Information($"Shutting down with exit code {replyCode}");
                Shutdown(replyCode);
                return;
            }

            MainWindow window = new MainWindow(Logger);
            // Each CameraSeries constructor adds its own tree item, so the order of this list is
            // also the order of the products in the tree view.
            this._series = new List<CameraSeries>
            {
                new BeamSquared(window),
                new BeamWatch(window),
                new BeamWatchAM(window),
                new L11050Series(window),
                new LT665(window),
                new PointGrey(window),
                new PyrocamIIIHR(window),
                new PyrocamIV(window),
                new SP204S(window),
                new SP300(window),
                new SP301Q(window),
                new SP504S(window),
                new SP9XX(window),
                new SP92X(window),
                new SP932U(window),
                new SP120X(window),
                new Talnezo(window),
                new PowerMeter(window)
            };
            foreach (var series in _series)
            {
                // Composite series are initialized only after every series exists, because they
                // are handed the full list.
                if (series is CompositeCameraSeries cseries)
                {
                    cseries.Initialize(_series);
                }
            }
            // This must run before ProcessArguments and before any button configuration, since
            // both read state through App.Installation and InstalledDriverState.
            this.Installation = new Installation(window, argumentParser.Silent);
            this.Installation.Evaluate1394BusCompatibility();
            this.Installation.EnumerateInstalledDrivers();

            window.HighlightUpgrades();
            if (argumentParser.Silent)
            {
                Logger.Information("Running silent");
                int replyCode = ProcessArguments(argumentParser);
                Logger.Information($"Shutting down with exit code {replyCode}");
                Shutdown(replyCode);
            }
            else
            {
                window.Show();
                // Selecting the item raises its Selected event, which calls Select on that series
                // and fills the buttons, details and image.
                foreach (TreeViewItem item in window.productTreeView.Items)
                {
                    if ((string)item.Header == _series.Find(x => x.GetType() == typeof(SP932U)).DisplayName)
                        item.IsSelected = true;
                }
                // In GUI mode the exit code is discarded and the application keeps running after
                // the requested work finishes.
                Task.Run(() =>
                {
                    return ProcessArguments(argumentParser);
                });
            }
        }

        /// <summary>
        /// Process any command-line instructions
        /// </summary>
        /// <param name="argumentParser"></param>
        /// <returns>3010 if reboot is required; otherwise 0</returns>
        private int ProcessArguments(ArgumentParser argumentParser)
        {
            // Upgrades run before installs. If any single upgrade or install reports that a reboot
            // is required, the method returns 3010.
            bool reboot = false;
            if (argumentParser.Upgrade)
            {
                Logger.Information("Will upgrade existing drivers");
                // Composite series are skipped because they are not upgraded directly here, and
                // Pleora series are held back so one can be added at the end.
                var seriesToUpgrade = _series.Where(x => !(x is Pleora) && !(x is CompositeCameraSeries)).ToList();
                // Only the first Pleora in list order is appended, so its upgrade runs after every
                // other series; any further Pleora series are not upgraded by this loop.
                var pleoraSeries = _series.OfType<Pleora>().FirstOrDefault();
                if (pleoraSeries != null)
                    seriesToUpgrade.Add(pleoraSeries);
                foreach (CameraSeries series in seriesToUpgrade.Where(s => s.InstalledDriverState == CameraSeries.DriverState.Upgrade))
                {
                    Logger.Information($"Found {series.GetType().Name} with available upgrade from {series.InstalledVersion} to {series.Version}");
                    InstallationResult result = series.Upgrade();
                    if (result.RebootRequired)
                    {
                        Logger.Information($"Upgrade of {series.GetType().Name} requires reboot");
                        reboot = true;
                    }
                }
            }
            if (argumentParser.SeriesToInstall.Any())
            {
                foreach (string request in argumentParser.SeriesToInstall)
                {
                    Logger.Information($"Will install drivers for {request}");
                }
                // Each request is matched to a class name without regard to case, so "sp932u"
                // selects SP932U. Names that match nothing are dropped, and series whose state is
                // anything other than NotInstalled are skipped.
                foreach (CameraSeries series in argumentParser.SeriesToInstall.Select(request => _series.FirstOrDefault(s => string.Compare(s.GetType().Name, request, StringComparison.OrdinalIgnoreCase) == 0)).Where(s => s != null && s.InstalledDriverState == CameraSeries.DriverState.NotInstalled))
                {
                    InstallationResult result = series.Install();
                    if (result.RebootRequired)
                    {
                        Logger.Information($"Install of {series.GetType().Name} requires reboot");
                        reboot = true;
                    }
                }
            }

            return reboot ? 3010 : 0;
        }

        /// <summary>
        /// If the process is not elevated, a warning is shown and the process is killed once the
        /// user confirms it.
        /// </summary>
        private void CheckAdministrativePrivilege()
        {
            string alertText = string.Empty;
            string alertTitle = "Insufficient Privileges";

            if (!IsAdministrator)
            {
                alertText = "Administrative Privileges are required to run the Fenreria Camera Driver Manager.\r\n\r\nPlease restart using \"Run As Administrator\".\r\n\r\nThe application will now exit.";

                MessageBoxResult result = MessageBox.Show(alertText,
                  alertTitle,
                  MessageBoxButton.OK,
                  MessageBoxImage.Warning);

                if (result == MessageBoxResult.OK)
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
        }
    }
}
