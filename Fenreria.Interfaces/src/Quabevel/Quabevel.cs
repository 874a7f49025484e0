using System;
using System.Runtime.InteropServices;

namespace Fenreria.Interfaces.Quabevel;

/// <summary>
/// Keys naming the Quabevel feature interfaces a device can expose; these are names, not native
/// values.
/// </summary>
public enum QuabevelInterfaces
{
    LUCAM_CAMERA_API,
    QUABEVEL_ACCESS,
    QUABEVEL_AM_CONTROL,
    PHOSPHOR_COATED,
    QUABEVEL_FRAMESETTER,
    ROI_CONTROL,

    // The name under which the Quabevel trunk (026) holds its exposure, gain and black level.
    EGB,
}

public enum QuabevelBitsPerPixelState
{
    BPP_Value,
}

public enum QuabevelFrameSetterState
{
    WIDTH,
    HEIGHT,
    BIN_TYPE,
    BIT_ENCODING,
    BINNING_X,
    BINNING_Y,
    OFFSET_X,
    OFFSET_Y,
    MAX_ROI_WIDTH,
    MAX_ROI_HEIGHT,
}

public enum QuabevelTriggerState
{
    TRIGGER_IN_ENABLED,
    TRIGGER_OUT_ENABLED,
    TRIGGER_DELAY,
}

public enum PhosphorCoatedErrors
{
    NO_ERROR,
    CAMERA_WRITE_FAILED,
    CAMERA_READ_FAILED,

    // The names that the Quabevel API (046) and plug-in (026) give them, and 026's failure of
    // either kind.
    None = NO_ERROR,
    PC_OK = NO_ERROR,
    CouldNotOpenTheComponentRegistryToSetTheSetting = CAMERA_WRITE_FAILED,
    CouldNotOpenTheComponentRegistryToReadTheSetting = CAMERA_READ_FAILED,
    Failed,
}

/// <summary>
/// Members before UNKNOWN number 0 to 8 in order, so inserting a model shifts every later value and
/// would collide with the explicit 9.
/// </summary>
public enum LucamModel
{
    LW11050,
    LT665,
    LT225,
    LT425,
    SP932U,
    SP203P,
    SP204S,
    SP402S,
    SP403P,
    /// <summary>
    /// Pinned at 9 so it stays one past the last listed model.
    /// </summary>
    UNKNOWN = 9,

    // The models that the Quabevel API (046) tells apart by the camera's id, and those that 026
    // and its user interface (101) tell apart; the data source takes its name from these.
    OEM_P1,
    GENCP,
    GENCS,
    CMYK,
    CHERRYPICKER,
    CHERRYPICKERMOD,
    OEM_PC307,
    OEM_PC300,
    OEM_PC300C,
    BENCH,
    NEARIR,
    VISIBLE,
    BG01,
    BG02,
    LT25,
    LT38,
    LCM5,
    LCM6,
    LCM7,
    LCM8,
    LCM9,
    LU120M_NIR_SENSE,
    QUABEVEL_LCM_FALCON,
    QUABEVEL_LCM_WHITEFOX,
    QUABEVEL_LCM_MINIFOX,
    QUABEVEL_LCM_SCIENCE_FOX_SYSTEM,
    QUABEVEL_LCM_GOLD_SST,
    QUABEVEL_LCM_GOLD_SST_BETA,
    QUABEVEL_LCM_NAVY_CAM,
    QUABEVEL_LCM_ORANGE_OR_ARCTIC_CLOVE,
}

[Serializable]
public struct LucamVersion
{
    public uint firmware;
    public uint fpga;
    public uint api;
    public uint driver;
    public uint serialnumber;
    public uint reserved;
}

public enum LucamPixelFormat
{
    LUCAM_PF_8,
    LUCAM_PF_16,
    LUCAM_PF_NONE,

    // The names that the Quabevel plug-in (026) gives them: 8 bits, and the 16 bit pixel that
    // holds 12 (or the camera's true depth).
    Mono8 = LUCAM_PF_8,
    Mono12 = LUCAM_PF_16,
}

/// <summary>
/// Values are explicit and non-contiguous (gap at 3, jump to 0x20); they must match the native
/// event codes, not a sequence.
/// </summary>
public enum LucamRegisteredEventFlags : uint
{
    LUCAM_EVENT_START_OF_READOUT = 0x2,
    LUCAM_EVENT_GPI1_CHANGED = 0x4,
    LUCAM_EVENT_GPI2_CHANGED = 0x5,
    LUCAM_EVENT_GPI3_CHANGED = 0x6,
    LUCAM_EVENT_GPI4_CHANGED = 0x7,
    LUCAM_EVENT_DEVICE_SURPRISE_REMOVAL = 0x20,

    // The name under which the Quabevel plug-in (026) waits for a camera's removal.
    LUCAM_EVENT_DISCONNECT = LUCAM_EVENT_DEVICE_SURPRISE_REMOVAL,
}

public enum QuabevelTriggerMode
{
    None,
    TriggerIn,
    StrobeOut,

    // The names that the Quabevel plug-in (026) and its user interface (101) use: no trigger, a
    // frame taken on the hardware trigger input (fast frames), and the modes that have none above.
    NONE = None,
    Off = None,
    FRAME = TriggerIn,
    Hardware = TriggerIn,
    Software = StrobeOut + 1,
    LevelHi,
    LevelLo,
}

/// <summary>
/// Passed by value to native code, so field order and the fixed 8-element reserved array define its
/// size; the array must hold exactly 8 entries before marshalling.
/// </summary>
[Serializable]
public struct LucamImageFormat
{
    public uint Size;
    public uint Width;
    public uint Height;
    public LucamPixelFormat PixelFormat;
    public uint ImageSize;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
    public uint[] LucamReserved;
}

[Serializable]
public struct LucamPropRange
{
    public double min;

    public double max;

    public double value;

    public LucamCameraPropFlags flags;
}

public enum QuabevelPrivileges
{
    FRAMEFORMAT_PRIVILEGE,
    EGB_PRIVILEGE,
    TRIGGER_RIBBONBAR_PRIVILEGE,
    CAPTURE_PRIVILEGE,
    INFO_PRIVILEGE,
}

public enum QuabevelAccessState
{
    CAPTURE_ON,
    EGB_ON,
    FRAME_FORMAT_ON,
    FRAME_RATE_ON,
    LUCAM_INFO_ON,
    LUCAM_FWINFO_ON,
    TRIGGER_ON,

    // The keys under which the Quabevel plug-in (026) saves which of its panels are shown.
    Capture,
    External_Gain_and_Black_Ref,
    Frame_Format,
    Frame_Rate,
    Lucam_FW_Info,
    Lucam_Info,
    Trigger,
}

public enum LucamStreamingVideoModes
{
    STOP_STREAMING,
    START_STREAMING,

    // The names that the Quabevel API (046) and plug-in (026) use.
    START = START_STREAMING,
    LucamStartStreaming = START_STREAMING,
    StartStreamingVideo = START_STREAMING,
    LucamStopStreaming = STOP_STREAMING,
    StopStreamingVideo = STOP_STREAMING,
}
