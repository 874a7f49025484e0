/*
 * Maps interface keys to lazily created automation objects on top of the base trunk. A request
 * first returns any object already stored in _interfaceDict. Otherwise, for keys in the first
 * group, a new object is stored and the lookup then defers to base.GetInterfaceX. Only when the
 * base returns null does the second group get a chance, after which the base is asked again. Each
 * object is built around the same _v5Core, and once stored under a key it is reused for later
 * requests with that key.
 */
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;


namespace Fenreria.Automation
{
    public class AutomationBGCLT : AutomationBaseCLT
    {
        /// <summary>
        /// The trunk is handed to the base class, which holds the _v5Core and _interfaceDict used
        /// below.
        /// </summary>
        public AutomationBGCLT(ICoreLogicTrunk v5Trunk)
        : base(v5Trunk)
        {
        }

        #region AutomationV5DLL Overrides
        public override object GetInterfaceX(string interfaceX)
        {
            // Cache hit: an object created by an earlier call is handed back, so each key yields
            // one shared instance for this trunk object.
            if (_interfaceDict.ContainsKey(interfaceX))
            {
                return _interfaceDict[interfaceX];
            }

            #region AutomationResults
            // Keys in this first group are created before the base is asked, so for these keys the
            // object built here is stored even if the base also knows the key.
            if (interfaceX == AutomationInterfaces.AUTOMATION_RESULTS_FRAME_INFO) {
                _interfaceDict[interfaceX] =
                   new AutomationResultsFrameInfo(_v5Core);
            }
            if (interfaceX == AutomationInterfaces.AUTOMATION_RESULTS_DIVERGENCE) {
                _interfaceDict[interfaceX] =
                   new AutomationResultsDivergence(_v5Core);
            }
            if (interfaceX == AutomationInterfaces.AUTOMATION_RESULTS_POWER_ENERGY) {
                _interfaceDict[interfaceX] =
                   new AutomationResultsPowerEnergy(_v5Core);
            }
            if (interfaceX == AutomationInterfaces.AUTOMATION_RESULTS_SPATIAL) {
                _interfaceDict[interfaceX] =
                   new AutomationResultsSpatial(_v5Core);
            }
            if (interfaceX == AutomationInterfaces.AUTOMATION_RESULTS_TOPHAT) {
                _interfaceDict[interfaceX] =
                   new AutomationResultsTopHat(_v5Core);
            }
            if (interfaceX == AutomationInterfaces.AUTOMATION_RESULTS_1D_TOPHAT) {
                _interfaceDict[interfaceX] =
                   new AutomationResults1DTopHat(_v5Core);
            }
            if (interfaceX == AutomationInterfaces.AUTOMATION_RESULTS_GAUSSIAN) {
                _interfaceDict[interfaceX] =
                   new AutomationResultsGaussian(_v5Core);
            }
            if (interfaceX == AutomationInterfaces.AUTOMATION_RESULTS_1D_GAUSSIAN) {
                _interfaceDict[interfaceX] =
                   new AutomationResults1DGaussian(_v5Core);
            }
            #endregion

            if (interfaceX == AutomationInterfaces.AUTOMATION_LOGGER) {
                _interfaceDict[interfaceX] =
                   new AutomationLogger(_v5Core);
            }
            if (interfaceX == AutomationInterfaces.AUTOMATION_CROSSHAIR) {
                _interfaceDict[interfaceX] =
                   new AutomationCrosshair(_v5Core);
            }
            if (interfaceX == AutomationInterfaces.AUTOMATION_CURSOR) {
                _interfaceDict[interfaceX] =
                   new AutomationCursor(_v5Core);
            }
            if (interfaceX == AutomationInterfaces.AUTOMATION_POWERMETER) {
                _interfaceDict[interfaceX] =
                   new AutomationPowerMeter(_v5Core);
            }

            // A non-null answer from the base ends the lookup here; keys in the second group below
            // are only created when the base has nothing for them.
            if (null != base.GetInterfaceX(interfaceX)) {
                return base.GetInterfaceX(interfaceX);
            }

            // AutomationV5V5Trunk Overrides

            #region AutomationResults
            if (interfaceX == AutomationInterfaces.AUTOMATION_FRAME_PRIORITY)
            {
                _interfaceDict[interfaceX] = new AutomationFrameCapture(_v5Core);
            }
            if (interfaceX == AutomationInterfaces.AUTOMATION_RESULTS_POSITIONAL_STABILITY) {
                _interfaceDict[interfaceX] =
                   new AutomationResultsPositionalStability(_v5Core);
            }

            // Partition results and custom results are both served by AutomationResults, but under
            // separate keys, so each key gets its own instance.
            if (interfaceX == AutomationInterfaces.AUTOMATION_PARTITION_RESULTS
                || interfaceX == AutomationInterfaces.AUTOMATION_RESULTS_CUSTOM) {
                _interfaceDict[interfaceX] =
                   new AutomationResults(_v5Core);
            }
            #endregion
            if (interfaceX == AutomationInterfaces.AUTOMATION_PARTITION) {
                _interfaceDict[interfaceX] =
                  new AutomationPartition(_v5Core);
            }
            if (interfaceX == AutomationInterfaces.AUTOMATION_PROGRAMMABLE_SETTINGS) {
                _interfaceDict[interfaceX] =
                   new AutomationProgrammableSettings(_v5Core);
            }
            if (interfaceX == AutomationInterfaces.AUTOMATION_BEAM_MAKER) {
                _interfaceDict[interfaceX] =
                   new AutomationBeamMaker(_v5Core);
            }
            if (interfaceX == AutomationInterfaces.AUTOMATION_MULTITAP) {
                _interfaceDict[interfaceX] =
                   new AutomationDataSourceMultiTap(_v5Core);
            }
            if (interfaceX == AutomationInterfaces.AUTOMATION_SMEAR_CORRECTION) {
                _interfaceDict[interfaceX] =
                   new AutomationSmearCorrection(_v5Core);
            }
            if (interfaceX == AutomationInterfaces.AUTOMATION_BEAMWIDTH_BASIS) {
                _interfaceDict[interfaceX] =
                   new AutomationBeamWidthBasis(_v5Core);
            }
            // The final answer also comes from the base rather than directly from _interfaceDict.
            return base.GetInterfaceX(interfaceX);
        }
        #endregion
    }
}
