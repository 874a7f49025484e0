/*
 * Turns knife-edge changes in the programmable settings store into a stream of
 * KnifeEdgeConfiguration values, and writes new configurations back to the same store. The
 * constructor builds a router and maps each knife-edge notification from it to a configuration
 * read from the store. It shares that stream through Publish().RefCount() and caches the latest
 * value in CurrentConfiguration through an internal subscription. The router is registered with
 * the store only after the stream and its cleanup exist, and an EventRefresh request for it comes
 * last. Configure sends both values to the store in one dictionary.
 */
using EvsaLix.Configuration;
using EvsaLix.Extensions;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.Routers;
using Fenreria.Shared.Routers.ResultEngine;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using EvsaLix.Results;

namespace Fenreria.UI.Client.Controllers
{
    public class KnifeEdgeBasisConfigurer : BasisConfigurer, IKnifeEdgeBasisConfigurer
    {
        private readonly IManageProgrammableSettings _programmableSettingsManager;

        public KnifeEdgeBasisConfigurer(IManageProgrammableSettings programmableSettingsManager) 
            : base(programmableSettingsManager, BeamWidthBasisType.KnifeEdge)
        {
            _programmableSettingsManager = programmableSettingsManager ?? throw new ArgumentNullException(nameof(programmableSettingsManager));

            var router = new ProgrammableCalculationChangeRouter();

            // Publish().RefCount() shares one mapping among all subscribers, so each notification
            // reads the store once rather than once per subscriber.
            var change = router.ObserveKnifeEdgeSettingChange().Select
                (_ => 
                {
                    var knifeEdgeSettings = _programmableSettingsManager
                        .GetSettings(ProgrammableCalculationNames.KNIFE_EDGE.ToString());

                    // The stored clip level is scaled by 100, so a stored 0.05 yields a
                    // LowClipThreshold of 5.
                    var lowClipThreshold = knifeEdgeSettings
                        .GetValue<double>(KnifeEdgeSettings.CLIP_LEVEL.ToString()) * 100;

                    var multiplier = knifeEdgeSettings
                        .GetValue<double>(KnifeEdgeSettings.MULTIPLIER.ToString());

                    return new KnifeEdgeConfiguration(lowClipThreshold, multiplier);

            }).Publish().RefCount();

            CurrentConfigurationChange = change;

            // This is the only place CurrentConfiguration is assigned, so it keeps its default
            // until the first notification arrives.
            CurrentConfigurationChange.Subscribe(c => { CurrentConfiguration = c; })
                .DisposeWith(this);

            // Registering removal before AddCallback ensures the router is unregistered from the
            // store when this object is disposed.
            Disposable.Create(() => programmableSettingsManager.RemoveCallback(router))
                .DisposeWith(this);

            programmableSettingsManager.AddCallback(router);

            // Called after the subscription exists, so any change it raises for the router reaches
            // CurrentConfiguration.
            programmableSettingsManager.EventRefresh(router);
        }

        public KnifeEdgeConfiguration CurrentConfiguration { get; private set; }

        public IObservable<KnifeEdgeConfiguration> CurrentConfigurationChange { get; }

        public void Configure(KnifeEdgeConfiguration configuration)
        {
            var knifeEdgeSettings = new PersistentStateDictionary()
            {
                [KnifeEdgeSettings.CLIP_LEVEL.ToString()] = configuration.LowClipThreshold,
                [KnifeEdgeSettings.MULTIPLIER.ToString()] = configuration.Multiplier
            };

            // This does not set CurrentConfiguration directly; the cached value changes only when
            // the store raises a knife-edge change through the router.
            _programmableSettingsManager.AddSettings(ProgrammableCalculationNames.KNIFE_EDGE.ToString(), knifeEdgeSettings);
        }
    }
}
