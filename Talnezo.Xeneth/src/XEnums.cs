/*
 * Declares the enums and native callback signatures that XCamera passes through NativeMethods to
 * the Xeneth C API, so each member's number is exactly what crosses the boundary and must not be
 * renumbered. Several enums add alias names that share a value with an existing member, and those
 * aliases add no new codes.
 */
using System;
using System.Runtime.InteropServices;

#pragma warning disable 1591 // Ignore missing headers
namespace Talnezo.Xeneth
{
    /// <summary>
    /// Selects how Blit treats its deviceContext argument.
    /// </summary>
    public enum BlitType : int
    {
        Window = 0,
        DeviceContext = 1,
    }

    /// <summary>
    /// Combine members with bitwise OR, e.g. Mode16 | Invert = 257. Mode8 is zero, so it only means
    /// that Mode16 is absent and a flag test cannot detect it.
    /// </summary>
    [Flags]
    public enum ColourMode : int
    {
        Mode8 = 0,
        Mode16 = 1,
        Profile = 2,
        Invert = 256,
    }

    /// <summary>
    /// Raw shares the value 0 with Native, so Enum.ToString on that value may return either name.
    /// </summary>
    public enum FrameType : uint
    {
        Native = 0,
        Gray8Bpp = 1,
        Gray16Bpp = 2,
        Gray32Bpp = 3,
        // The name that the Talnezo plug-in (119) gives the camera's own data (as it is, unconverted).
        Raw = Native,
        Rgba32Bpp = 4,
        Rgb32Bpp = 5,
        Bgra32Bpp = 6,
        Bgr32Bpp = 7,
    }

    public enum XDirectories : int
    {
        FilterData = 0,
        ScriptRoot = 1,
        Calibrations = 2,
        InstallDir = 3,
        Plugins = 4,
        CachePath = 5,
        SdkResources = 6,
        Xeneth = 7,
    }

    /// <summary>
    /// Success and XEN_API_OK equal Ok, so a switch such as the one in HandleErrorValue can have
    /// only one case label for 0. A second label for an alias does not compile.
    /// </summary>
    public enum XErrorCodes : int
    {
        Ok = 0,
        // The names that the Talnezo plug-in (119) gives success.
        Success = Ok,
        XEN_API_OK = Ok,
        Dirty = 1,
        Bug = 10000,
        NoInit = 10001,
        LogicLoadFailed = 10002,
        InterfacError = 10003,
        OutOfRange = 10004,
        NotSupported = 10005,
        NotFound = 10006,
        FilterDone = 10007,
        /// <summary>
        /// The GetFrame overload with an IntPtr buffer returns false for this code instead of
        /// throwing.
        /// </summary>
        NoFrame = 10008,
        SaveError = 10009,
        Mismatched = 10010,
        Busy = 10011,
        InvalidHandle = 10012,
        Timeout = 10013,
        Framegrabber = 10014,
        NoConversion = 10015,
        FilterSkipFrame = 10016,
        WrongVersion = 10017,
        PacketError = 10018,
        WrongFormat = 10019,
        WrongSize = 10020,
        Capstop = 10021,
    }

    /// <summary>
    /// Members are listed out of numeric order and some numbers are skipped. A new member without
    /// an explicit value would take the previous member's value plus one.
    /// </summary>
    public enum XFilterMessage : int
    {
        Init = 0,
        Close = 1,
        Frame = 2,
        GetName = 3,
        GetValue = 4,
        Save = 5,
        GetStatus = 6,
        UpdateViewPort = 7,
        CanProceed = 8,
        GetInfo = 9,
        Select = 10,
        ProcessedFrame = 11,
        Timeout = 13,
        IsBusy = 16,
        SetTROI = 17,
        Load = 18,
        Unload = 19,
        ADUToTemp = 12,
        GetEN = 14,
        SetEN = 15,
        TempToADU = 20,
        GetTValue = 21,
        Serialise = 100,
        Deserialise = 101,
        GetPriority = 102,
        SetFilterState = 104,
        IsSerialiseDirty = 105,
        StoreHandle = 106,
        UpdateTint = 107,
        LinADUToTemp = 109,
        LinTempToADU = 110,
        UpdateSpan = 111,
        UpdatePalette = 112,
        DrawOverlay = 200,
        LineariseOutput = 201,
        SetEmiMap = 202,
        SetEmiMapUser = 203,
        GetEmiMap = 204,
        ClrEmiMap = 205,
        ClrEmiMapUser = 206,
        PushRange = 207,
        ThmFilterState = 208,
        ThmAdjustSet = 209,
        ThmAdjustGet = 210,
        Log = 211,
        GetDeltaT = 212,
        GetTintRange = 213,
        User = 24200,
    }

