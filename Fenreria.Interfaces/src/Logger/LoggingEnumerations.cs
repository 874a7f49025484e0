namespace Fenreria.Interfaces.Logger
{
    public enum LoggerInterfaces
    {
        /// <summary>
        /// These members carry implicit values from zero, so their order is a contract.
        /// </summary>
        LOG_TRUNK,
        LOGGER,
        LOGGING_PERSISTER_FACTORY,
        LOGGER_SUBSCRIPTION,
        PARTITION_LOGGER,
        APP_LOGGER,
        APP_LOGGER_FACTORY,
        // The name under which the data server (014) hands its sources' trunks (033, 102) the logger
        // factory: its own key, beside APP_LOGGER_FACTORY, as the trunks take it by name.
        IAppLoggerFactory
    };
    public enum LoggerUIInterfaces
    {
        CONTROLS_RIBBON_LOGGING//Ribboned UI version of logging controls.
    };
    public enum LoggerPrivileges
    {
        LOGGER_FILESET_RIBBONBAR_PRIVILEGE,
        LOGGER_RIBBONBAR_PRIVILEGE,
        LOGGER_2DIMAGE_RIBBONBAR_PRIVILEGE,
        LOGGER_3DIMAGE_RIBBONBAR_PRIVILEGE,
        LOGGER_SUBSCRIPTION_RIBBONBAR_PRIVILEGE
    };


    public enum LogStatus
    {
        /// <summary>
        /// GOOD is zero, so a default LogStatus reads as success.
        /// </summary>
        GOOD, NO_FILE_NAME, INVALID_FILENAME, FILE_EXISTS,
        READ_ONLY, CORRUPTION, FILE_IN_USE, NO_VALID_IMAGE,

        // The names that the logger (052) uses; a file that exists already is a matching file name found.
        OK = GOOD,
        NoFileName = NO_FILE_NAME,
        InvalidName = INVALID_FILENAME,
        MatchingFileNameFound = FILE_EXISTS,
        FileOpen = FILE_IN_USE,
        CanNotCreateFile = NO_VALID_IMAGE + 1,
        FileClosed,
        NonMatchingData,
        // No log kind was chosen, which the logger's file set bar (092) warns of.
        NoSelection,
    }
    /// <summary>
    /// NONE is zero, so a default LogType means no log type is selected.
    /// </summary>
    public enum LogType { NONE = 0, BINARY, NONBINARY, RESULTS, CURSOR, SUMMING, IMAGE2D, IMAGE3D }

    public enum LogFileAccessMode
    {
        /// <summary>
        /// NONE is zero and so is the default when no access mode has been chosen.
        /// </summary>
        NONE,
        OVERWRITE,
        APPEND,

        // The names that export (088) uses.
        Overwrite = OVERWRITE,
        Append = APPEND,
        // The names that the logger (052) uses: a new file only (an existing one is an error), overwrite, or go on appending matching data.
        AlwaysCreateNew = NONE,
        ACCESS_ERROR = NONE,
        Create = NONE,
        OverWriteExistingFile = OVERWRITE,
        RecordFile = OVERWRITE,
        MatchingDataOnlyWhenAcquiring = APPEND,
        ACCESS_APPEND = APPEND,
        SaveEach = APPEND,
    }

    public enum LogSubscriptionModes
    {
        /// <summary>
        /// CONTINUOUS is zero, so an unset mode logs continuously.
        /// </summary>
        CONTINUOUS, NUM_FRAMES, TIMED
    }

    public enum LogPassFailModes
    {
        /// <summary>
        /// OFF is zero, so pass/fail filtering is disabled by default.
        /// </summary>
        OFF, PASS, FAIL,

        // The names that the logging subscription (052) uses; logging both is no filter.
        LOG_PASSFAIL_BOTH = OFF,
        LOG_PASSFAIL_PASS_ONLY = PASS,
        LOG_PASSFAIL_FAIL_ONLY = FAIL,
    }
}
