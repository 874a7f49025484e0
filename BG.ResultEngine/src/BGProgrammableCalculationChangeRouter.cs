/*
 * Relays the three BG setting-change notices to subscribers. Each Changed method raises its
 * matching event with the given sender, and does nothing when no handler is attached. This extends
 * the base router so that it also serves as an IBGProgrammableCalculationChange callback.
 */
using BG.Interfaces;

namespace BG.ResultEngine
{
    public class BGProgrammableCalculationChangeRouter : Fenreria.Shared.Routers.ResultEngine.ProgrammableCalculationChangeRouter, IBGProgrammableCalculationChange
    {
        public event Fenreria.Interfaces.Events.Void_Object DivergenceSettingsChange;
        public event Fenreria.Interfaces.Events.Void_Object ThresholdPercentEnergySettingsChange;
        public event Fenreria.Interfaces.Events.Void_Object HistogramBinningChange;

        /// <summary>
        /// Only the sender is forwarded; handlers must read the new values elsewhere.
        /// </summary>
        public void DivergenceSettingsChanged(object sender)
        {
            if (DivergenceSettingsChange != null) DivergenceSettingsChange.Invoke(sender);
        }

        public void ThresholdPercentEnergySettingsChanged(object sender)
        {
            if (ThresholdPercentEnergySettingsChange != null) ThresholdPercentEnergySettingsChange.Invoke(sender);
        }

        public void HistogramBinningChanged(object sender)
        {
            if (HistogramBinningChange != null) HistogramBinningChange.Invoke(sender);
        }
    }
}
