using System.Collections.Generic;
using System.Drawing.Imaging;
using Fenreria.Interfaces.Logger;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.Exporting
{

    /// <summary>
    /// Result of an export. GOOD is the only success value. Values follow alphabetical declaration
    /// order, so adding a member can shift others.
    /// </summary>
    public enum ExportingStatus
    {
        BAD_FILE,
        BAD_FRAME_NUM,
        BASE_FILE_EXISTS,
        BASE_FILE_IS_DIRECTORY,
        GOOD,
        NO_3D_WINDOW,
        NO_FILE_NAME,
        NO_IMAGE,
        READ_ONLY,

        // The names that export (088) gives them: ready is a good state; an image or a frame that
        // is missing, a file that cannot be written, a base name that is a folder or whose files
        // exist or are read-only, and frame buffer slot zero.
        Ready = GOOD,
        NoCamera = NO_IMAGE,
        No3DData = NO_3D_WINDOW,
        SaveError = BAD_FILE,
        BadFileName = BASE_FILE_IS_DIRECTORY,
        ExportFileExists = BASE_FILE_EXISTS,
        ExportFileIsReadOnly = READ_ONLY,
        NoFileName = NO_FILE_NAME,
        FBIsZero = BAD_FRAME_NUM,
        // The names that the logger's persisters (052) read.
        NoError = GOOD,
        FileInexDir = BAD_FILE,
        FileNotExtes = BASE_FILE_EXISTS,
        AlreadyExists = BASE_FILE_EXISTS,
        FileExistReadOnly = READ_ONLY,
        ReadOnlyFile = READ_ONLY,
        NoFile = NO_FILE_NAME,
        Logging = READ_ONLY + 1,
        Running = Logging,
        Opened,
        Done,
        RecordPointsNeeded,
        DiskFull,
        NotLicensed,
        // A failure inside the exporter, as the automation's export (075) tells it apart.
        INTERNAL_ERROR,
    }

    /// <summary>
    /// Exports frames as images or ASCII, chosen by frame number and buffer slot.
    /// </summary>
    public interface IExporting : ISupportServerChange
    {
        /// <summary>
        /// The format is a System.Drawing.Imaging.ImageFormat.
        /// </summary>
        void Save2DImage(int frameNum, int fbSlot, ImageFormat format);
        void Save3DImage(int frameNum, int fbSlot, ImageFormat format);
        void SaveAscii(int frameNum, int fbSlot);
        Dictionary<string, bool> ExtensionsUsed { get; set; }
        string ExportFileName { get; set; }
        /// <summary>
        /// A set-only property, separate from ExportFileName.
        /// </summary>
        string ResetExportFileName { set; }
        LogFileAccessMode ExistingLogFileAccessMode { get; set; }
        /// <summary>
        /// Read after a save to check the outcome; StatusMessage holds the text.
        /// </summary>
        ExportingStatus Status { get; }
        string StatusMessage { get; }
        bool Logging { get; set; }
        bool Export2D { get; set; }
        bool Export3D { get; set; }
        bool SaveAllExportFrames { get; set; }
        /// <summary>
        /// One flag per format in ExportingExtensions.
        /// </summary>
        bool Ascii { get; set; }
        bool Bmp { get; set; }
        bool Gif { get; set; }
        bool Jpeg { get; set; }
        bool Png { get; set; }
        bool Tiff { get; set; }
    }
}
