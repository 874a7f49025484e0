using System;
using System.Reactive.Linq;
using Fenreria.Interfaces.Frame;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;

namespace Fenreria.UI.Client.Controllers
{
    /// <summary>
    /// Follows the source of the result engine's energy monitor: there is a power or energy source while it is not
    /// NONE.
    /// </summary>
    public class PowerEnergyController : IPowerEnergyController
    {
        private readonly IEnergyMonitor _monitor;

        public PowerEnergyController(IEnergyMonitor monitor)
        {
            _monitor = monitor ?? throw new ArgumentNullException(nameof(monitor));
            PowerEnergySourceChanged = Observable.Create<bool>(observer =>
                {
                    var router = new EnergyMonitorChangeRouter();
                    router.SourceChange += _ => observer.OnNext(IsPowerEnergySource);
                    monitor.AddCallback(router);
                    return () => monitor.RemoveCallback(router);
                })
                .DistinctUntilChanged();
        }

        public bool IsPowerEnergySource => _monitor.Source != EnergySource.NONE;

        public IObservable<bool> PowerEnergySourceChanged { get; }
    }
}
