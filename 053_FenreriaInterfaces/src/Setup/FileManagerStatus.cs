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

        // The names that the setup and data managers (041, 003) use. A good read or write leaves
        // Loaded, which the recent file list and the data manager's checks test as Ok and Success.
        Loaded = SUCCESS,
        Ok = SUCCESS,
        Success = SUCCESS,
        Loading = LOADING,
        Reading = LOADING,
        Saving = SAVING,
        SaveError = PERSISTENCE_ERROR,
        LoadError = FILETYPE_ERROR,
        ReadError = FILETYPE_ERROR,
        LoadedLegacy = LEGACY_ERROR,
        LoadFailure = DS_ERROR,
        EntryPointNotFound = INCOMPATIBLE_APPTYPE,
        PersistedAppTypeWrong = INCOMPATIBLE_APPTYPE,
        WrongVersion = FUTURE_VERSION,
        DFANotFound = DOESNT_EXIST,
        DFAInvalidName = READ_ONLY,
        DFARecentFile = APPEND_OVERWRITE,
        FrameBufferWriteProtected = WRITE_PROTECTED,
        UnspecifiedFailure = LEGACY_ERROR + 1,
        StatesAreDifferent,
        DFANoFrames,
        ParamInvalid,

        // The names that 033's source selection gives a failed connection and a USB3 camera on a
        // USB2 port.
        FILE_OPEN_FAILED = DS_ERROR,
        USB3_IN_USB2 = USB_SPEED,
    }
}
