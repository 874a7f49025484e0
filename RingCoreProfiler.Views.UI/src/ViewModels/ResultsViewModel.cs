/*
 * Builds the grouped results table from every result definition the provider reports, giving each
 * group and result an ascending sort order and a translated value listener. Power and energy
 * results go into a separate list and are enabled or disabled to follow the power/energy source
 * flag; all others are shown and enabled once at load.
 */
using EvsaLix.Configuration;
using EvsaLix.Results;
using EvsaLix.Results.Translation;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.Results;
using EvsaLix.UI.ViewModels;
using EvsaLix.UI.Views;
using RingCoreProfiler.Interfaces.ResultEngine;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.UI.Client.Controllers;
using Fenreria.UI.Client.Results;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

namespace RingCoreProfiler.Views.UI.ViewModels;

public class ResultsViewModel : ResultDisplayCollection
{
    private IResultsProvider _resultsProvider;
    private IResultDisplayInfoProvider2 _resultDisplayInfoProvider;
    /// <summary>
    /// Power and energy displays, filled during LoadResults and toggled by the source subscription.
    /// </summary>
    private List<IResultDisplay> _powerEnergyResults = [];
    public ResultsViewModel(IPersisterSelector persisterSelector,
        IResultsProvider resultsProvider,
        IResultDisplayInfoProvider2 resultDisplayInfoProvider,
        IBeamWidthBasisNotifier beamWidthBasisNotifier,
        IPowerEnergyController powerEnergyController,
        TranslationSettings translationSettings) : base(persisterSelector)
    {
        _resultsProvider = resultsProvider ?? throw new ArgumentNullException(nameof(resultsProvider));
        _resultDisplayInfoProvider = resultDisplayInfoProvider ?? throw new ArgumentNullException(nameof(resultDisplayInfoProvider));

        ResultNameColumnWidth = 190d;

        // Results must load before the subscription below, because StartWith delivers the current
        // source state at once and the toggle loop only reaches displays already in the list.
        LoadResults();

        powerEnergyController.PowerEnergySourceChanged.
            StartWith(powerEnergyController.IsPowerEnergySource).
            Subscribe(
            isPowerEnergy =>
            {
                foreach (var result in _powerEnergyResults)
                {
                    if (isPowerEnergy)
                        result.Enable();
                    else
                        result.Disable();
                }
            })
            .DisposeWith(this);
    }

    private void LoadResults()
    {
        var groupSort = 1;
        var definedResults = _resultsProvider.GetAllResultInfo();
        // Cast throws if any definition is not a GroupedResultDefinition; GroupBy keeps groups in
        // order of first appearance, so the first group gets sort order 1 and the next 2, and
        // result order restarts at 1 inside each group.
        var groups = definedResults.
            Cast<GroupedResultDefinition>().
            GroupBy(r => r.Group).
            Select(g =>
            {
                var resultSort = 1;
                var group = new ResultGroup(_resultDisplayInfoProvider.GetGroupDisplayInfo(g.Key)) { GroupSortOrder = groupSort++ };
                group.AddResults(g.Select(result =>
                {
                    var resultDisplay = new ResultDisplay(_resultDisplayInfoProvider.GetResultDisplayInfo(result), new ResultValueIdentifier(result.Identifier.Name)) { SortOrder = resultSort++ };
                    resultDisplay.SetValueListener(_resultsProvider.GetTranslatedListener(resultDisplay.Identifier, true));

                    // Power and energy results are made visible here but left for the source
                    // subscription to enable.
                    if (result.ResultType == ResultType.Power || result.ResultType == ResultType.Energy)
                    {
                        _powerEnergyResults.Add(resultDisplay);
                        resultDisplay.IsVisible = true;
                    }
                    else { ShowAndEnableResult(resultDisplay); }

                    return resultDisplay;
                }));

                return group;
            }).
            ToList();

        AddGroups(groups);
    }



    /// <summary>
    /// Every result counts as enabled by default, whatever its type.
    /// </summary>
    protected override bool IsResultEnabledByDefault(IResultDisplay resultDisplay)
    {
        return true;
    }

    private static void ShowAndEnableResult(IResultDisplay display, ResultGroup group = null)
    {
        // Display it
        display.IsVisible = true;
        display.Enable();
    }
}
