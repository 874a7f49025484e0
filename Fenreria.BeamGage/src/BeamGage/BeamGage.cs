/*
 * Acts as the root service trunk of the application. It builds the data source, result engine,
 * beam display, beam profile, charts, report and logger managers, and registers each under a
 * string key. Other code then looks them up through GetInterfaceX. Setup and data managers and the
 * automation trunk are created lazily, on the first request for their key. GetState and SetState
 * pass a setup through every manager's own state in a fixed order, and UpdateState restores ribbon
 * bar visibility on the UI dispatcher. Callers must construct the object first, then call
 * LoadGUIElements, and only then read the ribbon properties or save state with the GUI shown.
 */
using EvsaLix.Application;
using EvsaLix.Configuration;
using EvsaLix.Configuration.HDF5;
using EvsaLix.Diagnostics;
using EvsaLix.Extensions;
using BG.DataSourceManager;
using BG.ResultEngine;
using BG.Setup;
using DevComponents.WpfRibbon;
using Fenreria.BeamDisplay.Manager;
using Fenreria.BeamProfile.Manager;
using Fenreria.Charts.Manager;
using Fenreria.Export;
using Fenreria.Factory;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Applications;
using Fenreria.Interfaces.BeamDisplay;
using Fenreria.Interfaces.BeamProfile;
using Fenreria.Interfaces.Charts;
using Fenreria.Interfaces.Computations;
using Fenreria.Interfaces.ConsoleService;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Exporting;
using Fenreria.Interfaces.Factory;
using Fenreria.Interfaces.Logger;
using Fenreria.Interfaces.Privilege;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.Report;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Interfaces.Setup;
using Fenreria.Logger.Manager;
using Fenreria.Report.Manager;
using Fenreria.Remoting;
using Fenreria.Result.Factory;
using Fenreria.Result.Manager;
using Fenreria.Result.Translator;
using Fenreria.ResultEngine;
using Fenreria.Setup;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Remoting;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using IPersistent = EvsaLix.Configuration.IPersistent;

namespace Fenreria.BeamGage
{
    /// <summary>
    ///     The main class of the BeamGage application.
    /// </summary>
    public class BeamGage : CoreLogicTrunk, IBeamGage
    {
        /// <summary>
        /// Created in the constructor, and its beam display trunk is registered on this trunk. It
        /// is one of the managers whose state GetState and SetState save and load.
        /// </summary>
        private readonly BeamDisplayManager _beamDisplayManager;

        /// <summary>
        /// Registered under RESULT_MANAGER both here and on the beam display trunk, so code holding
        /// either trunk can find it.
        /// </summary>
        private readonly ResultManager _resultManager;
        /// <summary>
        /// Set at the end of Dispose. It guards only the data source teardown, not the channel and
        /// finder disposal that follow.
        /// </summary>
        private bool _disposed;
        private bool _englishMode;
        /// <summary>
        /// Cache built on the first read of RibbonDockUIs. GetState iterates this field directly,
        /// so RibbonDockUIs must have been read before state is saved with the GUI shown.
        /// </summary>
        private List<IRibbonDockUI> _primaryUIComponents;
        /// <summary>
        /// Replaced with a fresh list on every read of QatButtons, so it only ever holds the last
        /// result.
        /// </summary>
        private List<UIElement> _qatButtons;
        private StatusBarUpdater _statusBarUpdater;
        /// <summary>
        /// The data source manager's own trunk. Most data-side services (channel builder, finder,
        /// start/stop, frame computers, privileges) are read from it rather than from this trunk.
        /// </summary>
        private readonly ICoreLogicTrunk _dataSourceCoreLogicTrunk;
        /// <summary>
        /// Stays null until FactoryTab is first read. From then on, FactoryOpen reports true.
        /// </summary>
        private FactoryManager _factoryManager;
        /// <summary>
        /// Cached by the SourceRibbonDockUI getter. It is only assigned when the data source
        /// manager returns a ribbon UI.
        /// </summary>
        private IRibbonDockUI _sourceRibbonDockUI;
        private UIElement _addDockWindow;
        private readonly BeamProfileManager _beamProfileManager;
        private readonly ChartsManager _chartsManager;
        private readonly ReportManager _reportManager;
        private readonly LoggerManager _loggerManager;
        
        /// <summary>
        /// Created straight from the factory passed to the constructor, not from the wrapper. It is
        /// used only for this class's own error and trace messages.
        /// </summary>
        private readonly IAppLogger _logger;
        /// <summary>
        /// nameof yields the constant's own identifier, so the lookup key is the text
        /// AUTOMATION_TRUNK. The same holds for AUTOMATION_CONFIGURER below.
        /// </summary>
        private const string AUTOMATION_TRUNK = nameof(AUTOMATION_TRUNK);
        private const string AUTOMATION_CONFIGURER = nameof(AUTOMATION_CONFIGURER);

        /// <summary>
        /// Built by the data source trunk's channel builder in the constructor. It is disposed in
        /// Dispose to stop publishing.
        /// </summary>
        private readonly IRemotingChannel _channel;

        private string _uniqueKey;

        /// <summary>
        ///     Dispose of managed resource.
        /// </summary>
        public void Dispose()
        {
            // Tears down the data source side only once, and only while a manager is still held.
            // SourceSelectConnect is disposed before the manager that supplied it.
            if (!_disposed && DataSourceManager != null)
            {
                if (SourceSelectConnect != null)
                {
                    SourceSelectConnect.Dispose();
                    SourceSelectConnect = null;
                }
                (DataSourceManager as IDisposable)?.Dispose();
                DataSourceManager = null;
            }

            //stop publishing
            _channel.Dispose();

            DataSourceFinder.Dispose();

            _disposed = true;
        }

        /// <summary>
        ///     Gets access to nested objects that provide services to the user or other objects.
        /// </summary>
        /// <param name="interfaceX">The interfaceX.</param>
        /// <returns></returns>
        public override object GetInterfaceX(string interfaceX)
        {
            // Keys are compared as the ToString of the interface enums. The logger keys also
            // accept the plain interface names used by components that ask by type name.
            if (interfaceX == ApplicationInterfaces.APPLICATION_INFO.ToString())
            {
                return ApplicationInfo;
            }

            if (interfaceX == LoggerInterfaces.APP_LOGGER_FACTORY.ToString() || interfaceX == "IAppLoggerFactory")
            {
                return WrapperLoggerFactory;
            }

            if (interfaceX == LoggerInterfaces.APP_LOGGER.ToString() || interfaceX == "IAppLogger")
            {
                // Each request builds a new logger named BeamGageTrunk from the wrapper factory.
                // If the factory lookup yields nothing, an EmptyAppLogger is returned instead, so
                // callers never get null for this key.
                return (GetInterfaceX(LoggerInterfaces.APP_LOGGER_FACTORY.ToString())
                        as IAppLoggerFactory)?.CreateLogger("BeamGageTrunk") ??
                       new EmptyAppLogger();
            }

            // Either persister key triggers a one-time build of both managers. Control then falls
            // through to the base lookup, which returns the instance just registered.
            if (interfaceX == PersisterInterfaces.SETUP_MANAGER.ToString())
            {
                CreateSetupAndDataManager();
            }

            if (interfaceX == PersisterInterfaces.DATA_MANAGER.ToString())
            {
                CreateSetupAndDataManager();
            }

            // Builds the automation trunk on first request. The base lookup below then returns it.
            if (interfaceX == AUTOMATION_TRUNK)
            {
                CreateAutomationTrunk();
            }

            return base.GetInterfaceX(interfaceX);
        }

        /// <summary>
        /// Asks the manager for the named GUI group and returns its UICollection as a list. The
        /// manager must implement ISupportGetInterfaceX. If the key yields no IAbstractGUI, an
        /// empty list is returned. The collection must itself be a List&lt;UIElement&gt;, or the
        /// cast throws.
        /// </summary>
        private List<UIElement> GetUIElements(object manager, string controls)
        {
            List<UIElement> controlList;
            var gui = (manager as ISupportGetInterfaceX).GetInterfaceX(controls) as IAbstractGUI;
            controlList = gui != null ? (List<UIElement>)gui.UICollection : new List<UIElement>();
            return controlList;
        }

