namespace Fenreria.Interfaces.Setup
{
    /// <summary>
    /// Outcome or current phase of a file manager; LOADING and SAVING are phases in progress, not
    /// results.
    /// </summary>
    public enum FileManagerStatus
    {
        SUCCESS,
        DOESNT_EXIST,
        PERSISTENCE_ERROR,
        LOADING,
        SAVING,
        READ_ONLY,
        FILETYPE_ERROR,
        /// <summary>
        /// INCOMPATIBLE_APPTYPE and FUTURE_VERSION reject files written by another application type
        /// or a newer version.
        /// </summary>
        INCOMPATIBLE_APPTYPE,
        DS_ERROR,
        USB_SPEED,
        FUTURE_VERSION,
        WRITE_PROTECTED,
        APPEND_OVERWRITE,
        LEGACY_ERROR,

        // What the setup and data managers (041) report and none above does: a failure of no
        // other kind, states that differ, a data file without frames, a frame number out of range.
        UnspecifiedFailure = LEGACY_ERROR + 1,
        StatesAreDifferent,
        DFANoFrames,
        ParamInvalid,
    }
}
