/*
 * Holds a native pointer for an SP API context, and the camera's features, serial number and
 * version as settable values.
 */
using System;

namespace Fenreria.Interfaces.SP
{
    public interface ISPAPIContext
    {
        IntPtr Pointer
        {
            get;
            set;
        }
    }

    public interface ISPAPIInfo
    {
        UInt32 CameraFeatures
        {
            get;
            set;
        }
        UInt32 CameraSerialNumber
        {
            get;
            set;
        }
        Int32 Version
        {
            get;
            set;
        }

    }

}
