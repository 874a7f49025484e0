using System;

namespace Fenreria.Interfaces.Quabevel
{
    /// <summary>
    /// Several members share the same bit, so a flag test cannot tell those meanings apart; which
    /// one applies depends on the property used.
    /// </summary>
    [Flags]
    public enum LucamCameraPropFlags // flags are interesting in that the MS 32-bit compiler
    {
        /// <summary>
        /// unchecked is needed because 0x80000000 does not fit a positive int; it becomes the sign
        /// bit.
        /// </summary>
        LUCAM_PROP_FLAG_USE = unchecked((int)0x80000000),
        // gets the hardware to automatically
        // set the property, related the default
        // property values need to be used
        LUCAM_PROP_FLAG_AUTO = 0x40000000,
        // for use with LUCAM_PROP_TRIGGER, makes
        // this a pulse-wide modulation master
        LUCAM_PROP_FLAG_MASTER = 0x40000000,
        // for strobes, strobe should fire as soon as
        // the shutter is opened
        LUCAM_PROP_FLAG_STROBE_FROM_START_OF_EXPOSURE = 0x20000000,
        // for shutter timing, the shutter needs
        // backlash compensation
        LUCAM_PROP_FLAG_BACKLASH_COMPENSATION = 0x20000000,
        // is this property valid for use in snapshots
        // is this a P1 property? for use in control panels
        LUCAM_PROP_FLAG_USE_FOR_SNAPSHOTS = 0x04000000,
        // for strobe mode, strobe the lamp high or low
        LUCAM_PROP_FLAG_POLARITY = 0x10000000,
        // for external device control (fans, etc.),
        // is this property available to be read from
        // the camera memory
        LUCAM_PROP_FLAG_MEMORY_READBACK = 0x08000000,
        // Is property busy?
        LUCAM_PROP_FLAG_BUSY = 0x40000,
        // setting high limit is required
        LUCAM_PROP_FLAG_UNKNOWN_MAXIMUM = 0x20000,
        // setting low limit is required
        LUCAM_PROP_FLAG_UNKNOWN_MINIMUM = 0x10000,
        // is camera memory organized LS byte first
        LUCAM_PROP_FLAG_LITTLE_ENDIAN = unchecked((int)0x80000000),
        // is this a local copy of an S-property,
        // or will this property adjust the value of
        // an S-property
        LUCAM_PROP_FLAG_ALTERNATE = 0x80000,
        // is this a read-only camera setting?
        LUCAM_PROP_FLAG_READONLY = 0x10000,
        // is camera in software trigger mode
        LUCAM_PROP_FLAG_HW_ENABLE = 0x40000000,
        // are LucamlTrigger calls needed
        LUCAM_PROP_FLAG_SW_TRIGGER = 0x200000,
        // is this property specrtl to a specific pixel
        // color, like red, green, blue
        LUCAM_PROP_FLAG_RED = 1,
        LUCAM_PROP_FLAG_GREEN1 = 2,
        LUCAM_PROP_FLAG_GREEN2 = 4,
        LUCAM_PROP_FLAG_BLUE = 8,
        // which flags are currently used for Dual Tap
        // Correction when calling LucamSetProperty() ?
        LUCAM_PROP_FLAG_DUAL_TAP_CORR_UNKNOWN = -1,
        /// <summary>
        /// Zero is the empty set; HasFlag with it is always true.
        /// </summary>
        LUCAM_PROP_FLAG_DUAL_TAP_CORR_DISABLED = 0,
        /// <summary>
        /// These combine several single bits, e.g. 0xF0000000 is USE together with the 0x40000000,
        /// 0x20000000 and 0x10000000 bits.
        /// </summary>
        LUCAM_PROP_FLAG_DUAL_TAP_CORR_HW_ONLY = unchecked((int)0xF0000000),
        LUCAM_PROP_FLAG_DUAL_TAP_CORR_SW_ONLY = unchecked((int)0xD8000000),
        LUCAM_PROP_FLAG_DUAL_TAP_CORR_HW_SW = unchecked((int)0xF8000000),
        // which flags are currently used for Defect
        //Pixel Corrections when calling
        // LucamSetProperty() ?
        LUCAM_PROP_FLAG_USE_BCC = 0x40000000,
        LUCAM_PROP_FLAG_USE_DTC = 0x20000000,
        LUCAM_PROP_FLAG_USE_CLC = 0x10000000,
        LUCAM_PROP_FLAG_USE_SW_DTC_ON_SNAPS = 0x08000000,
        LUCAM_PROP_FLAG_USE_MONO_GRID_COR = 0x04000000,
        LUCAM_PROP_FLAG_USE_UBPC = 0x400000,