        /// <summary>
        /// Loads the automation assembly for the current application type from the running
        /// directory. It reads the type name from that assembly's NamedObjectAttribute, creates the
        /// type with this trunk as the constructor argument, and registers it.
        /// </summary>
        private void CreateAutomationTrunk()
        {
            // Checks through the base lookup rather than this class's override. Calling the
            // override would re-enter this method for the same key.
            if (base.GetInterfaceX(AUTOMATION_TRUNK) != null) return;

            // GetFiles treats the name as a search pattern in the executable's directory. The
            // first match is used, and no match raises InvalidOperationException.
            var assembly = Directory.GetFiles(GetType().Assembly.GetRunningDirectory(), GetAutomationAssemblyName())
                .FirstOrDefault() ?? throw new InvalidOperationException("Could not find an automation assembly.");
            var asm = Assembly.LoadFrom(assembly);
            // Reads an assembly-level attribute, not a type attribute. Its ObjectName must be the
            // full name of a type inside the same assembly.
            var automationTrunkAssemblyData = asm.GetCustomAttributes<NamedObjectAttribute>()
                .FirstOrDefault(no => no.AttributeName == AUTOMATION_TRUNK);

            if (automationTrunkAssemblyData == null) throw new InvalidOperationException("Could not find an automation trunk.");

            // Joins the type name with the assembly's full display name (name, version, culture,
            // key token). For example "A.B.Trunk" becomes "A.B.Trunk, SomeAssembly, Version=…",
            // which lets Type.GetType resolve it from the assembly just loaded.
            var asmQualifiedName = string.Format("{0}, {1}", automationTrunkAssemblyData.ObjectName, asm.GetName());
            var type = System.Type.GetType(asmQualifiedName, true);
            // The created type needs a public constructor that accepts this trunk as its single
            // argument. Otherwise Activator throws.
            var automationTrunk = Activator.CreateInstance(type, this);

            AddInterfaceX(AUTOMATION_TRUNK, automationTrunk);
        }

        /// <summary>
        ///     Enables automation support for the current <see cref="BeamGage" /> instance.
        /// </summary>
        /// <param name="shutdownEvent">Event raised when the application is shutting down.</param>
        /// <param name="appId">Identifies the instance in the event we are running multiple instances.</param>
        public void EnableAutomation(ManualResetEvent shutdownEvent, string appId)
        {
            // Does nothing for application types without an automation assembly. This matches the
            // cases GetAutomationAssemblyName accepts.
            if (!IsAutomationSupported()) return;

            try
            {
                var automationManager = ConsoleChannel.Default.GetAutomationAppManager();
                // Goes through the override, so the automation trunk is created on first use.
                // Failures while loading it throw InvalidOperationException, which the catch
                // blocks below do not handle, so it reaches the caller.
                var automationTrunk = GetInterfaceX(AUTOMATION_TRUNK)  as ICoreLogicTrunk;

                if (automationTrunk == null) throw new InvalidOperationException("Unable to find the automation trunk.");

                var configurer = automationTrunk.GetInterfaceX(AUTOMATION_CONFIGURER) as IAutomationConfigurer;

                if (configurer == null)
                    throw new InvalidOperationException("Unable to find the automation configurer.");

                // The configurer is set up before the trunk is handed to the automation manager.
                // Registration therefore exposes a trunk that already knows its shutdown event and
                // app id.
                configurer.Configure(shutdownEvent, appId);
                automationManager.AddV5Instance(appId, automationTrunk);
            }
            catch (RemotingException ex)
            {
                // Each console-service or transport failure is logged and the method returns
                // normally. The application keeps running without automation registration.
                _logger?.Error(ex, "An error occurred while adding this instance to the automation manager.");
            }
            catch (SocketException ex)
            {
                _logger?.Error(ex, "An error occurred while adding this instance to the automation manager.");
            }
            catch (ConsoleServiceUnavailableException ex)
            {
                _logger?.Error(ex, "An error occurred while adding this instance to the automation manager.");
            }
            catch (ConsoleServiceNotRunningException ex)
            {
                _logger?.Error(ex, "An error occurred while adding this instance to the automation manager.");
            }
        }

        /// <summary>
        /// Maps the application type to the file name that CreateAutomationTrunk searches for. The
        /// cases must stay in step with IsAutomationSupported, because any other type throws here.
        /// </summary>
        private string GetAutomationAssemblyName()
        {
            switch (ApplicationInfo.ApplicationType)
            {
                case ApplicationTypes.BeamGage:
                    return "Fenreria.Automation.dll";
                case ApplicationTypes.BeamMic:
                    return "Fenreria.BeamMic.Automation.dll";
                default:
                    throw new InvalidOperationException("The application type does not support automation.");
            }
        }

        /// <summary>
        ///     Determines if the <see cref="BeamGage" /> instance supports automation.
        /// </summary>
        /// <returns><code>true</code> if the application supports automation; otherwise <code>false</code>.</returns>
        public bool IsAutomationSupported()
        {
            // The same two application types that GetAutomationAssemblyName maps. Adding a type to
            // one switch without the other would let EnableAutomation reach the throwing default.
            switch (ApplicationInfo.ApplicationType)
            {
                case ApplicationTypes.BeamGage:
                case ApplicationTypes.BeamMic:
                    return true;
                default:
                    return false;
            }
        }

        [SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "<Pending>")]
        private void CreateSetupAndDataManager()
        {
            // SETUP_MANAGER is registered near the end of this method. Once it is present, the
            // whole group is taken as already built, and every later request returns early.
            if (base.GetInterfaceX(PersisterInterfaces.SETUP_MANAGER.ToString()) != null) return;
            // The settings helper, HDF5 serializer, persister and main-application keys are
            // registered before the setup manager is constructed. That makes them available to it
            // and to the data manager.
            AddInterfaceX(PersisterInterfaces.SETTINGS_HELPER.ToString(), SettingsHelper);
            AddInterfaceX(nameof(IHDF5Serializer), new BGHDF5Serializer(_logger));
            AddInterfaceX(PersisterInterfaces.BG_PERSISTER.ToString(), new Persister(this));
            AddInterfaceX(ApplicationInterfaces.MAIN_APPLICATION.ToString(), this);

            // Keeps a PROCESS service that another component has already registered, and adds a
            // new ProcessAPI only when the key is absent.
            if (!_interfaceDict.ContainsKey(SystemInterfaces.PROCESS.ToString()))
                AddInterfaceX(SystemInterfaces.PROCESS.ToString(), new ProcessAPI());

            // The data source manager is passed as IManageRibbonVisibility. The as-cast gives null
            // when the manager does not implement that interface.
            AddInterfaceX(PersisterInterfaces.SETUP_MANAGER.ToString(),
                new BGSetupManager(this, DataSourceManager as IManageRibbonVisibility));

            AddInterfaceX(PersisterInterfaces.DATA_MANAGER.ToString(), new DataManager(this));
        }

        /// <summary>
        ///     Disables automation support for the current <see cref="BeamGage" /> instance.
        /// </summary>
        /// <param name="appId">Identifies the instance in the event we are running multiple instances.</param>
        public void DisableAutomation(string appId)
        {
            // Unlike EnableAutomation, every exception here is logged and ignored, so removal
            // never stops the caller. A null automation manager is simply skipped.
            if (!IsAutomationSupported()) return;

            try
            {
                var automationManager = ConsoleChannel.Default.GetAutomationAppManager();

                if (automationManager != null)
                    automationManager.DeleteV5Instance(appId);
            }
            catch (Exception ex)
            {
                _logger?.Error(ex, "An error occurred while removing this instance from the automation manager.");
            }
        }

        /// <summary>
        ///     Event to inform the UI that a SetLayout has been requested.
        /// </summary>
        public event Void_String SetLayout;

