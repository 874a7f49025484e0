/*
 * Publishes the active beam-width basis type whenever it, or the settings of the active basis,
 * change. Router callbacks only record that something changed. The value is pushed out when the
 * server signals that settings have been distributed, so several changes in one round yield a
 * single notification. If the settings manager does not implement ISupportServerChange, nothing is
 * subscribed and CurrentBasis keeps its default.
 */
using EvsaLix.Configuration;
using EvsaLix.Extensions;
using EvsaLix.Results;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.Routers.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Reactive.Disposables;
using System.Reactive.Subjects;

namespace Fenreria.UI.Client.Controllers
{
  public class BeamWidthBasisNotifier : DisposableBase, IBeamWidthBasisNotifier
  {
    private readonly Subject<BeamWidthBasisType> _beamWidthBasisTypeSubject;
    private readonly IManageProgrammableSettings _programmableSettingsManager;
    private bool _hasChanges;

    public BeamWidthBasisNotifier(IManageProgrammableSettings programmableSettingsManager)
    {
      _programmableSettingsManager = programmableSettingsManager ?? throw new ArgumentNullException(nameof(programmableSettingsManager));

      // A plain Subject: late subscribers receive nothing until the next change and should read
      // CurrentBasis for the present value.
      _beamWidthBasisTypeSubject = new Subject<BeamWidthBasisType>().DisposeWith(this);

      var changeServer = programmableSettingsManager as ISupportServerChange;
      if (changeServer != null)
      {
        var router = new ProgrammableCalculationChangeRouter();
        router.BeamWidthBasisSettingsChange += (object sender) => UpdateBasis();
        router.KnifeEdgeSettingsChange += (object sender) => HandleSettingsChange(BeamWidthBasisType.KnifeEdge);
        router.SmallestApertureSettingsChange += (object sender) => HandleSettingsChange(BeamWidthBasisType.PercentClip);
        router.SettingsDistribute += SettingsDistributed;

        Disposable.Create(() => changeServer.RemoveCallback(router))
            .DisposeWith(this);

        changeServer.AddCallback(router);
        changeServer.EventRefresh(router);
      }
    }

    private void SettingsDistributed()
    {
      if (_hasChanges == false)
        return;
      _beamWidthBasisTypeSubject.OnNext(CurrentBasis);
      // The flag is cleared after the push, so a later distribution with no intervening change
      // emits nothing.
      _hasChanges = false;
    }

    public BeamWidthBasisType CurrentBasis { get; private set; }

    public IObservable<BeamWidthBasisType> CurrentBasisChange => _beamWidthBasisTypeSubject;

    private void HandleSettingsChange(BeamWidthBasisType type)
    {
      // Settings of a basis that is not current are ignored; for example, a knife-edge change
      // while PercentClip is active sets no flag.
      if (CurrentBasis == type)
        _hasChanges = true;
    }

    private void UpdateBasis()
    {
      var getterSetter = _programmableSettingsManager.GetSettings(ProgrammableCalculationNames.BEAM_WIDTH_BASIS.ToString());
      var currentBasis = getterSetter.GetValue<BeamWidthBasisType>(BeamWidthBasisSettings.BEAM_WIDTH_TYPE.ToString());

      if (CurrentBasis == currentBasis)
        return;

      CurrentBasis = currentBasis;
      _hasChanges = true;
    }
  }
}
