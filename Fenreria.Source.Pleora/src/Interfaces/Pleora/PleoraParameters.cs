using System;

namespace Fenreria.Interfaces.Pleora
{
    #region Pleora Types
    #region Enumerations

    /// <summary>
    /// Result codes for Pleora calls
    /// </summary>
    public enum PleoraResultCodes : UInt32
    {
        /// <summary>Everything is OK</summary>
        OK = 0x0000,
        ///<summary>Function was used without first doing an initialization</summary>
        NOT_INITIALIZED = 0x0605,
        ///<summary>Object not found by expected parameter</summary>
        NOT_FOUND = 0x0019,
        ///<summary>The file could not be opened</summary>
        CANNOT_OPEN_FILE = 0x0006,
        ///<summary>Camera is not connected</summary>
        NOT_CONNECTED = 0x0017,
        ///<summary>General state error</summary>
        STATE_ERROR = 0x001C,
        ///<summary>The image dimensions and the file size do not match with the bits per pixels. This is common when loading RAW files</summary>
        INVALID_DATA_FORMAT = 0x0501,
        ///<summary>The operation was aborted by the user</summary>
        ABORTED = 0x0001,
        ///<summary>Memory allocation failure</summary>
        NOT_ENOUGH_MEMORY = 0x0018,
        ///<summary>General error code</summary>
        GENERIC_ERROR = 0x4000,
        ///<summary>General error code for parameter related issues</summary>
        INVALID_PARAMETER = 0x4001,
        ///<summary>General cancel code</summary>
        CANCEL = 0x4002,
        ///<summary>Return value for asynchronous operations executed with Parameters.Execute. While operation is executed GetResult will return PvResultCode.PENDING</summary>
        PENDING = 0xFFFF,
        ///<summary>Operation timeout during execution or waiting time</summary>
        TIMEOUT = 0x001E,
        ///<summary>A license is required to execute the command</summary>
        NO_LICENSE = 0x0602,
        ///<summary>Camera returns an invalid XML file containing the GenICam properties</summary>
        GENICAM_XML_ERROR = 0x0904,
        ///<summary>Operation is not implemented. In some cases this error code is also used if a device does not implement certain functionalities.</summary>
        NOT_IMPLEMENTED = 0x0604,
        ///<summary>Operation is not supportable</summary>
        NOT_SUPPORTED = 0x001A,
        ///<summary>File does not exist or can not be accessed by the user. File access issues are also indicated with PvResultCode.CANNOT_OPEN_FILE.</summary>
        FILE_ERROR = 0x0010,
        ///<summary>Too many streams were opened with a single source (e.g. Color and Mono with one camera is not possible if the camera supports a single image stream)</summary>
        ERR_OVERFLOW = 0x001B,
        ///<summary>Error related with GigE Vision, check the image stream timeout parameter. This is usually displayed while recording an MP4 file if the frame rate is too high or if the bandwidth reserved for the camera is too low.</summary>
        IMAGE_ERROR = 0x0025,
        ///<summary>Image acquisition finished without receiving all packets</summary>
        MISSING_PACKETS = 0x0027,
        ///<summary>Preallocated buffer is too small</summary>
        BUFFER_TOO_SMALL = 0x0004,
        ///<summary>Too many retries of missing packets</summary>
        TOO_MANY_RESENDS = 0x0B00,
        ///<summary>Failed while trying to resend a packet</summary>
        RESENDS_FAILURE = 0x0B01,
    }

    /// <summary>
    ///  What mode is the device acquiring data?
    /// </summary>
    public enum PleoraBinningModes
    {
        ///<summary>
        /// 1x1 binning
        ///</summary>
        BINNING_1X1 = 1,
        ///<summary>
        /// 2x2 binning
        ///</summary>
        BINNING_2X2 = 2,
        ///<summary>
        /// 3x3 binning
        ///</summary>
        BINNING_3X3 = 3,
        ///<summary>
        /// 4x4 binning
        ///</summary>
        BINNING_4X4 = 4
    }

    /// <summary>
    /// Camera exposure mode
    /// </summary>
    public enum PleoraExposureModes
    {
        ///<summary>Camera exposure by time initiation</summary>
        TIMED = 1,
        ///<summary>Camera exposure by external trigger signal</summary>
        TRIGGER_WIDTH = 2,
        ///<summary>Camera external exposure control</summary>
        TRIGGER_CONTROLLED = 3,
        ///<summary>Camera exposure by command initiation</summary>
        INTERNAL_TRIGGER = 4
    }
    #endregion Enumeration

    #region Access Control Definition
    /// <summary>
    /// Defines how a device can be accessed.  Typically used by the interface/context device info methods
    /// to return the state of a device with regards to it's "ready to do/vacant", etc. state.
    /// State not accessible bits when defined:
    ///  Constants define access modes for device connection. OPEN and CONTROL are alternatives.
    ///  READONLY is not.
    ///  * If an interface is already connected to a device, it cannot be opened CONTROL again. (Returns ERR_BUSY)
    ///  * If an interface is already connected to a device, it can be still opened READONLY.
    ///  * If an interface is already connected with READONLY, it can be opened with OPEN.
    ///  * If an interface is already connected with READONLY, it can be opened with CONTROL.
    /// </summary>
    [Flags]
    public enum PleoraAccessType
    {
        ///<summary>No accessibility documented</summary>
        UNKNOWN = 0x00,
        ///<summary>
        /// You can open this device read/update (cannot be used by another interface
        /// while you have it).
        ///</summary>
        OPEN = 0x01,
        ///<summary>
        /// This is "admin/god" mode.  Use when you want to force change a device
        /// or kill a device or grab a device previously opened READONLY or OPEN.
        ///</summary>
        CONTROL = 0x02,
        ///<summary>
        /// Open Read-only - other things can hook and do things to it (camera, frame grabber driver, etc).
        /// First one wins.
        ///</summary>
        READONLY = 0x04,

        /// <summary>
        /// Only one application can access the device at a time.  To use in PvDevice::Create().
        /// </summary>
        EXCLUSIVE = OPEN | CONTROL
    }

    ///<summary>Serial Port Options</summary>
    public enum PleoraDeviceSerial
    {
        /// <summary>Main serial port (if available)</summary>
        Serial0,
        /// <summary>Auxiliary serial port</summary>
        Serial1,
        /// <summary>Main data port (if available)</summary>
        Bulk0,
        /// <summary>Reserved</summary>
        Bulk1,
        /// <summary>Reserved</summary>
        Bulk2,
        /// <summary>Reserved</summary>
        Bulk3,
        /// <summary>Reserved</summary>
        Bulk4,
        /// <summary>Reserved</summary>
        Bulk5,
        /// <summary>Reserved</summary>
        Bulk6,
        /// <summary>Reserved</summary>
        Bulk7,
        /// <summary>Invalid number - internal</summary>
        Unknown = -1,
        /// <summary>The camera head's own UART behind the Pleora engine (the SWIR camera's, 117), on Bulk2 as its BulkSelector sets it</summary>
        DEV_INTERNAL_CAMERA = Bulk2
    }

    #endregion Access Control

    #endregion Pleora Types
}
