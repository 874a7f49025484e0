namespace Fenreria.Interfaces.Setup
{
    public enum PersisterInterfaces
    {
        SETUP_MANAGER,
        BG_PERSISTER,
        SETTINGS_HELPER,
        DATA_MANAGER,
    }

    /// <summary>
    /// Result of a persister read or write; GOOD is the only success value.
    /// </summary>
    public enum PersisterStatus
    {
        GOOD, 
        CORRUPT_FILE, 
        BAD_DICTIONARY, 
        DOESNT_EXIST, 
        NOT_VALID_ISO_STORE, 
        READ_ONLY,
        LEGACY_ERROR,
        FILE_EXISTS,
        INVALID_FILE_NAME,
        FILE_OPEN,
        NO_VALID_IMAGE,
        FAILURE,
        ATTRIBUTE_ERROR,

        // What the logger's persisters (052) report and none above does: a file that was open, data
        // that does not match the file's, a log that is not licensed yet.
        FileWasOpen = ATTRIBUTE_ERROR + 1,
        NonMatchingData,
        NotYetLicensed,
    }
}
