namespace Fenreria.Charts.Manager
{
    /// <summary>
    /// Computes and displays positional stability measurement results.
    /// </summary>
    public enum PositionalStabilityManagerState
    {
        /// <summary>
        /// In POSITIONAL_STABILITY_COMPUTATIONS, the computations are running but no chart or stripchart is displayed.
        /// </summary>
        POSITIONAL_STABILITY_COMPUTATIONS = 0,

        /// <summary>
        /// In POSITIONAL_STABILITY_DISPLAY, the measurements are run and displayed on a strip chart.
        /// </summary>
        POSITIONAL_STABILITY_DISPLAY,
    };
}
