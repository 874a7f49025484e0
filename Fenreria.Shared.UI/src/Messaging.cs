using Fenreria.TreePattern.Interfaces;

using System;

namespace Fenreria.Shared.UI
{
    #region Enumerations

    /// <summary>
    /// Enumeration that defines the different types of Display Box Messages.
    /// </summary>
    public enum DisplayBoxMessage
    {
        /// <summary>
        /// None comes first, so it has the value 0 and is what default(DisplayBoxMessage) yields.
        /// Members are numbered by position, so inserting one shifts every later value.
        /// </summary>
        None,
        BetaExpiration,
        DataSourceFormatError,
        ErrorReadingData,
        ExportingBadFile,
        ExportingBadFrameNum,
        ExportingNoFileName,
        ExportingNoImage,
        IncompatibleSettingsInDataFile,
        NoFileFound,
        NotValidDataFile,
        NotValidFile,
        SetupFileSaveErrored,
        FutureFileDetected,
    }

    /// <summary>
    /// Enumeration that defines the different types of Display Box Result Messages.
    /// </summary>
    public enum DisplayBoxResultMessage
    {
        /// <summary>
        /// None has the value 0, so an unset field of this type reads as None. Add new members at
        /// the end to keep existing numeric values.
        /// </summary>
        None,

        DataFileWriteProtect,
        FailedToLoadDataSource,
        FrameBufferSlotProtected,
        ImageBaseFile,
        ImageBaseFileReadOnly,
        ImageUnavailable,
        IncompatibleAppType,
        LegacyFile,
        LogDefault,
        LogFileInUse,
        LogInvalidFileName,
        LogNoFileName,
        LogReadOnly,
        MainClosingChangeDetected,
        MainClosingNoSetupSaveCurrent,
        MainSaveReadOnlyFile,
        SetupFileCorrupt,
        SetupFileNotFound,
        LaterVersionLine,

        // The logger's file set bar (092): a log file that could not be made or written, and no kind
        // of log chosen.
        LogFileError,
        LogNoSelection,
    }

    /// <summary>
    /// Enumeration that defines the different types of Display Box Window Owner Messages.
    /// </summary>
    public enum DisplayBoxWindowOwnerMessage
    {
        /// <summary>
        /// None has the value 0 and is therefore the default for this type.
        /// </summary>
        None,
        ConsoleServiceUnavailable,
        DataSourceUnavailable,
    }

    #endregion Enumerations

    #region Interfaces

    /// <summary>
    /// Each method only signals that one option changed and passes the sender. None of them carries
    /// the new value.
    /// </summary>
    public interface IResultDisplayOptionsChange : IServerChange, IUniqueKey
    {
        #region Methods

        /// <summary>
        /// The Result Display Option for FontSize has been changed.
        /// </summary>
        /// <param name="sender">Object sending the event.</param>
        void FontSizeChange(Object sender);

        /// <summary>
        /// The Result Display Option for FontColor has been changed.
        /// </summary>
        /// <param name="sender">Object sending the event.</param>
        void FontColorChange(Object sender);

        /// <summary>
        /// The Result Display Option for Scientific Notation has been changed.
        /// </summary>
        /// <param name="sender">Object sending the event.</param>
        void ScientificNotationChange(Object sender);

        /// <summary>
        /// The Result Display Option for Digits has been changed.
        /// </summary>
        /// <param name="sender">Object sending the event.</param>
        void DigitsChange(Object sender);

        /// <summary>
        /// The Result Display Option for Format has been changed.
        /// </summary>
        /// <param name="sender">Object sending the event.</param>
        void FormatChange(Object sender);

        #endregion Methods
    }

    #endregion Interfaces
}
