namespace BG.Interfaces
{
    /// <summary>
    /// Keys of the programmable settings that the BG result engine keeps beside those of
    /// ProgrammableCalculationNames. The parts name each group in more than one way; every name of a
    /// group is the same value, so each one gives the same key string, parses to the same member,
    /// and reaches the same change callback of BGProgrammableSettingsManager.
    /// </summary>
    public enum BGProgrammableCalculationNames
    {
        DIVERGENCE,
        Divergence = DIVERGENCE,
        DivergenceSettings = DIVERGENCE,

        /// <summary>
        /// The top hat calculations clip at a threshold of power/energy.
        /// </summary>
        THRESHOLDPERCENTENERGY,
        ThresholdPercentEnergy = THRESHOLDPERCENTENERGY,
        ThresholdPowerEnergy = THRESHOLDPERCENTENERGY,
        TOPHAT_ENERGY = THRESHOLDPERCENTENERGY,
        TopHatClipCalc = THRESHOLDPERCENTENERGY,
        TopHatSettings = THRESHOLDPERCENTENERGY,

        HISTOGRAM,
        Histogram = HISTOGRAM,
        HistogramCalc = HISTOGRAM
    }
}