        /// <summary>
        ///     Event to query the UI for the current layout settings.
        /// </summary>
        public event String_Void GetLayout;

        /// <summary>
        ///     Event to notify that we have multiple ReadOnly Data Sources available when loading.
        /// </summary>
        public event Void_Void MultipleLikeDataSourcesAvailable;

        /// <summary>
        ///     InitMvcManager the BeamGage manager and necessary MVC managers;
        /// </summary>
        public BeamGage(IAppLoggerFactory loggerFactory)
        {
            //Temporary until the BeamGage UI uses the unique key
            var guid = Guid.NewGuid();
            // A fresh GUID per instance is kept in _uniqueKey.
            _uniqueKey = guid.ToString();

            // Other trunks receive this wrapper, not the raw factory. That lets the underlying
            // factory be swapped later through Wrap without those trunks holding a stale
            // reference.
            WrapperLoggerFactory = new AppLoggerFactoryWrapper();
            WrapperLoggerFactory.Wrap(loggerFactory);
            _logger = loggerFactory.CreateLogger<BeamGage>();
            // The application info and settings helper are read before any manager is built.
            // GetAutomationAssemblyName, GetState and EnglishMode all depend on them.
            ApplicationInfo = EvsaLixApplication.FindApplicationInfo();
            SettingsHelper = ApplicationInfo.GetSettingsHelperForApplication();
            DataSourceManager = new BeamGageDataSourceManager(this, loggerFactory.CreateLogger<BeamGageDataSourceManager>());
            // The data source manager owns its own trunk. This class keeps it and later registers
            // it on itself under DATA_SOURCE_TRUNK, so lookups can reach it from either side.
            _dataSourceCoreLogicTrunk = DataSourceManager.GetInterfaceX(DataSourceInterfaces.DATA_SOURCE_TRUNK.ToString()) as ICoreLogicTrunk;
            var channelBuilder =
                _dataSourceCoreLogicTrunk.GetInterface<IChannelBuilder>(DataSourceInterfaces.CHANNEL_BUILDER
                    .ToString());
            // The remoting channel comes from the channel builder inside the data source trunk.
            // The data source manager must therefore exist before this line.
            _channel = channelBuilder.BuildChannel("BeamGage");

            // Registered under both the enum key and the plain type name, matching the two names
            // GetInterfaceX accepts on this trunk.
            _dataSourceCoreLogicTrunk.AddInterfaceX(LoggerInterfaces.APP_LOGGER_FACTORY.ToString(), WrapperLoggerFactory);
            _dataSourceCoreLogicTrunk.AddInterfaceX("IAppLoggerFactory", WrapperLoggerFactory);

            var datasourceFinderLogger = WrapperLoggerFactory.CreateLogger<BGDataSourceFinder>();
            // The existing finder is read before the new registration is made. The
            // BGDataSourceFinder therefore wraps the finder the data source trunk already had, and
            // then takes its place under the same key.
            _dataSourceCoreLogicTrunk.AddInterfaceX(DataSourceInterfaces.DATA_SOURCE_FINDER.ToString(),
                new BGDataSourceFinder(_dataSourceCoreLogicTrunk.GetInterface<IDataSourceFinder>(DataSourceInterfaces.DATA_SOURCE_FINDER.ToString()), 
                    ApplicationInfo, datasourceFinderLogger));

            AddInterfaceX(DataSourceInterfaces.DATA_SOURCE_TRUNK.ToString(), _dataSourceCoreLogicTrunk);
            // Stays null if the trunk's entry is not an ISourceSelectConnect. DataSource would
            // then fail when read.
            SourceSelectConnect =
                _dataSourceCoreLogicTrunk.GetInterfaceX(DataSourceInterfaces.SOURCE_SELECT_CONNECT.ToString()) as
                    ISourceSelectConnect;

            //ResultEngine
            ISupportInterfaceX resultManagerCLT = new BGResultEngineCLT(_dataSourceCoreLogicTrunk, new ResultFactory(ApplicationInfo));
            // The result engine gets the wrapper factory under both names before the translator is
            // built on top of it.
            resultManagerCLT.AddInterfaceX(LoggerInterfaces.APP_LOGGER_FACTORY.ToString(), WrapperLoggerFactory);
            resultManagerCLT.AddInterfaceX("IAppLoggerFactory", WrapperLoggerFactory);
            ICoreLogicTrunk resultTranslatorCLT = new ResultTranslatorCLT(resultManagerCLT);
            // The translator and engine are registered on the data source trunk and on this trunk,
            // so components holding either trunk can find them.
            _dataSourceCoreLogicTrunk.AddInterfaceX(ResultEngineInterfaces.RESULT_TRANSLATOR.ToString(), resultTranslatorCLT);
            _dataSourceCoreLogicTrunk.AddInterfaceX(ResultEngineInterfaces.RESULT_ENGINE.ToString(), resultManagerCLT);

            AddInterfaceX(ResultEngineInterfaces.RESULT_TRANSLATOR.ToString(), resultTranslatorCLT);
            AddInterfaceX(ResultEngineInterfaces.RESULT_ENGINE.ToString(), resultManagerCLT);

            // Constructed only after the result engine and translator are registered. Any manager
            // that queries this trunk from its constructor can see only the keys registered above
            // it, so the order of this block matters.
            _resultManager = new ResultManager(this);

            //BeamDisplayUI inits on construction;
            _beamDisplayManager = new BeamDisplayManager(this);

            var beamDisplayCLT =
                _beamDisplayManager.GetInterfaceX(BeamDisplayInterfaces.BEAM_DISPLAY_TRUNK.ToString()) as
                    ICoreLogicTrunk;
            // The beam display trunk is exposed on this trunk, and the result manager is
            // registered on it too, so display components can reach results through their own
            // trunk.
            AddInterfaceX(BeamDisplayInterfaces.BEAM_DISPLAY_TRUNK.ToString(), beamDisplayCLT);
            beamDisplayCLT.AddInterfaceX(ResultManagerInterfaces.RESULT_MANAGER.ToString(), _resultManager);
            AddInterfaceX(ResultManagerInterfaces.RESULT_MANAGER.ToString(), _resultManager);

            //BeamProfileManagerUI inits on construction
            _beamProfileManager = new BeamProfileManager(this);

            // Exporting works from the beam display trunk, not from this trunk.
            AddInterfaceX(ExportingInterfaces.EXPORTING.ToString(), new Exporting(beamDisplayCLT));

            _chartsManager = new ChartsManager(this);
            AddInterfaceX(ChartsInterfaces.CHART_MANAGER.ToString(), _chartsManager);

            _statusBarUpdater = new StatusBarUpdater(this);

            _reportManager = new ReportManager(this);
            // The logger manager takes the translator trunk directly. Its LOG_TRUNK is then
            // republished on this trunk.
            _loggerManager = new LoggerManager(this, resultTranslatorCLT);
            AddInterfaceX(LoggerInterfaces.LOG_TRUNK.ToString(),
                _loggerManager.GetInterfaceX(LoggerInterfaces.LOG_TRUNK.ToString()));
        }

        /// <summary>
        ///     GetLayer the GUI elements for each manager. The GUI elements are kept within
        ///     the manager, but need to be outside of the managers for display.
        /// </summary>
        public void LoadGUIElements()
        {
            // Set before any manager loads its GUI. GetState checks this flag to decide whether
            // ribbon visibility is saved.
            ShowGui = true;
            (DataSourceManager as IMVCManager).LoadGUIElements();
            _beamDisplayManager.LoadGUIElements();
            _beamProfileManager.LoadGUIElements();
            _chartsManager.LoadGUIElements();
            _reportManager.LoadGUIElements();
            _loggerManager.LoadGUIElements();
            _resultManager.LoadGUIElements();
        }

        /// <summary>
        ///     Adds the dock window.
        /// </summary>
        /// <param name="o">The o.</param>
        public void AddPrimaryDockSite(object o)
        {
            // The dock site object is passed straight to the charts manager, which is the only
            // user of it here.
            _chartsManager.DockSite = o;
        }

