/*
 * Declares the enums, structs and callback delegates that the PGR camera interfaces exchange with
 * the FlyCapture libraries. Error, property, video mode, frame rate and pixel format values cross
 * the native boundary as integers through IPGRAPI. Their numbers therefore come either from
 * explicit values or from declaration order. The structs use sequential layout with fixed-size
 * inline arrays, so the marshaler copies them field by field. Image and info structs fill
 * IPGRAPI's out parameters, and the delegates are the callback shapes it registers.
 */
using System;
using System.Runtime.InteropServices;

namespace Fenreria.Interfaces.PGRCamera;

public enum PGRInterfaces
{
    PGR_CAMERA_API,
    BINNING,
    BITSPERPIXEL,
    FLYCAPTURE_CONTEXT,
}

public enum FlyCapture2Error
{
    /// <summary>
    /// Explicit values: -1 for undefined, 0 for success and a distinct positive code for each
    /// failure.
    /// </summary>
    FC2_ERROR_UNDEFINED = -1,
    FC2_ERROR_OK = 0,
    FC2_ERROR_FAILED = 1,
    FC2_ERROR_NOT_IMPLEMENTED = 2,
    FC2_ERROR_FAILED_BUS_MASTER_CONNECTION = 3,
    FC2_ERROR_NOT_CONNECTED = 4,
    FC2_ERROR_INIT_FAILED = 5,
    FC2_ERROR_NOT_INTITIALIZED = 6,
    FC2_ERROR_INVALID_PARAMETER = 7,
    FC2_ERROR_INVALID_SETTINGS = 8,
    FC2_ERROR_INVALID_BUS_MANAGER = 9,
    FC2_ERROR_MEMORY_ALLOCATION_FAILED = 10,
    FC2_ERROR_LOW_LEVEL_FAILURE = 11,
    FC2_ERROR_NOT_FOUND = 12,
    FC2_ERROR_FAILED_GUID = 13,
    FC2_ERROR_INVALID_PACKET_SIZE = 14,
    FC2_ERROR_INVALID_MODE = 15,
    FC2_ERROR_NOT_IN_FORMAT7 = 16,
    FC2_ERROR_NOT_SUPPORTED = 17,
    FC2_ERROR_TIMEOUT = 18,
    FC2_ERROR_BUS_MASTER_FAILED = 19,
    FC2_ERROR_INVALID_GENERATION = 20,
    FC2_ERROR_LUT_FAILED = 21,
    FC2_ERROR_IIDC_FAILED = 22,
    FC2_ERROR_STROBE_FAILED = 23,
    FC2_ERROR_TRIGGER_FAILED = 24,
    FC2_ERROR_PROPERTY_FAILED = 25,
    FC2_ERROR_PROPERTY_NOT_PRESENT = 26,
    FC2_ERROR_REGISTER_FAILED = 27,
    FC2_ERROR_READ_REGISTER_FAILED = 28,
    FC2_ERROR_WRITE_REGISTER_FAILED = 29,
    FC2_ERROR_ISOCH_FAILED = 30,
    FC2_ERROR_ISOCH_ALREADY_STARTED = 31,
    FC2_ERROR_ISOCH_NOT_STARTED = 32,
    FC2_ERROR_ISOCH_START_FAILED = 33,
    FC2_ERROR_ISOCH_RETRIEVE_BUFFER_FAILED = 34,
    FC2_ERROR_ISOCH_STOP_FAILED = 35,
    FC2_ERROR_ISOCH_SYNC_FAILED = 36,
    FC2_ERROR_ISOCH_BANDWIDTH_EXCEEDED = 37,
    FC2_ERROR_IMAGE_CONVERSION_FAILED = 38,
    FC2_ERROR_IMAGE_LIBRARY_FAILURE = 39,
    FC2_ERROR_BUFFER_TOO_SMALL = 40,
    FC2_ERROR_IMAGE_CONSISTENCY_ERROR = 41,
    FC2_ERROR_INCOMPATIBLE_DRIVER = 42,
}

