using Fenreria.Interfaces.PGRCamera;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Fenreria.Source.PGRCamera
{
    /// <summary>
    /// A thin wrapper over the FlyCapture and FlyCapture2 native drivers. Most FlyCapture 1 calls
    /// take a context handle that the caller owns and creates and destroys through this class. The
    /// FlyCapture2 Format7 calls instead open and close their own context per call.
    /// </summary>
    public sealed class PGRCameraAPI : IPGRAPI, IDisposable
    {
        // Variables for FlyCapture2 callback functions
        private IntPtr callbackContext = IntPtr.Zero;
        /// <summary>
        /// Maps each bus callback type to the handle returned when it was registered. It is used to
        /// unregister that callback before a new one of the same type is registered.
        /// </summary>
        private Dictionary<fc2BusCallbackType, IntPtr> callbackHandles = new Dictionary<fc2BusCallbackType, IntPtr>();

        //Constructor
        public PGRCameraAPI()
        {
        }

        /// <summary>
        /// A static constructor runs before the first use of the class, and so before any P/Invoke
        /// through it. The DLL search path therefore points at the native folder that matches the
        /// process bitness before either driver library is loaded. A 64-bit process loads from x64
        /// and a 32-bit process from x86.
        /// </summary>
        static PGRCameraAPI()
        {
            // Native libraries are loaded from the x64 or x86 folder beside the assembly
            NativeMethods.SetDllDirectory(Path.Combine(typeof(PGRCameraAPI).Assembly.GetRunningDirectory(), Environment.Is64BitProcess ? "x64" : "x86"));
        }



        /// <summary>
        /// The FlyCapture 1 entry points are resolved from this file name inside the folder set by
        /// the static constructor.
        /// </summary>
        private const string APIDLL = @"PGRFlyCapture_v100.dll";
        /// <summary>
        /// The FlyCapture2 entry points are resolved from this file name in the same folder.
        /// </summary>
        private const string FC2DLL = @"FlyCapture2_C_v100.dll";

        #region Dll Imports
        // Get the number of available cameras (that aren't subject
        // to compression errors)
        [DllImport(APIDLL, EntryPoint = "flycaptureBusCameraCount")]
        private static extern FlyCaptureError flycaptureBusCameraCount(ref UInt32 puiCount);

        // FlyCapture DLL Wrapper Method - flycaptureBusEnumerateCamerasEx
        [DllImport(APIDLL, EntryPoint = "flycaptureBusEnumerateCamerasEx")]
        private static extern FlyCaptureError flycaptureBusEnumerateCamerasEx(IntPtr arInfo, ref uint puiSize);

        // FlyCapture DLL Wrapper Method - flycaptureModifyCallback
        [DllImport(APIDLL, EntryPoint = "flycaptureModifyCallback")]
        private static extern FlyCaptureError flycaptureModifyCallback(IntPtr context, FlyCaptureCallback pfnCallback, IntPtr pParam, bool bAdd);

        // FlyCapture DLL Wrapper Method - flycaptureGetBusSpeed
        [DllImport(APIDLL, EntryPoint = "flycaptureGetBusSpeed")]
        private static extern FlyCaptureError flycaptureGetBusSpeed(
           IntPtr context,
           out FlyCaptureBusSpeed asyncBusSpeed,
           out FlyCaptureBusSpeed isochBusSpeed);

        // FlyCapture DLL Wrapper Method - flycaptureGetPacketInfo
        [DllImport(APIDLL, EntryPoint = "flycaptureGetPacketInfo")]
        private static extern FlyCaptureError flycaptureGetPacketInfo(
           IntPtr context,
           FlyCaptureVideoMode videoMode,
           FlyCaptureFrameRateGetPacketInfo frameRate,
           out FlyCapturePacketInfo pinfo);

        // FlyCapture DLL Wrapper Method - flycaptureGetCameraRegister
        // Gets a 32-bit Camera Register value
        [DllImport(APIDLL, EntryPoint = "flycaptureGetCameraRegister")]
        private static extern FlyCaptureError flycaptureGetCameraRegister(
           IntPtr context,
           UInt32 ulRegister,
           out UInt32 pulValue);

        // FlyCapture DLL Wrapper Method - flycaptureSetCameraRegister
        // Sets a 32-bit Camera Register value
        [DllImport(APIDLL, EntryPoint = "flycaptureSetCameraRegister")]
        private static extern FlyCaptureError flycaptureSetCameraRegister(
           IntPtr context,
           UInt32 ulRegister,
           UInt32 ulValue);

        // FlyCapture DLL Wrapper Method - flycaptureReadRegisterBlock
        // Reads a 32-bit Camera Register Block
        [DllImport(APIDLL, EntryPoint = "flycaptureReadRegisterBlock")]
        private static extern FlyCaptureError flycaptureReadRegisterBlock(
           IntPtr context,
           UInt16 usAddrHigh,
           UInt32 ulAddrLow,
           IntPtr pulBuffer,
           UInt32 ulLength);

        // FlyCapture DLL Wrapper Method - flycaptureWriteRegisterBlock
        // Writes a 32-bit Camera Register Block
        [DllImport(APIDLL, EntryPoint = "flycaptureWriteRegisterBlock")]
        private static extern FlyCaptureError flycaptureWriteRegisterBlock(
           IntPtr context,
           UInt16 usAddrHigh,
           UInt32 ulAddrLow,
           IntPtr pulBuffer,
           UInt32 ulLength);

        // FlyCapture DLL Wrapper Method - flycaptureGetCameraProperty
        // Gets a camera property value
        [DllImport(APIDLL, EntryPoint = "flycaptureGetCameraProperty")]
        private static extern FlyCaptureError flycaptureGetCameraProperty(
           IntPtr context,
           FlyCaptureProperty cameraProperty,
           out Int32 plValueA,
           out Int32 plValueB,
           out bool pbAuto);

        // FlyCapture DLL Wrapper Method - flycaptureSetCameraProperty
        // Sets a camera property value
        [DllImport(APIDLL, EntryPoint = "flycaptureSetCameraProperty")]
        private static extern FlyCaptureError flycaptureSetCameraProperty(
           IntPtr context,
           FlyCaptureProperty cameraProperty,
           Int32 lValueA,
           Int32 lValueB,
           bool bAuto);

        // FlyCapture DLL Wrapper Method - flycaptureGetCameraPropertyEx
        // Gets a camera property value (that may have more than two values)
        [DllImport(APIDLL, EntryPoint = "flycaptureGetCameraPropertyEx")]
        private static extern FlyCaptureError flycaptureGetCameraPropertyEx(
           IntPtr context,
           FlyCaptureProperty cameraProperty,
           out bool pbOnePush,
           out bool pbOnOff,
           out bool pbAuto,
           out Int32 piValueA,
           out Int32 piValueB);

        // FlyCapture DLL Wrapper Method - flycaptureSetCameraPropertyEx
        // Sets a camera property value (that may have more than two values)
        [DllImport(APIDLL, EntryPoint = "flycaptureSetCameraPropertyEx")]
        private static extern FlyCaptureError flycaptureSetCameraPropertyEx(
           IntPtr context,
           FlyCaptureProperty cameraProperty,
           bool bOnePush,
           bool bOnOff,
           bool bAuto,
           Int32 iValueA,
           Int32 iValueB);

        // FlyCapture DLL Wrapper Method - flycaptureGetCameraAbsProperty
        // Gets a camera property value (using the absolute values)
        [DllImport(APIDLL, EntryPoint = "flycaptureGetCameraAbsProperty")]
        private static extern FlyCaptureError flycaptureGetCameraAbsProperty(
           IntPtr context,
           FlyCaptureProperty cameraProperty,
           out float pfValue);

        // FlyCapture DLL Wrapper Method - flycaptureSetCameraAbsProperty
        // Sets a camera property value (using the absolute values)
        [DllImport(APIDLL, EntryPoint = "flycaptureSetCameraAbsProperty")]
        private static extern FlyCaptureError flycaptureSetCameraAbsProperty(
           IntPtr context,
           FlyCaptureProperty cameraProperty,
           float fValue);

        // FlyCapture DLL Wrapper Method - flycaptureSetCameraAbsPropertyEx
        // Sets a camera property value (using the absolute values)
        [DllImport(APIDLL, EntryPoint = "flycaptureSetCameraAbsPropertyEx")]
        private static extern FlyCaptureError flycaptureSetCameraAbsPropertyEx(
           IntPtr context,
           FlyCaptureProperty cameraProperty,
           bool bOnePush,
           bool bOnOff,
           bool bAuto,
           float fValue);

        // FlyCapture DLL Wrapper Method - flycaptureGetCameraAbsPropertyRange
        // Gets camera property range (using the absolute values)
        [DllImport(APIDLL, EntryPoint = "flycaptureGetCameraAbsPropertyRange")]
        private static extern FlyCaptureError flycaptureGetCameraAbsPropertyRange(
           IntPtr context,
           FlyCaptureProperty cameraProperty,
           out bool pbPresent,
           out float pfMin,
           out float pfMax,
           out IntPtr ppszUnits,
           out IntPtr ppszUnitAbbr);

        // FlyCapture DLL Wrapper Method - flycaptureGetCameraPropertyRangeEx
        // Gets the range of possible values for a camera 
        // property (that may have more than two values)
        [DllImport(APIDLL, EntryPoint = "flycaptureGetCameraPropertyRangeEx")]
        private static extern FlyCaptureError flycaptureGetCameraPropertyRangeEx(
           IntPtr context,
           FlyCaptureProperty cameraProperty,
           out bool pbPresent,
           out bool pbOnePush,
           out bool pbReadOut,
           out bool pbOnOff,
           out bool pbAuto,
           out bool pbManual,
           out Int32 piMin,
           out Int32 piMax);

        // FlyCapture DLL Wrapper Method - flycaptureSetTrigger
        [DllImport(APIDLL, EntryPoint = "flycaptureSetTrigger")]
        private static extern FlyCaptureError flycaptureSetTrigger(
           IntPtr context,
           bool bOnOff,
           Int32 iPolarity,
           Int32 iSource,
           Int32 iMode,
           Int32 iParameter);

        // FlyCapture DLL Wrapper Method - flycaptureSetStrobe
        [DllImport(APIDLL, EntryPoint = "flycaptureSetStrobe")]
        private static extern FlyCaptureError flycaptureSetStrobe(
           IntPtr context,
           Int32 iSource,
           bool bOnOff,
           bool bPolarityActiveLow,
           Int32 iDelay,
           Int32 iDuration);





        // FlyCapture DLL Wrapper Method - flycaptureCreateContext
        // Creates a FlyCapture context
        [DllImport(APIDLL, EntryPoint = "flycaptureCreateContext")]
        private static extern FlyCaptureError flycaptureCreateContext(
           out IntPtr context);

        // FlyCapture DLL Wrapper Method - flycaptureDestroyContext
        // Destroys a FlyCapture context
        [DllImport(APIDLL, EntryPoint = "flycaptureDestroyContext")]
        private static extern FlyCaptureError flycaptureDestroyContext(
           IntPtr context);

        // FlyCapture DLL Wrapper Method - flycaptureGetCameraInfo
        // Gets camera specific information
        [DllImport(APIDLL, EntryPoint = "flycaptureGetCameraInfo")]
        private static extern FlyCaptureError flycaptureGetCameraInfo(
           IntPtr context,
           out FlyCaptureInfoEx pInfo);

        // FlyCapture DLL Wrapper Method - flycaptureInitialize
        // Initializes the FlyCapture context
        [DllImport(APIDLL, EntryPoint = "flycaptureInitialize")]
        private static extern FlyCaptureError flycaptureInitialize(
           IntPtr context,
           UInt32 busIndex);

        // FlyCapture DLL Wrapper Method - flycaptureInitialize
        // Initializes the FlyCapture context with arbitrary image buffers.
        [DllImport(APIDLL, EntryPoint = "flycaptureInitializePlus")]
        private static extern FlyCaptureError flycaptureInitializePlus(
           IntPtr context,
           UInt32 ulBusIndex,
           UInt32 ulNumBuffers,
           IntPtr arpBuffers);

        // FlyCapture DLL Wrapper Method - flycaptureQueryCustomImageEx
        [DllImport(APIDLL, EntryPoint = "flycaptureQueryCustomImageEx")]
        public static extern FlyCaptureError flycaptureQueryCustomImageEx(
           IntPtr context,
           UInt32 uiMode,
           out bool pbAvailable,
           out UInt32 puiMaxImagePixelsWidth,
           out UInt32 puiMaxImagePixelsHeight,
           out UInt32 puiPixelUnitHorz,
           out UInt32 puiPixelUnitVert,
           out UInt32 puiOffsetUnitHorz,
           out UInt32 puiOffsetUnitVert,
           out UInt32 puiPixelFormats);

        // FlyCapture DLL Wrapper Method - flycaptureCheckVideoMode
        [DllImport(APIDLL, EntryPoint = "flycaptureCheckVideoMode")]
        private static extern FlyCaptureError flycaptureCheckVideoMode(
           IntPtr context,
           FlyCaptureVideoMode videoMode,
           FlyCaptureFrameRate frameRate,
           out bool bSupported);

        // FlyCapture DLL Wrapper Method - flycaptureStart
        [DllImport(APIDLL, EntryPoint = "flycaptureStart")]
        private static extern FlyCaptureError flycaptureStart(
           IntPtr context,
           FlyCaptureVideoMode videoMode,
           FlyCaptureFrameRate frameRate);

        // FlyCapture DLL Wrapper Method - flycaptureStartCustomImage
        [DllImport(APIDLL, EntryPoint = "flycaptureStartCustomImage")]
        private static extern FlyCaptureError flycaptureStartCustomImage(
           IntPtr context,
           UInt32 ulMode,
           UInt32 ulImagePosLeft,
           UInt32 ulImagePosTop,
           UInt32 ulWidth,
           UInt32 ulHeight,
           float fBandWidth,
           FlyCapturePixelFormat format);

        // FlyCapture DLL Wrapper Method - flycaptureStartLockNext
        [DllImport(APIDLL, EntryPoint = "flycaptureStartLockNext")]
        private static extern FlyCaptureError flycaptureStartLockNext(
           IntPtr context,
           FlyCaptureVideoMode videoMode,
           FlyCaptureFrameRate frameRate);

        // FlyCapture DLL Wrapper Method - flycaptureStartLockNextCustomImage
        [DllImport(APIDLL, EntryPoint = "flycaptureStartLockNextCustomImage")]
        private static extern FlyCaptureError flycaptureStartLockNextCustomImage(
           IntPtr context,
           UInt32 ulMode,
           UInt32 ulImagePosLeft,
           UInt32 ulImagePosTop,
           UInt32 ulWidth,
           UInt32 ulHeight,
           float fBandWidth,
           FlyCapturePixelFormat format);

        // FlyCapture DLL Wrapper Method - flycaptureLockNext
        [DllImport(APIDLL, EntryPoint = "flycaptureLockNext")]
        private static extern FlyCaptureError flycaptureLockNext(
         IntPtr context,
         out FlyCaptureImagePlus pimage);

        // FlyCapture DLL Wrapper Method - flycaptureUnlock
        [DllImport(APIDLL, EntryPoint = "flycaptureUnlock")]
        private static extern FlyCaptureError flycaptureUnlock(
           IntPtr context,
           UInt32 ulBufferIndex);

        // FlyCapture DLL Wrapper Method - flycaptureGrabImage2
        [DllImport(APIDLL, EntryPoint = "flycaptureGrabImage2")]
        public static extern FlyCaptureError flycaptureGrabImage2(
           IntPtr context,
           out FlyCaptureImage pimage);

        // FlyCapture DLL Wrapper Method - flycaptureStop
        [DllImport(APIDLL, EntryPoint = "flycaptureStop")]
        public static extern FlyCaptureError flycaptureStop(
           IntPtr context);










        // Create a new context.
        [DllImport(FC2DLL)]
        public static extern FlyCapture2Error fc2CreateContext(out IntPtr context);

        // Destroy an existing context.
        [DllImport(FC2DLL)]
        public static extern FlyCapture2Error fc2DestroyContext(IntPtr context);

        // FlyCapture 2 Wrapper method fc2GetCameraFromSerialNumber
        // Gets the GUID for a camera from the serial number
        [DllImport(FC2DLL)]
        public static extern FlyCapture2Error fc2GetCameraFromSerialNumber(
        IntPtr context,
        UInt32 serial,
        out Guid guid);

        [DllImport(FC2DLL)]
        public static extern FlyCapture2Error fc2Connect(
           IntPtr context,
           ref Guid guid);

        // FlyCapture 2 Wrapper method fc2GetFormat7Configuration
        // Gets the format 7 settings from the camera.
        [DllImport(FC2DLL)]
        public static extern FlyCapture2Error fc2GetFormat7Configuration(
           IntPtr context,
           ref FlyCapture2ImageSettings imageSettings,
           out UInt32 packetSize,
           out float percentage);

        // FlyCapture 2 Wrapper method fc2GetFormat7Info
        // Gets information about format 7's capabilities.
        [DllImport(FC2DLL)]
        public static extern FlyCapture2Error fc2GetFormat7Info(
           IntPtr context,
           ref fc2Format7Info format7Info,
           out bool supported);

        // FlyCapture 2 Wrapper method fc2SetFormat7Configuration
        // Sets the format7 configuration.
        [DllImport(FC2DLL)]
        public static extern FlyCapture2Error fc2SetFormat7Configuration(
           IntPtr context,
           ref FlyCapture2ImageSettings imageSettings,
           float usage);

        // FlyCapture 2 Wrapper method fc2SetFormat7Configuration
        // Sets the format7 configuration with the specified packet size.
        [DllImport(FC2DLL)]
        public static extern FlyCapture2Error fc2SetFormat7ConfigurationPacket(
           IntPtr context,
           ref FlyCapture2ImageSettings imageSettings,
           UInt32 packetSize);

        // FlyCapture 2 Wrapper method fc2ValidateFormat7Settings
        // Validates the given format 7 settings
        [DllImport(FC2DLL)]
        public static extern FlyCapture2Error fc2ValidateFormat7Settings(
           IntPtr context,
           ref FlyCapture2ImageSettings imageSettings,
           out bool settingsAreValid,
           ref fc2Format7PacketInfo packetInfo);

        // FlyCapture 2 Wrapper method fc2RegisterCallback
        // Register a global or GUID specific 1394 bus reset callback.
        [DllImport(FC2DLL)]
        public static extern FlyCapture2Error fc2RegisterCallback(
           IntPtr context,
           FlyCapture2Callback pfnCallback,
           fc2BusCallbackType callbackType,
           IntPtr pParam,
           out IntPtr pCallbackHandle);

        // FlyCapture 2 Wrapper method fc2UnregisterCallback
        // Unregister a reset callback.
        [DllImport(FC2DLL)]
        public static extern FlyCapture2Error fc2UnregisterCallback(
           IntPtr context,
           IntPtr pCallbackHandle);

        #endregion


        #region Wrapper Methods
        // FlyCapture DLL Wrapper Method - flycaptureBusCameraCount
        // Get the number of available cameras (that aren't subject
        // to compression errors)
        public FlyCaptureError FlycaptureBusCameraCount(ref UInt32 puiCount)
        {
            // Bus enumeration, context creation and destruction, initialization, and start, lock
            // and unlock are serialized on this instance. Property, register, trigger, strobe,
            // grab and stop calls go straight to the driver without the lock.
            lock (this)
            {
                return flycaptureBusCameraCount(ref puiCount);
            }
        }

        // FlyCapture DLL Wrapper Method - flycaptureBusEnumerateCamerasEx
        public FlyCaptureError FlycaptureBusEnumerateCamerasEx(IntPtr arInfo, ref uint puiSize)
        {
            // puiSize is passed by ref, so the driver can report back how many entries it filled
            // in arInfo.
            lock (this)
            {
                return flycaptureBusEnumerateCamerasEx(arInfo, ref puiSize);
            }
        }

        // FlyCapture DLL Wrapper Method - flycaptureModifyCallback
        public FlyCaptureError FlycaptureModifyCallback(
               IntPtr context,
               FlyCaptureCallback pfnCallback,
               IntPtr pParam,
               bool bAdd)
        {
            // bAdd selects between adding and removing the callback for the given context.
            lock (this)
            {
                return flycaptureModifyCallback(context, pfnCallback, pParam, bAdd);
            }
        }


        // FlyCapture DLL Wrapper Method - flycaptureGetBusSpeed
        // Gets the maximum bus speed on the bus for transfers of
        // isochronous and asynchronous data.
        public FlyCaptureError FlycaptureGetBusSpeed(
           IntPtr context,
           out FlyCaptureBusSpeed asyncBusSpeed,
           out FlyCaptureBusSpeed isochBusSpeed)
        {
            return flycaptureGetBusSpeed(context, out asyncBusSpeed, out isochBusSpeed);
        }

        // FlyCapture DLL Wrapper Method - flycaptureGetPacketInfo
        // Gets out the packet size and percentage usage bandwidth for given video mode and frame rate.
        public FlyCaptureError FlycaptureGetPacketInfo(
           IntPtr context,
           FlyCaptureVideoMode videoMode,
           FlyCaptureFrameRateGetPacketInfo frameRate,
           out FlyCapturePacketInfo pinfo)
        {
            return flycaptureGetPacketInfo(context, videoMode, frameRate, out pinfo);
        }

        // FlyCapture DLL Wrapper Method - flycaptureGetCameraRegister
        // Gets a 32-bit Camera Register value
        public FlyCaptureError FlycaptureGetCameraRegister(
           IntPtr context,
           UInt32 ulRegister,
           out UInt32 pulValue)
        {
            return flycaptureGetCameraRegister(context,
               ulRegister,
               out pulValue);
        }

        // FlyCapture DLL Wrapper Method - flycaptureSetCameraRegister
        // Sets a 32-bit Camera Register value
        public FlyCaptureError FlycaptureSetCameraRegister(
           IntPtr context,
           UInt32 ulRegister,
           UInt32 ulValue)
        {
            return flycaptureSetCameraRegister(context,
               ulRegister,
               ulValue);
        }

        // FlyCapture DLL Wrapper Method - flycaptureReadRegisterBlock
        // Reads a 32-bit Camera Register Block
        public FlyCaptureError FlycaptureReadRegisterBlock(
           IntPtr context,
           UInt16 usAddrHigh,
           UInt32 ulAddrLow,
           out byte[] pulBuffer,
           UInt32 ulLength)
        {
            // A new buffer of exactly ulLength bytes is allocated on every call. Any array the
            // caller passed in is replaced, and a length of zero gives an empty array.
            pulBuffer = new byte[ulLength];
            // Pin the buffer
            GCHandle gch = GCHandle.Alloc(pulBuffer, GCHandleType.Pinned);
            try
            {
                // The buffer is pinned, so this address stays valid while the driver writes into
                // it. The garbage collector cannot move the array until the handle is freed.
                IntPtr pBuf = gch.AddrOfPinnedObject();

                // The length is given in bytes but the driver counts 32-bit quadlets, so it is
                // divided by four. For example, 16 bytes reads 4 registers. Any 1 to 3 bytes past
                // the last multiple of four are not requested and stay zero.
                return flycaptureReadRegisterBlock(context,
                   usAddrHigh,
                   ulAddrLow,
                   pBuf,
                   ulLength / 4);
            }
            finally
            {
                // Freeing in finally releases the pin on every path, including an exception thrown
                // by the native call.
                gch.Free();
            }
        }

        // FlyCapture DLL Wrapper Method - flycaptureWriteRegisterBlock
        // Writes a 32-bit Camera Register Block
        public FlyCaptureError FlycaptureWriteRegisterBlock(
           IntPtr context,
           UInt16 usAddrHigh,
           UInt32 ulAddrLow,
           ref byte[] pulBuffer,
           UInt32 ulLength)
        {
            // Pin the buffer
            GCHandle gch = GCHandle.Alloc(pulBuffer, GCHandleType.Pinned);
            try
            {
                // The array stays pinned for the whole native write, so the driver reads from a
                // fixed address.
                IntPtr pBuf = gch.AddrOfPinnedObject();

                // As in the read, the byte length becomes a quadlet count. The caller's array must
                // hold at least ulLength bytes. The array itself is passed as is and is never
                // reassigned, despite being taken by ref.
                return flycaptureWriteRegisterBlock(context,
                   usAddrHigh,
                   ulAddrLow,
                   pBuf,
                   ulLength / 4);
            }
            finally
            {
                // The pin is released in finally so an exception cannot leave the array fixed in
                // the heap.
                gch.Free();
            }
        }

        // FlyCapture DLL Wrapper Method - flycaptureGetCameraProperty
        // Gets a camera property value
        public FlyCaptureError FlycaptureGetCameraProperty(
           IntPtr context,
           FlyCaptureProperty cameraProperty,
           out Int32 plValueA,
           out Int32 plValueB,
           out bool pbAuto)
        {
            return flycaptureGetCameraProperty(context,
               cameraProperty,
               out plValueA,
               out plValueB,
               out pbAuto);
        }

        // FlyCapture DLL Wrapper Method - flycaptureSetCameraProperty
        // Sets a camera property value
        public FlyCaptureError FlycaptureSetCameraProperty(
           IntPtr context,
           FlyCaptureProperty cameraProperty,
           Int64 lValueA,
           Int64 lValueB,
           bool bAuto)
        {
            // The values are passed to the native call as 32-bit integers, matching the native long.
            return flycaptureSetCameraProperty(context,
               cameraProperty,
               (Int32)lValueA,
               (Int32)lValueB,
               bAuto);
        }

        // FlyCapture DLL Wrapper Method - flycaptureGetCameraPropertyEx
        // Gets a camera property value (that may have more than two values)
        public FlyCaptureError FlycaptureGetCameraPropertyEx(
           IntPtr context,
           FlyCaptureProperty cameraProperty,
           out bool pbOnePush,
           out bool pbOnOff,
           out bool pbAuto,
           out Int32 piValueA,
           out Int32 piValueB)
        {
            return flycaptureGetCameraPropertyEx(context,
               cameraProperty,
               out pbOnePush,
               out pbOnOff,
               out pbAuto,
               out piValueA,
               out piValueB);
        }

        // FlyCapture DLL Wrapper Method - flycaptureSetCameraPropertyEx
        // Sets a camera property value (that may have more than two values)
        public FlyCaptureError FlycaptureSetCameraPropertyEx(
           IntPtr context,
           FlyCaptureProperty cameraProperty,
           bool bOnePush,
           bool bOnOff,
           bool bAuto,
           Int32 iValueA,
           Int32 iValueB)
        {
            return flycaptureSetCameraPropertyEx(context,
               cameraProperty,
               bOnePush,
               bOnOff,
               bAuto,
               iValueA,
               iValueB);
        }

        // FlyCapture DLL Wrapper Method - flycaptureGetCameraAbsProperty
        // Gets a camera property value (using the absolute values)
        public FlyCaptureError FlycaptureGetCameraAbsProperty(
           IntPtr context,
           FlyCaptureProperty cameraProperty,
           out float pfValue)
        {
            return flycaptureGetCameraAbsProperty(context,
               cameraProperty,
               out pfValue);
        }

        // FlyCapture DLL Wrapper Method - flycaptureSetCameraAbsProperty
        // Sets a camera property value (using the absolute values)
        public FlyCaptureError FlycaptureSetCameraAbsProperty(
           IntPtr context,
           FlyCaptureProperty cameraProperty,
           float fValue)
        {
            return flycaptureSetCameraAbsProperty(context,
               cameraProperty,
               fValue);
        }

        // FlyCapture DLL Wrapper Method - flycaptureSetCameraAbsPropertyEx
        // Sets a camera property value (using the absolute values)
        public FlyCaptureError FlycaptureSetCameraAbsPropertyEx(
           IntPtr context,
           FlyCaptureProperty cameraProperty,
           bool bOnePush,
           bool bOnOff,
           bool bAuto,
           float fValue)
        {
            return flycaptureSetCameraAbsPropertyEx(context,
               cameraProperty,
               bOnePush,
               bOnOff,
               bAuto,
               fValue);
        }

        // FlyCapture DLL Wrapper Method - flycaptureGetCameraAbsPropertyRange
        // Gets camera property range (using the absolute values)
        public FlyCaptureError FlycaptureGetCameraAbsPropertyRange(
           IntPtr context,
           FlyCaptureProperty cameraProperty,
           out bool pbPresent,
           out float pfMin,
           out float pfMax,
           out IntPtr ppszUnits,
           out IntPtr ppszUnitAbbr)
        {
            // The unit strings come back as raw native pointers. They must be read with Marshal
            // string methods, and this wrapper never frees them.
            return flycaptureGetCameraAbsPropertyRange(context,
               cameraProperty,
               out pbPresent,
               out pfMin,
               out pfMax,
               out ppszUnits,
               out ppszUnitAbbr);
        }

        // FlyCapture DLL Wrapper Method - flycaptureGetCameraPropertyRangeEx
        // Gets the range of possible values for a camera 
        // property (that may have more than two values)
        public FlyCaptureError FlycaptureGetCameraPropertyRangeEx(
           IntPtr context,
           FlyCaptureProperty cameraProperty,
           out bool pbPresent,
           out bool pbOnePush,
           out bool pbReadOut,
           out bool pbOnOff,
           out bool pbAuto,
           out bool pbManual,
           out Int32 piMin,
           out Int32 piMax)
        {
            return flycaptureGetCameraPropertyRangeEx(context,
               cameraProperty,
               out pbPresent,
               out pbOnePush,
               out pbReadOut,
               out pbOnOff,
               out pbAuto,
               out pbManual,
               out piMin,
               out piMax);
        }

        // FlyCapture DLL Wrapper Method - flycaptureSetTrigger
        public FlyCaptureError FlycaptureSetTrigger(
           IntPtr context,
           bool bOnOff,
           Int32 iPolarity,
           Int32 iSource,
           Int32 iMode,
           Int32 iParameter)
        {
            return flycaptureSetTrigger(context, bOnOff, iPolarity, iSource, iMode, iParameter);
        }

        // FlyCapture DLL Wrapper Method - flycaptureSetStrobe
        public FlyCaptureError FlycaptureSetStrobe(
           IntPtr context,
           Int32 iSource,
           bool bOnOff,
           bool bPolarityActiveLow,
           Int32 iDelay,
           Int32 iDuration)
        {
            return flycaptureSetStrobe(context, iSource, bOnOff, bPolarityActiveLow, iDelay, iDuration);
        }

        // FlyCapture DLL Wrapper Method - flycaptureCreateContext
        // Creates a FlyCapture context
        public FlyCaptureError FlycaptureCreateContext(
           out IntPtr context)
        {
            // The new context is returned through the out parameter. The caller owns it and must
            // pass it to FlycaptureDestroyContext.
            lock (this)
            {
                return flycaptureCreateContext(out context);
            }
        }

        // FlyCapture DLL Wrapper Method - flycaptureDestroyContext
        // Destroys a FlyCapture context
        public FlyCaptureError FlycaptureDestroyContext(
           IntPtr context)
        {
            // After this call the handle must not be passed to any other method of this class.
            lock (this)
            {
                return flycaptureDestroyContext(context);
            }
        }

        // FlyCapture DLL Wrapper Method - flycaptureGetCameraInfo
        // Gets camera specific information
        public FlyCaptureError FlycaptureGetCameraInfo(
           IntPtr context,
           out FlyCaptureInfoEx pInfo)
        {
            lock (this)
            {
                return flycaptureGetCameraInfo(context, out pInfo);
            }
        }

        // FlyCapture DLL Wrapper Method - flycaptureInitialize
        // Initializes the FlyCapture context
        public FlyCaptureError FlycaptureInitialize(
           IntPtr context,
           UInt32 busIndex)
        {
            lock (this)
            {
                // busIndex picks the camera by its position in the bus enumeration.
                return flycaptureInitialize(context, busIndex);
            }
        }

        // FlyCapture DLL Wrapper Method - flycaptureInitializePlus
        // Initializes the FlyCapture context with arbitrary image buffers.
        public FlyCaptureError FlycaptureInitializePlus(
           IntPtr context,
           UInt32 ulBusIndex,
           UInt32 ulNumBuffers,
           IntPtr arpBuffers)
        {
            lock (this)
            {
                // arpBuffers points to ulNumBuffers image buffers supplied by the caller. The
                // caller keeps ownership of that memory.
                return flycaptureInitializePlus(context,
                   ulBusIndex,
                   ulNumBuffers,
                   arpBuffers);
            }
        }

        // FlyCapture DLL Wrapper Method - flycaptureQueryCustomImageEx
        public FlyCaptureError FlycaptureQueryCustomImageEx(
           IntPtr context,
           UInt32 uiMode,
           out bool pbAvailable,
           out UInt32 puiMaxImagePixelsWidth,
           out UInt32 puiMaxImagePixelsHeight,
           out UInt32 puiPixelUnitHorz,
           out UInt32 puiPixelUnitVert,
           out UInt32 puiOffsetUnitHorz,
           out UInt32 puiOffsetUnitVert,
           out UInt32 puiPixelFormats)
        {
            lock (this)
            {
                return flycaptureQueryCustomImageEx(context,
                   uiMode,
                   out pbAvailable,
                   out puiMaxImagePixelsWidth,
                   out puiMaxImagePixelsHeight,
                   out puiPixelUnitHorz,
                   out puiPixelUnitVert,
                   out puiOffsetUnitHorz,
                   out puiOffsetUnitVert,
                   out puiPixelFormats);
            }
        }

        // FlyCapture DLL Wrapper Method - flycaptureCheckVideoMode
        public FlyCaptureError FlycaptureCheckVideoMode(
           IntPtr context,
           FlyCaptureVideoMode videoMode,
           FlyCaptureFrameRate frameRate,
           out bool bSupported)
        {
            return flycaptureCheckVideoMode(context,
               videoMode,
               frameRate,
               out bSupported);
        }

        // FlyCapture DLL Wrapper Method - flycaptureStart
        public FlyCaptureError FlycaptureStart(
           IntPtr context,
           FlyCaptureVideoMode videoMode,
           FlyCaptureFrameRate frameRate)
        {
            lock (this)
            {
                return flycaptureStart(context, videoMode, frameRate);
            }
        }

        // FlyCapture DLL Wrapper Method - flycaptureStartCustomImage
        public FlyCaptureError FlycaptureStartCustomImage(
           IntPtr context,
           UInt32 ulMode,
           UInt32 ulImagePosLeft,
           UInt32 ulImagePosTop,
           UInt32 ulWidth,
           UInt32 ulHeight,
           float fBandWidth,
           FlyCapturePixelFormat format)
        {
            lock (this)
            {
                return flycaptureStartCustomImage(context,
                   ulMode,
                   ulImagePosLeft,
                   ulImagePosTop,
                   ulWidth,
                   ulHeight,
                   fBandWidth,
                   format);
            }
        }

        // FlyCapture DLL Wrapper Method - flycaptureStartLockNext
        public FlyCaptureError FlycaptureStartLockNext(
           IntPtr context,
           FlyCaptureVideoMode videoMode,
           FlyCaptureFrameRate frameRate)
        {
            lock (this)
            {
                return flycaptureStartLockNext(context, videoMode, frameRate);
            }
        }

        // FlyCapture DLL Wrapper Method - flycaptureStartLockNextCustomImage
        public FlyCaptureError FlycaptureStartLockNextCustomImage(
           IntPtr context,
           UInt32 ulMode,
           UInt32 ulImagePosLeft,
           UInt32 ulImagePosTop,
           UInt32 ulWidth,
           UInt32 ulHeight,
           float fBandWidth,
           FlyCapturePixelFormat format)
        {
            lock (this)
            {
                return flycaptureStartLockNextCustomImage(context,
                   ulMode,
                   ulImagePosLeft,
                   ulImagePosTop,
                   ulWidth,
                   ulHeight,
                   fBandWidth,
                   format);
            }
        }

        // FlyCapture DLL Wrapper Method - flycaptureLockNext
        public FlyCaptureError FlycaptureLockNext(
            IntPtr context,
            out FlyCaptureImagePlus pimage)
        {
            lock (this)
            {
                // A locked image buffer must be returned with FlycaptureUnlock, using its buffer
                // index, before the driver can reuse it.
                return flycaptureLockNext(context, out pimage);
            }
        }

        // FlyCapture DLL Wrapper Method - flycaptureUnlock
        public FlyCaptureError FlycaptureUnlock(
           IntPtr context,
           UInt32 ulBufferIndex)
        {
            lock (this)
            {
                // ulBufferIndex must come from an image returned by FlycaptureLockNext on the same
                // context.
                return flycaptureUnlock(context, ulBufferIndex);
            }
        }

        // FlyCapture DLL Wrapper Method - flycaptureGrabImage2
        public FlyCaptureError FlycaptureGrabImage2(
           IntPtr context,
           out FlyCaptureImage pimage)
        {
            // This call takes no lock, so it can run while another thread holds the instance lock
            // during start or lock-next calls.
            return flycaptureGrabImage2(context, out pimage);
        }

        // FlyCapture DLL Wrapper Method - flycaptureStop
        public FlyCaptureError FlycaptureStop(IntPtr context)
        {
            // Stop takes no lock, matching the grab call, so it is not blocked by a thread waiting
            // inside a locked call.
            return flycaptureStop(context);
        }












        /// <summary>
        /// This opens a short-lived FlyCapture2 context, connects to the camera with the given
        /// serial number, reads the Format7 settings, and destroys the context again. The serial
        /// must be a decimal number that fits in a UInt32.
        /// </summary>
        public FlyCapture2Error Fc2GetFormat7Configuration(string serialNumber, out FlyCapture2ImageSettings imageSettings, out UInt32 packetSize, out float percentage)
        {
            // The context lives only for the duration of this call.
            IntPtr context;
            FlyCapture2Error result;
            result = fc2CreateContext(out context);

            Guid guid;
            // UInt32.Parse throws on a non-numeric serial or one above UInt32.MaxValue, before the
            // camera is looked up.
            result = fc2GetCameraFromSerialNumber(context, UInt32.Parse(serialNumber), out guid);
            result = fc2Connect(context, ref guid);

            // Get the settings from the camera
            imageSettings = new FlyCapture2ImageSettings();
            // The reserved array is sized to eight before the call so the marshaled settings
            // struct carries all its reserved slots.
            imageSettings.reserved = new uint[8];
            FlyCapture2Error readResult = fc2GetFormat7Configuration(context, ref imageSettings, out packetSize, out percentage);
            // The context is destroyed after the read, so every call starts from a fresh
            // connection.
            result = fc2DestroyContext(context);
            return readResult;
        }

        /// <summary>
        /// imageSettings is passed by ref, so values the driver writes back during validation or
        /// configuration reach the caller.
        /// </summary>
        public FlyCapture2Error Fc2SetFormat7Configuration(string serialNumber, ref FlyCapture2ImageSettings imageSettings)
        {

            //Create Context
            IntPtr context;
            FlyCapture2Error result;
            // Each call opens its own FlyCapture2 context, connects by serial, and destroys the
            // context at the end. No connection is kept between calls.
            result = fc2CreateContext(out context);

            //Connect
            Guid guid;
            // UInt32.Parse throws FormatException for a non-numeric serial and OverflowException
            // for one above UInt32.MaxValue. Both are thrown before any camera is looked up.
            result = fc2GetCameraFromSerialNumber(context, UInt32.Parse(serialNumber), out guid);
            result = fc2Connect(context, ref guid);

            // Validate desired image settings 
            bool isValid;
            // The packet info struct is built fresh for each call, so no value from an earlier
            // configuration carries over.
            fc2Format7PacketInfo packetInfo = new fc2Format7PacketInfo();
            packetInfo.reserved = new uint[8];
            // Validation fills packetInfo, and its recommended packet size is what gets written to
            // the camera below. The reserved array is sized before the call so the marshaled
            // struct carries all eight slots.
            fc2ValidateFormat7Settings(context, ref imageSettings, out isValid, ref packetInfo);

            fc2Format7Info format7info = new fc2Format7Info();
            // The Format7 info struct is given its sixteen reserved slots before it is marshaled
            // to the driver.
            format7info.reserved = new uint[16];
            bool supported;
            result = fc2GetFormat7Info(context, ref format7info, out supported);

            // Write out format7 configuration to camera
            result = fc2SetFormat7ConfigurationPacket(context, ref imageSettings, packetInfo.recommendedBytesPerPacket);

            // The context is destroyed after the configuration is written, so the camera is not
            // left connected on this context.
            fc2DestroyContext(context);

            return result;
        }


        /// <summary>
        /// All bus callbacks share one FlyCapture2 context held by this instance, and at most one
        /// handle is kept per callback type. Registering a type that already has a handle first
        /// unregisters the old one, so the new callback replaces it instead of adding a second.
        /// </summary>
        public FlyCapture2Error Fc2RegisterCallback(FlyCapture2Callback pfnCallback, fc2BusCallbackType callbackType, IntPtr pParam)
        {
            FlyCapture2Error result;
            // The callback context is created only on the first registration and then reused for
            // all later ones.
            if (callbackContext == IntPtr.Zero)
            {
                result = fc2CreateContext(out callbackContext);
            }

            // Only the handle stored for this same type is removed. Callbacks of other types stay
            // registered.
            if (callbackHandles.ContainsKey(callbackType))
            {
                result = fc2UnregisterCallback(callbackContext, callbackHandles[callbackType]);
            }

            IntPtr newCallbackHandle;
            // pParam is handed to the driver unchanged, and the driver passes it back to the
            // callback.
            result = fc2RegisterCallback(callbackContext, pfnCallback, callbackType, pParam, out newCallbackHandle);

            // The new handle replaces the stored one for this type, so a later registration of the
            // same type unregisters exactly this handle.
            callbackHandles[callbackType] = newCallbackHandle;
            return result;
        }

        #endregion

        #region IDisposable Support

        /// <summary>
        /// The callback context and registered handles are not released here.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
    }
}
