using System;
using System.Runtime.InteropServices;

namespace Fenreria.Interfaces.Quabevel
{
    /// <summary>
    /// Explicit offsets fix the native layout at 28 bytes; the fields must stay at these positions.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    [Serializable]
    public struct LucamFrameFormat  // defines frame format
    {
        [FieldOffset(0)] public uint xOffset;          // always zero for cameras that do not
        [FieldOffset(4)] public uint yOffset;          // allow ROI
        [FieldOffset(8)] public uint width;            //
        [FieldOffset(12)] public uint height;          //
        [FieldOffset(16)] public LucamPixelFormat pixelFormat;
        [FieldOffset(20)] public ushort subSampleX;    // subsampling in x
        /// <summary>
        /// Shares offset 20 with subSampleX, so writing either overwrites the other.
        /// </summary>
        [FieldOffset(20)] public ushort binningX;       //binning in x - mainly for mono camera (SuperV)
        [FieldOffset(22)] public ushort flagsX;         // flags - mainly for mono camera (SuperV)
        [FieldOffset(24)] public ushort subSampleY;    // subsampling in y
        /// <summary>
        /// Shares offset 24 with subSampleY in the same way.
        /// </summary>
        [FieldOffset(24)] public ushort binningY;       //binning in Y - mainly for mono camera (SuperV)
        [FieldOffset(26)] public ushort flagsY;        // flags - mainly for mono camera (SuperV)
    }//LUCAM_FRAME_FORMAT

    //
    // This information is passed in a fully formed final string format an now structure from v9.  
    // Simplify the Camera Initialization Procedure.
    //
    [Serializable]
    public struct LucamFormattedVersion
    {
        /// <summary>
        /// Strings arrive already formatted, so no native structure is decoded here.
        /// </summary>
        public String api;
        public String driver;
        public String firmware;
        public String fpga;
        public String serialnumber;
        /// <summary>
        /// May be empty or null on cameras other than the one named.
        /// </summary>
        public String pixelScaleX;      // Only the VRF Camera has this.  Sensor Dependent.
        public String pixelScaleY;      // Only the VRF Camera has this.  Sensor Dependent.


    }
}