public enum CameraGUIError
{
    PGRCAMGUI_OK,
    PGRCAMGUI_FAILED,
    PGRCAMGUI_COULD_NOT_CREATE_DIALOG,
    PGRCAMGUI_INVALID_ARGUMENT,
    PGRCAMGUI_INVALID_CONTEXT,
    PGRCAMGUI_MEMORY_ALLOCATION_ERROR,
    PGRCAMGUI_INTERNAL_CAMERA_ERROR,
}

public enum CameraGUIType
{
    PGRCAMGUI_TYPE_PGRFLYCAPTURE,
    PGRCAMGUI_TYPE_DIGICLOPS,
    PGRCAMGUI_TYPE_LADYBUG,
}

/// <summary>
/// Values count from 0 in declaration order, so FLYCAPTURE_SHUTTER is 12 and FLYCAPTURE_GAIN is 13;
/// inserting or reordering a member shifts every property sent after it.
/// </summary>
public enum FlyCaptureProperty
{
    FLYCAPTURE_BRIGHTNESS,
    FLYCAPTURE_AUTO_EXPOSURE,
    FLYCAPTURE_SHARPNESS,
    FLYCAPTURE_WHITE_BALANCE,
    FLYCAPTURE_HUE,
    FLYCAPTURE_SATURATION,
    FLYCAPTURE_GAMMA,
    FLYCAPTURE_IRIS,
    FLYCAPTURE_FOCUS,
    FLYCAPTURE_ZOOM,
    FLYCAPTURE_PAN,
    FLYCAPTURE_TILT,
    FLYCAPTURE_SHUTTER,
    FLYCAPTURE_GAIN,
    FLYCAPTURE_TRIGGER_DELAY,
    FLYCAPTURE_FRAME_RATE,
    FLYCAPTURE_SOFTWARE_WHITEBALANCE,
    FLYCAPTURE_TEMPERATURE,
}

public enum FlyCapturePixelFormat
{
    /// <summary>
    /// 0x80000000 exceeds int.MaxValue, so unchecked wraps it to int.MinValue; seen as a uint, its
    /// bit pattern is still 0x80000000, and each member here is a single bit.
    /// </summary>
    FLYCAPTURE_MONO8 = unchecked((int)0x80000000),
    FLYCAPTURE_MONO12 = 0x100000,
    FLYCAPTURE_MONO16 = 0x4000000,
}

public enum FlyCaptureError
{
    /// <summary>
    /// Positional numbering makes FLYCAPTURE_OK 0 and FLYCAPTURE_BUFFER_SIZE_TOO_SMALL 26, and
    /// adding a member anywhere but the end changes every code after it.
    /// </summary>
    FLYCAPTURE_OK,
    FLYCAPTURE_FAILED,
    FLYCAPTURE_INVALID_ARGUMENT,
    FLYCAPTURE_INVALID_CONTEXT,
    FLYCAPTURE_NOT_IMPLEMENTED,
    FLYCAPTURE_ALREADY_INITIALIZED,
    FLYCAPTURE_ALREADY_STARTED,
    FLYCAPTURE_CALLBACK_NOT_REGISTERED,
    FLYCAPTURE_CALLBACK_ALREADY_REGISTERED,
    FLYCAPTURE_CAMERACONTROL_PROBLEM,
    FLYCAPTURE_COULD_NOT_OPEN_FILE,
    FLYCAPTURE_COULD_NOT_OPEN_DEVICE_HANDLE,
    FLYCAPTURE_MEMORY_ALLOC_ERROR,
    FLYCAPTURE_NO_IMAGE,
    FLYCAPTURE_NOT_INITIALIZED,
    FLYCAPTURE_NOT_STARTED,
    FLYCAPTURE_MAX_BANDWIDTH_EXCEEDED,
    FLYCAPTURE_NON_PGR_CAMERA,
    FLYCAPTURE_INVALID_MODE,
    FLYCAPTURE_ERROR_UNKNOWN,
    FLYCAPTURE_INVALID_CUSTOM_SIZE,
    FLYCAPTURE_TIMEOUT,
    FLYCAPTURE_TOO_MANY_LOCKED_BUFFERS,
    FLYCAPTURE_VERSION_MISMATCH,
    FLYCAPTURE_DEVICE_BUSY,
    FLYCAPTURE_DEPRECATED,
    FLYCAPTURE_BUFFER_SIZE_TOO_SMALL,
}

