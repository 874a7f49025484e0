using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvsaLix;
using EvsaLix.Application;
using EvsaLix.Composition;
using EvsaLix.Configuration;
using EvsaLix.Results.Translation;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.Results;
using EvsaLix.UI.Shell;
using EvsaLix.UI.UserInput;
using EvsaLix.UI.Views;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Interfaces.Setup;
using Fenreria.TreePattern.Interfaces;
using Fenreria.UI.Client.Configuration;
using Fenreria.UI.Client.Controllers;
using Fenreria.UI.Client;
using Fenreria.UI.Client.Results;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Newtonsoft.Json.Linq;
using Microsoft.Extensions.Configuration;
using IAppSettings = EvsaLix.Configuration.IAppSettings;
using SimpleInjector;

namespace Fenreria.UI.Shell.Composition
{
    /// <summary>
    /// What the program does with a file that it is started with, and the data source that a setup names.
    /// </summary>
    public interface IStartupSetupLoader
    {
        void Connect(IDSInfo dSInfo);

        PersistenceType? GetPersistenceType(string extension);

        void PrepareForFileLoad();
    }

    public class SetupOptions
    {
        /// <summary>
        /// The setup that the program keeps its settings in between runs.
        /// </summary>
        public FilePath DefaultSetupPath { get; set; }
    }

    /// <summary>
    /// The settings that the program keeps for the user (a JSON file in the user's settings folder), each under
    /// its path and key; written as they are set.
    /// </summary>
    public sealed class ProfilerAppSettings : IAppSettings
    {
        private readonly string _file;
        private readonly JObject _settings;

        public ProfilerAppSettings(string file)
        {
            _file = file;
            _settings = File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
        }

        public bool TryGetValue<T>(SettingPath path, string key, out T value)
        {
            lock (_settings)
            {
                var token = _settings[Key(path, key)];
                value = token != null ? token.ToObject<T>() : default;
                return token != null;
            }
        }

