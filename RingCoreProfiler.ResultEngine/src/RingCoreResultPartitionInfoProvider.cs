/*
 * Maps result names to the partition where they are calculated, and rewrites RESULT lookup keys to
 * name that partition. CoerceResultPartitionInfo chooses a partition name from three fixed lists
 * of result names: core, ring-and-core and full frame. It then asks the partition manager for that
 * partition's id, and falls back to a fixed id when the manager has no such partition. A key that
 * cannot be parsed, or whose result is in no list, comes back unchanged, so any key can be passed
 * through it.
 */
using RingCoreProfiler.Interfaces.ResultEngine;
using RingCoreProfiler.Shared;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RingCoreProfiler.ResultEngine
{
    public sealed class RingCoreResultPartitionInfoProvider : IRingCoreResultPartitionInfoProvider
    {
        public const string CORE_PARTITION_NAME = "CorePartition";
        public const string RING_CORE_PARTITION_NAME = "RingCorePartition";

        /// <summary>
        /// Fetched once in the constructor; construction fails if the engine returns no partition
        /// manager.
        /// </summary>
        private IPartitionManager _partitionManager;

        public RingCoreResultPartitionInfoProvider(ISupportGetInterfaceX resultEngine)
        {
            if (resultEngine == null)
                throw new ArgumentNullException(nameof(resultEngine));

            _partitionManager =
                resultEngine.GetInterfaceX(ResultEngineInterfaces.PARTITION_MANAGER.ToString()) as IPartitionManager
                ?? throw new InvalidOperationException($"{nameof(RingCoreResultPartitionInfoProvider)} failed to retrieve the {nameof(IPartitionManager)} interface");
        }

        /// <summary>
        /// Takes an interfaceX string and coerces the RESULT partition to a partition based on its name.
        /// Returns a new interfaceX as a string if it modified it, or the same interfaceX string if nothing was modified
        /// </summary>
        /// <param name="interfaceX">An InterfaceX string</param>
        /// <returns>a new interfaceX as a string if modified, or the same interfaceX string</returns>
        public string CoerceResultPartitionInfo(string interfaceX)
        {
            // Empty or blank keys, and keys that do not contain RESULT, pass through untouched.
            if (string.IsNullOrWhiteSpace(interfaceX) || !interfaceX.CaseInsensitiveContains(nameof(ResultEngineInterfaces.RESULT)))
                return interfaceX;

            // A third token from the caller is dropped and replaced by the resolved id. For
            // example, RESULT.CoreTotalPower.X becomes RESULT.CoreTotalPower.<core partition id>.
            var tokens = interfaceX.Split('.');
            if (tokens.Length < 2)
                return interfaceX;

            var prefix = tokens[0];
            var resultName = tokens[1];

            // The lists are checked in the order core, ring-and-core, full frame, and the first
            // match wins.
            var partitionName = DeterminePartitionName(resultName);

            if (partitionName == null)
                return interfaceX; // no RCR12 result found

            var resolvedPartitionId = ResolvePartitionId(partitionName);
            if (!string.IsNullOrWhiteSpace(resolvedPartitionId))
                return prefix + "." + resultName + "." + resolvedPartitionId;

            return interfaceX;
        }

        /// <summary>
        /// Uses the id the partition manager reports for the name when there is one. The fixed ids
        /// below apply only when no such partition is registered, and an unrecognised name gives
        /// null.
        /// </summary>
        private string ResolvePartitionId(string partitionName)
        {
            // get the partition info given the partition name
            var (_, partitionId) = GetPartitionInfo(partitionName);
            if (!string.IsNullOrWhiteSpace(partitionId))
                return partitionId; // partition found, it uses the RCR12 partition

            if (partitionName == CORE_PARTITION_NAME)
                return PartitionIds.CoreRegionOfInterest;
            if (partitionName == RING_CORE_PARTITION_NAME)
                return PartitionIds.RingCoreRegion;
            if (partitionName == PartitionNames.FULL_FRAME_NAME)
                return PartitionIds.FULL_FRAME;

            return null;
        }

        private string DeterminePartitionName(string resultName)
        {
            if (CoreResultNames.Contains(resultName))
                return CORE_PARTITION_NAME;
            if (RingAndCoreResultNames.Contains(resultName))
                return RING_CORE_PARTITION_NAME;
            if (FullFrameResultNames.Contains(resultName))
                return PartitionNames.FULL_FRAME_NAME;

            return null; // no RCR12 result found
        }

        /// <summary>
        /// Returns the PartitionInfo assocatiated with the given partitionNameOrId
        /// </summary>
        private (string name, string id) GetPartitionInfo(string partitionNameOrId)
        {
            // The input is passed to GetPartition as given, whether it is a name or an id. If
            // nothing is found, the input comes back as the name with a null id, which
            // ResolvePartitionId treats as a miss.
            var partition = _partitionManager.GetPartition(partitionNameOrId);
            if (partition == null)
                return (partitionNameOrId, null);

            var partitionId = _partitionManager.IDOf(partition);
            var partitionName = _partitionManager.NameOf(partition);

            return (partitionName, partitionId);
        }

        /// <summary>
        /// Each getter builds a new list on every access, so changes a caller makes to the returned
        /// list do not affect the mapping.
        /// </summary>
        public static List<string> CoreResultNames
        {
            get
            {
                return
                [
                    nameof(RCRD.powerEnergyTotal_PE_), nameof(RCRD.centroidX), nameof(RCRD.centroidY),
                        nameof(RCRD.ellipticity), nameof(RCRD.orientation), nameof(RCRD.d4Sigma_XM_),
                        nameof(RCRD.d4Sigma_Ym_), nameof(RCRD.CoreShape), nameof(RCRD.CoreCentroid),
                        nameof(RCRD.CoreTotalPower)
                ];
            }
        }

        public static List<string> RingAndCoreResultNames
        {
            get
            {
                return
                [
                    nameof(RCRD.RingMeanDiameter), nameof(RCRD.RingCentroidX), nameof(RCRD.RingCentroidY), nameof(RCRD.RingFourSigmaWidth),
                        nameof(RCRD.RingTotal), nameof(RCRD.RingTotal_PE_), nameof(RCRD.RingInnerDiameter),
                        nameof(RCRD.RingOuterDiameter), nameof(RCRD.RingPeakIntensity), nameof(RCRD.RingPeakIntensity_PE_),
                        nameof(RCRD.RingPowerDensity), nameof(RCRD.RingPowerDensity_PE_), nameof(RCRD.RingPowerFourierSeries),
                        nameof(RCRD.RingMeanFourierSeries), nameof(RCRD.RingStdDevFourierSeries), nameof(RCRD.RingPowerTolerance),
                        nameof(RCRD.RingPowerTwoRootTwoSigma), nameof(RCRD.RingCentroid), nameof(RCRD.RingCoreCentroidX),
                        nameof(RCRD.RingCoreCentroidY), nameof(RCRD.RingCoreOffset), nameof(RCRD.FittedRingCoreOffset),
                        nameof(RCRD.RingCoreTotalPower), nameof(RCRD.CorePowerPercentage), nameof(RCRD.RingPowerPercentage)
                ];
            }
        }

        /// <summary>
        /// This list includes the fitted ring centre and radius results that RingAperture reads, so
        /// those resolve in the full-frame partition.
        /// </summary>
        public static List<string> FullFrameResultNames
        {
            get
            {
                return
                [
                    nameof(RCRD.SeparationCenterX), nameof(RCRD.SeparationCenterY),
                        nameof(RCRD.SeparationRadius), nameof(RCRD.RingFittedCenterX),
                        nameof(RCRD.RingFittedCenterY), nameof(RCRD.RingRadiusEstimate), nameof(RCRD.RingFittedCenter)
                ];
            }
        }
    }
}