public enum FlyCaptureCameraModel
{
    FLYCAPTURE_DRAGONFLY,
    FLYCAPTURE_AIM,
    FLYCAPTURE_SCORPION,
    FLYCAPTURE_TYPHOON,
    FLYCAPTURE_FLEA,
    FLYCAPTURE_DRAGONFLY_EXPRESS,
    FLYCAPTURE_FLEA2,
    FLYCAPTURE_DRAGONFLY2,
    FLYCAPTURE_BUMBLEBEE,
    FLYCAPTURE_BUMBLEBEE2,
    FLYCAPTURE_BUMBLEBEEXB3,
    FLYCAPTURE_GRASSHOPPER,
    FLYCAPTURE_CHAMELEON3,
    // The Firefly models that the PGR cameras' raw data source (105) tells apart.
    FLYCAPTURE_FIREFLY,
    FLYCAPTURE_FIREFLY_MV,
    /// <summary>
    /// The named models take 0 to 14 by position; UNKNOWN is pinned at -1 and does not shift them.
    /// </summary>
    FLYCAPTURE_UNKNOWN = -1,
    /// <summary>
    /// A C# enum is already a 32-bit int, so this int.MaxValue member does not change its size.
    /// </summary>
    FCCM_FORCE_QUADLET = int.MaxValue,
}

public enum FlyCaptureCameraType
{
    FLYCAPTURE_BLACK_AND_WHITE,
    FLYCAPTURE_COLOR,
}

public enum FlyCaptureBusSpeed
{
    FLYCAPTURE_S100,
    FLYCAPTURE_S200,
    FLYCAPTURE_S400,
    FLYCAPTURE_S800,
    FLYCAPTURE_S1600,
    FLYCAPTURE_S3200,
    FLYCAPTURE_S_FASTEST,
    FLYCAPTURE_ANY,
    /// <summary>
    /// S100 through S3200 are 0 to 5, S_FASTEST is 6 and ANY is 7, while UNKNOWN sits at -1.
    /// </summary>
    FLYCAPTURE_SPEED_UNKNOWN = -1,
    FLYCAPTURE_SPEED_FORCE_QUADLET = int.MaxValue,
}

public enum FlyCaptureFrameRate
{
    /// <summary>
    /// Rates 0 to 7 are the fixed rates and NUM_FRAMERATES (8) counts them; 10 is skipped, so
    /// CUSTOM is 9 and ANY is 11.
    /// </summary>
    FLYCAPTURE_FRAMERATE_1_875 = 0,
    FLYCAPTURE_FRAMERATE_3_75 = 1,
    FLYCAPTURE_FRAMERATE_7_5 = 2,
    FLYCAPTURE_FRAMERATE_15 = 3,
    FLYCAPTURE_FRAMERATE_30 = 4,
    FLYCAPTURE_FRAMERATE_60 = 5,
    FLYCAPTURE_FRAMERATE_120 = 6,
    FLYCAPTURE_FRAMERATE_240 = 7,
    FLYCAPTURE_NUM_FRAMERATES = 8,
    FLYCAPTURE_FRAMERATE_CUSTOM = 9,
    FLYCAPTURE_FRAMERATE_ANY = 11,
}

