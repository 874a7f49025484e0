namespace Fenreria.BeamGage
{
    /// <summary>
    /// Public enumeration for the various states of BeamGage
    /// </summary>
    public enum BeamGageStates
    {
        /// <summary>
        /// Each member's integer value follows declaration order, so inserting a member earlier
        /// shifts the values of every later one.
        /// </summary>
        DATA_SOURCE_MANAGER,
        BEAM_DISPLAY,
        BEAM_PROFILE,
        BG_LAYOUT,
        REPORTS,
        ProtectUserInterface,
        VERSION_NUMBER,
        SETUP_CULTURE,
        SETUP_APPLICATION_TYPE,
        RESULTS_MANAGER,
        CHARTS
    }
}
