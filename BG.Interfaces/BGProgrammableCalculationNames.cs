namespace BG.Interfaces
{
    /// <summary>
    /// Keys of the programmable settings that the BG result engine keeps beside those of
    /// ProgrammableCalculationNames: one name a group, the key string that the result libraries,
    /// windows and automation store a group's settings under and BGProgrammableSettingsManager routes.
    /// </summary>
    public enum BGProgrammableCalculationNames
    {
        DIVERGENCE,

        /// <summary>
        /// The top hat calculations clip at a threshold of power/energy.
        /// </summary>
        THRESHOLDPERCENTENERGY,

        HISTOGRAM,
    }
}
