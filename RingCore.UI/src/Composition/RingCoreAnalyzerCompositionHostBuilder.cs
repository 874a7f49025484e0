/*
 * Builds the RingCore application shell on a composition host builder. It reads application info,
 * JSON settings and command-line arguments, adds a splash screen and a Serilog file log, and then
 * chooses a shell: a dummy shell when the run is both automated and headless, otherwise a themed
 * ribbon shell. Shell assemblies, composition sources, options and handlers are then added in one
 * chain. The last Compose step registers the persistence view models and builds a persistence
 * package that is composed into the same graph. Application info stored in the builder's
 * Properties is read in two places to set up the window and the default setup path.
 */
namespace RingCoreProfiler.UI.Composition
{
  using System;
  using System.IO;
  using EvsaLix;
  using EvsaLix.Application;
  using EvsaLix.Composition;
  using EvsaLix.Configuration;
  using EvsaLix.Extensions;
  using EvsaLix.UI;
  using EvsaLix.UI.Configuration;
  using EvsaLix.UI.Results;
  using EvsaLix.UI.Shell;
  using EvsaLix.UI.Shell.Composition;
  using EvsaLix.UI.Themes;
  using EvsaLix.UI.Views;
  using Microsoft.Extensions.Configuration;
  using RingCoreProfiler.Interfaces.ResultEngine;
  using RingCoreProfiler.ResultEngine;
  using RingCoreProfiler.UI.Shared;
  using RingCoreProfiler.UI.Shared.ViewModels;
  using Serilog;
  using Serilog.Events;
  using Fenreria.Application.RingCore;
  using Fenreria.Interfaces.DataSource;
  using Fenreria.Interfaces.ResultEngine;
  using Fenreria.TreePattern.Interfaces;
  using Fenreria.UI.Client.Configuration;
  using Fenreria.UI.Client.ViewModels;
  using Fenreria.UI.Shell.Composition;
  using System.Windows;

  using ResultFilter = RingCoreProfiler.DataSource.UI.ResultFilter;

