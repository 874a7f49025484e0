using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using EvsaLix.Composition;
using EvsaLix.Diagnostics;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.Themes;
using EvsaLix.UI.ViewModels;
using EvsaLix.UI.ViewModels.Ribbon;
using EvsaLix.UI.Views;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using SimpleInjector;

namespace EvsaLix.UI.Shell.Composition
{
    public class ThemeOptions
    {
        public ThemeIdentifier DefaultThemeIdentifier { get; set; }
    }

    /// <summary>
    /// What the shell does to the WPF application and to its window as it makes them.
    /// </summary>
    public class WpfOptions
    {
        public List<IWpfInitializer> Initializers { get; } = new List<IWpfInitializer>();

        public List<IWpfWindowInitializer> WindowInitializers { get; } = new List<IWpfWindowInitializer>();

        public void AddInitializer(IWpfInitializer initializer) => Initializers.Add(initializer);

        public void AddWindowInitializer(IWpfWindowInitializer initializer) => WindowInitializers.Add(initializer);
    }

    /// <summary>
    /// The splash shown while the shell builds its window.
    /// </summary>
    public class SplashOptions
    {
        public bool ShowSplash { get; set; }
    }

    public static class ShellCompositionExtensions
    {
        /// <summary>
        /// The program's log: Serilog, configured by the program (its sinks, enrichers) at the level that the switch
        /// sets, as the program's logger factory and logger.
        /// </summary>
        public static CompositionGraph ConfigureSerilog(this CompositionGraph graph,
            Action<LoggerConfiguration, LoggerSinkConfiguration, LoggingLevelSwitch> configure)
        {
            var levelSwitch = new LoggingLevelSwitch();
            var configuration = new LoggerConfiguration().MinimumLevel.ControlledBy(levelSwitch);
            configure(configuration, configuration.WriteTo, levelSwitch);
            graph.RegisterSingleton<IAppLoggerFactory>(() => new SerilogAppLoggerFactory("Application", configuration.CreateLogger(), levelSwitch));
            graph.RegisterSingleton(() => graph.GetInstance<IAppLoggerFactory>().Logger);
            return graph;
        }

        public static ICompositionHostBuilder UseDevExpressSplash(this ICompositionHostBuilder builder) =>
            builder.UseOptions<SplashOptions>(o => o.ShowSplash = true);

        /// <summary>
        /// A shell without a window, for a run that another program drives.
        /// </summary>
        public static ICompositionHostBuilder UseDummyShell(this ICompositionHostBuilder builder) =>
            builder.Compose((graph, _) => graph.RegisterSingleton<IShell, DummyShell>());

        public static ICompositionHostBuilder UseToolTipBuilder(this ICompositionHostBuilder builder, IToolTipBuilder toolTipBuilder) =>
            builder.Compose((graph, _) => graph.Container.Collection.AppendInstance(toolTipBuilder));

        /// <summary>
        /// The ribbon shell: a WPF window built by the loaders of the shell assemblies, started as the background
        /// runner at BackgroundRunnerSequences.Shell; closing it ends the program.
        /// </summary>
        public static ICompositionHostBuilder UseDevExpressRibbonShell(this ICompositionHostBuilder builder,
            Action<ThemeOptions> configureTheme, Action<WpfOptions> configureWpf) =>
            builder
                .UseOptions(configureTheme)
                .UseOptions(configureWpf)
                .UseOptions<ShellOptions>()
                .Compose((graph, _) =>
                {
                    graph.RegisterSingleton<RibbonShell>();
                    graph.RegisterSingleton<IShell>(() => graph.GetInstance<RibbonShell>());
                    graph.Container.Collection.Append<IBackgroundRunner>(() => graph.GetInstance<RibbonShell>(), Lifestyle.Singleton);
                });