        // The names that the Quabevel API (046) and plug-in (026) use for a value set by hand, in
        // the property's own units: no flag.
        None = 0,
        FLAGS_MANUAL = 0,
        IsAbsoluteValue = 0,
    }
    /// <summary>
    /// Explicit numbers mirror native property IDs, and several names share a value, so ToString on
    /// such a value may return either name.
    /// </summary>
    public enum LucamCameraProperties
    {

        LUCAM_PROP_BRIGHTNESS,
        LUCAM_PROP_CONTRAST,
        LUCAM_PROP_HUE,
        LUCAM_PROP_SATURATION,
        LUCAM_PROP_SHARPNESS,
        LUCAM_PROP_GAMMA,
        // VCP1
        LUCAM_PROP_PAN = 16,
        LUCAM_PROP_TILT,
        LUCAM_PROP_ROLL,
        LUCAM_PROP_ZOOM,
        // VCP2 - Some of these are also Control Panel 1
        LUCAM_PROP_EXPOSURE,
        LUCAM_PROP_IRIS,
        LUCAM_PROP_FOCUS,
        // Colcap
        LUCAM_PROP_GAIN = 40,
        LUCAM_PROP_GAIN_RED,
        LUCAM_PROP_GAIN_BLUE,
        LUCAM_PROP_GAIN_GREEN1,
        LUCAM_PROP_GAIN_GREEN2,
        LUCAM_PROP_GAIN_MAGENTA = 41,
        LUCAM_PROP_GAIN_CYAN = 42,
        LUCAM_PROP_GAIN_YELLOW1 = 43,
        LUCAM_PROP_GAIN_YELLOW2 = 44,
        LUCAM_PROP_DEMOSAICING_METHOD = 64,
        // This property is an index that
        // is not related to the LucamCorrectionMode parameter of
        // LucamMonoCorrectionMatrix().
        LUCAM_PROP_CORRECTION_MATRIX = 65,
        LUCAM_PROP_FLIPPING = 66,
        // White balance and digital gain
        LUCAM_PROP_DIGITAL_WHITEBALANCE_U = 69,
        LUCAM_PROP_DIGITAL_WHITEBALANCE_V = 70,
        LUCAM_PROP_DIGITAL_GAIN = 71,
        LUCAM_PROP_DIGITAL_GAIN_RED = 72,
        LUCAM_PROP_DIGITAL_GAIN_GREEN = 73,
        LUCAM_PROP_DIGITAL_GAIN_BLUE = 74,
        // Timestamp Mode
        LUCAM_PROP_COLOR_FORMAT = 80,
        /// <summary>
        /// Counting up from 80, MAX_WIDTH is 81 and MAX_HEIGHT 82.
        /// </summary>
        LUCAM_PROP_MAX_WIDTH,
        LUCAM_PROP_MAX_HEIGHT,
        LUCAM_PROP_ABS_FOCUS = 85,
        LUCAM_PROP_BLACK_LEVEL,

        // Knee points
        LUCAM_PROP_KNEE1_EXPOSURE = 96,
        LUCAM_PROP_STILL_KNEE1_EXPOSURE = 96,
        LUCAM_PROP_KNEE2_EXPOSURE,
        LUCAM_PROP_STILL_KNEE2_EXPOSURE = 97,
        LUCAM_PROP_STILL_KNEE3_EXPOSURE,
        LUCAM_PROP_VIDEO_KNEE = 99,
        LUCAM_PROP_KNEE1_LEVEL = 99,

        // pulse streaming mode
        LUCAM_PROP_THRESHOLD = 101,
        LUCAM_PROP_AUTO_EXP_TARGET = 103,

