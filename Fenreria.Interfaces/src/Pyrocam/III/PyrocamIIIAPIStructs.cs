using System;
using System.Runtime.InteropServices;

namespace Fenreria.Interfaces.Pyrocam.III
{
    //the same structure is used to aquire and change states for the pyrocam device.
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    [Serializable]
    public struct PyrocamConsoleStruct
    {
        public uint Acquire; // 1=Acquire 0=Stop
        /// <summary>
        /// Writing starts calibration, and reading returns the result of the last flash.
        /// </summary>
        public uint Calibrate; // Status:For writing calibrate function. For reading last flash. 
        public uint Debug;
        public uint Status;
        public uint Mode;
        public uint TriggerMethod; // pulse chop 
        public uint ChopRate; // 24Hz or 48Hz
        /// <summary>
        /// For example, 1000 ticks is 16 µs.
        /// </summary>
        public uint PulsePeriod; // 16ns ticks resolution if pulse trigger
        public uint SkippedTriggers;
        public uint ExposureTime; // 16ns ticks resolution if pulse trigger
        public uint PulseLockin; // turn on lockin
        public uint PulseLockinPeriod; // 16ns ticks resolution
        public uint VideoTrigger; // Use Video INPUT instead of pulse, chop trigger
        public uint VideoTriggerThreshold;  // Use Video INPUT instead of pulse, chop trigger
        public uint DAC_A; // MASTER DAC
        public uint DAC_B; // DAC_B anddac_a in hardware revB and newer
        public uint Gain; // Gain from 0.5X to 2.0X
        public uint OffsetBias; // Range -1.0 to 1.0
        public uint BadPixCorrection; // Enable Bad Pixel Correction
        public uint GainCorrection; // Enable Gain Correction
        public uint SkippedFrames;
        public uint CalibrateAverage; // percent complete
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public char[] FirmwareRevision; // firmware revision
        public uint VisibleWavelength; // visible wavelength
        /// <summary>
        /// Pads the struct to its fixed size, so shrink it by the same number of bytes when a field
        /// is added.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 39)]
        public uint[] Reserved;
    }

    /// <summary>
    /// Marked Flags, so several status bits can be set at once. Test them with masks.
    /// </summary>
    [Flags]
    public enum PyrocamConsoleStructStatusFlags
    {
        STATUS_BUSY = 0x0001,                           // Busy doing something
        STATUS_CALIBRATE_VALID = 0x0002,                // last flash was successful
        STATUS_CALIBRATE_INVALID = 0x0004,              // last flash was not successful
        /// <summary>
        /// Equals VALID plus INVALID, so masking with it gives both calibration bits.
        /// </summary>
        STATUS_CALIBRATE_MASK = 0x0006,                 // A Mask to the calibrate bits in the status
        STATUS_NOT_LOCKIN = 0x0008,                     // Lockin is on, but not detected
        // USB Only
        STATUS_NEW_STRUCT = 0x0010,                      // New Structure
        STATUS_VALID_FLASH_PULSE_BADPIX = 0x00001000,    // Pulse Mode BADPIX Valid
        STATUS_VALID_FLASH_CHOP_BADPIX  = 0x00002000,    // Chop Mode BADPIX Valid
        STATUS_VALID_FLASH_PULSE_GAINFRAME = 0x00004000, // Pulse Mode GAINFRAME Valid
        STATUS_VALID_FLASH_CHOP_GAINFRAME  = 0x00008000, // Chop Mode GAINFRAME Valid
        //    Status ... Trigger Status
        STATUS_NO_TRIGGER = 0x01000000,                   // Trigger not detected
        //FX Chop Status
        STATUS_CHOP_SPEED = 0x00000100,
        STATUS_CHOP_SYMMETRY = 0x00000200,
        STATUS_CHOP_PID = 0x00000400,
        /// <summary>
        /// Covers bits 8 to 11, which take in SPEED, SYMMETRY and PID.
        /// </summary>
        STATUS_CHOP_MASK = 0x00000f00,  // Mask for chop status

        // The names that the Pyrocam III's raw data source (111) uses: calibration running, valid bad
        // pixel and gain frames of either trigger method, no trigger yet; and those that have none
        // above: the console's freeze and cooler power, and a frame that the camera corrected.
        IMMEDIATE_CAL_ON = STATUS_BUSY,
        BAD_PIX_VALID = STATUS_VALID_FLASH_PULSE_BADPIX,
        CHOP_BAD_PIX_VALID = STATUS_VALID_FLASH_CHOP_BADPIX,
        GAIN_VALID = STATUS_VALID_FLASH_PULSE_GAINFRAME,
        CHOP_GAIN_VALID = STATUS_VALID_FLASH_CHOP_GAINFRAME,
        EXTERN_TRIG_WAIT = STATUS_NO_TRIGGER,
        FREEZE = 0x00010000,
        TEC_POWER = 0x00020000,
        BAD_PIX_CORRECT = 0x00040000,
        GAIN_CORRECT = 0x00080000,
    }

    /// <summary>
    /// These are bit values for the Calibrate field and can be combined.
    /// </summary>
    public enum PyrocamConsoleStructCalibrateFlags
    {
        CALIBRATE_KILL_CALIBRATE = 0x00010000,           // Kills Calibrate if first bit set then set in anyway
        CALIBRATE_SET_OFFSET = 0x00008000,               // Set offset frame automatically
    }


    public enum PyrocamConsoleStructCaptureMode
    {
        PM1 = 1,
        PM2 = 2,
        PM3 = 3,
        C48 = 4,
        C24 = 5,
        SIL0 = 6,
        SIL1 = 7
    }

    public enum PyrocamConsoleStructTriggerMethod
    {
        PULSE    = 0,
        CHOP     = 1,

        // The names that the Pyrocam III's raw data source (111) uses.
        CONTINUOUS = PULSE,
        CHOPPER = CHOP,
    }

    public enum PyrocamConsoleStructChopRate
    {
        CHOPRATE_24 = 0,
        CHOPRATE_48 = 1,
    }

    /// <summary>
    /// Pack=1 layout of the factory data. Offsets of the V3.0 fields depend on every field before
    /// them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    [Serializable]
    public struct PyrocamFactoryStruct
    {
        public ushort SerialNumber;
        public ushort Demo;
        /// <summary>
        /// char marshals as a single ANSI byte because of CharSet.Ansi.
        /// </summary>
        public char HardwareRevision;
        public char DetectorType;                                // InGaAs InGaAs+ Si
        public ushort DetectorWidth;
        public ushort DetectorHeight;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public char[] DetectorSerialNumber;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public char[] DetectorArrayNumber;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public char[] DetectorDieNumber;
        public ushort XScale;  // Microns  lens scale
        public ushort YScale;  // Microns  lens scale
        public char CrystalPolarity;                             // + -
        public char Chopper;
        public ushort LensFocalLength;
        /// <summary>
        /// Five entries each. Array lengths must equal SizeConst when the struct is marshalled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public ushort[] PulseGainTable;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public ushort[] PulseOffsetTable;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public ushort[] ChopGainTable;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public ushort[] ChopOffsetTable;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public char[] ReservedA;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public char[] ReservedB;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public char[] ReservedC;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
        public char[] ReservedD;
        // V3.0 Calibration Values
        public uint HScale;
        public uint VScale;
        public ushort ChopCalibrate;
        public ushort CameraType;
        public char IBP;    
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
        public char[] Dongle;
        public char BPS;
        /// <summary>
        /// Pads the struct to its fixed size, so adjust it when fields are added.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
        public char[] filler;
    }
}
