using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using EvsaLix.Configuration;
using EvsaLix.Extensions;
using EvsaLix.Results;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.Routers;
using Fenreria.Shared.Routers.ResultEngine;

namespace Fenreria.UI.Client.Controllers
{
    /// <summary>
    /// The percent clip basis (the smallest aperture that holds the clip level): its clip as a current value and a
    /// change stream, fed from the programmable settings, where the clip level is kept as a fraction.
    /// </summary>
    public class PercentClipBasisConfigurer : BasisConfigurer, IPercentClipBasisConfigurer
    {
        private readonly IManageProgrammableSettings _programmableSettingsManager;

        public PercentClipBasisConfigurer(IManageProgrammableSettings programmableSettingsManager, BeamWidthBasisType basisType)
            : base(programmableSettingsManager, basisType)
        {
            _programmableSettingsManager = programmableSettingsManager;

            var router = new ProgrammableCalculationChangeRouter();
            // The setting holds the clip level as a fraction and the clip is built in percent. For
            // example, 0.135 gives 13.5.
            CurrentClipChange = router.ObserveSmallestApertureSettingChange()
                .Select(_ => new PercentClip(_programmableSettingsManager
                    .GetSettings(ProgrammableCalculationNames.SMALLEST_APERTURE.ToString())
                    .GetValue<double>(SmallestApertureSettings.CLIP_LEVEL.ToString()) * 100))
                .Publish()
                .RefCount();
            // Stays at its default until the first change arrives.
            CurrentClipChange.Subscribe(c => CurrentClip = c).DisposeWith(this);

            // Removal is set up before the callback is added, so disposing always undoes the
            // registration.
            Disposable.Create(() => programmableSettingsManager.RemoveCallback(router)).DisposeWith(this);
            programmableSettingsManager.AddCallback(router);
            // Runs after the callback is added and after CurrentClip is subscribed, so whatever
            // this raises through the router reaches CurrentClip.
            programmableSettingsManager.EventRefresh(router);
        }

        public PercentClip CurrentClip { get; private set; }

        public IObservable<PercentClip> CurrentClipChange { get; }

        public void Configure(PercentClip clip)
        {
            var settings = new PersistentStateDictionary { [SmallestApertureSettings.CLIP_LEVEL.ToString()] = clip.Threshold };
            _programmableSettingsManager.AddSettings(ProgrammableCalculationNames.SMALLEST_APERTURE.ToString(), settings);
        }
    }
}
