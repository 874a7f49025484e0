using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace EvsaLix.Composition
{
    /// <summary>
    /// Builds a program's composition host: its configuration (settings files, the command line) and the composition
    /// graph that its parts fill, in the order they are added.
    /// </summary>
    public interface ICompositionHostBuilder
    {
        string Name { get; }

        IReadOnlyList<string> Arguments { get; }

        /// <summary>
        /// What the builder's extensions hand each other while the host is built (the application's description).
        /// </summary>
        IDictionary<string, object> Properties { get; }

        ICompositionHostBuilder ConfigureAppConfiguration(Action<IConfigurationBuilder> configure);

        ICompositionHostBuilder Compose(Action<CompositionGraph, IConfiguration> compose);

        ICompositionHost Build();
    }

    /// <summary>
    /// A composed program: its graph and configuration; as a hosted service it starts the graph's background runners
    /// in their sequence and stops them in reverse.
    /// </summary>
    public interface ICompositionHost : IHostedService, IDisposable
    {
        CompositionGraph Graph { get; }

        IConfiguration Configuration { get; }
    }

    /// <summary>
    /// Ends the process host: the shell stops it when its window closes.
    /// </summary>
    public sealed class ProcessLifetime
    {
        private readonly CancellationTokenSource _stopping = new CancellationTokenSource();

        public CancellationToken Stopping => _stopping.Token;

        public void StopApplication() => _stopping.Cancel();
    }

    public class CompositionHostBuilder : ICompositionHostBuilder
    {
        private readonly List<Action<IConfigurationBuilder>> _configure = new List<Action<IConfigurationBuilder>>();
        private readonly List<Action<CompositionGraph, IConfiguration>> _compose = new List<Action<CompositionGraph, IConfiguration>>();
        private IConfiguration _configuration;

        public CompositionHostBuilder(string name, params string[] arguments)
        {
            Name = name;
            Arguments = arguments ?? new string[0];
        }

        public string Name { get; }

        public IReadOnlyList<string> Arguments { get; }

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        /// <summary>
        /// The configuration as added so far, the command line last; built on first use, and again after a
        /// configuration is added.
        /// </summary>
        public IConfiguration Configuration
        {
            get
            {
                if (_configuration == null)
                {
                    var builder = new ConfigurationBuilder().SetBasePath(AppDomain.CurrentDomain.BaseDirectory);
                    _configure.ForEach(c => c(builder));
                    _configuration = builder.AddCommandLine(Arguments.ToArray()).Build();
                }

                return _configuration;
            }
        }

        public ICompositionHostBuilder ConfigureAppConfiguration(Action<IConfigurationBuilder> configure)
        {
            _configure.Add(configure ?? throw new ArgumentNullException(nameof(configure)));
            _configuration = null;
            return this;
        }

        public ICompositionHostBuilder Compose(Action<CompositionGraph, IConfiguration> compose)
        {
            _compose.Add(compose ?? throw new ArgumentNullException(nameof(compose)));
            return this;
        }

        public ICompositionHost Build()
        {
            var graph = new CompositionGraph();
            var configuration = Configuration;
            graph.Container.RegisterInstance(configuration);
            graph.Container.RegisterInstance(new ProcessLifetime());
            graph.Container.RegisterInstance(graph);
            _compose.ForEach(c => c(graph, configuration));
            return new CompositionHost(graph, configuration);
        }
    }

    public sealed class CompositionHost : ICompositionHost
    {
        private IReadOnlyList<IBackgroundRunner> _started = new IBackgroundRunner[0];

        public CompositionHost(CompositionGraph graph, IConfiguration configuration)
        {
            Graph = graph ?? throw new ArgumentNullException(nameof(graph));
            Configuration = configuration;
        }

        public CompositionGraph Graph { get; }

        public IConfiguration Configuration { get; }

        public async Task StartAsync(CancellationToken cancellationToken)
        {
            var runners = Graph.GetBackgroundRunners();
            var started = new List<IBackgroundRunner>();
            var progress = new ProgressChangeHandler();
            foreach (var runner in runners)
            {
                await runner.StartAsync(progress, cancellationToken).ConfigureAwait(false);
                started.Add(runner);
                _started = started;
            }
        }

        public async Task StopAsync(CancellationToken cancellationToken)
        {
            foreach (var runner in _started.Reverse())
            {
                await runner.StopAsync(cancellationToken).ConfigureAwait(false);
            }

            _started = new IBackgroundRunner[0];
        }

        public void Dispose() => Graph.Dispose();

        private sealed class ProgressChangeHandler : IProgressChangeHandler
        {
            public void Report(Progress value)
            {
            }
        }
    }

    /// <summary>
    /// Runs a program's composition host in the process under Microsoft.Extensions hosting, until the program stops it
    /// (ProcessLifetime) or the console ends it.
    /// </summary>
    public static class ProcessHost
    {
        /// <returns>0 when the host ran and stopped, 1 when it failed.</returns>
        public static async Task<int> RunHostAsync(string[] args, string name, Func<ICompositionHostBuilder, ICompositionHost> build)
        {
            using (var compositionHost = build(new CompositionHostBuilder(name, args)))
            {
                var lifetime = compositionHost.Graph.GetInstance<ProcessLifetime>();
                using (var host = new HostBuilder()
                           .ConfigureServices(services => services.AddSingleton<IHostedService>(compositionHost))
                           .Build())
                {
                    try
                    {
                        await host.RunAsync(lifetime.Stopping).ConfigureAwait(false);
                        return 0;
                    }
                    catch (Exception exception) when (!(exception is OperationCanceledException))
                    {
                        Console.Error.WriteLine($"{name}: {exception}");
                        return 1;
                    }
                }
            }
        }
    }

    /// <summary>
    /// A file name pattern of * (any characters) and ? (one character), matched regardless of case.
    /// </summary>
    public sealed class Wildcard
    {
        private readonly Regex _regex;

        public Wildcard(string pattern)
        {
            Pattern = pattern ?? throw new ArgumentNullException(nameof(pattern));
            _regex = new Regex("^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
        }

        public string Pattern { get; }

        public bool IsMatch(string name) => _regex.IsMatch(name);

        public override string ToString() => Pattern;
    }

    public static class CompositionHostBuilderExtensions
    {
        private const string ApplicationInfoKey = "ApplicationInfo";

        public static ICompositionHostBuilder UseCompositionSource<TSource>(this ICompositionHostBuilder builder)
            where TSource : ICompositionSource, new() =>
            builder.Compose((graph, configuration) => graph.RegisterCompositionSource<TSource>(configuration));

        /// <summary>
        /// Options of type T: the configuration's section of T's name (a setting of the JSON settings or the command
        /// line, such as --ShellOptions:MinWindowSize=900,700), then the program's own changes; what neither gives
        /// keeps T's default.
        /// </summary>
        public static ICompositionHostBuilder UseOptions<T>(this ICompositionHostBuilder builder, Action<T> configure = null)
            where T : class, new() =>
            builder.Compose((graph, configuration) => graph.RegisterSingleton(() =>
            {
                var options = new T();
                configuration.GetSection(typeof(T).Name).Bind(options);
                configure?.Invoke(options);
                return options;
            }));

        /// <summary>
        /// The settings file beside the program (appsettings.json), if there is one.
        /// </summary>
        public static ICompositionHostBuilder UseJsonAppSettings(this ICompositionHostBuilder builder) =>
            builder.ConfigureAppConfiguration(c => c.AddJsonFile("appsettings.json", optional: true));

        /// <summary>
        /// The program's arguments, bound from the command line (--IsHeadless=true), registered and returned.
        /// </summary>
        public static T UseApplicationArguments<T>(this ICompositionHostBuilder builder) where T : class, new()
        {
            var arguments = new T();
            new ConfigurationBuilder().AddCommandLine(builder.Arguments.ToArray()).Build().Bind(arguments);
            builder.Compose((graph, _) => graph.Container.RegisterInstance(arguments));
            return arguments;
        }

        /// <summary>
        /// The program's description (EvsaLixApplication), registered and kept in the builder's properties.
        /// </summary>
        public static ICompositionHostBuilder UseApplicationInfo(this ICompositionHostBuilder builder)
        {
            var applicationInfo = Application.EvsaLixApplication.FindApplicationInfo();
            builder.Properties[ApplicationInfoKey] = applicationInfo;
            return builder.Compose((graph, _) => graph.Container.RegisterInstance(applicationInfo));
        }

        public static bool TryRetrieveApplicationInfo(this IDictionary<string, object> properties, out Application.IApplicationInfo applicationInfo)
        {
            applicationInfo = properties.TryGetValue(ApplicationInfoKey, out var value) ? value as Application.IApplicationInfo : null;
            return applicationInfo != null;
        }

        /// <summary>
        /// The assemblies beside the program whose file names match.
        /// </summary>
        public static IEnumerable<Assembly> FindAssemblies(Wildcard files) =>
            Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory)
                .Where(f => files.IsMatch(Path.GetFileName(f)))
                .OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
                .Select(Assembly.LoadFrom);
    }

    /// <summary>
    /// The program's arguments: an automated run (driven by another program) and a headless one (without a window).
    /// </summary>
    public class ApplicationArguments
    {
        public bool IsAutomated { get; set; }

        public bool IsHeadless { get; set; }
    }
}
