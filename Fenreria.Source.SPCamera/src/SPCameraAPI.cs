/*
 * Exposes the native capture library through the ISPAPI interface, turning each public method into
 * a P/Invoke call on a matching private extern. A static constructor sets the Windows DLL search
 * folder before any extern is first called. One static SPAPIContext holds the native context
 * handle that most calls pass as their first argument. Those calls use whatever handle is stored,
 * so SPCaptureCreateContext must succeed first, and SPCaptureDestroyContext zeroes the handle
 * again. Bus counting, enumeration, error text, library version and 12-bit unpacking take no
 * context and work before creation.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Fenreria.Interfaces.SP;
using Fenreria.TreePattern;

namespace Fenreria.Source.SPCamera
{
    /// <summary>
    /// Because _camContext is static, every instance of this class shares one native context,
    /// however many instances are constructed.
    /// </summary>
    public class SPCameraAPI : SingletonRefObject, ISPAPI
    {
        #region Static Members

        /// <summary>
        /// The CLR runs this once, before the first member of the class is used, so the search
        /// folder is set before any extern binds and the DLL is located. The result of
        /// SetDllDirectory is discarded; off Windows, NativeMethods returns true without calling
        /// anything.
        /// </summary>
        static SPCameraAPI()
        {
            NativeMethods.SetDllDirectory((string)typeof(SPCameraAPI).Assembly.GetNativeDirectory());
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Must be a compile-time constant because the DllImport attributes take it; the bare file
        /// name relies on the search folder set in the static constructor.
        /// </summary>
        const string APIDLL = "SPAPIDLL.dll";
        /// <summary>
        /// Static, so the handle outlives individual instances and calls; IntPtr.Zero means no
        /// context exists, which is what IsInitialized tests.
        /// </summary>
        static SPAPIContext _camContext = new SPAPIContext(IntPtr.Zero);

        #endregion

        #region ISPAPI

        /// <summary>
        /// Returns the same fixed value on every read and touches no native state or context.
        /// </summary>
        public uint NULLDELAY
        {
            get { return 0xffff0000; }
        }

        /// <summary>
        /// Takes no context, so it can run before SPCaptureCreateContext; the count comes back
        /// through camCount.
        /// </summary>
        public SPCaptureError SPCaptureBusCameraCount(ref uint camCount)
        {
            return spCaptureBusCameraCount(ref camCount);
        }

        /// <summary>
        /// Reads the count first to size an unmanaged buffer, lets the library fill that buffer,
        /// then copies each element into a managed array. On any error code, captureInfoArray stays
        /// null.
        /// </summary>
        public SPCaptureError SPCaptureBusEnumerateCameras(ref SPCaptureInfo[] captureInfoArray, ref uint camCount)
        {
            // Cleared first so a caller sees null rather than the array it passed in when either
            // native call fails.
            captureInfoArray = null;

            SPCaptureError error;
            // Unmanaged size of one element, used both for the buffer length and for each
            // element's offset.
            int infoSize = Marshal.SizeOf(typeof(SPCaptureInfo));


            error = spCaptureBusCameraCount(ref camCount);
            if (error != SPCaptureError.ERROR_NONE) return error;


            // For example, with a 40-byte element and a count of 3 the buffer is 120 bytes; a
            // count of 0 gives a zero-length buffer and later an empty array.
            int DataSize = infoSize * (int)camCount;
            IntPtr infoArray = Marshal.AllocHGlobal(DataSize);

            // camCount is passed by reference again, so the library may change it; the managed
            // array below is sized from the value it leaves there.
            error = spCaptureBusEnumerateCameras(infoArray, ref camCount);
            if (error != SPCaptureError.ERROR_NONE)
            {
                // The buffer is freed on this path because the free after the copy loop is not
                // reached.
                Marshal.FreeHGlobal(infoArray);
                return error;
            }

            SPCaptureInfo[] infos = new SPCaptureInfo[(int)camCount];
            // Element i starts at infoSize * i bytes, so in the example above the offsets are 0,
            // 40 and 80.
            for (uint i = 0; i < camCount; i++)
            {
                IntPtr Ptr = IntPtr.Add(infoArray, (int)(infoSize * i));
                infos[i] = (SPCaptureInfo)Marshal.PtrToStructure(Ptr, typeof(SPCaptureInfo));
            }

            captureInfoArray = infos;

            // Freed only after the loop, because PtrToStructure copies each element into a managed
            // struct that no longer refers to this memory.
            Marshal.FreeHGlobal(infoArray);

            return error;
        }

        /// <summary>
        /// The delegate is marshaled as a function pointer for this call only; the caller must keep
        /// the delegate referenced while it stays registered so the garbage collector does not
        /// reclaim it.
        /// </summary>
        public SPCaptureError SPCaptureModifyCallback(SPCaptureCallback fnCallback, IntPtr pParam, bool add)
        {
            return spCaptureModifyCallback(_camContext.Pointer, fnCallback, pParam, add);
        }

        /// <summary>
        /// Stores whatever handle the library writes, even when the call reports an error; if the
        /// handle stays zero, IsInitialized remains false.
        /// </summary>
        public SPCaptureError SPCaptureCreateContext()
        {
            IntPtr newcontext = new IntPtr();
            SPCaptureError error = sPCaptureCreateContext(ref newcontext);
            _camContext.Pointer = newcontext;
            return error;
        }

        /// <summary>
        /// Zeroes the stored handle whatever code the library returns, so IsInitialized is false
        /// afterwards even if the native destroy reported an error.
        /// </summary>
        public SPCaptureError SPCaptureDestroyContext()
        {
            SPCaptureError error = sPCaptureDestroyContext(_camContext.Pointer);
            _camContext.Pointer = IntPtr.Zero;
            return error;
        }

        /// <summary>
        /// Only checks that a non-zero handle is stored; it does not query the library or the
        /// camera.
        /// </summary>
        public bool IsInitialized
        {
            get { return !_camContext.Pointer.Equals(IntPtr.Zero); }
        }

        public SPCaptureError SPCaptureAssociateCamera(uint serialNumber)
        {
            return sPCaptureAssociateCamera(_camContext.Pointer, serialNumber);
        }

        public SPCaptureError SPCaptureInitialize(uint serialNumber)
        {
            return sPCaptureInitialize(_camContext.Pointer, serialNumber); ;
        }

        /// <summary>
        /// Allocates an unmanaged block sized for the struct, lets the library fill it through the
        /// stored context, copies the block back into captureInfoStruct and frees it before
        /// returning the library's code.
        /// </summary>
        public SPCaptureError SPCaptureGetCameraInformation(ref SPCaptureInfo captureInfoStruct)
        {
            SPCaptureError error;
            // Marshal.SizeOf on the instance gives the struct's unmanaged size, which can differ
            // from its managed size.
            int infoSize = Marshal.SizeOf(captureInfoStruct);
            IntPtr info = Marshal.AllocHGlobal(infoSize);
            error = sPCaptureGetCameraInformation(_camContext.Pointer, info);
            captureInfoStruct = (SPCaptureInfo)Marshal.PtrToStructure(info, typeof(SPCaptureInfo));
            Marshal.FreeHGlobal(info);
            return error;
        }

        /// <summary>
        /// Needs no context, so it can be called before SPCaptureCreateContext.
        /// </summary>
        public int SPCaptureGetLibraryVersion()
        {
            return sPCaptureGetLibraryVersion();
        }

        /// <summary>
        /// The native result is marshaled as a 4-byte Win32 BOOL, the P/Invoke default for bool.
        /// </summary>
        public bool SPCaptureCameraStarted()
        {
            return sPCaptureCameraStarted(_camContext.Pointer);
        }

        /// <summary>
        /// Falls back to the enum's name when the library gives no text or the call throws, so the
        /// result is never null.
        /// </summary>
        public string SPCaptureErrorToString(SPCaptureError error)
        {
            string converted;
            try
            {
                // The native pointer is read as-is and left to the library that owns it. Any
                // exception from this is caught below.
                converted = Marshal.PtrToStringAnsi(sPCaptureErrorToString(error));
                // PtrToStringAnsi returns null for a zero pointer, and that case is mapped to the
                // enum name here.
                if (converted == null)
                {
                    return error.ToString();
                }
            }
            catch
            {
                return error.ToString();
            }
            return converted;
        }

        /// <summary>
        /// supported is written back by the library; like every ref bool parameter here, it crosses
        /// as a 4-byte BOOL.
        /// </summary>
        public SPCaptureError SPCaptureCheckVideoMode(SPCaptureVideoMode videoMode, SPCaptureFrameRate frameRate, ref bool supported)
        {
            return sPCaptureCheckVideoMode(_camContext.Pointer, videoMode, frameRate, ref supported);
        }

        /// <summary>
        /// Both values are written back through the references; the setter below takes the same
        /// pair by value.
        /// </summary>
        public SPCaptureError SPCaptureGetCurrentVideoMode(ref SPCaptureVideoMode videoMode, ref SPCaptureFrameRate frameRate)
        {
            return sPCaptureGetCurrentVideoMode(_camContext.Pointer, ref videoMode, ref frameRate);
        }

        public SPCaptureError SPCaptureSetCurrentVideoMode(SPCaptureVideoMode videoMode, SPCaptureFrameRate frameRate)
        {
            return sPCaptureSetCurrentVideoMode(_camContext.Pointer, videoMode, frameRate);
        }

        /// <summary>
        /// Uses the stored handle, so a context must have been created first.
        /// </summary>
        public SPCaptureError SPCaptureStart()
        {
            return sPCaptureStart(_camContext.Pointer);
        }

        /// <summary>
        /// customValidation is passed by reference, so the library can write into the caller's
        /// struct.
        /// </summary>
        public SPCaptureError SPCaptureSetCurrentCustomImage(uint imagePosLeft, uint imagePosTop, uint imageWidth, uint imageHeight, uint binningMode, SPCapturePixelFormat format, SPCaptureFrameRate frameRate, ref SPCustomValidation customValidation)
        {
            return sPCaptureSetCurrentCustomImage(_camContext.Pointer, imagePosLeft, imagePosTop, imageWidth, imageHeight, binningMode, format, frameRate, ref customValidation);
        }

        public SPCaptureError SPCaptureStop()
        {
            return sPCaptureStop(_camContext.Pointer);
        }

        /// <summary>
        /// GrabImage and GrabRawImage differ only in the entry point called; both pass the image
        /// struct by reference so it can be filled in place.
        /// </summary>
        public SPCaptureError SPCaptureGrabImage(ref SPCaptureImage image)
        {
            return sPCaptureGrabImage(_camContext.Pointer, ref image);
        }

        public SPCaptureError SPCaptureGrabRawImage(ref SPCaptureImage image)
        {
            return sPCaptureGrabRawImage(_camContext.Pointer, ref image);
        }

        /// <summary>
        /// The three range getters have the same shape: the minimum, maximum, default and auto flag
        /// all come back through references.
        /// </summary>
        public SPCaptureError SPCaptureGetCameraShutterRange(ref int min, ref int max, ref int dflt, ref bool auto)
        {
            return sPCaptureGetCameraShutterRange(_camContext.Pointer, ref min, ref max, ref dflt, ref auto);
        }

        public SPCaptureError SPCaptureGetCameraGainRange(ref int min, ref int max, ref int dflt, ref bool auto)
        {
            return sPCaptureGetCameraGainRange(_camContext.Pointer, ref min, ref max, ref dflt, ref auto);
        }

        public SPCaptureError SPCaptureGetCameraBrightnessRange(ref int min, ref int max, ref int dflt, ref bool auto)
        {
            return sPCaptureGetCameraBrightnessRange(_camContext.Pointer, ref min, ref max, ref dflt, ref auto);
        }

        /// <summary>
        /// value and auto come back through references, and the matching setters below take the
        /// same pair by value.
        /// </summary>
        public SPCaptureError SPCaptureGetCameraShutter(ref int value, ref bool auto)
        {
            return sPCaptureGetCameraShutter(_camContext.Pointer, ref value, ref auto);
        }

        public SPCaptureError SPCaptureGetCameraGain(ref int value, ref bool auto)
        {
            return sPCaptureGetCameraGain(_camContext.Pointer, ref value, ref auto);
        }

        public SPCaptureError SPCaptureGetCameraBrightness(ref int value, ref bool auto)
        {
            return sPCaptureGetCameraBrightness(_camContext.Pointer, ref value, ref auto);
        }

        public SPCaptureError SPCaptureSetCameraShutter(int value, bool auto)
        {
            return sPCaptureSetCameraShutter(_camContext.Pointer, value, auto);
        }

        public SPCaptureError SPCaptureSetCameraGain(int value, bool auto)
        {
            return sPCaptureSetCameraGain(_camContext.Pointer, value, auto);
        }

        public SPCaptureError SPCaptureSetCameraBrightness(int value, bool auto)
        {
            return sPCaptureSetCameraBrightness(_camContext.Pointer, value, auto);
        }

        /// <summary>
        /// Returns presence in addition to the fields that SPCaptureSetCameraTrigger accepts, and
        /// the setter takes no presence argument.
        /// </summary>
        public SPCaptureError SPCaptureGetCameraTrigger(ref uint presence, ref uint onOff, ref uint strobe, ref uint edge, ref uint delay, ref int triggerDelay, ref int strobeDelay, ref uint triggerMode)
        {
            return sPCaptureGetCameraTrigger(_camContext.Pointer, ref presence, ref onOff, ref strobe, ref edge, ref delay, ref triggerDelay, ref strobeDelay, ref triggerMode);
        }

        public SPCaptureError SPCaptureSetCameraTrigger(uint onOff, uint strobe, uint edge, uint delay, int triggerDelay, int strobeDelay, uint triggerMode)
        {
            return sPCaptureSetCameraTrigger(_camContext.Pointer, onOff, strobe, edge, delay, triggerDelay, strobeDelay, triggerMode);
        }

        /// <summary>
        /// timeout is passed through unchanged in whatever unit the library uses.
        /// </summary>
        public SPCaptureError SPCaptureSetGrabTimeout(uint timeout)
        {
            return sPCaptureSetGrabTimeout(_camContext.Pointer, timeout);
        }

        public SPCaptureError SPCaptureGetCameraPixelSize(ref double pixelWidth, ref double pixelHeight)
        {
            return sPCaptureGetCameraPixelSize(_camContext.Pointer, ref pixelWidth, ref pixelHeight);
        }

        /// <summary>
        /// The caller supplies and owns the buffer at data; this wrapper allocates and frees
        /// nothing for the NVRAM, flash and user-area calls.
        /// </summary>
        public SPCaptureError SPCaptureReadNvram(int address, IntPtr data, int dataSize)
        {
            return sPCaptureReadNvram(_camContext.Pointer, address, data, dataSize);
        }

        public SPCaptureError SPCaptureWriteNvram(int address, IntPtr data, int dataSize)
        {
            return sPCaptureWriteNvram(_camContext.Pointer, address, data, dataSize);
        }

        public SPCaptureError SPCaptureClearFlash(int sector)
        {
            return sPCaptureClearFlash(_camContext.Pointer, sector);
        }

        public SPCaptureError SPCaptureReadUserArea(int address, IntPtr data, int dataSize)
        {
            return sPCaptureReadUserArea(_camContext.Pointer, address, data, dataSize);
        }

        public SPCaptureError SPCaptureWriteUserArea(int address, IntPtr data, int dataSize)
        {
            return sPCaptureWriteUserArea(_camContext.Pointer, address, data, dataSize);
        }

        /// <summary>
        /// Takes no context; destSize is passed by reference, so the library can change it.
        /// </summary>
        public SPCaptureError SPCaptureUnpack12(IntPtr srcData, int srcSize, IntPtr destData, ref int destSize)
        {
            return sPCaptureUnpack12(srcData, srcSize, destData, ref destSize);
        }

        /// <summary>
        /// The six conversion calls return plain numbers rather than SPCaptureError, so no error
        /// code is available from them. Each one uses the stored context.
        /// </summary>
        public double SPCaptureGain2DB(int gain)
        {
            return sPCaptureGain2DB(_camContext.Pointer, gain);
        }

        public int SPCaptureDB2Gain(double db)
        {
            return sPCaptureDB2Gain(_camContext.Pointer, db);
        }

        public double SPCaptureBrightness2AD(int brightness)
        {
            return sPCaptureBrightness2AD(_camContext.Pointer, brightness);
        }

        public int SPCaptureAD2Brightness(double ad)
        {
            return sPCaptureAD2Brightness(_camContext.Pointer, ad);
        }

        public double SPCaptureShutterSpeed2Ms(int shutterSpeed)
        {
            return sPCaptureShutterSpeed2Ms(_camContext.Pointer, shutterSpeed);
        }

        public int SPCaptureMs2ShutterSpeed(double ms)
        {
            return sPCaptureMs2ShutterSpeed(_camContext.Pointer, ms);
        }

        /// <summary>
        /// Takes the same parameters as SPCaptureSetCurrentCustomImage but calls the check entry
        /// point instead.
        /// </summary>
        public SPCaptureError SPCaptureCheckCustomImage(uint imagePosLeft, uint imagePosTop, uint width, uint height, uint binningMode, SPCapturePixelFormat format, SPCaptureFrameRate frameRate, ref SPCustomValidation customValidation)
        {
            return sPCaptureCheckCustomImage(_camContext.Pointer, imagePosLeft, imagePosTop, width, height, binningMode, format, frameRate, ref customValidation);
        }

        /// <summary>
        /// bandWidth crosses as a 4-byte float.
        /// </summary>
        public SPCaptureError SPCaptureStartCustomImage(uint mode, uint imagePosLeft, uint imagePosTop, uint width, uint height, float bandWidth)
        {
            return sPCaptureStartCustomImage(_camContext.Pointer, mode, imagePosLeft, imagePosTop, width, height, bandWidth);
        }
         
        /// <summary>
        /// Its export name lacks the prefix shared by the other entry points, so its import names
        /// that different export in the same DLL.
        /// </summary>
        public SPCaptureError SPCaptureCheckSoftwareVersionCompatibility(SPCaptureVideoMode videoMode, ref bool supported)
        {
            return spCaptureCheckSoftwareVersionCompatibility(_camContext.Pointer, videoMode, ref supported);
        }

        #endregion

        #region Imports

        /// <summary>
        /// Each extern binds to the named export in APIDLL on its first call; none sets
        /// CallingConvention or SetLastError, so the platform default convention applies.
        /// </summary>
        [DllImport(APIDLL, EntryPoint = "bsusbcaptureBusCameraCount")]
        static extern SPCaptureError spCaptureBusCameraCount(ref uint camCount);

        /// <summary>
        /// Takes a raw pointer rather than an array, so the managed wrapper controls the buffer's
        /// allocation, size and layout.
        /// </summary>
        [DllImport(APIDLL, EntryPoint = "bsusbcaptureBusEnumerateCameras")]
        static extern SPCaptureError spCaptureBusEnumerateCameras(IntPtr captureInfoArray, ref uint camCount);

        /// <summary>
        /// MarshalAs FunctionPtr passes the delegate as a pointer that native code can call.
        /// </summary>
        [DllImport(APIDLL, EntryPoint = "bsusbcaptureModifyCallback")]
        static extern SPCaptureError spCaptureModifyCallback(IntPtr context, [MarshalAs(UnmanagedType.FunctionPtr)]SPCaptureCallback fnCallback, IntPtr pParam, bool add);

        /// <summary>
        /// The library writes the new handle through this reference.
        /// </summary>
        [DllImport(APIDLL, EntryPoint = "bsusbcaptureCreateContext")]
        static extern SPCaptureError sPCaptureCreateContext(ref IntPtr context);

        [DllImport(APIDLL, EntryPoint = "bsusbcaptureDestroyContext")]
        static extern SPCaptureError sPCaptureDestroyContext(IntPtr context);

        [DllImport(APIDLL, EntryPoint = "bsusbcaptureAssociateCamera")]
        static extern SPCaptureError sPCaptureAssociateCamera(IntPtr context, uint serialNumber);

        [DllImport(APIDLL, EntryPoint = "bsusbcaptureInitialize")]
        static extern SPCaptureError sPCaptureInitialize(IntPtr context, uint serialNumber);

        [DllImport(APIDLL, EntryPoint = "bsusbcaptureGetCameraInformation")]
        static extern SPCaptureError sPCaptureGetCameraInformation(IntPtr context, IntPtr captureInfoStruct);

        [DllImport(APIDLL, EntryPoint = "bsusbcaptureGetLibraryVersion")]
        static extern int sPCaptureGetLibraryVersion();

        /// <summary>
        /// Returns a bool that is marshaled as a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport(APIDLL, EntryPoint = "bsusbcaptureCameraStarted")]
        static extern bool sPCaptureCameraStarted(IntPtr context);

        [DllImport(APIDLL, EntryPoint = "bsusbcaptureErrorToString")]
        static extern IntPtr sPCaptureErrorToString(SPCaptureError error);

        [DllImport(APIDLL, EntryPoint = "bsusbcaptureCheckVideoMode")]
        static extern SPCaptureError sPCaptureCheckVideoMode(IntPtr context, SPCaptureVideoMode videoMode, SPCaptureFrameRate frameRate, ref bool supported);

        [DllImport(APIDLL, EntryPoint = "bsusbcaptureGetCurrentVideoMode")]
        static extern SPCaptureError sPCaptureGetCurrentVideoMode(IntPtr context, ref SPCaptureVideoMode videoMode, ref SPCaptureFrameRate frameRate);

        [DllImport(APIDLL, EntryPoint = "bsusbcaptureSetCurrentVideoMode")]
        static extern SPCaptureError sPCaptureSetCurrentVideoMode(IntPtr context, SPCaptureVideoMode videoMode, SPCaptureFrameRate frameRate);

        [DllImport(APIDLL, EntryPoint = "bsusbcaptureStart")]
        static extern SPCaptureError sPCaptureStart(IntPtr context);

        [DllImport(APIDLL, EntryPoint = "bsusbcaptureSetCurrentCustomImage")]
        static extern SPCaptureError sPCaptureSetCurrentCustomImage(IntPtr context, uint imagePosLeft, uint imagePosTop, uint imageWidth, uint imageHeight, uint binningMode,
                                                                    SPCapturePixelFormat format, SPCaptureFrameRate frameRate, ref SPCustomValidation customValidation);

        [DllImport(APIDLL, EntryPoint = "bsusbcaptureStop")]
        static extern SPCaptureError sPCaptureStop(IntPtr context);

        [DllImport(APIDLL, EntryPoint = "bsusbcaptureGrabImage")]
        static extern SPCaptureError sPCaptureGrabImage(IntPtr context, ref SPCaptureImage image);

        [DllImport(APIDLL, EntryPoint = "bsusbcaptureGrabRawImage")]
        static extern SPCaptureError sPCaptureGrabRawImage(IntPtr context, ref SPCaptureImage image);

        [DllImport(APIDLL, EntryPoint = "bsusbcaptureGetCameraShutterRange")]
        static extern SPCaptureError sPCaptureGetCameraShutterRange(IntPtr context, ref int min, ref int max, ref int dflt, ref bool auto);

        [DllImport(APIDLL, EntryPoint = "bsusbcaptureGetCameraGainRange")]
        static extern SPCaptureError sPCaptureGetCameraGainRange(IntPtr context, ref int min, ref int max, ref int dflt, ref bool auto);

        [DllImport(APIDLL, EntryPoint = "bsusbcaptureGetCameraBrightnessRange")]
        static extern SPCaptureError sPCaptureGetCameraBrightnessRange(IntPtr context, ref int min, ref int max, ref int dflt, ref bool auto);

        [DllImport(APIDLL, EntryPoint = "bsusbcaptureGetCameraShutter")]
        static extern SPCaptureError sPCaptureGetCameraShutter(IntPtr context, ref int value, ref bool auto);

        [DllImport(APIDLL, EntryPoint = "bsusbcaptureGetCameraGain")]
        static extern SPCaptureError sPCaptureGetCameraGain(IntPtr context, ref int value, ref bool auto);

        [DllImport(APIDLL, EntryPoint = "bsusbcaptureGetCameraBrightness")]
        static extern SPCaptureError sPCaptureGetCameraBrightness(IntPtr context, ref int value, ref bool auto);

        [DllImport(APIDLL, EntryPoint = "bsusbcaptureSetCameraShutter")]
        static extern SPCaptureError sPCaptureSetCameraShutter(IntPtr context, int value, bool auto);

        [DllImport(APIDLL, EntryPoint = "bsusbcaptureSetCameraGain")]
        static extern SPCaptureError sPCaptureSetCameraGain(IntPtr context, int value, bool auto);

        [DllImport(APIDLL, EntryPoint = "bsusbcaptureSetCameraBrightness")]
        static extern SPCaptureError sPCaptureSetCameraBrightness(IntPtr context, int value, bool auto);

        [DllImport(APIDLL, EntryPoint = "bsusbcaptureGetCameraTrigger")]
        static extern SPCaptureError sPCaptureGetCameraTrigger(IntPtr context, ref uint presence, ref uint onOff,
                                                            ref uint strobe, ref uint edge, ref uint delay,
                                                            ref int triggerDelay, ref int strobeDelay, ref uint triggerMode);

        [DllImport(APIDLL, EntryPoint = "bsusbcaptureSetCameraTrigger")]
        static extern SPCaptureError sPCaptureSetCameraTrigger(IntPtr context, uint onOff, uint strobe, uint edge, uint delay,
                                                            int triggerDelay, int strobeDelay, uint triggerMode);

        [DllImport(APIDLL, EntryPoint = "bsusbcaptureSetGrabTimeout")]
        static extern SPCaptureError sPCaptureSetGrabTimeout(IntPtr context, uint timeout);

        [DllImport(APIDLL, EntryPoint = "bsusbcaptureGetCameraPixelSize")]
        static extern SPCaptureError sPCaptureGetCameraPixelSize(IntPtr context, ref double pixelWidth, ref double pixelHeight);

        [DllImport(APIDLL, EntryPoint = "bsusbcaptureReadNvram")]
        static extern SPCaptureError sPCaptureReadNvram(IntPtr context, int address, IntPtr data, int dataSize);

        [DllImport(APIDLL, EntryPoint = "bsusbcaptureWriteNvram")]
        static extern SPCaptureError sPCaptureWriteNvram(IntPtr context, int address, IntPtr data, int dataSize);

        [DllImport(APIDLL, EntryPoint = "bsusbcaptureClearFlash")]
        static extern SPCaptureError sPCaptureClearFlash(IntPtr context, int sector);

        [DllImport(APIDLL, EntryPoint = "bsusbcaptureReadUserArea")]
        static extern SPCaptureError sPCaptureReadUserArea(IntPtr context, int address, IntPtr data, int dataSize);

        [DllImport(APIDLL, EntryPoint = "bsusbcaptureWriteUserArea")]
        static extern SPCaptureError sPCaptureWriteUserArea(IntPtr context, int address, IntPtr data, int dataSize);

        /// <summary>
        /// The only import besides the bus, version and error-text calls that takes no context
        /// argument.
        /// </summary>
        [DllImport(APIDLL, EntryPoint = "bsusbcaptureUnpack12")]
        static extern SPCaptureError sPCaptureUnpack12(IntPtr srcData, int srcSize, IntPtr destData, ref int destSize);

        [DllImport(APIDLL, EntryPoint = "bsusbcaptureGain2DB")]
        static extern double sPCaptureGain2DB(IntPtr context, int gain);

        [DllImport(APIDLL, EntryPoint = "bsusbcaptureDB2Gain")]
        static extern int sPCaptureDB2Gain(IntPtr context, double db);

        [DllImport(APIDLL, EntryPoint = "bsusbcaptureBrightness2AD")]
        static extern double sPCaptureBrightness2AD(IntPtr context, int brightness);

        [DllImport(APIDLL, EntryPoint = "bsusbcaptureAD2Brightness")]
        static extern int sPCaptureAD2Brightness(IntPtr context, double ad);

        [DllImport(APIDLL, EntryPoint = "bsusbcaptureShutterSpeed2Ms")]
        static extern double sPCaptureShutterSpeed2Ms(IntPtr context, int shutterSpeed);

        [DllImport(APIDLL, EntryPoint = "bsusbcaptureMs2ShutterSpeed")]
        static extern int sPCaptureMs2ShutterSpeed(IntPtr context, double ms);

        [DllImport(APIDLL, EntryPoint = "bsusbcaptureCheckCustomImage")]
        static extern SPCaptureError sPCaptureCheckCustomImage(IntPtr context, uint imagePosLeft, uint imagePosTop, uint width, uint height, uint binningMode, SPCapturePixelFormat format, SPCaptureFrameRate frameRate,
                                                                ref SPCustomValidation customValidation);

        [DllImport(APIDLL, EntryPoint = "bsusbcaptureStartCustomImage")]
        static extern SPCaptureError sPCaptureStartCustomImage(IntPtr context, uint mode, uint imagePosLeft, uint imagePosTop, uint width, uint height, float bandWidth);

        [DllImport(APIDLL, EntryPoint = "checkSoftwareVersionCompatibility")]
        static extern SPCaptureError spCaptureCheckSoftwareVersionCompatibility(IntPtr context, SPCaptureVideoMode videoMode, ref bool supported);


        #endregion
    }
}