        LUCAM_PROP_TIMESTAMPS = 105,
        LUCAM_PROP_SNAPSHOT_CLOCK_SPEED,

        LUCAM_PROP_AUTO_EXP_MAXIMUM = 107,
        LUCAM_PROP_TEMPERATURE,
        LUCAM_PROP_CORRECTION_MODES,
        LUCAM_PROP_TRIGGER,

        LUCAM_PROP_FRAME_GATE = 112,
        LUCAM_PROP_EXPOSURE_INTERVAL,

        LUCAM_PROP_PWM,
        LUCAM_PROP_MEMORY,

        LUCAM_PROP_STILL_STROBE_DURATION = 116,
        LUCAM_PROP_FAN = 118,

        LUCAM_PROP_SYNC_MODE,
        LUCAM_PROP_SNAPSHOT_COUNT,

        LUCAM_PROP_LSC_X,
        LUCAM_PROP_LSC_Y,

        LUCAM_PROP_AUTO_IRIS_MAX,
        LUCAM_PROP_LENS_STABILIZATION,
        LUCAM_PROP_VIDEO_TRIGGER,

        LUCAM_PROP_KNEE2_LEVEL = 163,
        LUCAM_PROP_THRESHOLD_LOW = 165,
        LUCAM_PROP_THRESHOLD_HIGH,
        LUCAM_PROP_TEMPERATURE2,
        LUCAM_PROP_LIGHT_FREQUENCY,
        LUCAM_PROP_LUMINANCE,

        LUCAM_PROP_AUTO_GAIN_MAXIMUM = 170,
        LUCAM_PROP_AUTO_SHARPNESS_GAIN_THRESHOLD_LOW,
        LUCAM_PROP_AUTO_SHARPNESS_GAIN_THRESHOLD_HIGH,
        LUCAM_PROP_AUTO_SHARPNESS_LOW,
        LUCAM_PROP_AUTO_SHARPNESS_HIGH,

        LUCAM_PROP_TAP_CONFIGURATION = 176,
        LUCAM_PROP_STILL_TAP_CONFIGURATION = 177,
        // Does the camera have its own external power or if it is powered over USB line?
        LUCAM_PROP_EXTERNAL_POWER = 180,

        LUCAM_PROP_JPEG_QUALITY = 256,
        
        /// <summary>
        /// These are set out of numeric order; STILL colour gains alias each other at 52 to 55.
        /// </summary>
        LUCAM_PROP_STILL_EXPOSURE = 50,
        LUCAM_PROP_STILL_GAIN = 51,
        LUCAM_PROP_STILL_GAIN_RED = 52,
        LUCAM_PROP_STILL_GAIN_GREEN1 = 53,
        LUCAM_PROP_STILL_GAIN_GREEN2 = 54,
        LUCAM_PROP_STILL_GAIN_BLUE = 55,
        LUCAM_PROP_STILL_GAIN_MAGENTA = 52,
        LUCAM_PROP_STILL_GAIN_YELLOW1 = 53,
        LUCAM_PROP_STILL_GAIN_YELLOW2 = 54,
        LUCAM_PROP_STILL_GAIN_CYAN = 55,

        // The names that the Quabevel API (046) and plug-in (026) use: the same properties (the
        // sensor's full width, the camera's own and its second, external, temperature), and those
        // that have none above.
        PROP_EXPOSURE = LUCAM_PROP_EXPOSURE,
        PROP_SHARPNESS = LUCAM_PROP_SHARPNESS,
        Exposure = LUCAM_PROP_EXPOSURE,
        Gain = LUCAM_PROP_GAIN,
        GainRed = LUCAM_PROP_GAIN_RED,
        Blacklevel = LUCAM_PROP_BLACK_LEVEL,
        PixelX = LUCAM_PROP_MAX_WIDTH,
        PROPERTY_TEMPERATURE = LUCAM_PROP_TEMPERATURE,
        LUCAM_PROP_DEVICE_TEMPERATURE = LUCAM_PROP_TEMPERATURE,
        PROPERTY_TEMPERATURE_EXT = LUCAM_PROP_TEMPERATURE2,
        PROP_SEARCH = LUCAM_PROP_JPEG_QUALITY + 1,
        ExposureBackground,
    }
}
