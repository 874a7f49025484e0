/*
 * Starts the application. The constructor sets up Serilog logging, the fatal-error hooks and the
 * UI culture. OnStartup shows a splash screen and moves the loading work onto a background thread
 * that runs Load. Load builds the BeamGage object and, if a GUI is wanted, the Main window; it
 * then loads any data or setup file named on the command line and sends splash and window work
 * back to the dispatcher thread. A static mutex taken in OnStartup is held until
 * HandleFinalizeLoad releases it. In automated mode Load then blocks on _shutdownEvent, and once
 * that is set it closes Main or, without a GUI, disposes and shuts down.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using EvsaLix.Application;
using EvsaLix.Diagnostics;
using EvsaLix.Extensions;
using Fenreria.BeamGage.UI.Properties;
using Fenreria.Interfaces.Applications;
using Fenreria.Interfaces.Setup;
using Fenreria.Shared;
using Fenreria.Shared.UI;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;

namespace Fenreria.BeamGage.UI
{
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Unnamed mutex taken on the UI thread in OnStartup and released in HandleFinalizeLoad. A
        /// Mutex must be released by the thread that owns it, so the release runs through
        /// Dispatcher.Invoke and not on the load thread.
        /// </summary>
        private static readonly Mutex mut = new Mutex();
        private SplashScreen _splashScreen;
        private Main _mainForm;

        /// <summary>
        /// Static so HandleFatalError and other code can log; it is set once, in the constructor,
        /// from the factory built there.
        /// </summary>
        public static IAppLogger Logger { get; private set; }

        public App()
        {
            _applicationInfo = EvsaLix.Application.EvsaLixApplication.FindApplicationInfo();
            // The path is not an interpolated string, so {LogName} reaches BuildLogger literally,
            // together with the output template.
            var logPath = Path.Combine(_applicationInfo.DirectoryInfo.ApplicationData, "Logs", "{LogName}-Log.txt");
            _loggerFactory = Fenreria.Logger.Serilog.SerilogFactory.BuildLogger("BeamGage", logPath,
                "[{Timestamp:yyyyMMdd:HH:mm:ss.fff}][{Level}][{ProcessId:D5}][{ThreadId:D4}][{SourceContext}] {Message}{NewLine}{Exception}",
                10485760, 15, AppLogLevel.Debug);
            Fenreria.Logger.Serilog.SerilogFactory.SetDefaultFactory(_loggerFactory);
            Logger = _loggerFactory.CreateLogger(GetType());

            // Add event handler to handle unhandled exceptions at the highest level in the AppDomain
            AppDomain.CurrentDomain.UnhandledException += (sender, args) => HandleFatalError(args.ExceptionObject as Exception);
            // Three hooks cover different failures: the AppDomain event for any thread, the
            // Dispatcher event for the UI thread, and TaskScheduler for faulted tasks whose
            // exceptions were never observed. All three go to HandleFatalError.
            Current.Dispatcher.UnhandledException += (sender, args) => HandleFatalError(args.Exception);
            TaskScheduler.UnobservedTaskException += (sender, args) => HandleFatalError(args.Exception);

            var settings = _applicationInfo.GetSettingsHelperForApplication();
            // EnglishOnly is read from the application settings and kept in a readonly field,
            // which Load later passes on to BeamGage.
            _englishMode = settings.ReadBoolean("EnglishOnly");

            if (_englishMode)
            {
                // Runs before GetCulture is read on the next step, so the culture applied below
                // reflects the English-only choice.
                SPGlobalization.GetGlobalization().SetEnglishOnlyMode();
            }

            CultureInfo culture = SPGlobalization.GetGlobalization().GetCulture;

            // Update our resource file to use the current culture.
            Fenreria.BeamGage.UI.Properties.Resources.Culture = culture;

            // Now set the culture of the UI thread to the current culture
            Thread.CurrentThread.CurrentCulture = culture;
            // Only this thread gets the culture; the load thread started in OnStartup keeps its
            // own culture settings.
            Thread.CurrentThread.CurrentUICulture = culture;

            LogStartupInformation(Logger);
        }

        private void LogStartupInformation(IAppLogger logger)
        {
            logger.Information($"{_applicationInfo.DisplayName} v{_applicationInfo.VersionInfo.InformationalVersion} starting");
            // Process and OS bitness are read separately, so a 32-bit process on a 64-bit OS logs
            // x86 and then x64.
            logger.Information("Application bitness is {ApplicationBitness}", Environment.Is64BitProcess ? "x64" : "x86");
            logger.Information("OS bitness is {OSBitness}", Environment.Is64BitOperatingSystem ? "x64" : "x86");
            logger.Information("OS Version is {@OSVersion}", EvsaLix.Extensions.OSVersionHelper.GetOSVersionString());
            logger.Information("Processor count is {ProcessorCount}", Environment.ProcessorCount);
            logger.Information("CLR Version is {@CLRVersion}", Environment.Version);

            long ram;
            NativeMethods.GetPhysicallyInstalledSystemMemory(out ram);
            // Integer division truncates: 16777216 gives 16, while 8000000 gives 7, not 7.6.
            var ramGB = ram / 1024 / 1024;
            logger.Information("Installed RAM amount is {RamAmount}GB", ramGB);
        }

        /// <summary>
        /// Called from all three unhandled-exception hooks. If ExceptionObject is not an Exception,
        /// the as cast yields null and the message is logged without an exception.
        /// </summary>
        private void HandleFatalError(Exception exception)
        {
            if (exception != null)
            {
                Logger.Fatal(exception, "A fatal error caused the application to crash");
            }
            else
            {
                Logger.Fatal("A fatal error caused the application to crash");
            }

            DetachAutomation();

            PGRIdleState.EnableIdleState();
        }

        private void DetachAutomation()
        {
            // Pairs with EnableAutomation in Load and uses the same _appId. It is called from
            // HandleFatalError, from OnExit and from the automated shutdown path without a GUI.
            _beamGage.DisableAutomation(_appId);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // Blocks until the static mutex is free; the mutex stays held until HandleFinalizeLoad
            // runs at the end of loading.
            mut.WaitOne();
            // A fresh GUID is passed to StartSwitches as the default id, and switches.AppId then
            // replaces it below.
            _appId = Guid.NewGuid().ToString();

            var switches = new StartSwitches(e.Args, _appId);
            _verbose = switches.Verbose;
            _safeMode = switches.SafeMode;
            _showGui = switches.ShowGui;
            _automated = switches.Automated;
            _appId = switches.AppId;
            _fileName = switches.FileName;
            if (_automated)
            {
                // _shutdownEvent starts signaled. Resetting it here makes the WaitOne near the end
                // of Load block until the event is set again.
                _shutdownEvent.Reset();
            }

            if (_automated && !_showGui) //set the Main form to not show, trying to show it causes issues.
            {
                // No window will be shown, so under OnLastWindowClose closing the splash in
                // HandleFinalizeLoad would end the app. Explicit mode keeps it running until
                // Shutdown is called.
                ShutdownMode = ShutdownMode.OnExplicitShutdown;
            }

            _splashScreen = new SplashScreen(_applicationInfo, _verboseEvent);
            // Making the splash MainWindow means that dialogs owned by Current.MainWindow during
            // loading attach to it.
            Current.MainWindow = _splashScreen;
            _splashScreen.Show();
            // Force the instantiation of the InstallSetup class which sets menu break points and watches for assembly changes
            var installSetup = new InstallSetup(_applicationInfo);

            // Now kick off the creation of GUI elements and settings load
            var loadStart = new ThreadStart(Load);
            // Load runs off the UI thread so the splash keeps painting; its window work goes
            // through Dispatcher.
            var loadThread = new Thread(loadStart) { Name = "Fenreria.BeamGage.AppStartup" };
            loadThread.Start();
        }

        private void Load()
        {
            // Let the splash screen know what's going on
            Dispatcher.Invoke(DispatcherPriority.Send,
                              new UpdateProgress(_splashScreen.UpdateProgress),
                              Fenreria.BeamGage.UI.Properties.Resources.splashScreenInitalizing);

            // Each progress message is followed by UpdateAndWait, which pauses briefly and, in
            // verbose mode, until _verboseEvent is set.
            UpdateAndWait();

            // Create the BeamGage object which instantiates all the application elements
            _beamGage = new BeamGage(_loggerFactory);

            if (_showGui)
            {
                _beamGage.LoadGUIElements();
            }

            // EnglishMode supports legacy checks of EnglishMode
            _beamGage.EnglishMode = _englishMode;
            // Subscribed before any setup or data load, so a conflict raised during the loads
            // below reaches HandleMultipleLikeDataSourcesAvailable.
            _beamGage.MultipleLikeDataSourcesAvailable += HandleMultipleLikeDataSourcesAvailable;
            if (_showGui)
            {
                // Main is a window, so it is built on the dispatcher thread; Invoke makes the load
                // thread wait until it exists.
                Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() =>
                {
                    _mainForm = new Main(_beamGage, _safeMode);
                    _mainForm.IsAutomated(_automated, _appId);
                }));
            }
            // Registers this App under the GUI manager key, so it can be fetched through
            // GetInterfaceX.
            _beamGage.AddInterfaceX(ApplicationInterfaces.GUI_MANAGER.ToString(), this);
            _setupManager =
                _beamGage.GetInterfaceX(PersisterInterfaces.SETUP_MANAGER.ToString()) as ISetupManager;
            IDataManager persisterTrunk =
                (IDataManager) _beamGage.GetInterfaceX(PersisterInterfaces.DATA_MANAGER.ToString());

            // With _safeMode set, all file and setup loading is skipped and Load goes straight to
            // showing the main window.
            if (!_safeMode)
            {
                // Check to see if a filename was provided and NumFrames is > 0. This indicates a .pha file on the command
                persisterTrunk.FileName = _fileName;
                // FileName is assigned first because NumFrames is read after it. A value above
                // zero selects the data-file branch below; zero selects the setup branch.
                ulong numFrames = persisterTrunk.NumFrames;

                // Load the splash screen status bar which setting are being loaded
                Dispatcher.Invoke(DispatcherPriority.Send,
                              new UpdateProgress(_splashScreen.UpdateProgress),
                              numFrames > 0 ? Fenreria.BeamGage.UI.Properties.Resources.splashScreenLoadingData : Fenreria.BeamGage.UI.Properties.Resources.splashScreenLoadingSetup);
                UpdateAndWait();

                // Now examine command line arguments and load a setup file if provided
                if (_fileName == string.Empty)
                {
                    // No command line setup file, load setting file provided during install.
                    // This is for a phsample only argument
                    // it will not have a .pha file with it, but may have a setup file
                    _setupManager.Load();
                }
                else
                {
                    // Load the command line setup file
                    if (numFrames > 0)
                    {
                        _mainForm.IsDataFile = true;
                        persisterTrunk.LoadSettings = true;
                        // Requests every frame with step 1; for example, a 50-frame file gives
                        // SetRange(1, 50, 1).
                        persisterTrunk.SetRange(1, numFrames, 1);
                        persisterTrunk.Load(_fileName);
                    }
                    else
                    {
                        _setupManager.Load(_fileName, true);
                    }
                }
            } // not safe mode

            // Load the main Fenreria.BeamGage.UI window
            Dispatcher.Invoke(DispatcherPriority.Send,
                              new UpdateProgress(_splashScreen.UpdateProgress),
                              Fenreria.BeamGage.UI.Properties.Resources.splashScreenStartingApplication + " " + _applicationInfo.DisplayName);
            UpdateAndWait();

            // Stop the source if it is running before initializing the Main window
            bool restartSource = (_beamGage.SourceStartStop.Status == DataSourceStatus.Running);
            if (restartSource)
            {
                _beamGage.SourceStartStop.Stop();
            }
            // Both calls are synchronous and run in order, so the main window is shown before
            // FinalizeLoad closes the splash.
            Dispatcher.Invoke(DispatcherPriority.Normal, new LoadMainForm(HandleLoadMainForm));
            Dispatcher.Invoke(DispatcherPriority.Normal, new FinalizeLoad(HandleFinalizeLoad));
            if (restartSource)
            {
                _beamGage.SourceStartStop.Start();
            }

            // Enabled only after the UI is up. _shutdownEvent is handed over, and it is the event
            // the automated wait below blocks on.
            _beamGage.EnableAutomation(_shutdownEvent, _appId);

            if (!_automated)
            {
                // Runs that are not automated end the load thread here.
                return;
            }
            _shutdownEvent.WaitOne();
            if (_showGui)
            {
                // BeginInvoke lets the load thread finish without waiting. On the UI thread,
                // automation is turned off on Main before Main is closed.
                Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(() =>
                {
                    _mainForm.IsAutomated(false, String.Empty);
                    _mainForm.Close();
                }));
            }
            else
            {
                // Without a GUI there is no window to close, so detach and dispose happen here.
                // Shutdown is then called explicitly, since OnExplicitShutdown was set in
                // OnStartup.
                DetachAutomation();
                _beamGage.Dispose();
                Dispatcher.Invoke(DispatcherPriority.Normal, new ExitApp(Shutdown));
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            DetachAutomation();
            _beamGage.Dispose();
            base.OnExit(e);
        }

        private delegate void ExitApp();

        /// <summary>
        ///    This method will check the _verbose flag and update status.
        ///  <Note> This method should be changed if we want to support multi verbosity configurations. </Note>
        /// </summary>
        private void UpdateAndWait()
        {
            // The 10 ms sleep gives the splash time to show the text just sent. In verbose mode
            // the thread then blocks until _verboseEvent is set again; the splash screen was given
            // that event in OnStartup.
            Thread.Sleep(10);

            if (!_verbose)
            {
                return;
            }
            _verboseEvent.Reset();
            _verboseEvent.WaitOne();
        }

        /// <summary>
        /// Runs on the UI thread. When no GUI was requested _mainForm is null and nothing is shown;
        /// otherwise Main replaces the splash as Current.MainWindow.
        /// </summary>
        private void HandleLoadMainForm()
        {
            try
            {
                if (_mainForm == null) { return; }
                _mainForm.IntitializeUI();
                _mainForm.Show();
                Current.MainWindow = _mainForm;

            }
            catch (System.Exception)
            {
            }
        }

        private delegate void LoadMainForm();

        private delegate void FinalizeLoad();

        private delegate void UpdateProgress(string message);

        /// <summary>
        /// The mutex is released before the splash null check, so it is freed even if the splash is
        /// already gone. The method then closes the splash, marks the shell Ready and sets the
        /// global loaded flag.
        /// </summary>
        private void HandleFinalizeLoad()
        {
            mut.ReleaseMutex();
            if (_splashScreen == null) { return; }
            _splashScreen.Hide();
            _splashScreen.Close();
            _splashScreen = null;

            if (_mainForm != null)
            {
                _mainForm.State = ShellState.Ready;
            }

            UserInterfaceGuard.UserInterfaceIsLoaded = true;
        }

        private void HandleMultipleLikeDataSourcesAvailable()
        {
            // The event may be raised on a thread other than the UI thread, so the dialog is built
            // and shown through the dispatcher. Invoke keeps the raising thread waiting until the
            // dialog closes.
            Current.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                // SetupLoadErrored is true only while the modal dialog is open.
                _mainForm.SetupLoadErrored = true;
                var compatibleDataSourcesUI =
                    new CompatibleDataSourcesUI(
                        _beamGage.DataSourceManager.GetInterfaceX(DataSourceInterfaces.DATA_SOURCE_TRUNK.ToString()) as
                        ICoreLogicTrunk)
                    {
                        // The owner is whichever window is MainWindow at that moment: the splash
                        // during loading, or Main once HandleLoadMainForm has run.
                        Owner = Current.MainWindow,
                        ShowInTaskbar = false
                    };

                compatibleDataSourcesUI.ShowDialog();
                _mainForm.SetupLoadErrored = false;
            }));
        }

        #region Instance Data

        private BeamGage _beamGage;
        private bool _showGui = true;
        private bool _verbose;
        private bool _safeMode;
        private string _appId = string.Empty;
        private string _fileName = string.Empty;
        private ISetupManager _setupManager;
        private readonly bool _englishMode;
        /// <summary>
        /// Starts signaled, so UpdateAndWait blocks only when verbose mode resets it.
        /// </summary>
        private readonly ManualResetEvent _verboseEvent = new ManualResetEvent(true);
        /// <summary>
        /// Starts signaled; only automated runs reset it, in OnStartup.
        /// </summary>
        private readonly ManualResetEvent _shutdownEvent = new ManualResetEvent(true);
        private bool _automated;
        private readonly Fenreria.Logger.Serilog.SerilogAppLoggerFactory _loggerFactory;
        private readonly IApplicationInfo _applicationInfo;

        #endregion Instance Data
    }
}