/// <summary>
/// Same names numbered by position with UNUSED at 5, so each rate from 60 up sits one higher here
/// (240 is 8, CUSTOM is 10), and ANY ends up 11 in both.
/// </summary>
public enum FlyCaptureFrameRateGetPacketInfo
{
    FLYCAPTURE_FRAMERATE_1_875,
    FLYCAPTURE_FRAMERATE_3_75,
    FLYCAPTURE_FRAMERATE_7_5,
    FLYCAPTURE_FRAMERATE_15,
    FLYCAPTURE_FRAMERATE_30,
    FLYCAPTURE_FRAMERATE_UNUSED,
    FLYCAPTURE_FRAMERATE_60,
    FLYCAPTURE_FRAMERATE_120,
    FLYCAPTURE_FRAMERATE_240,
    FLYCAPTURE_NUM_FRAMERATES,
    FLYCAPTURE_FRAMERATE_CUSTOM,
    FLYCAPTURE_FRAMERATE_ANY,
}

public enum FlyCaptureVideoMode
{
    /// <summary>
    /// Values are explicit and out of declaration order: 800x600Y8 is 7 between 18 and 19, the
    /// 1600x1200 colour and Y16 modes are 50 to 52, and 0x17 is 23. Map these by value, not by
    /// position.
    /// </summary>
    FLYCAPTURE_VIDEOMODE_160x120YUV444 = 0,
    FLYCAPTURE_VIDEOMODE_320x240YUV422 = 1,
    FLYCAPTURE_VIDEOMODE_640x480YUV411 = 2,
    FLYCAPTURE_VIDEOMODE_640x480YUV422 = 3,
    FLYCAPTURE_VIDEOMODE_640x480RGB = 4,
    FLYCAPTURE_VIDEOMODE_640x480Y8 = 5,
    FLYCAPTURE_VIDEOMODE_640x480Y16 = 6,
    FLYCAPTURE_VIDEOMODE_800x600YUV422 = 17,
    FLYCAPTURE_VIDEOMODE_800x600RGB = 18,
    FLYCAPTURE_VIDEOMODE_800x600Y8 = 7,
    FLYCAPTURE_VIDEOMODE_800x600Y16 = 19,
    FLYCAPTURE_VIDEOMODE_1024x768YUV422 = 20,
    FLYCAPTURE_VIDEOMODE_1024x768RGB = 21,
    FLYCAPTURE_VIDEOMODE_1024x768Y8 = 8,
    FLYCAPTURE_VIDEOMODE_1024x768Y16 = 9,
    FLYCAPTURE_VIDEOMODE_1280x960YUV422 = 22,
    FLYCAPTURE_VIDEOMODE_1280x960RGB = 23,
    FLYCAPTURE_VIDEOMODE_1280x960Y8 = 10,
    FLYCAPTURE_VIDEOMODE_1280x960Y16 = 24,
    FLYCAPTURE_VIDEOMODE_1600x1200YUV422 = 50,
    FLYCAPTURE_VIDEOMODE_1600x1200RGB = 51,
    FLYCAPTURE_VIDEOMODE_1600x1200Y8 = 11,
    FLYCAPTURE_VIDEOMODE_1600x1200Y16 = 52,
    FLYCAPTURE_VIDEOMODE_CUSTOM = 15,
    FLYCAPTURE_VIDEOMODE_ANY = 16,
    FLYCAPTURE_NUM_VIDEOMODES = 0x17,
}

public enum FlyCaptureColorMethod
{
    FLYCAPTURE_DISABLE,
    FLYCAPTURE_EDGE_SENSING,
    FLYCAPTURE_NEAREST_NEIGHBOR,
    FLYCAPTURE_NEAREST_NEIGHBOR_FAST,
    FLYCAPTURE_RIGOROUS,
}

