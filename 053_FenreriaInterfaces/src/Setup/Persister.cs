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

        // The names that the logger's persisters (052) use; the logger tells its status from each of these groups.
        Ok = GOOD,
        OK = GOOD,
        NoErr = GOOD,
        Logging = GOOD,
        CanNotCreateFile = DOESNT_EXIST,
        NoFile = DOESNT_EXIST,
        FileNotFound = DOESNT_EXIST,
        CanNotLoadDicFile = CORRUPT_FILE,
        CanWriteDicFile = BAD_DICTIONARY,
        NotValidStream = NOT_VALID_ISO_STORE,
        NewDicFile = ATTRIBUTE_ERROR,
        CanNotWriteData = FAILURE,
        CouldNotOpenFileForWriting = FAILURE,
        UnableToOpenFile = FAILURE,
        DiskFull = FAILURE,
        Common = FAILURE,
        UnableToCreateDic = READ_ONLY,
        ReadOnly = READ_ONLY,
        WriteProtected = READ_ONLY,
        FilePermissions = READ_ONLY,
        FileIsOpen = FILE_OPEN,
        Busy = FILE_OPEN,
        InvalidParameter = INVALID_FILE_NAME,
        NoFileName = INVALID_FILE_NAME,
        ExportFailed = INVALID_FILE_NAME,
        MatchingFileNameFound = FILE_EXISTS,
        FileExists = FILE_EXISTS,
        FileExistsAndAppendModeOff = FILE_EXISTS,
        FileWasOpen = ATTRIBUTE_ERROR + 1,
        NonMatchingData,
        NotYetLicensed,
    }
}
