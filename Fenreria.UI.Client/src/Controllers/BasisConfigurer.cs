/*
 * Reports whether one beam-width basis type is the active one and lets the UI make it active. Each
 * settings-change notification from the router becomes a fresh read of the stored basis type,
 * which is compared with this configurer's type. Enable writes this type back to the programmable
 * settings.
 */
using EvsaLix.Configuration;
using EvsaLix.Extensions;
using EvsaLix.Results;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.Routers;
using Fenreria.Shared.Routers.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Fenreria.UI.Client.Controllers
{
  public class BasisConfigurer : DisposableBase, IBasisConfigurer
  {
    private readonly IManageProgrammableSettings _programmableSettingsManager;

    public BasisConfigurer(IManageProgrammableSettings programmableSettingsManager, BeamWidthBasisType basisType)
    {
      _programmableSettingsManager = programmableSettingsManager ?? throw new ArgumentNullException(nameof(programmableSettingsManager));
      BasisType = basisType;

      var router = new ProgrammableCalculationChangeRouter();

      var innerChange = router.ObserveBeamWidthBasisSettingChange().Select(
          _ =>
          {
            var getterSetter = programmableSettingsManager.GetSettings(ProgrammableCalculationNames.BEAM_WIDTH_BASIS.ToString());
            var currentBasis = getterSetter.GetValue<BeamWidthBasisType>(BeamWidthBasisSettings.BEAM_WIDTH_TYPE.ToString());
            return currentBasis;
          }).Publish().RefCount();

      EnabledChange = innerChange.Select(type => type == BasisType);
      EnabledChange.Subscribe(enabled => IsEnabled = enabled).DisposeWith(this);

      Disposable.Create(() => programmableSettingsManager.RemoveCallback(router))
          .DisposeWith(this);

      // Registration and refresh come after the subscription, so notifications raised by them
      // already update IsEnabled.
      programmableSettingsManager.AddCallback(router);
      programmableSettingsManager.EventRefresh(router);
    }

    public BeamWidthBasisType BasisType { get; }

    public bool IsEnabled { get; private set; }

    public IObservable<bool> EnabledChange { get; }

    public void Enable()
    {
      // Writes nothing when already active; IsEnabled itself changes only once the router reports
      // the setting change.
      if (IsEnabled)
        return;

      var settings = new PersistentStateDictionary { { BeamWidthBasisSettings.BEAM_WIDTH_TYPE.ToString(), BasisType } };
      _programmableSettingsManager.AddSettings(ProgrammableCalculationNames.BEAM_WIDTH_BASIS.ToString(), settings);
    }
  }
}
