using Fenreria.Interfaces.ResultEngine;

namespace BG.Interfaces
{
    /// <summary>
    /// The change callbacks of the BG programmable calculations, beside those of
    /// IProgrammableCalculationChange.
    /// </summary>
    public interface IBGProgrammableCalculationChange : IProgrammableCalculationChange
    {
        void DivergenceSettingsChanged(object sender);
        void ThresholdPercentEnergySettingsChanged(object sender);
        void HistogramBinningChanged(object sender);
    }
}