    /// <summary>
    /// Combine members with OR; for example, Blocking | FetchPFF gives 5.
    /// </summary>
    [Flags]
    public enum XGetFrameFlags : uint
    {
        None = 0,
        Blocking = 1,
        NoConversion = 2,
        FetchPFF = 4,
        // The name that the Talnezo plug-in (119) gives no flags.
        Default = None,
    }

    /// <summary>
    /// Native code holds only a function pointer to this StdCall delegate, so the delegate object
    /// must stay referenced for as long as the filter is queued.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate XErrorCodes XImageFilter(IntPtr cameraPtr, IntPtr userParameter, XFilterMessage progress, uint total);

    [Flags]
    public enum XLoadCalibrationFlags : int
    {
        None = 0,
        StartSoftwareCorrection = 1,
        // The name that the Talnezo plug-in (119) gives no flags.
        Default = None,
    }

    /// <summary>
    /// The low byte (BaseMask) holds the base type and the higher bits (AttrMask) hold attributes;
    /// BaseReadable through BaseMinMax all fall inside AttrMask. For example, RWBool 772 &amp;
    /// BaseMask = 4 (BaseBool), and 772 &amp; AttrMask = 768 (BaseRW).
    /// </summary>
    [Flags]
    public enum XPropType : uint
    {
        None = 0,
        BaseMask = 0x000000FF,
        AttrMask = 0xFFFFFF00,
        BaseNumber = 1,
        BaseEnum = 2,
        BaseBool = 4,
        BaseBlob = 8,
        BaseString = 16,
        BaseAction = 32,
        BaseRfu1 = 64,
        BaseRfu2 = 128,
        BaseMinMax = 8192,
        BaseReadOnce = 4096,
        BaseNoPersist = 2048,
        BaseNAI = 1024,
        BaseRW = 768,
        BaseWriteable = 512,
        BaseReadable = 256,
        /// <summary>
        /// Each combined member is a base type ORed with access bits. For example, Number 513 =
        /// BaseWriteable 512 | BaseNumber 1, and RONumber 257 = BaseReadable 256 | 1.
        /// </summary>
        Number = 513,
        Enum = 514,
        Bool = 516,
        Blob = 520,
        String = 528,
        Action = 544,
        RONumber = 257,
        ROEnum = 258,
        ROBool = 260,
        ROBlob = 264,
        ROString = 272,
        RWNumber = 769,
        RWEnum = 770,
        RWBool = 772,
        RWBlob = 776,
        RWString = 784,
    }

    /// <summary>
    /// XCamera keeps this delegate in its StatusCallback property and passes it to XC_OpenCamera
    /// along with UserData, which comes back as userParameter.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate XErrorCodes XStatusCallback(IntPtr userParameter, XStatusMessage message, uint progress, uint total);

    /// <summary>
    /// The alias names share values with the first seven members, so a switch on this type can
    /// label each value only once.
    /// </summary>
    public enum XStatusMessage : int
    {
        LoadLogic = 1,
        LoadVideoLogic = 2,
        DataStorage = 3,
        Correction = 4,
        SelfStart = 5,
        Message = 6,
        LoadGrabber = 7,

        // The names under which the Talnezo plug-in (119) logs the reports.
        LoadLogicStatus = LoadLogic,
        LoadVideoLogicStatus = LoadVideoLogic,
        DataStorageStatus = DataStorage,
        CorrectionStatus = Correction,
        SelfStartStatus = SelfStart,
        MessageStatus = Message,
        LoadGrabberStatus = LoadGrabber,
    }
}
