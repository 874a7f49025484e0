namespace RingCoreProfiler.UI.Composition
{
  using System;
  using System.Linq;
  using System.Threading;
  using System.Threading.Tasks;
  using EvsaLix;
  using EvsaLix.UI.Ribbon;
  using EvsaLix.UI.ViewModels;
  using EvsaLix.UI.ViewModels.Ribbon;
  using EvsaLix.UI.Views;
  using RingCoreProfiler.UI.Shared;

  /// <summary>
  /// Used for establishing the default Ring Core experience.
  /// </summary>
  /// <seealso cref="EvsaLix.IBackgroundRunner" />
  /// <seealso cref="EvsaLix.ISequenceable" />
  internal class RingCoreShellFinalizer : IBackgroundRunner, ISequenceable
  {
    private IShell _shell;

    /// <summary>
    /// Initializes a new instance of the <see cref="RingCoreShellFinalizer"/> class.
    /// </summary>
    /// <param name="shell">The shell.</param>
    public RingCoreShellFinalizer(IShell shell)
    {
      this._shell = shell ?? throw new ArgumentNullException(nameof(shell));
    }

    /// <summary>
    /// Gets the sequence.  This starts at the beginning so it is going to be quick.
    /// </summary>
    /// <value>
    /// The sequence.
    /// </value>
    public Sequence Sequence { get; } = BackgroundRunnerSequences.Shell + 1;

    /// <summary>
    /// Starts asynchronously.
    /// </summary>
    /// <param name="progressChangeHandler">The progress change handler.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>
    /// A <see cref="Task" />.
    /// </returns>
    public Task StartAsync(IProgressChangeHandler progressChangeHandler, CancellationToken cancellationToken)
    {
      // Does nothing unless the shell's data context is a WindowViewModel whose content is a
      // ribbon host, so the dummy shell is unaffected.
      this._shell.TryPerformOnDataContext<WindowViewModel>(vm =>
      {
        // Guards against non-ribbon content, as in a headless run.
        if (!(vm.Content is RibbonHostViewModel ribbonHostViewModel))
        {
          return;
        }

        ribbonHostViewModel.Dock.LayoutScrubber = new RCDockLayoutScrubber();

        // A missing DataSource page or Recent tab is ignored silently by the null-conditional
        // calls.
        var dataSourcePage = ribbonHostViewModel.Ribbon.Pages.FirstOrDefault(p => p.Name == "DataSource");
        dataSourcePage?.MakeDefault();
        dataSourcePage?.SelectPage();

        var backstageTabItem = ribbonHostViewModel.Backstage.Items.OfType<ITabItem>().FirstOrDefault(t => t.Name == "Recent");
        backstageTabItem?.SelectTab();
      });

      // All the work is synchronous, so a completed task is returned straight away.
      return Task.CompletedTask;
    }

    /// <summary>
    /// Stops asynchronously.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>
    /// A <see cref="Task" />.
    /// </returns>
    public Task StopAsync(CancellationToken cancellationToken)
    {
      return Task.CompletedTask;
    }
  }
}
