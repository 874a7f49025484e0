/*
 * Polls the console service status every three seconds on a timer thread, saves each result in
 * Status and publishes it on StatusChange. Every poll is published, even when the status has not
 * changed. The timer and subject are disposed together with the watcher.
 */
using System;
using System.Threading;
using EvsaLix.Extensions;
using Fenreria.Interfaces.ConsoleService;
using Subject = System.Reactive.Subjects.Subject<Fenreria.Interfaces.ConsoleService.ConsoleServiceStatus>;

namespace Fenreria.Shared
{
  public sealed class ConsoleServiceWatcher : DisposableBase
  {
    private readonly Subject _statusChange;
    private readonly Timer _timer;

    public ConsoleServiceWatcher()
    {
      _timer = new Timer(OnTimerTick, null, TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(3))
                      .DisposeWith(this);

      _statusChange = new Subject().DisposeWith(this);

      // This first check runs before anyone can subscribe, so it only fills Status.
      UpdateStatus();
    }

    public IObservable<ConsoleServiceStatus> StatusChange
    {
      get { return _statusChange; }
    }

    public ConsoleServiceStatus Status { get; private set; }

    private void OnTimerTick(object state)
    {
      UpdateStatus();
    }

    private void UpdateStatus()
    {
      var status = ConsoleServiceHelper.GetConsoleServiceStatus();
      Status = status;
      _statusChange.OnNext(status);
    }
  }
}
