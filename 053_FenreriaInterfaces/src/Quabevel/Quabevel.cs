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
}

public enum QuabevelTriggerMode
{
    None,
    TriggerIn,
    StrobeOut,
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
}

public enum LucamStreamingVideoModes
{
    STOP_STREAMING,
    START_STREAMING,
}
