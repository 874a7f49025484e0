/*
 * Mirrors the raw data source's gamma into the UI, treating values within 0.005 of the current one
 * as unchanged, both for updates from the source and for requested changes.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using EvsaLix.Extensions;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.UI.Client.Controllers {
    public class GammaController : DisposableBase, IGammaController {
        private readonly IRawDataSource _rawDataSource;

        public GammaController(IRawDataSource rawDataSource) {
            _rawDataSource = rawDataSource ?? throw new ArgumentNullException(nameof(rawDataSource));
            var server = rawDataSource as ISupportServerChange;

            // Without ISupportServerChange no router is attached, GammaChange stays null and Gamma
            // keeps its default of 0.
            if (server != null) {
                var gammaRouter = new GammaRouter(nameof(GammaController));
                IConnectableObservable<double> observable = null;

                // StartWith seeds the stream with the source's current gamma; since Gamma starts
                // at 0, a source gamma of 1.0 passes the filter and is stored. The Do runs only
                // once Connect subscribes, which is why Connect comes right after.
                observable = gammaRouter.ObserveGammaChange()
                    .StartWith(_rawDataSource.Gamma)
                    .Where(IsGammaDifferent)
                    .Do(g => { Gamma = g; })
                    .Publish();

                observable.Connect().DisposeWith(this);
                GammaChange = observable;
                server.AddCallback(gammaRouter);
                Disposable.Create(() => { server.RemoveCallbackSafe(gammaRouter); }).DisposeWith(this);
                server.EventRefresh(gammaRouter);
            }
        }

        public IObservable<double> GammaChange { get; }
        public double Gamma { get; private set; }

        public void ChangeGamma(double gamma) {
            // Gamma is not set here; it is updated only by the change stream.
            if (IsGammaDifferent(gamma)) {
                _rawDataSource.Gamma = gamma;
            }
        }

        private bool IsGammaDifferent(double gamma) {
            // Values within 0.005 count as equal: with Gamma at 1.0, a request of 1.004 is ignored
            // while 1.01 is applied.
            return Math.Abs(Gamma - gamma) > 0.005;
        }
    }
}
