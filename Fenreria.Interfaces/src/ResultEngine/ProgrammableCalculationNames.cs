namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// Names of calculations set through the programmable interface; reordering members changes
    /// their integer values wherever those are stored.
    /// </summary>
    public enum ProgrammableCalculationNames
    {
        BEAM_WIDTH_BASIS,
        KNIFE_EDGE,
        PERCENT_TOTAL_CLIP,
        PERCENT_PEAK_CLIP,
        MOVING_SLIT,
        SMALLEST_APERTURE,
        PEAK_PULSE_PWR,
        AVG_PULSE_PWR,
        EFFICIENCY,
        OPTICAL_SCALE,
        POSITIONAL_STABILITY,
        /// <summary>
        /// The RESET, SAVE and LOAD entries name actions on the positional stability calculation
        /// rather than settings of it.
        /// </summary>
        POSITIONAL_STABILITY_RESET,
        POSITIONAL_STABILITY_SAVE,
        POSITIONAL_STABILITY_LOAD,
        CALIBRATION_OFFSETS,
        XOFFSET,
        YOFFSET,
        FOCALPLANEOFFSET,

        // The pulse width and rate calculations, whose settings the result engine keeps too.
        PulseWidth,
        PulseRate,

        // The user calculations and the reference spot, whose settings the BG result engine keeps.
        USER1,
        USER3,
        REFERENCESPOT,
    }
}
