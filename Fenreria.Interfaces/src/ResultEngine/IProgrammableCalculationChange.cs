/*
 * Callbacks for programmable calculation settings, one per settings area: beam width basis, knife
 * edge, percent total, percent peak, moving slit, smallest aperture, efficiency, pulse rate, pulse
 * width, optical scale, positional stability and calibration offset. SettingsDistributed is a
 * separate notice that takes no arguments.
 */
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface IProgrammableCalculationChange : IServerChange
    {
        void SettingsDistributed();
        void BeamWidthBasisSettingsChanged(object sender);
        void KnifeEdgeSettingsChanged(object sender);
        void PercentTotalSettingsChanged(object sender);
        void PercentPeakSettingsChanged(object sender);
        void MovingSlitSettingsChanged(object sender);
        void SmallestApertureSettingsChanged(object sender);
        void EfficiencySettingsChanged(object sender);
        void PulseRateSettingsChanged(object sender);
        void PulseWidthSettingsChanged(object sender);
        void OpticalScaleSettingsChanged(object sender);
        void PositionalStabilitySettingsChanged(object sender);
        /// <summary>
        /// Positional stability has three extra calls, for reset, save and load; of these, only
        /// load receives the sender.
        /// </summary>
        void PositionalStabilityResetCalled();
        void PositionalStabilitySaveCalled();
        void PositionalStabilityLoadCalled(object sender);
        void CalibrationOffsetSettingsChanged(object sender);
    }
}