public enum FlyCaptureStippledFormat
{
    FLYCAPTURE_STIPPLEDFORMAT_BGGR,
    FLYCAPTURE_STIPPLEDFORMAT_GBRG,
    FLYCAPTURE_STIPPLEDFORMAT_GRBG,
    FLYCAPTURE_STIPPLEDFORMAT_RGGB,
    FLYCAPTURE_STIPPLEDFORMAT_DEFAULT,
}

public enum FlyCaptureBusEvent
{
    /// <summary>
    /// Numbered 2 to 4, unlike FlyCaptureMessageType, where BUS_RESET is 0 and DEVICE_ARRIVAL is 1,
    /// so the two enums do not share values for the same event.
    /// </summary>
    FLYCAPTURE_MESSAGE_BUS_RESET = 2,
    FLYCAPTURE_MESSAGE_DEVICE_ARRIVAL = 3,
    FLYCAPTURE_MESSAGE_DEVICE_REMOVAL = 4,
}

/// <summary>
/// Sequential layout marshals fields in declared order, so reordering fields in these structs
/// misaligns every field after the change.
/// </summary>
[Serializable]
[StructLayout(LayoutKind.Sequential)]
public struct FlyCaptureTimestamp
{
    public uint ulSeconds;
    public uint ulMicroSeconds;
    public uint ulCycleSeconds;
    public uint ulCycleCount;
    public uint ulCycleOffset;
}

[Serializable]
[StructLayout(LayoutKind.Sequential)]
public struct FlyCaptureImage
{
    public int iRows;
    public int iCols;
    public int iRowInc;
    public FlyCaptureVideoMode videoMode;
    public FlyCaptureTimestamp timeStamp;
    /// <summary>
    /// pData is an unmanaged address, and its pixels must be read through Marshal copies or unsafe
    /// code.
    /// </summary>
    public nint pData;
    /// <summary>
    /// A bool in a marshaled struct defaults to a 4-byte Win32 BOOL, not one byte.
    /// </summary>
    public bool bStippled;
    public FlyCapturePixelFormat pixelFormat;
    /// <summary>
    /// ByValArray with SizeConst embeds exactly six uints inline, which fixes the struct's size; an
    /// out parameter receives a fresh array of that length.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
    public uint[] ulReserved;
}

[Serializable]
[StructLayout(LayoutKind.Sequential)]
public struct FlyCaptureImagePlus
{
    /// <summary>
    /// Embeds FlyCaptureImage by value, so that struct's size and layout are part of this one.
    /// </summary>
    public FlyCaptureImage image;
    public uint uiSeqNum;
    public uint uiBufferIndex;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
    public uint[] ulReserved;
}

[Serializable]
[StructLayout(LayoutKind.Sequential)]
public struct FlyCaptureImageEvent
{
    public nint pBuffer;
    /// <summary>
    /// These three fields are ushort, unlike the uint sequence and index in FlyCaptureImagePlus, so
    /// they cannot hold values above 65535.
    /// </summary>
    public ushort uiSizeBytes;
    public ushort uiSeqNum;
    public ushort uiBufferIndex;
    public nint pInternal;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
    public uint[] ulReserved;
}

/// <summary>
/// With no CharSet given, StructLayout defaults to Ansi, so the ByValTStr model string is a
/// 512-byte inline buffer holding at most 511 characters plus its terminator.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct FlyCaptureInfo
{
    public int SerialNumber;
    public FlyCaptureCameraType CameraType;
    public FlyCaptureCameraModel CameraModel;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
    public string pszModelString;
}

[Serializable]
[StructLayout(LayoutKind.Sequential)]
public struct FlyCaptureInfoEx
{
    public uint SerialNumber;
    public FlyCaptureCameraType CameraType;
    public FlyCaptureCameraModel CameraModel;

    /// <summary>
    /// Fixed 512-element char buffers rather than strings; turning one into text means cutting it
    /// at the first '\0'.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
    public char[] pszModelName;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
    public char[] pszVendorName;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
    public char[] pszSensorInfo;

