/*
 * Decides which results the selection view shows, how they are grouped and in what order. Names in
 * a fixed list are wrapped in a grouped definition whose group comes from a name switch: ring,
 * core, ring-core or frameInfo. Sorting ranks results by that group and then by a fixed position
 * within it. FilterResult, TransformResult and SortResults all key on the same name list and group
 * switch, so adding a result means updating the list, the group switch and, for ordering, the
 * position switch.
 */
using EvsaLix.Results;
using EvsaLix.UI.Results;
using Fenreria.Interfaces.ResultEngine;
using System.Collections.Generic;
using System.Linq;

namespace RingCoreProfiler.DataSource.UI;

public class ResultFilter : IResultFilter
{
    /// <summary>
    /// Any name absent from _allowedSharedResults returns true. For example, "frameInfoId" returns
    /// false.
    /// </summary>
    public bool FilterResult(ResultDefinition resultDefinition)
    {
        // We return true when we only want shared Fenreria results to be part of the results selection view. _allowedSharedResults contains all of the
        // results we want to keep from Fenreria. By inverting the logic the items in _allowedSharedResults are the ones we don't want to see
        // as part of the contents.
        return !_allowedSharedResults.Contains(resultDefinition.Identifier.Name);
    }

    public IReadOnlyList<ResultDefinition> SortResults(IReadOnlyList<ResultDefinition> resultDetails)
    {
        return resultDetails
                .OrderBy(x =>
                {
                    // Group rank: ring 0, core 1, ring-core 2, and everything else 3, including
                    // frameInfo. For example, "RingCentroidX" ranks 0 and "centroidX" ranks 1.
                    switch (GetResultGroup(x.Identifier.Name))
                    {
                        case "RingGroup":
                            return 0;
                        case "CoreGroup":
                            return 1;
                        case "RingCoreGroup":
                            return 2;
                        default:
                            return 3;
                    }
                })
               .ThenBy(x => GetResultOrder(x.DisplayName)).ToList().AsReadOnly();
    }

    /// <summary>
    /// Positions restart at 0 in each group because they only break ties inside one group. Any
    /// unlisted name also returns 0 and sorts among the first of its group.
    /// </summary>
    private int GetResultOrder(string name)
    {
        switch (name)
        {
            case "RingFittedCenterX":
                return 0;
            case "RingFittedCenterY":
                return 1;
            case "RingCentroidX":
                return 2;
            case "RingCentroidY":
                return 3;
            case "RingMeanDiameter":
                return 4;
            case "RingInnerDiameter":
                return 5;
            case "RingOuterDiameter":
                return 6;
            case "RingFourSigmaWidth":
                return 7;
            case "RingPowerTolerance":
                return 8;
            case "RingPowerTwoRootTwoSigma":
                return 9;
            case "RingPowerDensity_PE_":
                return 10;
            case "RingPeakIntensity_PE_":
                return 11;
            case "RingTotal_PE_":
                return 12;

            case "d4Sigma_XM_":
                return 0;
            case "d4Sigma_Ym_":
                return 1;
            case "centroidX":
                return 2;
            case "centroidY":
                return 3;
            case "ellipticity":
                return 4;
            case "powerEnergyTotal_PE_":
                return 5;

            case "FittedRingCoreOffset":
                return 0;
            case "RingCoreOffset":
                return 1;
            case "RingPowerPercentage":
                return 2;
            case "CorePowerPercentage":
                return 3;
            case "RingCoreCentroidX":
                return 4;
            case "RingCoreCentroidY":
                return 5;
            default:
                return 0;
        }
    }