        /// <summary>
        ///     True if GetLayer the GUI elements were supposed to be created on initialization; false otherwise.
        /// </summary>
        public bool ShowGui { get; private set; }

        /// <summary>
        ///     Gets or sets the type of the setup.
        /// </summary>
        public SetupType SetupType
        {
            // Both directions go to the data source manager. SetState and UpdateState read this
            // value to stop early for headless results.
            get { return (DataSourceManager as IMVCManager).SetupType; }
            set { (DataSourceManager as IMVCManager).SetupType = value; }
        }

        /// <summary>
        ///      gets settings helper
        /// </summary>
        public ISettingsHelper SettingsHelper { get; }

        private bool _protectUserInterface;

        private readonly ServerChangeCollection<IProtectUserInterfaceChange> _callbackImp = new ServerChangeCollection<IProtectUserInterfaceChange>();

        /// <summary>
        ///     We want to block user interaction with the interface when we are capturing.
        /// </summary>
        public bool ProtectUserInterface
        {
            get
            {
                return _protectUserInterface;
            }
            set
            {
                // Every registered protect-UI callback is notified on each assignment, even when
                // the value does not change.
                _protectUserInterface = value;
                _callbackImp.CallAll(cb => cb.ProtectUserInterfaceChanged(this));
            }
        }

        /// <summary>
        ///     A list of UIElements that are constantly displaying for the DataSource.
        ///     So that we can colapse when entering a setup screen and then reenable once we.
        /// </summary>
        public List<UIElement> SourceResidentControls
        {
            // Built anew on each read, through GetUIElements. The result is empty when the data
            // source manager has no such GUI group.
            get { return GetUIElements(DataSourceManager, DataSourceRibbonPanels.CONTROLS_RIBBON_SOURCE_RESIDENT.ToString()); }
        }

        /// <summary>
        ///     A list of UI elements that need to be disabled and disabled once the user
        ///     goes into setup.
        /// </summary>
        public List<UIElement> SourceControls
        {
            get
            {
                // Gathers the data source ribbon panels in a fixed order and skips any key the
                // manager does not supply. CONTROLS_RIBBON_PANEL adds its whole list of elements,
                // not one element.
                var retVal = new List<UIElement>();
                var datasManager = DataSourceManager;

                var ribbonPanelElement =
                    datasManager.GetInterfaceX(DataSourceRibbonPanels.LICENSE_RIBBON_PANEL.ToString()) as UIElement;
                if (ribbonPanelElement != null)
                    retVal.Add(ribbonPanelElement);
                ribbonPanelElement = datasManager.GetInterfaceX(DataSourceRibbonPanels.STARTSTOP_RIBBON_PANEL.ToString()) as UIElement;
                if (ribbonPanelElement != null)
                    retVal.Add(ribbonPanelElement);
                ribbonPanelElement =
                    datasManager.GetInterfaceX(DataSourceRibbonPanels.POWER_METER_RIBBON_PANEL.ToString()) as UIElement;
                if (ribbonPanelElement != null)
                    retVal.Add(ribbonPanelElement);
                ribbonPanelElement =
                    datasManager.GetInterfaceX(DataSourceRibbonPanels.ULTRACAL_RIBBON_PANEL.ToString()) as UIElement;
                if (ribbonPanelElement != null)
                    retVal.Add(ribbonPanelElement);
                ribbonPanelElement =
                    datasManager.GetInterfaceX(DataSourceRibbonPanels.FRAME_FORMAT_RIBBON_PANEL.ToString()) as UIElement;
                if (ribbonPanelElement != null)
                    retVal.Add(ribbonPanelElement);
                ribbonPanelElement =
                    datasManager.GetInterfaceX(DataSourceRibbonPanels.AUTO_EXPOSURE_RIBBON_PANEL.ToString()) as UIElement;
                if (ribbonPanelElement != null)
                    retVal.Add(ribbonPanelElement);
                retVal.AddRange(GetUIElements(datasManager, DataSourceRibbonPanels.CONTROLS_RIBBON_PANEL.ToString()));

                ribbonPanelElement =
                    datasManager.GetInterfaceX(DataSourceRibbonPanels.VIDEO_TRIGGER_RIBBON_PANEL.ToString()) as UIElement;
                if (ribbonPanelElement != null)
                    retVal.Add(ribbonPanelElement);
                // The quick access group is looked up by its literal key. It is added only when
                // the manager returns it as a single UIElement.
                ribbonPanelElement =
                    datasManager.GetInterfaceX("CONTROLS_QAT_SOURCE") as UIElement;
                if (ribbonPanelElement != null)
                    retVal.Add(ribbonPanelElement);

                return retVal;
            }
        }

        /// <summary>
        ///     A list of UIElements that we need to disable while capturing.
        /// </summary>
        public List<UIElement> FrameSelectionControls
        {
            get
            {
                // The frame selection group is looked up by its literal key. A new list is built
                // on each read.
                return GetUIElements(DataSourceManager, "CONTROLS_RIBBON_FRAME_SELECTION");
            }
        }

        /// <summary>
        ///     Status bar labels.
        /// </summary>
        public List<UIElement> BeamDisplayElements
        {
            // Comes from the beam display manager, not the data source. The result is empty if it
            // has no status bar group.
            get { return GetUIElements(_beamDisplayManager, "BEAM_DISPLAY_STATUS_BAR_ITEMS"); }
        }

        /// <summary>
        ///     A list of all the primary UI components.
        /// </summary>
        public List<IRibbonDockUI> RibbonDockUIs
        {
            get
            {
                // Built once and then reused. An entry is null when its manager does not return an
                // IRibbonDockUI for that key.
                if (_primaryUIComponents == null)
                {
                    _primaryUIComponents = new List<IRibbonDockUI>
                    {
                        _beamDisplayManager.GetInterfaceX(BeamDisplayUIInterfaces.RIBBON_DOCK_UI.ToString()) as IRibbonDockUI,
                        DataSourceManager.GetInterfaceX("CONTROLS_RIBBON_CAPTURE")
                            as IRibbonDockUI,
                        _resultManager.GetInterfaceX(ComputationUIInterfaces.COMPUTATION_UI.ToString()) as IRibbonDockUI,
                        _resultManager.GetInterfaceX(ComputationUIInterfaces.APERTURE_UI.ToString()) as IRibbonDockUI,
                        _beamProfileManager.GetInterfaceX(BeamProfileInterfaces.BEAM_PROFILE_UI.ToString()) as IRibbonDockUI,
                        _chartsManager.GetInterfaceX(ChartsUIInterfaces.RIBBON_DOCK_UI.ToString()) as IRibbonDockUI,
                        _loggerManager.GetInterfaceX(LoggerUIInterfaces.CONTROLS_RIBBON_LOGGING.ToString()) as IRibbonDockUI,
                        _reportManager.GetInterfaceX(ReportInterfaces.REPORT_UI.ToString()) as IRibbonDockUI
                    };


                    // The factory ribbon is included only if FactoryTab had already been read
                    // before this list was first built, because the list is never rebuilt
                    // afterwards.
                    if (_factoryManager != null)
                        _primaryUIComponents.Add(
                            _factoryManager.GetInterfaceX(FactoryUIInterfaces.CONTROLS_RIBBON_FACTORY.ToString()) as IRibbonDockUI);
                }
                return _primaryUIComponents;
            }
        }