    public int iDCAMVer;
    public int iNodeNum;
    public int iBusNum;
    public FlyCaptureBusSpeed CameraMaxBusSpeed;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 116)]
    public uint[] ulReserved;
}

[Serializable]
[StructLayout(LayoutKind.Sequential)]
public struct FlyCapture2ImageSettings
{
    /// <summary>
    /// mode and pixelFormat are plain ints, not the FlyCapture enums, so callers supply the numeric
    /// codes directly.
    /// </summary>
    public int mode;
    public uint offsetX;
    public uint offsetY;
    public uint width;
    public uint height;
    public int pixelFormat;

    /// <summary>
    /// Eight reserved words inline, as the callers size it.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
    public uint[] reserved;
}

public enum FlyCaptureMessageType
{
    FLYCAPTURE_BUS_RESET,
    FLYCAPTURE_DEVICE_ARRIVAL,
    FLYCAPTURE_DEVICE_REMOVAL,
    FLYCAPTURE_BUS_ERROR,
    FLYCAPTURE_GRABBED_IMAGE,
    FLYCAPTURE_REGISTER_READ,
    FLYCAPTURE_REGISTER_READ_BLOCK,
    FLYCAPTURE_REGISTER_WRITE,
    FLYCAPTURE_REGISTER_WRITE_BLOCK,
}

public enum FlyCaptureImageFileFormat
{
    FLYCAPTURE_FILEFORMAT_PGM,
    FLYCAPTURE_FILEFORMAT_PPM,
    FLYCAPTURE_FILEFORMAT_BMP,
    FLYCAPTURE_FILEFORMAT_JPG,
    FLYCAPTURE_FILEFORMAT_PNG,
    FLYCAPTURE_FILEFORMAT_RAW,
}

[Serializable]
[StructLayout(LayoutKind.Sequential)]
public struct FlyCapturePacketInfo
{
    public uint uiMinSizeBytes;
    public uint uiMaxSizeBytes;
    public uint uiMaxSizeEventBytes;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
    public uint[] ulReserved;
}

/// <summary>
/// Time of day only, in four ushorts, with no date fields.
/// </summary>
[Serializable]
[StructLayout(LayoutKind.Sequential)]
public struct FlyCaptureSystemTime
{
    public ushort usHour;
    public ushort usMinute;
    public ushort usSecond;
    public ushort usMilliseconds;
}

/// <summary>
/// Arrival, BusError and PGRImage share the same device, serial, bus and node fields up to
/// iNodeNumber, so one reader fits all three up to that point.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct Arrival
{
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
    public char[] szDevice;
    public uint ulSerialNumber;
    public int iBusNumber;
    public int iNodeNumber;
    public FlyCaptureSystemTime stTimeStamp;
}

[StructLayout(LayoutKind.Sequential)]
public struct BusError
{
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
    public char[] szDevice;
    public uint ulSerialNumber;
    public int iBusNumber;
    public int iNodeNumber;
    public FlyCaptureSystemTime stTimeStamp;
    /// <summary>
    /// The only field that BusError adds to Arrival's layout.
    /// </summary>
    public uint ulErrorCode;
}

/// <summary>
/// Neither delegate has an UnmanagedFunctionPointer attribute, so both marshal with the platform's
/// default calling convention (stdcall on Windows x86).
/// </summary>
public delegate void FlyCaptureCallback(nint pParam, int iMessage, uint ulParam);

public delegate void FlyCapture2Callback(nint pParam, uint serialNumber);

[StructLayout(LayoutKind.Sequential)]
public struct PGRImage
{
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
    public char[] szDevice;
    public uint ulSerialNumber;
    public int iBusNumber;
    public int iNodeNumber;
    /// <summary>
    /// Unlike Arrival, two extra fields come before the timestamp here, so stTimeStamp sits at a
    /// different offset.
    /// </summary>
    public uint ulSequence;
    public uint ulBytes;
    public FlyCaptureSystemTime stTimeStamp;
}