        /// <summary>
        /// The assemblies beside the program whose names match: each composition source in them is composed into
        /// the graph, and each ribbon loader joins the shell's loaders.
        /// </summary>
        public static ICompositionHostBuilder LoadShellAssemblies(this ICompositionHostBuilder builder, Wildcard files) =>
            builder.Compose((graph, configuration) =>
            {
                foreach (var assembly in CompositionHostBuilderExtensions.FindAssemblies(files))
                {
                    var types = LoadableTypes(assembly).Where(t => t.IsPublic && t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters).ToList();
                    var composed = types.Where(t => Is<ICompositionSource>(t) && t.GetConstructor(Type.EmptyTypes) != null)
                        .Select(t => (ICompositionSource)Activator.CreateInstance(t))
                        .Where(source => Composes(source, graph, configuration)).ToList();
                    composed.ForEach(source => source.Configure(graph, configuration));
                    foreach (var loader in types.Where(Is<RibbonUILoader>))
                    {
                        graph.Container.Collection.Append(typeof(RibbonUILoader), loader, Lifestyle.Singleton);
                    }
                }
            });

        /// <summary>
        /// The assembly's types that load: where a type stands on an assembly that is not there (a control library), the
        /// others are still taken.
        /// </summary>
        private static bool Is<T>(Type type)
        {
            try
            {
                return typeof(T).IsAssignableFrom(type);
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }

        /// <summary>
        /// A source whose services stand on an assembly that is not there (WPF's under Mono) is passed over.
        /// </summary>
        private static bool Composes(ICompositionSource source, CompositionGraph graph, Microsoft.Extensions.Configuration.IConfiguration configuration)
        {
            try
            {
                source.Compose(graph, configuration);
                return true;
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                return exception.Types.Where(t => t != null);
            }
        }

        public static ICompositionHostBuilder UseWindowAttachment<T>(this ICompositionHostBuilder builder) where T : class, IWindowAttachment =>
            builder.Compose((graph, _) => graph.Container.Collection.Append<IWindowAttachment, T>(Lifestyle.Singleton));

        public static ICompositionHostBuilder UseShutdownHandler<T>(this ICompositionHostBuilder builder) where T : class, IShutdownHandler =>
            builder.Compose((graph, _) => graph.Container.Collection.Append<IShutdownHandler, T>(Lifestyle.Singleton));

        /// <summary>
        /// A handler of what is dropped on the shell's window.
        /// </summary>
        public static ICompositionHostBuilder UseDropHandler<T>(this ICompositionHostBuilder builder) where T : class, IDropHandler =>
            builder.Compose((graph, _) => graph.Container.Collection.Append<IDropHandler, T>(Lifestyle.Singleton));

        /// <summary>
        /// The registered instances of a collection (none when nothing registered one).
        /// </summary>
        public static IReadOnlyList<T> GetAll<T>(this CompositionGraph graph) where T : class =>
            graph.Container.GetRegistration(typeof(IEnumerable<T>)) != null ? graph.Container.GetAllInstances<T>().ToList() : new List<T>();
    }

    /// <summary>
    /// Hands a drop to the first drop handler that takes it.
    /// </summary>
    internal sealed class DropHandlers : GongSolutions.Wpf.DragDrop.IDropTarget
    {
        private readonly IReadOnlyList<IDropHandler> _handlers;

        public DropHandlers(IReadOnlyList<IDropHandler> handlers) => _handlers = handlers;

        public void DragOver(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo)
        {
            dropInfo.Effects = DragDropEffects.None;
            _handlers.FirstOrDefault(h => h.CanHandleDrop(dropInfo))?.DragOver(dropInfo);
        }

        public void Drop(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo) => _handlers.FirstOrDefault(h => h.CanHandleDrop(dropInfo))?.Drop(dropInfo);
    }

    internal sealed class DummyShell : IShell
    {
        public bool TryPerformOnDataContext<T>(Action<T> action) where T : class => false;
    }

    /// <summary>
    /// Runs the WPF application on its own STA thread: builds the ribbon host with every loader (all PreLoads, then
    /// all Loads; an on-demand one as its data source connects), shows the ribbon window, asks the shutdown handlers
    /// before it closes, and ends the program when it has closed.
    /// </summary>
    internal sealed class RibbonShell : IShell, IBackgroundRunner, ISequenceable
    {
        private readonly CompositionGraph _graph;
        private readonly ProcessLifetime _lifetime;
        private readonly ShellOptions _shellOptions;
        private readonly WpfOptions _wpfOptions;
        private readonly ThemeOptions _themeOptions;
        private System.Windows.Application _application;
        private Window _window;