        public void SetValue<T>(SettingPath path, string key, T value)
        {
            lock (_settings)
            {
                _settings[Key(path, key)] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_file)));
                File.WriteAllText(_file, _settings.ToString());
            }
        }

        /// <summary>
        /// A value that its owner keeps: restored now if asked and kept, and stored when the subscription ends.
        /// </summary>
        public IDisposable Subscribe<T>(SettingPath path, string key, Func<T> getValue, Action<T> setValue, bool restoreNow)
        {
            if (restoreNow && TryGetValue(path, key, out T value))
            {
                setValue(value);
            }

            return Disposable.Create(() => SetValue(path, key, getValue()));
        }

        /// <summary>
        /// Every value is kept in the settings file: nothing to add.
        /// </summary>
        public IDisposable Subscribe(SettingPath path) => Disposable.Empty;

        internal static string Key(SettingPath path, string key) => (path ?? SettingPath.Root).AbsolutePath + "/" + key;
    }

    /// <summary>
    /// The settings kept in the setup file: the values under the paths subscribed are stored with the setup (under
    /// "Settings") and read back from a setup loaded.
    /// </summary>
    public sealed class SetupAppSettings : IAppSettings
    {
        private const string StateKey = "Settings";
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly List<string> _paths = new List<string>();

        public SetupAppSettings(IStateBroadcaster stateBroadcaster)
        {
            stateBroadcaster.StoreStateForKey(SetupPersistenceManager.StateKey).Subscribe(n =>
            {
                var settings = new PersistentStateDictionary();
                lock (_values)
                {
                    foreach (var value in _values.Where(v => _paths.Any(p => v.Key.StartsWith(p, StringComparison.Ordinal))))
                    {
                        settings.Add(value.Key, value.Value);
                    }
                }

                n.State.Add(StateKey, settings);
            });
            stateBroadcaster.LoadRequest.Subscribe(r =>
            {
                if (r.State.TryGetValue(StateKey, out IPersistentStateDictionary settings))
                {
                    lock (_values)
                    {
                        foreach (var key in settings.Keys)
                        {
                            _values[key] = settings[key];
                        }
                    }
                }
            });
        }

        public bool TryGetValue<T>(SettingPath path, string key, out T value)
        {
            lock (_values)
            {
                var found = _values.TryGetValue(ProfilerAppSettings.Key(path, key), out var stored) && stored is T;
                value = found ? (T)stored : default;
                return found;
            }
        }

        public void SetValue<T>(SettingPath path, string key, T value)
        {
            lock (_values)
            {
                _values[ProfilerAppSettings.Key(path, key)] = value;
            }
        }

        public IDisposable Subscribe<T>(SettingPath path, string key, Func<T> getValue, Action<T> setValue, bool restoreNow)
        {
            if (restoreNow && TryGetValue(path, key, out T value))
            {
                setValue(value);
            }

            var paths = Subscribe(path);
            return Disposable.Create(() =>
            {
                SetValue(path, key, getValue());
                paths.Dispose();
            });
        }

        public IDisposable Subscribe(SettingPath path)
        {
            var prefix = (path ?? SettingPath.Root).AbsolutePath + "/";
            lock (_values)
            {
                _paths.Add(prefix);
            }

            return Disposable.Create(() =>
            {
                lock (_values)
                {
                    _paths.Remove(prefix);
                }
            });
        }
    }

    public sealed class PersisterSelector : IPersisterSelector
    {
        public PersisterSelector(IAppSettings appSettings, SetupAppSettings setup)
        {
            AppSettings = appSettings;
            Setup = setup;
        }

        public IAppSettings AppSettings { get; }

        public IAppSettings Setup { get; }

        public IAppSettings DataSource => AppSettings;

        public IFileSystem FileSystem => System.IO.FileSystem.Default;
    }

    /// <summary>
    /// A file kind's recent files and the file in use, over the proxy that reads and writes it.
    /// </summary>
    public sealed class FileTracker : IFileTracker
    {
        public FileTracker(IFileProxy proxy)
        {
            TrackingProxy = proxy ?? throw new ArgumentNullException(nameof(proxy));
        }

        public IFileProxy TrackingProxy { get; }

        public IFileSystem FileSystem => TrackingProxy.FileSystem;

        public FilePath CurrentFile { get; private set; }

        public ObservableCollection<FilePath> RecentFiles { get; } = new ObservableCollection<FilePath>();

        public void Load(string path, IProgressUpdater progressUpdater)
        {
            TrackingProxy.Load(path, progressUpdater);
            Track(path);
        }

        public void Save(string path, IProgressUpdater progressUpdater)
        {
            TrackingProxy.Save(path, progressUpdater);
            Track(path);
        }

        private void Track(string path)
        {
            CurrentFile = (FilePath)path;
            RecentFiles.Remove(CurrentFile);
            RecentFiles.Insert(0, CurrentFile);
        }
    }

    /// <summary>
    /// The handlers and trackers of setup, data and playback files, as the persistence package registered them.
    /// </summary>
    public sealed class PersistenceFactory : IPersistenceFactory
    {
        private readonly Func<PersistenceType, IFileOperationHandler> _handlers;
        private readonly Func<PersistenceType, IFileTracker> _trackers;

        public PersistenceFactory(Func<PersistenceType, IFileOperationHandler> handlers, Func<PersistenceType, IFileTracker> trackers)
        {
            _handlers = handlers;
            _trackers = trackers;
        }

        public IFileOperationHandler GetFileOperationHandler(PersistenceType persistenceType) => _handlers(persistenceType);

        public IFileTracker GetFileTracker(PersistenceType persistenceType) => _trackers(persistenceType);
    }

    /// <summary>
    /// The program's persistence: the setup tracker (T), the setup and data persistence managers and the handlers of
    /// setup, data and playback files that the program names, with the persister of its trunk.
    /// </summary>
    public class PersistencePackage<TSetupTracker> : ICompositionSource where TSetupTracker : class, ISetupTracker
    {
        private Type _dataHandler;
        private Type _setupHandler;
        private Type _playbackHandler;
        private Type _dataManager;
        private Type _setupManager;

        public void SetDataOperationHandler<T>() where T : IFileOperationHandler => _dataHandler = typeof(T);

        public void SetSetupOperationHandler<T>() where T : IFileOperationHandler => _setupHandler = typeof(T);

        public void SetPlaybackOperationHandler<T>() where T : IFileOperationHandler => _playbackHandler = typeof(T);

        public void SetDataPersistenceManagerType<T>() where T : IDataPersistenceManager => _dataManager = typeof(T);

        public void SetSetupPersistenceManagerType<T>() where T : ISetupPersistenceManager => _setupManager = typeof(T);

        public void Compose(CompositionGraph graph, IConfiguration configuration)
        {
            var container = graph.Container;
            container.RegisterSingleton(typeof(ISetupPersistenceManager), _setupManager ?? throw new InvalidOperationException("No setup persistence manager was named."));
            container.RegisterSingleton(typeof(IDataPersistenceManager), _dataManager ?? throw new InvalidOperationException("No data persistence manager was named."));
            graph.RegisterSingleton<ISetupTracker, TSetupTracker>();
            var handlers = new Dictionary<PersistenceType, Type>
            {
                [PersistenceType.Setup] = _setupHandler,
                [PersistenceType.Data] = _dataHandler,
                [PersistenceType.Playback] = _playbackHandler,
            };
            graph.RegisterSingleton(() => new FileTracker(graph.GetInstance<IDataPersistenceManager>()));
            graph.RegisterSingleton<IPersistenceFactory>(() => new PersistenceFactory(
                type => handlers.TryGetValue(type, out var handler) && handler != null
                    ? (IFileOperationHandler)graph.GetInstance(handler)
                    : throw new InvalidOperationException($"No handler of {type} files was named."),
                type => type == PersistenceType.Setup ? graph.GetInstance<ISetupTracker>() : graph.GetInstance<FileTracker>()));
            foreach (var handler in handlers.Values.Where(h => h != null))
            {
                container.RegisterSingleton(handler, handler);
            }
        }

        public void Configure(CompositionGraph graph, IConfiguration configuration)
        {
        }
    }

    /// <summary>
    /// The program's main trunk (T, made once) and the trunks under it (ITrunkFactory), with what the program's
    /// screens ask the trunk for: its persister, the result engine's settings, the translator's state and optical scale,
    /// the beam width basis and the results (ResultsProvider).
    /// </summary>
    public class TrunkDependencyConfigurator<TTrunk> : ICompositionSource where TTrunk : class, ICoreLogicTrunk, new()
    {
        public void Compose(CompositionGraph graph, IConfiguration configuration)
        {
            graph.RegisterSingleton<ICoreLogicTrunk>(() => new TTrunk());
            graph.RegisterSingleton<ITrunkFactory>(() => new TrunkFactory(graph.GetInstance<ICoreLogicTrunk>()));
            graph.RegisterSingleton(() => graph.GetInstance<ICoreLogicTrunk>().GetInterface<IPersistSettings>(nameof(PersisterInterfaces.BG_PERSISTER)));

            // The result engine's and translator's objects that the screens take, and the results as they reach them.
            T Engine<T>(ResultEngineInterfaces key) where T : class =>
                graph.GetInstance<ICoreLogicTrunk>().GetInterface<ISupportGetInterfaceX>(nameof(ResultEngineInterfaces.RESULT_ENGINE)).GetInterfaceX(key.ToString()) as T;
            T Translator<T>(ResultTranslatorInterfaces key) where T : class =>
                graph.GetInstance<ICoreLogicTrunk>().GetInterface<ISupportGetInterfaceX>(nameof(ResultEngineInterfaces.RESULT_TRANSLATOR)).GetInterfaceX(key.ToString()) as T;
            graph.RegisterSingleton(() => Engine<IManageProgrammableSettings>(ResultEngineInterfaces.RESULT_SETTINGS));
            graph.RegisterSingleton(() => Engine<IProgrammableSettingsContainer>(ResultEngineInterfaces.RESULT_SETTINGS_CONTAINER));
            graph.RegisterSingleton(() => Translator<TranslationSettings>(ResultTranslatorInterfaces.STATE));
            graph.RegisterSingleton(() => Translator<ITranslatorState>(ResultTranslatorInterfaces.STATE));
            graph.RegisterSingleton(() => Translator<IOpticalScale>(ResultTranslatorInterfaces.OPTICAL_SCALE));
            graph.RegisterSingleton<IBeamWidthBasisNotifier, BeamWidthBasisNotifier>();
            graph.RegisterSingleton<ResultsProvider>();
            graph.RegisterSingleton<IResultsProvider>(() => graph.GetInstance<ResultsProvider>());
            graph.RegisterSingleton<IResultDisplayInfoProvider2>(() => graph.GetInstance<ResultsProvider>());
            graph.RegisterSingleton<IResultDisplayProvider>(() => graph.GetInstance<ResultsProvider>());
        }

        public void Configure(CompositionGraph graph, IConfiguration configuration)
        {
        }
    }

    /// <summary>
    /// The data source's controllers over the program's data source trunk: source selection, start and stop, frame
    /// capture, processing, licensing, AutoX and the connected source's frame format; the on-demand loaders follow the
    /// source connected.
    /// </summary>
    public class DataSourcePackage : ICompositionSource
    {
        public void Compose(CompositionGraph graph, IConfiguration configuration)
        {
            T DataSource<T>(string key) where T : class =>
                graph.GetInstance<ITrunkFactory>().GetTrunk(CoreLogicType.DataSource).GetInterface<T>(key);

            graph.RegisterSingleton(() => DataSource<ISourceSelectConnect>(nameof(DataSourceInterfaces.SOURCE_SELECT_CONNECT)));
            graph.RegisterSingleton(() => DataSource<ISourceStartStop>(nameof(DataSourceInterfaces.START_STOP_SOURCE)));
            graph.RegisterSingleton(() => DataSource<IFrameBuffer>(nameof(DataSourceInterfaces.FRAMEBUFFER)));
            graph.RegisterSingleton(() => DataSource<IManageFrameComputers>(nameof(DataSourceInterfaces.CAPTURE)));
            graph.RegisterSingleton(() => DataSource<IManageFrameComputersImmediate>(nameof(DataSourceInterfaces.CAPTURE)));
            graph.RegisterSingleton(() => DataSource<ICapture>(nameof(DataSourceInterfaces.CAPTURE)));
            graph.RegisterSingleton(() => DataSource<IConsumer>(nameof(DataSourceInterfaces.CONSUMER)));
            graph.RegisterSingleton(() => DataSource<IProcessor>(nameof(DataSourceInterfaces.PROCESSOR)));
            graph.RegisterSingleton<IDataSourceController, DataSourceController>();
            DataSourceLifestyle.CurrentSource = () => graph.GetInstance<IDataSourceController>().CurrentDataSource;
            graph.RegisterDataSource(() => graph.GetInstance<IDataSourceController>().RawDataSourceTrunk?.GetInterface<IRawDataSource>(nameof(RawDataSourceInterfaces.RAW_DATA_SOURCE)));
            graph.RegisterDataSource<IGammaController>(() => new GammaController(graph.GetInstance<IRawDataSource>()));
            graph.RegisterDataSource(() => graph.GetInstance<IDataSourceController>().RawDataSourceTrunk?.GetInterface<IBitsPerPixel>(nameof(RawDataSourceInterfaces.BITSPERPIXEL)));
            graph.RegisterDataSource<IFrameFormatController>(() => new FrameFormatController(graph.GetInstance<IRawDataSource>(), graph.GetInstance<IBitsPerPixel>()));
            graph.RegisterSingleton(() => DataSource<IAutoX>(nameof(DataSourceInterfaces.AUTOX)));
            graph.RegisterSingleton<IAutoXController, AutoXController>();
            graph.Container.Collection.Append<IOnDemandLoaderTrigger, DataSourceLoaderTrigger>(Lifestyle.Singleton);
            graph.RegisterSingleton<IFrameCaptureController, FrameCaptureController>();
            graph.RegisterSingleton<IFrameProcessingController, FrameProcessingController>();
            graph.RegisterSingleton<ILicensingController, LicensingController>();
            graph.RegisterSingleton<IUltracalController, UltracalController>();
        }

        public void Configure(CompositionGraph graph, IConfiguration configuration)
        {
        }
    }

    /// <summary>
    /// The on-demand loaders that the connected data source takes: those of its user interface's assembly (its
    /// plug-in's name with .UI, as the main program's data source manager finds it) and those of no source's; none
    /// once the source is disconnected.
    /// </summary>
    public sealed class DataSourceLoaderTrigger : IOnDemandLoaderTrigger
    {
        private readonly IDataSourceController _controller;

        public DataSourceLoaderTrigger(IDataSourceController controller) => _controller = controller;

        public IObservable<Func<OnDemandRibbonUILoader, bool>> SourceConnected =>
            _controller.DataSourceSelected.Merge(_controller.DataSourceSelecting.Where(source => source == null))
                .StartWith(_controller.CurrentDataSource).Select(source => source == null ? null : Takes(source));

        private static Func<OnDemandRibbonUILoader, bool> Takes(IDSInfo source) => loader =>
        {
            var assembly = loader.GetType().Assembly.GetName().Name;
            return assembly == Path.GetFileNameWithoutExtension(source.FileName) + ".UI" || !assembly.StartsWith("Fenreria.Source.", StringComparison.Ordinal);
        };
    }

    /// <summary>
    /// The program may not close while a file is loaded.
    /// </summary>
    public sealed class LoadSaveProtectingShutdownHandler : IShutdownHandler
    {
        private readonly IStateBroadcaster _stateBroadcaster;

        public LoadSaveProtectingShutdownHandler(IStateBroadcaster stateBroadcaster) => _stateBroadcaster = stateBroadcaster;

        public Task<bool> CanShutdownAsync() => Task.FromResult(!_stateBroadcaster.IsLoading);
    }

    /// <summary>
    /// Keeps the setup as the program closes: a tracker that saves by itself writes to the setup in use (the default
    /// setup without one); otherwise the user is asked about changes.
    /// </summary>
    public sealed class SetupSaveShutdownHandler : IShutdownHandler
    {
        private readonly ISetupTracker _tracker;
        private readonly SetupOptions _options;
        private readonly IUserInputProvider _userInput;

        public SetupSaveShutdownHandler(ISetupTracker tracker, SetupOptions options, IUserInputProvider userInput)
        {
            _tracker = tracker;
            _options = options;
            _userInput = userInput;
        }

        public Task<bool> CanShutdownAsync()
        {
            var file = (string)(_tracker.CurrentFile ?? _options.DefaultSetupPath);
            if (_tracker.AutoSave && file != null)
            {
                _tracker.Save(file, null);
                return Task.FromResult(true);
            }

            if (!_tracker.HasChanges || file == null)
            {
                return Task.FromResult(true);
            }

            switch (_userInput.MainDialogHost.MessageBox.Show($"Save the changes to {file}?", null, MessageBoxChoices.YesNoCancel, MessageBoxIcon.Question))
            {
                case MessageBoxResult.Yes:
                    _tracker.Save(file, null);
                    return Task.FromResult(true);
                case MessageBoxResult.No:
                    return Task.FromResult(true);
                default:
                    return Task.FromResult(false);
            }
        }
    }

    /// <summary>
    /// Opens the file that the program is started with (a setup, or data after the loader prepares for it), or else
    /// the setup used last or the program's default one; a setup that cannot be loaded is logged and the program goes on.
    /// </summary>
    public sealed class StartupFileRunner : IBackgroundRunner, ISequenceable
    {
        private readonly CompositionGraph _graph;

        public StartupFileRunner(CompositionGraph graph) => _graph = graph;

        public Sequence Sequence => BackgroundRunnerSequences.Setup;

        public async Task StartAsync(IProgressChangeHandler progressChangeHandler, CancellationToken cancellationToken)
        {
            var file = Environment.GetCommandLineArgs().Skip(1).FirstOrDefault(a => !a.StartsWith("-", StringComparison.Ordinal) && File.Exists(a));
            var loader = _graph.GetInstance<IStartupSetupLoader>();
            var factory = _graph.GetInstance<IPersistenceFactory>();
            var type = file != null ? loader.GetPersistenceType(Path.GetExtension(file).TrimStart('.')) : null;
            if (type == null)
            {
                try
                {
                    _graph.GetInstance<ISetupTracker>().LoadLastOrDefault(null);
                }
                catch (Exception exception)
                {
                    // The program starts with its settings as they are when no setup can be loaded.
                    var logger = _graph.Container.GetRegistration(typeof(EvsaLix.Diagnostics.IAppLogger)) != null
                        ? _graph.GetInstance<EvsaLix.Diagnostics.IAppLogger>()
                        : EvsaLix.Diagnostics.EmptyAppLogger.Default;
                    logger.Error(exception, "The last or default setup could not be loaded");
                }

                return;
            }

            if (type == PersistenceType.Data)
            {
                loader.PrepareForFileLoad();
            }

            await factory.GetFileOperationHandler(type.Value)
                .Open(factory.GetFileTracker(type.Value), new FileLoadRequest((FilePath)file, false)).ConfigureAwait(false);
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }

    public static class ProfilerShellConfiguration
    {
        /// <summary>
        /// What every profiling program's shell shares: the user's settings (settings.json in the user's settings
        /// folder), the dialogs, the state broadcaster and persister selector, and the startup file.
        /// </summary>
        public static ICompositionHostBuilder UseProfilerShellConfiguration(this ICompositionHostBuilder builder) =>
            builder.Compose((graph, configuration) =>
            {
                graph.RegisterSingleton<IAppSettings>(() => new ProfilerAppSettings(Path.Combine(
                    graph.GetInstance<IApplicationInfo>().DirectoryInfo.UserSettings, "settings.json")));
                graph.RegisterSingleton<IUserInputProvider, WpfUserInputProvider>();
                graph.RegisterSingleton<IStateBroadcaster, StateBroadcaster>();
                graph.RegisterSingleton<SetupAppSettings>();
                graph.RegisterSingleton<IPersisterSelector, PersisterSelector>();
                graph.RegisterBackgroundRunner<StartupFileRunner>();
            });
    }
}
