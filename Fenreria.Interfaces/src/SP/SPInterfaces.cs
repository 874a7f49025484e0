using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Fenreria.Interfaces.SP
{
    // This is a subset of the Configurations for all the RDS data sources. Any generic
    // code for the frame format or frame rate that can be used by multiple cameras can
    // be placed here.
    public enum SPCameraInterfaces
    {
        /// <summary>
        /// These members are ordinal values with no explicit numbers, so inserting one renumbers
        /// every later member.
        /// </summary>
        SP_ACCESS,
         CAMERA_API,
        BITSPERPIXEL,
        BINNING,
        MESSAGE,

        // The names under which the SP cameras' trunk (114) holds its API, its message to the user
        // and its bits per pixel.
        SP_CAMERA_API,
        SERVER_MESSAGE,
        BITS_PER_PIXEL,
    };

    #region Enums

    /// <summary>
    /// The field order and types must match the native capture image struct exactly. Sequential
    /// layout passes the fields in the order declared.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    [Serializable]
    public struct SPCaptureImage
    {
        /// <summary>
        /// iRowInc is the row stride, kept apart from iCols, so rows may be padded beyond the
        /// visible width.
        /// </summary>
        public int iRows;
        public int iCols;
        public int iRowInc;
        /// <summary>
        /// SPCaptureVideoMode is a shared native type; its size must match the native field or
        /// every later field shifts.
        /// </summary>
        public SPCaptureVideoMode videoMode;
        public UInt32 ulCycleCount;
        // This is used for marshalling.
        public IntPtr pData;
        /// <summary>
        /// lDataSize is the byte count that goes with pData. The buffer pData points to must hold
        /// at least this many bytes.
        /// </summary>
        public int lDataSize;
    }


    /// <summary>
    /// This struct contains all available information about a camera.
    /// It is filled by the function 
    /// </summary>
    /// <remarks>
    /// Reproduced here from \source\win\SP\SP_102_CaptureAPI\Capture.h
    /// </remarks>
    [StructLayout(LayoutKind.Sequential)]
    [Serializable]
    public struct SPCaptureInfo
    {
        /// <summary>
        /// The fixed char arrays must be exactly 256 and 32 long. The marshaller copies SizeConst
        /// elements in place, so a different size misaligns every later field.
        /// </summary>
        public UInt32 SerialNumber;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public char[] pszModelString;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public char[] pszLicenseString;
        public SPCaptureCameraType CameraType;
        public SPCaptureCameraModel CameraModel;
        public UInt32 CameraFeatures;	//Only for TwinCAM
        public int HWVersion;
        public int FPGAVersion;
        public int CypressVersion;
        public int CCDVersion;
    }

    /// <summary>
    /// This enum is persisted, so if you change this, be sure to
    /// check/update all of your persisted data. For instance, if this 
    /// changes, you must have some way to have backward compatability. Or
    /// you risk a crash when it tries to deserialize into the wrong type.
    /// </summary>
    /// <remarks>
    /// Reproduced here from \source\win\SP\SP_102_CaptureAPI\Capture.h
    /// </remarks>
    public enum SPCaptureError
    {
        /// <summary>
        /// SP_CAPTURE_OK is 0. Success checks compare against it; every other value is a failure or
        /// a status.
        /// </summary>
        SP_CAPTURE_OK,                  /* No error, successful operation */
        SP_CAPTURE_FAILED,              /* Could not perform the operation */
        SP_CAPTURE_INVALID_ARGUMENT,    /* An argument is not valid */
        SP_CAPTURE_INVALID_CONTEXT,     /* Context is unknown */
        SP_CAPTURE_NOT_IMPLEMENTED,     /* Function is not implemented */

        SP_CAPTURE_ALREADY_INITIALIZED, /* The device is already initialized */
        SP_CAPTURE_ALREADY_STARTED,     /* Capture is already running */

        SP_CAPTURE_CALLBACK_NOT_REGISTERED,     /* Callback was not registered before */
        SP_CAPTURE_CALLBACK_ALREADY_REGISTERED, /* Callback was already registered before */

        SP_CAPTURE_CAMERACONTROL_PROBLEM,       /* Camera control could not be retrieved */
        SP_CAPTURE_COULD_NOT_OPEN_FILE,         /* Capture file could not be read/written */
        SP_CAPTURE_COULD_NOT_OPEN_DEVICE_HANDLE,/* Capture device could not be opened for some reason */
        SP_CAPTURE_MEMORY_ALLOC_ERROR,          /* Capture space could not be reallocated */
        SP_CAPTURE_NO_IMAGE,                    /* No more image captured, last image copied */
        SP_CAPTURE_NOT_INITIALIZED,             /* The device must be initialized */
        SP_CAPTURE_NOT_STARTED,                 /* Capture must be running */
        SP_CAPTURE_MAX_BANDWIDTH_EXCEEDED,      /* The selected bandwidth is higher than the
                                                   maximum defined by the device (or driver)*/
        SP_CAPTURE_NON_MIVELIN_CAMERA,            /* Non Mivelin Camera plugged in. */
        SP_CAPTURE_INVALID_MODE,                /* Invalid video mode for camera. */
        SP_CAPTURE_ERROR_UNKNOWN,               /* Internal error returned by driver */
        SP_CAPTURE_INVALID_CUSTOM_SIZE,         /* Invalid custom image size */
        SP_CAPTURE_TIMEOUT,                     /* Time out. */
        SP_CAPTURE_BUFFER_SIZE,                 /* Copy to buffer is not accurately prepared. */
        SP_CAPTURE_NOT_SUPPORTED_BY_FIRMWARE,   /* Invalid firmware version. */
        SP_CAPTURE_DEVICE_BUSY,                 /* Device is busy flashing. */
        SP_CAPTURE_INVALID_CUSTOM_IMAGE,        /* Invalid Custom Image */
        SP_CAPTURE_NULL_POINTER,                /* At least one of the params is NULL. */
        SP_CAPTURE_NO_SUCCESS,                  /* The function failed */
        SP_CAPTURE_NOT_DONE_YET,                /* Operation is not completed yet */

        SP_CAPTURE_DS_ASSOCIATED_CONTEXT_ILLEGAL_CALL,      /* The function of current context cannot call since the context is associated */
        SP_CAPTURE_DS_CONTEXT_MULTIPLE_INITIALIZATION,      /* Try to initialize the context that already initalized */

        /// <summary>
        /// New native codes must be appended in the same order as the native header. These values
        /// are compared and persisted by their ordinal.
        /// </summary>
        SP_CAPTURE_MUTEX_CREATION_FAILED,        /* CreateMutex Failed */
        SP_CAPTURE_MUTEX_ABANDONED,        /* Wait for mutex failed due to abandoned */

        // The names that the SP plug-in (114, 115) gives success and a grab not done yet, and the
        // results of the trigger's photo trigger set-up that have none above.
        None = SP_CAPTURE_OK,
        ERROR_NONE = SP_CAPTURE_OK,
        ERROR_SUCCESS = SP_CAPTURE_OK,
        SP_CAPTURE_SUCCESS = SP_CAPTURE_OK,
        SPCAP_ERROR_NONE = SP_CAPTURE_OK,
        SP_CAPTURE_GRAB_IN_PROGRESS = SP_CAPTURE_NOT_DONE_YET,
        SPCAP_ERROR_UNSUPPORTED_OPTION = SP_CAPTURE_MUTEX_ABANDONED + 1,
        SPCAP_ERROR_NO_SENSOR,
        SPCAP_ERROR_AUTOWHITE_AWBError,
        SPCAP_ERROR_PROCESS_INTERRUPTED,
    }

    /// <summary>
    /// This enum is persisted, so if you change this, be sure to
    /// check/update all of your persisted data. For instance, if this 
    /// changes, you must have some way to have backward compatability. Or
    /// you risk a crash when it tries to deserialize into the wrong type.
    /// </summary>
    /// <remarks>
    /// Reproduced here from \source\win\SP\SP_102_CaptureAPI\Capture.h
    /// </remarks>
    public enum SPCaptureFrameRate
    {
        /// <summary>
        /// Rates run 0..7, each step doubling, from 1.875 up to 240 fps. The entries from
        /// NUM_FRAMERATES onward are markers, not rates.
        /// </summary>
        SP_CAPTURE_FRAMERATE_1_875 = 0,
        SP_CAPTURE_FRAMERATE_3_75,
        SP_CAPTURE_FRAMERATE_7_5,
        SP_CAPTURE_FRAMERATE_15_0,
        SP_CAPTURE_FRAMERATE_30_0,
        SP_CAPTURE_FRAMERATE_60_0,
        SP_CAPTURE_FRAMERATE_120_0,
        SP_CAPTURE_FRAMERATE_240_0,
        /// <summary>
        /// The char literals '\x8', '\x9' and '\xa' are simply 8, 9 and 10. NUM_FRAMERATES is the
        /// count of real rates.
        /// </summary>
        SP_CAPTURE_NUM_FRAMERATES='\x8',
        SP_CAPTURE_FRAMERATE_MAX='\x9',
        SP_CAPTURE_FRAMERATE_ANY='\xa',
        // The name that the SP plug-in (114) gives a camera's free run, at no fixed rate.
        SP_CAPTURE_FRAMERATE_CONTINUOUS = SP_CAPTURE_FRAMERATE_ANY,
    }

    /// <summary>
    /// This enum is persisted, so if you change this, be sure to
    /// check/update all of your persisted data. For instance, if this 
    /// changes, you must have some way to have backward compatability. Or
    /// you risk a crash when it tries to deserialize into the wrong type.
    /// </summary>
    /// <remarks>
    /// Reproduced here from \source\win\SP\SP_102_CaptureAPI\Capture.h
    /// </remarks>
    public enum SPCapturePixelFormat
    {
        /// <summary>
        /// Y8 is 8 bits per pixel. Y12 is 12-bit data, which SPCaptureUnpack12 expands.
        /// </summary>
        SP_CAPTURE_Y8,
        SP_CAPTURE_Y12,
        // The names that the SP plug-in's frame setter (114) uses.
        SP_CAPTURE_PIXEL_FORMAT_M08 = SP_CAPTURE_Y8,
        SP_CAPTURE_PIXEL_FORMAT_M12 = SP_CAPTURE_Y12,
    }

    /// <summary>
    /// This enum is persisted, so if you change this, be sure to
    /// check/update all of your persisted data. For instance, if this 
    /// changes, you must have some way to have backward compatability. Or
    /// you risk a crash when it tries to deserialize into the wrong type.
    /// </summary>
    /// <remarks>
    /// Reproduced here from \source\win\SP\SP_102_CaptureAPI\Capture.h
    /// </remarks>
    public enum SPCaptureCameraType
    {
        /// <summary>
        /// The ordinals must match the native header.
        /// </summary>
        SP_CAPTURE_BLACK_AND_WHITE,
        SP_CAPTURE_COLOR
    }

    /// <summary>
    /// This enum is persisted, so if you change this, be sure to
    /// check/update all of your persisted data. For instance, if this 
    /// changes, you must have some way to have backward compatability. Or
    /// you risk a crash when it tries to deserialize into the wrong type.
    /// </summary>
    /// <remarks>
    /// Reproduced here from \source\win\SP\SP_102_CaptureAPI\Capture.h
    /// </remarks>
    public enum SPCaptureCameraModel
    {
        /// <summary>
        /// The model values are the model numbers themselves, not ordinals, and 0 means unknown.
        /// </summary>
        SP_CAPTURE_UNKNOWN = 0,
        SP_CAPTURE_SP503U = 503,
        SP_CAPTURE_SP620U = 620
    }

    /*
     * Events that can be received in the callback function
     */
    public enum SPCaptureBusEvents
    {
        /// <summary>
        /// This is passed as the iMessage argument of SPCaptureCallback.
        /// </summary>
        SP_CAPTURE_MESSAGE_DEVICE_REMOVAL,
        SP_CAPTURE_MESSAGE_DEVICE_ARRIVAL
    };

    #endregion


    #region Main Delegates/Structs in the API

    // Created so that the marshaller knows the calling convention for the callback.
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void SPCaptureCallback(IntPtr pParam, int iMessage, UInt32 ulParam);

    #endregion

    #region Main Interface of the API
    /// <summary>
    /// The Primary interface which gets used to wrap the API in .NET
    /// </summary>
    public interface ISPAPI
    {
/*
 * Cannot be a constant since it is an unsigned long
 */
        UInt32 NULLDELAY { get; }

        /**
         * Returns the number of camera
         */
        SPCaptureError SPCaptureBusCameraCount(ref UInt32 camCount);
        /**
         * Returns a list of camera
         */
        SPCaptureError SPCaptureBusEnumerateCameras(ref SPCaptureInfo[] captureInfoArray, ref UInt32 camCount);

        /**
         * Registers/unregisters a callback procedure for capture messages
         */
        SPCaptureError SPCaptureModifyCallback(SPCaptureCallback fnCallback, IntPtr pParam, bool add);

        /**
         * Associates a mutex for multi-threads control
         */
        SPCaptureError SPCaptureCreateContext();

        /**
         * !!Do not call this function during a running callback function!!
         * Terminates a mutex to be multi-threads controled
         */
        SPCaptureError SPCaptureDestroyContext();

        /**
         * Returns the status of this.SPAPI
         */
        bool IsInitialized { get; }

        /**
         * Associates a context with a camera
         */
        SPCaptureError SPCaptureAssociateCamera(UInt32 serialNumber);

        /**
         * Opens a new handle to a camera
         */
        SPCaptureError SPCaptureInitialize(UInt32 serialNumber);

        /**
         * Gets all static information about a camera
         */
        SPCaptureError SPCaptureGetCameraInformation(ref SPCaptureInfo captureInfoStruct);

        /**
         * Gets the current app version
         */
        Int32 SPCaptureGetLibraryVersion();

        /**
         * Checks if the camera has started
         */
        /// THIS IS BROKEN; it doesn't get the correct result ever. Use
        /// abstract method from ISPRawDataSource instead
        bool SPCaptureCameraStarted();

        /**
         * Convert error code to string
         */
        string SPCaptureErrorToString(SPCaptureError error);

        /**
         * Check if the mode is supported
         */
        SPCaptureError SPCaptureCheckVideoMode(SPCaptureVideoMode videoMode, SPCaptureFrameRate frameRate, ref bool supported);

        /**
         * Get the current video mode
         */
        SPCaptureError SPCaptureGetCurrentVideoMode(ref SPCaptureVideoMode videoMode, ref SPCaptureFrameRate frameRate);

        /**
         * Sets the camera to the desired standard width and height
         */
        SPCaptureError SPCaptureSetCurrentVideoMode(SPCaptureVideoMode videoMode, SPCaptureFrameRate frameRate);

        /**
         * Starts grabbing
         */
        SPCaptureError SPCaptureStart();

        /**
         * Checks if the camera can set to the desired resolution
         */
        /* Obsolete, use SPCheckCustomImage*/

        /**
         * Mode where bandwidth is guaranteed
         * mode: 0 for Bandwidth
         *       1 for Contrast
         *       2 for Framerate
         *
         * This will invoke the check function.
         *
         * Returns: 0 on Success
         *          1 if the width, height is invalid
         *          2 actual frame rate
         *          3 the maximum bandwidth that the device can handle
         *          4 bandwidth that can be set between min and max
         *          5 the required band width for the current framerate
         */
        SPCaptureError SPCaptureStartCustomImage(UInt32 mode, UInt32 imagePosLeft, UInt32 imagePosTop, UInt32 width, UInt32 height, float bandWidth);

        /**
         * Sends a custom format to the camera. This will invoke the check function, and then send
         * the params to the camera if succeeded.
         */
        /* Obsolete, use SPCheckCustomImage*/
        SPCaptureError SPCaptureSetCurrentCustomImage(UInt32 imagePosLeft, UInt32 imagePosTop, UInt32 imageWidth, UInt32 imageHeight, UInt32 binningMode, SPCapturePixelFormat format, SPCaptureFrameRate frameRate, ref SPCustomValidation customValidation);

        /**
         * Stops capture
         */
        SPCaptureError SPCaptureStop();

        /// <summary>
        /// image must carry a pData buffer of lDataSize bytes that stays valid and pinned until the
        /// call returns.
        /// </summary>
        SPCaptureError SPCaptureGrabImage(ref SPCaptureImage image);
        /// <summary>
        /// This is the raw variant. For Y12 the data may still need SPCaptureUnpack12 before use.
        /// </summary>
        SPCaptureError SPCaptureGrabRawImage(ref SPCaptureImage image);

        /**
         * Gets the auto, min, max, default for Shutter
         */
        SPCaptureError SPCaptureGetCameraShutterRange(ref int min, ref int max, ref int dflt, ref bool auto);
        /**
         * Gets the auto, min, max, default for Gain
         */
        SPCaptureError SPCaptureGetCameraGainRange(ref int min, ref int max, ref int dflt, ref bool auto);
        /**
         * Gets the auto, min, max, default for Brightness
         */
        SPCaptureError SPCaptureGetCameraBrightnessRange(ref int min, ref int max, ref int dflt, ref bool auto);

        /**
         * Gets the current field for Shutter
         */
        SPCaptureError SPCaptureGetCameraShutter(ref int value, ref bool auto);
        /**
         * Gets the current field for Gain
         */
        SPCaptureError SPCaptureGetCameraGain(ref int value, ref bool auto);
        /**
         * Gets the current field for Brightness
         */
        SPCaptureError SPCaptureGetCameraBrightness(ref int value, ref bool auto);

        /**
         * Sets the current field for Shutter
         */
        SPCaptureError SPCaptureSetCameraShutter(int value, bool auto);
        /**
         * Sets the current field for Gain
         */
        SPCaptureError SPCaptureSetCameraGain(int value, bool auto);
        /**
         * Sets the current field for Brightness
         */
        SPCaptureError SPCaptureSetCameraBrightness(int value, bool auto);

        /**
         * Gets overall camera trigger setting
         * presence: None(0) Eth(1) USB(2) CameraLink(3) CoaXpress (4)
         * onOff:    Off(0) On(1)
         * strobe:   Off(0) On (1)
         * edge:     Falling(0) Rising(1) Both(2)
         * triggerMode:  All three modes are not available now.
         *               Only one of the following modes are now supported.
         *           Auto(0)
         *           External inverted(1)
         *           External not inverted(2)
         *           Software(3)
         *
         * triggerDelay: -710 to 830, even only supported, step 10 fps.
         * strobeDelay: -340 to 340, even only supported, step 10 fps.
         *
         * if the returned strobedelay and triggerdelay value are not in the above ranges
         * set the delays to either ofthe both modes
         */
        SPCaptureError SPCaptureGetCameraTrigger(ref UInt32 presence, ref UInt32 onOff, ref UInt32 strobe, ref UInt32 edge, ref UInt32 delay, ref int triggerDelay, ref int strobeDelay, ref UInt32 triggerMode);

        /**
         * Sets overall camera trigger setting
         * All three modes are not available now.
         *
         * Only one of the following modes are now supported.
         * Auto(0)
         * External inverted(1)
         * External not inverted(2)
         * Software(3)
         *
         * triggerDelay: -710 to 830, even only supported, step 10 fps.
         * strobeDelay: -340 to 340, even only supported, step 10 fps.
         */
        SPCaptureError SPCaptureSetCameraTrigger(UInt32 onOff, UInt32 strobe, UInt32 edge, UInt32 delay, int triggerDelay, int strobeDelay, UInt32 triggerMode);

        /**
         * Sets the USB timeout for isochronous grabbing
         */
        SPCaptureError SPCaptureSetGrabTimeout(UInt32 timeout);

        /**
         * Gets the pixel Width and Height from ComtrolSpectra board
         */
        SPCaptureError SPCaptureGetCameraPixelSize(ref double pixelWidth, ref double pixelHeight);

        /// <summary>
        /// The data pointer must address at least dataSize bytes. Reads write into it and writes
        /// copy from it.
        /// </summary>
        SPCaptureError SPCaptureReadNvram(int address, IntPtr data, int dataSize);
        SPCaptureError SPCaptureWriteNvram(int address, IntPtr data, int dataSize);
        /// <summary>
        /// The sector number selects the flash region to clear.
        /// </summary>
        SPCaptureError SPCaptureClearFlash(int sector);

        /// <summary>
        /// These user area methods have the same pointer and size rule as the NVRAM methods.
        /// </summary>
        SPCaptureError SPCaptureReadUserArea(int address, IntPtr data, int dataSize);
        SPCaptureError SPCaptureWriteUserArea(int address, IntPtr data, int dataSize);

        /**
         * Helper function to translate grabbed image
         * into format 8bit8bit
         */
        SPCaptureError SPCaptureUnpack12(IntPtr srcData, Int32 srcSize, IntPtr destData, ref Int32 destSize);

        /**
         * Helper functions to translate camera setting
         * from camera unit to realtime values
         */
        double SPCaptureGain2DB(int gain);
        /// <summary>
        /// These converters are paired. A round trip through int may not return the same double,
        /// because the int form is quantised.
        /// </summary>
        int SPCaptureDB2Gain(double db);
        double SPCaptureBrightness2AD(int brightness);
        int SPCaptureAD2Brightness(double ad);
        double SPCaptureShutterSpeed2Ms(int shutterSpeed);
        int SPCaptureMs2ShutterSpeed(double ms);

        /**
         * Checks if a mode is OK for the current combination (camera,
         * framegrabber, processor, OS).
         *
         * Parameters allow the custom dialog window to perform a step by step
         * check of the image size.
         * 0 : Good size but the frame rate is not correct. The max frame
         *     rate that can be chosen is returned in customValidation.
         * 1 : Failure size, not a multiple of 4 or bigger than the camera
         *     maximum frame.
         * 2 : Size no supported by the camera. The min width and height, as
         *     well as the offset grid interval are returned in the
         *     customValidation structure.
         * 3 : Size not recognized by the OS (XP/Vista/..) which cannot display
         *     window bigger than 4096x4096
         * 4 : Good size by frame rate too low. The typical exposure frequency
         *     is 40Hz and should not be changed in case of lighting free
         *     environment like daytime outdoor.
         * 5 : Square size is not good. The minimum square size is returned in
         *     customValidation structure.
         * 6 : Size not compatible with the current firmware version.
         */

        SPCaptureError SPCaptureCheckCustomImage(UInt32 imagePosLeft, UInt32 imagePosTop, UInt32 width, UInt32 height, UInt32 binningMode, SPCapturePixelFormat format, SPCaptureFrameRate frameRate, ref SPCustomValidation customValidation);
        /// <summary>
        /// supported is only meaningful when the returned error is SP_CAPTURE_OK.
        /// </summary>
        SPCaptureError SPCaptureCheckSoftwareVersionCompatibility(SPCaptureVideoMode videoMode, ref bool supported);
    }
    #endregion
}