    // Transform all allowed Fenreria results to be grouped so that the UI dialog will show these results in a
    // separate tab. Doing it this way allows us to easily select all shared Fenreria results without having
    // to call each one out individually.
    public ResultDefinition TransformResult(ResultDefinition resultDefinition)
    {
        // Only names on the list are rewrapped. Each wrapped result copies every field of the
        // original and adds the group name, so the dialog can place it on a group tab.
        if (_allowedSharedResults.Contains(resultDefinition.Identifier.Name))
        {
            return new GroupedResultDefinition(
                 resultDefinition.Identifier,
                 resultDefinition.ResultType,
                 resultDefinition.Calculation,
                 GetResultGroup(resultDefinition.Identifier.Name),
                 resultDefinition.StatisticsSupported,
                 resultDefinition.IsHidden,
                 resultDefinition.IsoReference);
        }
        else
        {
            return resultDefinition;
        }
    }

    /// <summary>
    /// The same names drive both the tab placed by TransformResult and the rank used by
    /// SortResults. A name with no case, such as "frameInfoGain", falls to "frameInfo".
    /// </summary>
    private string GetResultGroup(string resultName)
    {
        switch (resultName)
        {
            case "RingCentroidX":
            case "RingCentroidY":
            case "RingFittedCenterX":
            case "RingFittedCenterY":
            case "RingMeanDiameter":
            case "RingFourSigmaWidth":
            case "RingInnerDiameter":
            case "RingOuterDiameter":
            case "RingTotal_PE_":
            case "RingPeakIntensity_PE_":
            case "RingPowerDensity_PE_":
            case "RingPowerFourierSeries":
            case "RingMeanFourierSeries":
            case "RingStdDevFourierSeries":
            case "RingPowerTolerance":
            case "RingPowerTwoRootTwoSigma":
                return "RingGroup";

            case "centroidX":
            case "centroidY":
            case "ellipticity":
            case "powerEnergyTotal_PE_":
            case "d4Sigma_XM_":
            case "d4Sigma_Ym_":
            case "CoreShape":
                return "CoreGroup";

            case "SeparationCenterX":
            case "SeparationCenterY":
            case "SeparationRadius":
            case "RingRadiusEstimate":
            case "RingCoreOffset":
            case "FittedRingCoreOffset":
            case "CorePowerPercentage":
            case "RingPowerPercentage":
            case "RingCoreCentroidX":
            case "RingCoreCentroidY":
            case "RingCoreTotalPower":
                return "RingCoreGroup";

            default:
                return "frameInfo";
        }
    }

    /// <summary>
    /// The lookup uses List.Contains, so matching is exact and case-sensitive and scans the list
    /// linearly on each call.
    /// </summary>
    private readonly List<string> _allowedSharedResults = new List<string>
    {
            "frameInfoId",
            "frameInfoBitsPerPixel",
            "frameInfoPixelScale",
            "frameInfoTimestamp",
            "frameInfoWidth",
            "frameInfoHeight",
            "frameInfoExposure",
            "frameInfoBlackLevel",
            "frameInfoGain",

            "SeparationCenterX",
            "SeparationCenterY",
            "SeparationRadius",
            "RingRadiusEstimate",

            "RingFittedCenterX",
            "RingFittedCenterY",
            "RingPowerFourierSeries",
            "RingMeanFourierSeries",
            "RingStdDevFourierSeries",
            "RingCentroidX",
            "RingCentroidY",
            "RingMeanDiameter",
            "RingFourSigmaWidth",
            "RingInnerDiameter",
            "RingOuterDiameter",
            "RingTotal",
            "RingTotal_PE_",
            "RingPeakIntensity_PE_",
            "RingPowerDensity_PE_",
            "RingPowerTolerance",
            "RingPowerTwoRootTwoSigma",

            "centroidX",
            "centroidY",
            "ellipticity",
            "d4Sigma_XM_",
            "d4Sigma_Ym_",
            "powerEnergyTotal_PE_",
            "CoreShape",

            "RingCoreOffset",
            "FittedRingCoreOffset",
            "RingCoreCentroidX",
            "RingCoreCentroidY",
            "CorePowerPercentage",
            "RingPowerPercentage"
    };
}