  /// <summary>
  /// Extension methods for the <see cref="ICompositionHostBuilder"/> interface.
  /// </summary>
  public static class RingCoreAnalyzerCompositionHostBuilder
  {
    /// <summary>
    /// Creates a composition host that creates the RingCore application shell.
    /// </summary>
    /// <param name="hostBuilder">The host builder.</param>
    /// <returns>
    /// The composition host.
    /// </returns>
    /// <exception cref="System.ArgumentNullException">hostBuilder</exception>
    public static ICompositionHostBuilder BuildRingCoreShell(this ICompositionHostBuilder hostBuilder)
    {
      if (hostBuilder == null)
      {
        throw new ArgumentNullException(nameof(hostBuilder));
      }

      // The parsed arguments are kept because their IsAutomated and IsHeadless flags later decide
      // which shell is registered.
      var commandLine = hostBuilder
          .UseApplicationInfo()
          .UseJsonAppSettings()
          .UseApplicationArguments<ApplicationArguments>();

      _ = hostBuilder.UseDevExpressSplash();

      hostBuilder.Compose((graph, _) => graph.ConfigureSerilog((serilogConfiguration, sinkConfiguration, levelSwitch) =>
      {
        // Writes to a log file under ProgramData. Entries below Debug are dropped, and the level
        // switch lets that floor change at run time. Each file is capped at 10485760 bytes (10
        // MiB), and at most 15 files are kept.
        sinkConfiguration.File(
                    (string)WellKnownWindowsDirectories.ProgramData.CombineWithFilePath((FilePath)@"Fenreria\RingCoreProfiler\Application-Log.txt"),
                    restrictedToMinimumLevel: LogEventLevel.Debug,
                    outputTemplate: "[{Timestamp:yyyyMMdd:HH:mm:ss.fff}][{Level}][{CompositionHost}][{ProcessId:D5}][{ThreadId:D4}][{SourceContext}] {Message}{NewLine}{Exception}",
                    fileSizeLimitBytes: 10485760,
                    levelSwitch: levelSwitch,
                    retainedFileCountLimit: 15);

        // Supplies the CompositionHost value that the output template above prints in its third
        // bracket.
        serilogConfiguration.Enrich.WithProperty("CompositionHost", "RingCoreAnalyzer.UI");
      }));

      // Both flags must be set. An automated run that is not headless still gets the full ribbon
      // shell.
      if (commandLine.IsAutomated && commandLine.IsHeadless)
      {
        _ = hostBuilder
                .UseDummyShell();
      }
      else
      {
        _ = hostBuilder
                    .UseToolTipBuilder(new ResourceToolTipBuilder(Resource.ResourceManager))
                    .UseDevExpressRibbonShell(
                        themeOptions => themeOptions.DefaultThemeIdentifier = new ThemeIdentifier(PaperStyle.Light, PrimaryHue.White, AccentHue.Red),
                        wpfOptions =>
                        {
                          wpfOptions.AddInitializer(new RingCoreAnalyzerWpfInitializer());

                          // The window initializer is added only when application info can be
                          // read. Without it, windows get no icon or logo.
                          if (hostBuilder.Properties.TryRetrieveApplicationInfo(out var applicationInfo))
                          {
                            wpfOptions.AddWindowInitializer(new RingCoreAnalyzerWindowInitializer(applicationInfo));
                          }
                        });
      }

      return hostBuilder
          .UseProfilerShellConfiguration()
          .LoadShellAssemblies(new Wildcard("RingCoreProfiler*UI*.dll"))
          .LoadShellAssemblies(new Wildcard("Fenreria.Source.*.UI.dll"))
          .UseCompositionSource<RingCoreCompositionSource>()
          .UseCompositionSource<DataSourcePackage>()
          .UseOptions<ShellOptions>(o => { o.MinWindowSize = new Size(920, 800); })
          .UseWindowAttachment<WindowPlacementAttachment>()
          .UseShutdownHandler<LoadSaveProtectingShutdownHandler>()
          .UseOptions<SetupOptions>(o =>
          {
            if (hostBuilder.Properties.TryRetrieveApplicationInfo(out var applicationInfo))
            {
              // The cast requires the stored application info to be a RingCoreApplicationInfo; any
              // other type throws InvalidCastException.
              o.DefaultSetupPath = (FilePath)((RingCoreApplicationInfo)applicationInfo).DefaultSetupPath;
            }
          })
          .UseShutdownHandler<SetupSaveShutdownHandler>()
          .UseDropHandler<FileDropHandler>()
          .Compose((graph, configuration) =>
          {
            // The factory runs when the data persistence view model is first resolved. As a side
            // effect it registers the DATA_PERSISTENCE bridge and APP_SETTINGS on the trunk. Those
            // trunk interfaces therefore appear only after that first resolution.
            _ = graph.RegisterSingleton(() =>
              {
                var dataPersistenceViewModel =
                  new RingCoreDataPersistenceViewModel(graph.GetInstance<IPersistenceFactory>(), graph.GetInstance<IStateBroadcaster>());
                var trunk = graph.GetInstance<ICoreLogicTrunk>();

                trunk.AddInterfaceX(
                  "DATA_PERSISTENCE",
                  new DataPersistenceBridge(dataPersistenceViewModel));

                trunk.AddInterfaceX(
                  "APP_SETTINGS",
                  graph.GetInstance<IAppSettings>());

                return dataPersistenceViewModel;
              });
            _ = graph.RegisterSingleton<RingCoreSetupPersistenceViewModel>();
            _ = graph.RegisterSingleton<DataPlaybackViewModel>();

            _ = graph.RegisterSingleton<IStartupSetupLoader, RingCoreSetupLoader>();
            // The handler and manager types must be set on the package before its Compose call at
            // the end. That call registers them in the graph.
            var compositionSource = new PersistencePackage<RingCoreSetupTracker>();
            compositionSource.SetDataOperationHandler<RingCoreDataFileOperationHandler>();
            compositionSource.SetSetupOperationHandler<RingCoreSetupFileOperationHandler>();
            compositionSource.SetPlaybackOperationHandler<RingCoreDataPlaybackFileOperationHandler>();
            compositionSource.SetDataPersistenceManagerType<RingCoreDataPersistenceManager>();
            compositionSource.SetSetupPersistenceManagerType<RingCoreSetupPersistenceManager>();

            // Registers RingCoreShellFinalizer as a background runner, so the host starts it
            // rather than a caller resolving it directly.
            _ = graph.RegisterBackgroundRunner<RingCoreShellFinalizer>();
            compositionSource.Compose(graph, configuration);
          });
    }
  }
}
