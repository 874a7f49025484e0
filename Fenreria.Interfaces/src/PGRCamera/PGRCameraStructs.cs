using System;
using System.Runtime.InteropServices;

namespace Fenreria.Interfaces.PGRCamera
{
    /// <summary>
    /// Numeric values are fixed at 0, 1 and 2 so a bus callback code can be cast straight to this
    /// enum.
    /// </summary>
    public enum fc2BusCallbackType
    {
        FC2_BUS_RESET           = 0,    // Generic bus reset
        FC2_ARRIVAL             = 1,    // Camera has arrived
        FC2_REMOVAL             = 2,    // Camera has been removed
    }
    // for putting into device info structure
    public enum PGRRawDataSourceState
    {
        CURRENT_FRAME_FORMAT,
        FRAME_FORMAT_OBJ,
        BITS_PER_PIXEL,
        BINNING,
        CAPTURE,
        LENS,
        GAMMA
    }
    public enum PGRPrivileges
    {
        FRAMEFORMAT_PRIVILEGE,
        EGB_PRIVILEGE,
        TRIGGER_RIBBONBAR_PRIVILEGE,
        CAPTURE_PRIVILEGE,
        INFO_PRIVILEGE,

        // The privileges of the PGR2 raw data source (102): exposure, gain and black level apart.
        Exposure,
        Gain,
        Blacklevel,

        // The privileges of the PGR raw data source (105): the region of interest set and changed.
        SET_ROI,
        TEST1,
        MODIFY_ROI_AREA,
    }
    public enum PGRTriggerPrivileges
    {
        TRIGGERNONE_PRIVILEGE,
        TRIGGERIN_PRIVILEGE, 
        STROBEOUT_PRIVILEGE,

        // The trigger input's delay and polarity apart, as the PGR trigger (105) grants them.
        TRIGGERINDELAY,
        TRIGGERINPOLARITY,
    }

    /// <summary>
    /// Field order and the fixed array sizes are the marshalled layout, so reordering fields or
    /// changing SizeConst changes what native code reads.
    /// </summary>
    public struct Register
    {
        /// <summary>
        /// Marshalled as exactly 128 chars, so the array assigned here must hold 128 elements.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public char[] szDevice;
        public uint ulSerialNumber;
        public int iBusNumber;
        public int iNodeNumber;
        public uint ulRegister;
        public uint ulValue;

        /// <summary>
        /// Marshalled as exactly 16 chars, so the array assigned here must hold 16 elements.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public char[] szError;
    }
    /// <summary>
    /// Same header as Register, but ulNumberOfQuadlets takes the place of a single ulValue, so the
    /// two structs must keep the same leading field order.
    /// </summary>
    public struct RegisterBlock
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public char[] szDevice;
        public uint ulSerialNumber;
        public int iBusNumber;
        public int iNodeNumber;
        public uint ulRegister;
        public uint ulNumberOfQuadlets;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public char[] szError;
    }
    /// <summary>
    /// Field order is the marshalled layout of a removal event.
    /// </summary>
    public struct Removal
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public char[] szDevice;  // device name
        public uint ulSerialNumber; // serial number
        public int iBusNumber; // Bus number
        public int iNodeNumber; // Device node number
        public FlyCaptureSystemTime stTimeStamp; // Time the event occurred
    }
    public struct Reset
    {
        public int iBusNumber; // Bus number
        public FlyCaptureSystemTime stTimeStamp; // Time the event occurred
    }

    /// <summary>
    /// Eight reserved words inline, as the callers size them.
    /// </summary>
    [Serializable]
    public struct fc2Format7PacketInfo
    {
        public uint recommendedBytesPerPacket;
        public uint maxBytesPerPacket;
        public uint unitBytesPerPacket;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public uint[] reserved;
    }
    [Serializable]
    public struct fc2Format7Info
    {
        // Mode number
        public uint mode;
        // Maximum image width, in pixels.
        public uint maxWidth;
        // Maximum image height, in pixels.
        public uint maxHeight;
        // Horizontal step size, in pixels.
        public uint offsetHStepSize;
        // Vertical step size, in pixels
        public uint offsetVStepSize;
        // Image width step size, in pixels.
        public uint imageHStepSize;
        // Image height step size, in pixels.
        public uint imageVStepSize;
        // Bit field to indicate supported pixel formats.
        public uint pixelFormatBitField;
        // Bit field to indicate vendor specific pixel formats.
        public uint vendorPixelFormatBitField;
        // Packet size.
        public uint packetSize;
        // Minimum number of bytes per packet.
        public uint minPacketSize;
        // Maximum number of bytes per packet.
        public uint maxPacketSize;
        // Percentage of total bus speed that this mode will take.
        public float percentage;
        /// <summary>
        /// Sixteen reserved words inline, as the callers size them.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public uint[] reserved;
    }
}