        /// <summary>
        ///     The UI for the Source.
        ///     This UI collects the Dataservers, switches DataSources.
        /// </summary>
        public IRibbonDockUI SourceRibbonDockUI
        {
            get
            {
                // A null result is not cached, so the next read asks the data source manager
                // again. A non-null value that is not an IRibbonDockUI makes the hard cast throw.
                if (_sourceRibbonDockUI == null)
                {
                    _sourceRibbonDockUI =
                        (IRibbonDockUI)DataSourceManager.GetInterfaceX(DataSourceRibbonPanels.CONTROLS_RIBBON_SOURCE_RESIDENT.ToString());
                    if (_sourceRibbonDockUI == null)
                        return null;

                    foreach (var uiElement in _sourceRibbonDockUI.RibbonBars)
                    {
                        var rb = uiElement as RibbonBar;
                        if (rb != null)
                        {
                            // Runs synchronously on the UI thread at Send priority. It gives every
                            // untagged source bar a Visible tag, because UpdateState casts each
                            // bar's Tag to Visibility and only restores bars tagged Visible.
                            Application.Current.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() =>
                            {
                                if (rb.Tag == null) rb.Tag = Visibility.Visible;
                            }));
                        }
                    }
                }
                return _sourceRibbonDockUI;
            }
        }

        /// <summary>
        ///     Quick acccess toolbar buttons. This list can contain QatButton
        ///     and QatSpinnerButton from within the dataSource and all the managers
        /// </summary>
        public List<UIElement> QatButtons
        {
            get
            {
                // A new list is built on every read. It contains the data source quick access
                // items first, then the computation quick access items.
                _qatButtons = new List<UIElement>();
                // When the data source trunk has no privilege service, no source item is collapsed
                // for privilege reasons.
                var privilegesTrunk =
                    _dataSourceCoreLogicTrunk.GetInterfaceX(PrivilegeInterfaces.IPRIVILEGE.ToString()) as
                        IPrivilege;
                var abstractGUI =
                    DataSourceManager.GetInterfaceX("CONTROLS_QAT_SOURCE") as IAbstractGUI;
                // Both quick access groups must exist and hold a List<UIElement>. Each drop-down
                // button in them must implement IVisibilityPersistence, or a
                // NullReferenceException is thrown.
                foreach (var element in abstractGUI.UICollection as List<UIElement>)
                {
                    var buttonDropDown = element as ButtonDropDown;
                    if (buttonDropDown != null)
                    {
                        var persObj = element as IVisibilityPersistence;
                        if (persObj == null)
                        {
                            throw new NullReferenceException(buttonDropDown + " Does not implement IVisibilityPersistence");
                        }
                        // Each source drop-down starts Visible. It is then tagged Collapsed when
                        // the privilege service reports its persistence string as not enabled.
                        // Elements that are not drop-downs are added unchanged.
                        buttonDropDown.Tag = Visibility.Visible;
                        if (privilegesTrunk != null)
                            if (!privilegesTrunk.GetEnabled(persObj.VisibilityPersistenceString))
                                buttonDropDown.Tag = Visibility.Collapsed;
                    }
                    _qatButtons.Add(element);
                }
                abstractGUI =
                    _resultManager.GetInterfaceX(ComputationUIInterfaces.COMPUTATIONS_QAT.ToString()) as IAbstractGUI;
                foreach (var element in abstractGUI.UICollection as List<UIElement>)
                {
                    var buttonDropDown = element as ButtonDropDown;

                    if (buttonDropDown != null)
                    {
                        var persObj = element as IVisibilityPersistence;
                        if (persObj == null)
                        {
                            throw new NullReferenceException(buttonDropDown + " Does not implement IVisibilityPersistence");
                        }

                        // Computation drop-downs are always tagged Visible, since no privilege
                        // check is applied to this group.
                        buttonDropDown.Tag = Visibility.Visible;
                    }
                    _qatButtons.Add(element);
                }

                return _qatButtons;
            }
        }

        /// <summary>
        /// Return the application information 
        /// </summary>
        public IApplicationInfo ApplicationInfo { get; }

        /// <summary>
        ///     We need to mark when in English
        /// </summary>
        public bool EnglishMode
        {
            get
            {
                return _englishMode;
            }
            set
            {
                _englishMode = value;
                // Each assignment is also written to settings under EnglishOnly, so the choice
                // outlives the session.
                SettingsHelper.WriteBoolean("EnglishOnly", _englishMode);
            }
        }

        /// <summary>
        ///     Provides access to the Factory Tab
        /// </summary>
        public IRibbonDockUI FactoryTab
        {
            get
            {
                // The factory manager is created and loaded once. No shown code sets it back to
                // null, so FactoryOpen stays true from then on.
                if (_factoryManager == null)
                {
                    _factoryManager = new FactoryManager(this);
                    _factoryManager.LoadGUIElements();
                }
                return _factoryManager.GetInterfaceX(FactoryUIInterfaces.CONTROLS_RIBBON_FACTORY.ToString()) as IRibbonDockUI;
            }
        }

        /// <summary>
        ///     True if the factory tab is visible; otherwise false.
        /// </summary>
        public bool FactoryOpen
        {
            get { return _factoryManager != null; }
        }

        /// <summary>
        ///     Sets or removes the dock window within the main window.
        /// </summary>
        public UIElement DockWindow
        {
            get { return _addDockWindow; }
            set
            {
                // Assigning null clears the window. Either way, every protect-UI callback receives
                // DockWindowLayoutChanged, even when the value is unchanged.
                _addDockWindow = null;
                if (value != null)
                {
                    _addDockWindow = value;
                }

                _callbackImp.CallAll(cb => cb.DockWindowLayoutChanged(this));

            }
        }

        /// <summary>
        /// The wrapper logger factory able to be rewrapped when a new factory is needed.
        /// </summary>
        public AppLoggerFactoryWrapper WrapperLoggerFactory { get; }

        /// <summary>
        ///     Provides access to the interface (singular) of the DataSource
        /// </summary>
        public ISourceSelectConnect SourceSelectConnect { get; private set; }

        /// <summary>
        ///     Provides access to the DataSourceManager that is within
        ///     the DataSourceCLT
        /// </summary>
        public ISupportGetInterfaceX DataSourceManager { get; private set; }

        /// <summary>
        ///     Provides access to the Frame Computers
        /// </summary>
        public IManageFrameComputers MFC
        {
            // Read from the data source trunk on each access. It is null if that trunk has no
            // frame computer manager.
            get { return _dataSourceCoreLogicTrunk.GetInterfaceX(DataSourceInterfaces.FRAME_COMPUTER_MANAGER.ToString()) as IManageFrameComputers; }
        }

        /// <summary>
        /// Provides access to the DataSource.
        /// </summary>
        public IRawDataSource DataSource
        {
            get
            {
                // Relies on SourceSelectConnect, which is null after Dispose or when the
                // constructor lookup failed.
                return SourceSelectConnect.RawDataSourceTrunk as IRawDataSource;
            }
        }

        /// <summary>
        ///     Provides access to the DataCaptureManager, ExposureManager
        /// </summary>
        public ISourceStartStop SourceStartStop
        {
            // Read from the data source trunk on each access. It is null when the entry is not an
            // ISourceSelectConnect-style start/stop service.
            get { return _dataSourceCoreLogicTrunk.GetInterfaceX(DataSourceInterfaces.START_STOP_SOURCE.ToString()) as ISourceStartStop; }
        }

        /// <summary>
        /// Provide the state for saved setup file
        /// </summary>
        /// <returns></returns>
        public IPersistentStateDictionary GetState()
        {
            // The protect flag is written with the indexer and the other entries with Add. Each
            // key must therefore appear only once in this dictionary.
            IPersistentStateDictionary retVal = new PersistentStateDictionary();
            retVal[BeamGageStates.ProtectUserInterface.ToString()] = _protectUserInterface;

            // The version, culture name, application type name and file version written here are
            // what SetState reads back, with fallbacks, when a setup is loaded.
            retVal.Add(BeamGageStates.VERSION_NUMBER.ToString(), ApplicationInfo.GetFullVersion());
            retVal.Add(BeamGageStates.SETUP_CULTURE.ToString(),
                SPGlobalization.GetGlobalization().GetCulture.EnglishName);
            retVal.Add(BeamGageStates.SETUP_APPLICATION_TYPE.ToString(), ApplicationInfo.ApplicationType.ToString());
            retVal.Add("StateVersion", ApplicationInfo.VersionInfo.FileVersion.ToString());
            // The data source manager must implement IPersistent. Each manager then adds its own
            // nested dictionary under its own state key.
            retVal.Add(BeamGageStates.DATA_SOURCE_MANAGER.ToString(),
                (DataSourceManager as IPersistent).GetState());
            retVal.Add(BeamGageStates.BEAM_DISPLAY.ToString(), _beamDisplayManager.GetState());
            retVal.Add(BeamGageStates.BEAM_PROFILE.ToString(), _beamProfileManager.GetState());
            retVal.Add(BeamGageStates.CHARTS.ToString(), _chartsManager.GetState());

            retVal.Add(BeamGageStates.REPORTS.ToString(), _reportManager.GetState());

            retVal.Add(BeamGageStates.RESULTS_MANAGER.ToString(), ((IPersistent)_resultManager).GetState());
            // With several subscribers, invoking the event returns the value from the last
            // handler, as for any multicast delegate.
            if (GetLayout != null)
                retVal.Add(BeamGageStates.BG_LAYOUT.ToString(), GetLayout());

            //This thread insures we are not violating the UI thread
            if (ShowGui)
            {
                // The source ribbon is read on a separate worker thread while the caller blocks on
                // the event. Any exception there is stored and rethrown on the caller with
                // ExceptionDispatchInfo, which keeps the worker's stack trace.
                var threadEvent = new ManualResetEvent(false);
                var dataSourceUI = SourceRibbonDockUI;
                var persistentStateDictionary = new PersistentStateDictionary();
                Exception threadException = null;
                var thread = new Thread(() =>
                {
                    try
                    {
                    // Keys follow the pattern RIBBON_VISIBILITY_ plus the persistence string. For
                    // example "Capture" becomes RIBBON_VISIBILITY_Capture, which is the exact key
                    // UpdateState looks up.
                    persistentStateDictionary.Add("RIBBON_VISIBILITY_" + dataSourceUI.VisibilityPersistenceString,
                        dataSourceUI.Visibility);

                    if (dataSourceUI.RibbonBars != null)
                    {
                        foreach (var uiElement in dataSourceUI.RibbonBars)
                        {
                            var bar = uiElement as RibbonBar;
                            if (bar != null)
                            {
                                var persObj = bar as IVisibilityPersistence;
                                if (persObj == null)
                                {
                                    throw new NullReferenceException((uiElement as RibbonBar)
                                                   + " Does not implement IVisibilityPersistence");
                                }
                                persistentStateDictionary.Add(
                                    "RIBBON_VISIBILITY_" + persObj.VisibilityPersistenceString,
                                    (uiElement as RibbonBar).Visibility);
                            }
                        }
                    }
                    }
                    catch (Exception ex)
                    {
                        threadException = ex;
                    }
                    finally
                    {
                        // Set in finally, so the waiting caller is released even when reading the
                        // ribbon throws.
                        threadEvent.Set();
                    }
                }) { Name = nameof(BeamGage) + ":" + nameof(GetState) + "() " + DateTime.Now.ToString("o") };
                thread.Start();
                threadEvent.WaitOne();
                if (threadException != null)
                    ExceptionDispatchInfo.Capture(threadException).Throw();
                // The source ribbon is stored under the Source tab key. Each primary ribbon below
                // gets its own dictionary under its display tab name.
                retVal.Add(RibbonTabState.Source.ToString(), persistentStateDictionary);
                // Iterates the cached list directly. It needs RibbonDockUIs to have been read, and
                // it needs every entry to be non-null.
                foreach (var ribbonDockUI in _primaryUIComponents)
                {
                    persistentStateDictionary = new PersistentStateDictionary();
                    persistentStateDictionary.Add("RIBBON_VISIBILITY_" + ribbonDockUI.VisibilityPersistenceString,
                        ribbonDockUI.Visibility);

                    if (ribbonDockUI.RibbonBars != null)
                    {
                        foreach (var uiElement in ribbonDockUI.RibbonBars)
                        {
                            var ribbonBar = uiElement as RibbonBar;
                            if (ribbonBar != null)
                            {
                                var persObj = ribbonBar as IVisibilityPersistence;
                                if (persObj == null)
                                {
                                    throw new NullReferenceException((uiElement as RibbonBar)
                                                   + " Does not implement IVisibilityPersistence");
                                }
                                persistentStateDictionary.Add(
                                    "RIBBON_VISIBILITY_" + persObj.VisibilityPersistenceString,
                                    (uiElement as RibbonBar).Visibility);
                            }
                        }
                    }
                    // A ribbon whose ToString matches none of the known tab names stops the save
                    // with InvalidOperationException, because its state could not be keyed.
                    var tabName = GetRibbonTabName(ribbonDockUI);
                    if (tabName == string.Empty)
                    {
                        throw new InvalidOperationException("Was unable to find the tab for " +
                                                             ribbonDockUI + ".  Needed for BeamGage GetState");
                    }
                    retVal.Add(GetRibbonTabName(ribbonDockUI), persistentStateDictionary);
                }
                retVal.Prune();
            }
            return retVal;
        }

        /// <summary>
        /// Set the state from a saved setup file
        /// </summary>
        /// <param name="nodes"></param>
        public void SetState(IPersistentStateDictionary nodes)
        {
            // Zero is not a defined application type here. It marks "not read" until the checks
            // below assign a real value or fall back to BeamGage.
            EvsaLix.Application.ApplicationTypes savedAppInfo = 0;
            string savedVersionInfo = null;
            var savedCulture = string.Empty;
            Exception loadException = null;

            // A null or empty setup changes nothing and raises no callbacks.
            if (nodes == null || nodes.Keys.Count == 0)
            {
                return;
            }
            try
            {
                // Setups without the protect flag raise KeyNotFound or cast errors. These are
                // caught, so the flag and its callback are simply left alone.
                _protectUserInterface = (bool)nodes[BeamGageStates.ProtectUserInterface.ToString()];
                _callbackImp.CallAll(cb => cb.ProtectUserInterfaceChanged(this));
            }
            catch (Exception){}

            try
            {
                // Reads the saved application type as a string first, parsed with Enum.TryParse.
                // If that fails, it reads it as the enum value itself. Whatever fails or stays
                // zero becomes BeamGage.
                if (!nodes.TryApplyValue(BeamGageStates.SETUP_APPLICATION_TYPE.ToString(),
                    (string v) => Enum.TryParse(v, out savedAppInfo)))
                {
                    nodes.TryApplyValue(BeamGageStates.SETUP_APPLICATION_TYPE.ToString(),
                   (EvsaLix.Application.ApplicationTypes v) => savedAppInfo = v);
                }

                if (savedAppInfo == 0)
                    savedAppInfo = EvsaLix.Application.ApplicationTypes.BeamGage;
            }
            catch (Exception)
            {
                savedAppInfo = EvsaLix.Application.ApplicationTypes.BeamGage;
            }

            //need to default to the earliest in BG4
            try
            {
                // A string value is used as is, and a null value gets the fixed default. A value
                // saved as a Version object fails the cast and is handled below.
                savedVersionInfo = (string)nodes[BeamGageStates.VERSION_NUMBER.ToString()];
                if (savedVersionInfo == null)
                    savedVersionInfo = "5.0.3526";
            }
            catch (Exception)
            {
                Version ver=null;
                if (nodes.ContainsKey(BeamGageStates.VERSION_NUMBER.ToString()))
                {
                    try
                    {
                        ver = (Version)nodes[BeamGageStates.VERSION_NUMBER.ToString()];
                    }
                    catch {}
                }
                if (ver != null)
                {
                    savedVersionInfo = ver.Major + "." + ver.Minor + "." + ver.Build;
                }
                else
                    savedVersionInfo = "5.0.3526";
            }

            try
            {
                // A missing, empty or non-string culture falls back to the English name of the
                // current globalization culture.
                savedCulture = (string)nodes[BeamGageStates.SETUP_CULTURE.ToString()];
                if (savedCulture == string.Empty || savedCulture == null)
                    savedCulture = SPGlobalization.GetGlobalization().GetCulture.EnglishName;
            }
            catch (Exception)
            {
                savedCulture = SPGlobalization.GetGlobalization().GetCulture.EnglishName;
            }

            try
            {
                ((DataSourceManager as IPersistentUpdate)).SetState(
                    (IPersistentStateDictionary)nodes[BeamGageStates.DATA_SOURCE_MANAGER.ToString()]);
                
            }
            catch (MultipleLikeDataSourcesException e)
            {
                // With a handler attached, the event is raised and loading continues. Without one,
                // the exception leaves the method straight away.
                if (MultipleLikeDataSourcesAvailable != null)
                {
                    MultipleLikeDataSourcesAvailable();
                }
                else
                    throw e;
            }
            catch (Exception e)
            {
                // Any other data source failure is held back, so the display, profile, results,
                // charts and reports still load. It is rethrown at the end.
                loadException = e;
            }

            // Headless-results setups stop after the data source. This return also skips the
            // deferred rethrow at the end, so a held data source failure is not raised in this
            // mode.
            if ((DataSourceManager as IMVCManager).SetupType == SetupType.HeadlessResults)
                return;

            try
            {
                // Each manager section loads only when its key holds a nested dictionary. A
                // missing key or a failing manager is caught, so the remaining sections still
                // load.
                if (nodes[BeamGageStates.BEAM_DISPLAY.ToString()] is IPersistentStateDictionary)
                    _beamDisplayManager.SetState(
                        nodes[BeamGageStates.BEAM_DISPLAY.ToString()] as IPersistentStateDictionary);
            }
            catch (Exception)
            {
            }

            try
            {
                if (nodes[BeamGageStates.BEAM_PROFILE.ToString()] is IPersistentStateDictionary)
                    _beamProfileManager.SetState(
                        nodes[BeamGageStates.BEAM_PROFILE.ToString()] as IPersistentStateDictionary);
            }
            catch (Exception)
            {
            }

            // Non-null only when an older computations section was found and converted. The
            // results step uses it to inject the converted UI state.
            ComputationsSetupLoader computationsSetupLoader = null;
            try
            {
                // Older setups keep computations under a "Fenreria.Computations.dll" key with a
                // COMPUTATION_TRUNK entry; when both are present the loader converts it, and its
                // ResultUIState is merged into the results state further down.
                if (nodes.ContainsKey("Fenreria.Computations.dll"))
                {
                    var compDict = nodes["Fenreria.Computations.dll"] as IPersistentStateDictionary;
                    if (compDict.ContainsKey("COMPUTATION_TRUNK"))
                    {
                        var computationCLT = GetInterfaceX(ResultEngineInterfaces.RESULT_ENGINE.ToString())
                            as ISupportGetInterfaceX;
                        var converterCLT = GetInterfaceX(ResultEngineInterfaces.RESULT_TRANSLATOR.ToString())
                            as ICoreLogicTrunk;
                         // The converter uses the result engine and translator trunks that the
                         // constructor registered on this trunk.
                         computationsSetupLoader = new ComputationsSetupLoader(computationCLT, converterCLT);
                        computationsSetupLoader.SetState(compDict["COMPUTATION_TRUNK"] as IPersistentStateDictionary);
                    }
                }
            }
            catch (Exception)
            {
            }

            //We need to load the charts not the settings to get the charts loaded with the chart definitions
            //We need to load this before the FrameAperture.  The issue in Jira Bug 950
            try
            {
                // When charts state exists, the charts manager is first given null, before the
                // results load. It gets its real dictionary later, after the result manager.
                if (nodes[BeamGageStates.CHARTS.ToString()] is IPersistentStateDictionary)
                    _chartsManager.SetState(null);
            }
            catch (Exception)
            {
            }

            //We need to load before we do load charts.  The Charts Manager requires that we load the 
            //ResultManager first. We need the hosted independent variable active before we can load the
            //DependentVariables.  Issue Jira bug #950.
            try
            {
                if (computationsSetupLoader != null)
                {
                    // The converted ResultUIState is added to the saved results dictionary, or to
                    // a new one if none was saved. It is written back into the caller's nodes
                    // before the result manager reads it.
                    var resultState = nodes[BeamGageStates.RESULTS_MANAGER.ToString()] as IPersistentStateDictionary;
                    if (resultState == null)
                    {
                        resultState = new PersistentStateDictionary();
                    }
                    resultState.Add(ResultPersistentState.RESULT_UI.ToString(), computationsSetupLoader.ResultUIState);
                    nodes[BeamGageStates.RESULTS_MANAGER.ToString()] = resultState;

                }
                _resultManager.SetState(nodes[BeamGageStates.RESULTS_MANAGER.ToString()] as IPersistentStateDictionary);
              
            }
            catch (Exception){}

             try
            {
                // The second charts pass runs after the result manager has loaded, with the full
                // saved charts dictionary.
                if (nodes[BeamGageStates.CHARTS.ToString()] is IPersistentStateDictionary)
                    _chartsManager.SetState(
                        nodes[BeamGageStates.CHARTS.ToString()] as IPersistentStateDictionary);
            }
            catch (Exception){}
        
            try
            {
                if (nodes[BeamGageStates.REPORTS.ToString()] is IPersistentStateDictionary)
                    _reportManager.SetState(
                        nodes[BeamGageStates.REPORTS.ToString()] as IPersistentStateDictionary);
            }
            catch (Exception){}

            // Only the held data source failure is raised here. Failures in the other sections
            // were caught and are not reported.
            if (loadException != null)
                throw loadException;
        }

        /// <summary>
        /// Provide the state for update
        /// </summary>
        /// <param name="nodes"></param>
        public void UpdateState(IPersistentStateDictionary nodes)
        {
            // Logs the key count up front and treats null as zero, so even an empty update leaves
            // a trace.
            _logger?.Information($"{nameof(BeamGage)}::{nameof(UpdateState)}({nameof(nodes)}.{nameof(nodes.Keys)}.Count={(nodes == null ? 0 : nodes.Keys.Count).ToString()})"); 
            Exception loadException = null;
            if (nodes == null || nodes.Keys.Count == 0)
            {
                return;
            }
            try {
                // Both casts are hard casts. A manager that does not implement IPersistentUpdate
                // throws InvalidCastException, which is held back like any other failure and
                // rethrown at the end.
                var dataSourceManagerState = (IPersistentStateDictionary)nodes[BeamGageStates.DATA_SOURCE_MANAGER.ToString()]; 
                _logger?.Information($"nodes[BeamGageStates.DATA_SOURCE_MANAGER.ToString()] is " + (dataSourceManagerState == null ? "null" : "not null"));
                IPersistentUpdate dataSourceManager = (IPersistentUpdate)DataSourceManager;
                _logger?.Information("_dataSourceManager is " + (dataSourceManager == null ? "null" : "not null"));
                dataSourceManager?.UpdateState(dataSourceManagerState);
            }
            catch (MultipleLikeDataSourcesException)
            {
                // As in SetState, an attached handler turns this into an event and loading
                // continues. Without a handler, the exception is rethrown with its stack intact.
                if (MultipleLikeDataSourcesAvailable != null)
                {
                    MultipleLikeDataSourcesAvailable();
                }
                else
                    throw;
            }
            catch (Exception e)
            {
                loadException = e;
            }

            // Headless-results setups stop here, before any layout or ribbon work. A held data
            // source failure is then not rethrown.
            if ((DataSourceManager as IMVCManager).SetupType == SetupType.HeadlessResults)
                return;

            try
            {
                // The layout string is read under the ToString of BeamGageInterfaces.BG_LAYOUT. A
                // missing key or a failing handler is ignored.
                if (SetLayout != null)
                    SetLayout(nodes[BeamGageInterfaces.BG_LAYOUT.ToString()] as string);
            }
            catch (Exception)
            {

            }

            // Reading this property may itself run a synchronous dispatcher call that tags the
            // source bars. That happens before the restore below.
            var dataSourceUI = SourceRibbonDockUI;
            // Without a WPF application, or without a source ribbon, no ribbon visibility is
            // restored, neither for the source nor for the other tabs.
            if (Application.Current != null &&
                dataSourceUI != null)
            {
                IPersistentStateDictionary persistentStateDictionary = null;
                try
                {
                    persistentStateDictionary =
                        nodes[RibbonTabState.Source.ToString()] as IPersistentStateDictionary;
                }
                catch (Exception)
                {
                }
                if (persistentStateDictionary != null &&
                    dataSourceUI.RibbonBars != null)
                {
                    // Invoke blocks until the source bars are updated on the UI thread at Render
                    // priority. The loop runs there because it sets Visibility on WPF elements.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Render, new ThreadStart(() =>
                        {
                            foreach (var uiElement in dataSourceUI.RibbonBars)
                            {
                                var ribbonBar = uiElement as RibbonBar;
                                // Only bars whose Tag is Visible are restored. A bar tagged
                                // Collapsed, for example by the privilege check in QatButtons,
                                // keeps its current visibility.
                                if (ribbonBar != null && (Visibility) (ribbonBar).Tag == Visibility.Visible)
                                {
                                    var persObj = ribbonBar as IVisibilityPersistence;
                                    if (persObj == null)
                                    {
                                        throw new NullReferenceException((ribbonBar)
                                                       + " Does not implement IVisibilityPersistence");
                                    }
                                    //Visibility.Visible is the default visibility property for all Ribbon
                                    var visibilityDefault = Visibility.Visible;
                                    // A missing entry, or one that is not a Visibility, leaves the
                                    // default Visible. A bar with no saved state is therefore
                                    // shown.
                                    var persistenVisibility =
                                        persistentStateDictionary[
                                            "RIBBON_VISIBILITY_" + persObj.VisibilityPersistenceString];
                                    if (persistenVisibility is Visibility)
                                    {
                                        var v = (Visibility) persistenVisibility;
                                        visibilityDefault = v;
                                    }

                                    ribbonBar.Visibility = visibilityDefault;
                                }
                            }
                        }

                        )
                        );

                }
                // Queued with BeginInvoke, so UpdateState returns, and may throw its held failure,
                // before the other tabs are restored.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Render, new ThreadStart(() =>
                {
             
                // If RibbonDockUIs has not been read yet, the list is first built here on the UI
                // thread.
                foreach (var ribbonDockUI in RibbonDockUIs)
                {
                    // The factory ribbon is never restored from a setup. It is recognized by
                    // "Factory" in its ToString.
                    if (ribbonDockUI.ToString().Contains("Factory"))
                        continue;
                    persistentStateDictionary = null;
                    try
                    {
                        var ribbonTabName = GetRibbonTabName(ribbonDockUI);
                        if (ribbonTabName == string.Empty)
                        {
                            // This exception is caught just below, so a tab with no known name is
                            // skipped instead of stopping the restore of the others.
                            throw new InvalidOperationException("Cannot find the tab name for "
                                + ribbonDockUI + ".  Needed for BeamGage SetState");
                        }
                        persistentStateDictionary = nodes[ribbonTabName] as IPersistentStateDictionary;
                    }
                    catch (Exception)
                    {
                    }
                    if (persistentStateDictionary != null &&
                        ribbonDockUI.RibbonBars != null)
                    {
                        foreach (var uiElement in ribbonDockUI.RibbonBars)
                        {
                            var ribbonBar = uiElement as RibbonBar;
                            // Uses the same Tag rule as the source bars. Here the cast expects
                            // each bar's Tag to already hold a Visibility value.
                            if (ribbonBar != null && (Visibility) (ribbonBar).Tag == Visibility.Visible)
                            {
                                var persObj = ribbonBar as IVisibilityPersistence;
                                if (persObj == null)
                                {
                                    throw new NullReferenceException((uiElement as RibbonBar)
                                                    + " Does not implement IVisibilityPersistence");
                                }
                                //Visibility.Visible is the default visibility property for all Ribbon
                                var visibilityDefault = Visibility.Visible;
                                var persistenVisibility =
                                    persistentStateDictionary[
                                        "RIBBON_VISIBILITY_" + persObj.VisibilityPersistenceString];
                                if (persistenVisibility is Visibility)
                                {
                                    var v = (Visibility)persistenVisibility;
                                    visibilityDefault = v;
                                }

                                ribbonBar.Visibility = visibilityDefault;
                            }
                        }
                    }

                }
                }));
            }

            // Raised only after the source bars are restored. The restore of the other tabs may
            // still be pending on the dispatcher.
            if (loadException != null)
                throw loadException;
        }

        /// <summary>
        /// Matches the ribbon's ToString against the tab state enum names in a fixed order, and the
        /// first match wins. For example, a ToString containing both "Aperture" and "Results" maps
        /// to "Aperture". The returned display names are the keys saved in setup files, so changing
        /// one means setups saved under the old name no longer restore that tab.
        /// </summary>
        private string GetRibbonTabName(IRibbonDockUI ribbonDockUI)
        {
            if (ribbonDockUI.ToString().Contains(RibbonTabState.Aperture.ToString()))
            {
                return "Aperture";
            }
            if (ribbonDockUI.ToString().Contains(RibbonTabState.BeamDisplay.ToString()))
            {
                return "Beam Display";
            }
            if (ribbonDockUI.ToString().Contains(RibbonTabState.BeamProfile.ToString()))
            {
                return "Beam Profile";
            }
            if (ribbonDockUI.ToString().Contains(RibbonTabState.Capture.ToString()))
            {
                return "Capture";
            }
            if (ribbonDockUI.ToString().Contains(RibbonTabState.Charts.ToString()))
            {
                return "Charts";
            }
            if (ribbonDockUI.ToString().Contains(RibbonTabState.Logger.ToString()))
            {
                return "Logging";
            }
            if (ribbonDockUI.ToString().Contains(RibbonTabState.Report.ToString()))
            {
                return "Reports";
            }
            if (ribbonDockUI.ToString().Contains(RibbonTabState.Results.ToString()))
            {
                return "Computations";
            }
            return string.Empty;
        }

        /// <summary>
        ///     Adds a callback to the <see cref="ServerChangeCollection{T}" />.
        /// </summary>
        /// <param name="callback">The callback to add.</param>
        /// <returns><see langword="true" /> if the callback was added; otherwise <see langword="false" />.</returns>
        bool ISupportServerChange.AddCallback(IServerChange callback)
        {
            // The base trunk gets the first chance. Only callbacks it does not accept are offered
            // to the local collection, which receives null when the callback is not an
            // IProtectUserInterfaceChange.
            if (base.AddCallback(callback)) return true;

            lock (_callbackImp)
            {
                return _callbackImp.AddCallback(callback as IProtectUserInterfaceChange);
            }
        }
        

        /// <summary>
        ///     Removes a callback from the collection.
        /// </summary>
        /// <param name="callback">The callback to remove.</param>
        /// <returns><see langword="true" /> if the callback is removed; otherwise <see langword="false" />.</returns>
        bool ISupportServerChange.RemoveCallback(IServerChange callback)
        {
            // The same two-stage order as AddCallback, so a callback is removed from whichever
            // collection first accepts it.
            if (base.RemoveCallback(callback)) return true;

            lock (_callbackImp)
            {
               return _callbackImp.RemoveCallback(callback as IProtectUserInterfaceChange);
            }
        }

        /// <summary>
        ///     Sends a refresh message to a specific callback.
        /// </summary>
        /// <param name="callback">The callback.</param>
        void ISupportServerChange.EventRefresh(IServerChange callback)
        {
            // Protect-UI callbacks are refreshed at once with the current protect state and are
            // not passed to the base. DockWindowLayoutChanged is not sent on a refresh.
            var c = callback as IProtectUserInterfaceChange;

            if (c != null)
            {
                c.ProtectUserInterfaceChanged(this);
                return;
            }

            base.EventRefresh(callback);
        }
    }
}