        public RibbonShell(CompositionGraph graph, ProcessLifetime lifetime, ShellOptions shellOptions, WpfOptions wpfOptions, ThemeOptions themeOptions)
        {
            _themeOptions = themeOptions;
            _graph = graph;
            _lifetime = lifetime;
            _shellOptions = shellOptions;
            _wpfOptions = wpfOptions;
        }

        public Sequence Sequence => BackgroundRunnerSequences.Shell;

        public bool TryPerformOnDataContext<T>(Action<T> action) where T : class =>
            _window != null && _window.Dispatcher.Invoke(() =>
            {
                if (!(_window.DataContext is T context))
                {
                    return false;
                }

                action(context);
                return true;
            });

        public Task StartAsync(IProgressChangeHandler progressChangeHandler, CancellationToken cancellationToken)
        {
            var shown = new TaskCompletionSource<bool>();
            var thread = new Thread(() =>
            {
                try
                {
                    _application = new System.Windows.Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
                    _wpfOptions.Initializers.ForEach(i => i.Initialize(_application));
                    _application.Dispatcher.InvokeAsync(async () =>
                    {
                        try
                        {
                            await ShowWindowAsync().ConfigureAwait(true);
                            shown.TrySetResult(true);
                        }
                        catch (Exception exception)
                        {
                            shown.TrySetException(exception);
                            _application.Shutdown();
                        }
                    });
                    _application.Run();
                }
                catch (Exception exception)
                {
                    shown.TrySetException(exception);
                }
            }) { Name = "Shell", IsBackground = false };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return shown.Task;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            _application?.Dispatcher.InvokeShutdown();
            return Task.CompletedTask;
        }

        private async Task ShowWindowAsync()
        {
            var host = new RibbonHostViewModel();
            var persisterSelector = _graph.GetInstance<IPersisterSelector>();
            ThemeLoader.Load(persisterSelector.AppSettings.GetThemeIdentifier(_themeOptions.DefaultThemeIdentifier));
            var loaders = new RibbonLoaders(_graph.GetAll<RibbonUILoader>(), new RibbonUIBuilder(host, _graph.GetInstance, persisterSelector));
            await loaders.LoadAsync().ConfigureAwait(true);

            var window = new ShellRibbonWindow(host)
            {
                DataContext = new WindowViewModel { Content = host },
                MinWidth = _shellOptions.MinWindowSize.Width,
                MinHeight = _shellOptions.MinWindowSize.Height,
                Title = _graph.GetAll<Application.IApplicationInfo>().FirstOrDefault()?.DisplayName,
            };
            _wpfOptions.WindowInitializers.ForEach(i => i.Initialize(window));
            foreach (var attachment in _graph.GetAll<IWindowAttachment>())
            {
                attachment.Attach(window);
            }

            var closing = false;
            window.Closing += async (s, e) =>
            {
                if (closing)
                {
                    return;
                }

                e.Cancel = true;
                foreach (var handler in _graph.GetAll<IShutdownHandler>())
                {
                    if (!await handler.CanShutdownAsync().ConfigureAwait(true))
                    {
                        return;
                    }
                }

                closing = true;
                window.Close();
            };
            var dropHandlers = _graph.GetAll<IDropHandler>();
            if (dropHandlers.Count > 0)
            {
                GongSolutions.Wpf.DragDrop.DragDrop.SetIsDropTarget(window, true);
                GongSolutions.Wpf.DragDrop.DragDrop.SetDropHandler(window, new DropHandlers(dropHandlers));
            }

            window.Closed += (s, e) => _lifetime.StopApplication();
            _window = window;
            window.Show();
            foreach (var trigger in _graph.GetAll<IOnDemandLoaderTrigger>())
            {
                host.AddDisposable(trigger.SourceConnected.Subscribe(takes => window.Dispatcher.InvokeAsync(() => loaders.ConnectAsync(takes))));
            }
        }
    }
}
