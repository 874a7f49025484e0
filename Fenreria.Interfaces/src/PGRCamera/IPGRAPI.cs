/*
 * Wraps the FlyCapture C API behind an interface whose methods each report their outcome as a
 * library error code, so callers compare against FLYCAPTURE_OK or FC2_ERROR_OK. The Flycapture*
 * calls work on an opaque nint context. FlycaptureCreateContext produces that context and
 * FlycaptureDestroyContext releases it. Only the bus camera count and enumeration calls run
 * without a context. The Fc2* calls take no context and pick the camera by its serial number
 * string instead.
 */
using Fenreria.Interfaces.PGRCamera;

namespace Fenreria.Interfaces.PGRCamera;

public interface IPGRAPI
{
    FlyCaptureError FlycaptureBusCameraCount(ref uint puiCount);

    /// <summary>
    /// arInfo is a raw pointer, so the caller allocates and frees the array behind it; puiSize goes
    /// by ref so the call can update the count.
    /// </summary>
    FlyCaptureError FlycaptureBusEnumerateCamerasEx(nint arInfo, ref uint puiSize);

    /// <summary>
    /// The delegate handed over here must stay referenced from managed code while registered, or
    /// the garbage collector may reclaim it while native code still holds its pointer.
    /// </summary>
    FlyCaptureError FlycaptureModifyCallback(nint context, FlyCaptureCallback pfnCallback, nint pParam, bool bAdd);

    FlyCaptureError FlycaptureGetBusSpeed(nint context, out FlyCaptureBusSpeed asyncBusSpeed, out FlyCaptureBusSpeed isochBusSpeed);

    /// <summary>
    /// Takes FlyCaptureFrameRateGetPacketInfo rather than FlyCaptureFrameRate because the former
    /// has an UNUSED slot at 5: 60 fps is 5 in FlyCaptureFrameRate but 6 here, so a plain cast
    /// between them picks the wrong rate.
    /// </summary>
    FlyCaptureError FlycaptureGetPacketInfo(nint context, FlyCaptureVideoMode videoMode, FlyCaptureFrameRateGetPacketInfo frameRate, out FlyCapturePacketInfo pinfo);

    FlyCaptureError FlycaptureGetCameraRegister(nint context, uint ulRegister, out uint pulValue);

    FlyCaptureError FlycaptureSetCameraRegister(nint context, uint ulRegister, uint ulValue);

    /// <summary>
    /// The register address is split into a 16-bit high part and a 32-bit low part.
    /// </summary>
    FlyCaptureError FlycaptureReadRegisterBlock(nint context, ushort usAddrHigh, uint ulAddrLow, out byte[] pulBuffer, uint ulLength);

    FlyCaptureError FlycaptureWriteRegisterBlock(nint context, ushort usAddrHigh, uint ulAddrLow, ref byte[] pulBuffer, uint ulLength);

    FlyCaptureError FlycaptureGetCameraProperty(nint context, FlyCaptureProperty cameraProperty, out int plValueA, out int plValueB, out bool pbAuto);

    FlyCaptureError FlycaptureSetCameraProperty(nint context, FlyCaptureProperty cameraProperty, long lValueA, long lValueB, bool bAuto);

    FlyCaptureError FlycaptureGetCameraPropertyEx(nint context, FlyCaptureProperty cameraProperty, out bool pbOnePush, out bool pbOnOff, out bool pbAuto, out int piValueA, out int piValueB);

    FlyCaptureError FlycaptureSetCameraPropertyEx(nint context, FlyCaptureProperty cameraProperty, bool bOnePush, bool bOnOff, bool bAuto, int iValueA, int iValueB);

    FlyCaptureError FlycaptureGetCameraAbsProperty(nint context, FlyCaptureProperty cameraProperty, out float pfValue);

    FlyCaptureError FlycaptureSetCameraAbsProperty(nint context, FlyCaptureProperty cameraProperty, float fValue);

    FlyCaptureError FlycaptureSetCameraAbsPropertyEx(nint context, FlyCaptureProperty cameraProperty, bool bOnePush, bool bOnOff, bool bAuto, float fValue);

    /// <summary>
    /// The unit name and abbreviation come back as raw pointers to native strings, not managed
    /// strings, and need Marshal conversion to read.
    /// </summary>
    FlyCaptureError FlycaptureGetCameraAbsPropertyRange(nint context, FlyCaptureProperty cameraProperty, out bool pbPresent, out float pfMin, out float pfMax, out nint ppszUnits, out nint ppszUnitAbbr);

    FlyCaptureError FlycaptureGetCameraPropertyRangeEx(nint context, FlyCaptureProperty cameraProperty, out bool pbPresent, out bool pbOnePush, out bool pbReadOut, out bool pbOnOff, out bool pbAuto, out bool pbManual, out int piMin, out int piMax);

    FlyCaptureError FlycaptureSetTrigger(nint context, bool bOnOff, int iPolarity, int iSource, int iMode, int iParameter);

    FlyCaptureError FlycaptureSetStrobe(nint context, int iSource, bool bOnOff, bool bPolarityActiveLow, int iDelay, int iDuration);

    FlyCaptureError FlycaptureCreateContext(out nint pContext);

    FlyCaptureError FlycaptureDestroyContext(nint context);

    FlyCaptureError FlycaptureGetCameraInfo(nint context, out FlyCaptureInfoEx pInfo);

    FlyCaptureError FlycaptureInitialize(nint context, uint busIndex);

    FlyCaptureError FlycaptureInitializePlus(nint context, uint ulBusIndex, uint ulNumBuffers, nint arpBuffers);

    FlyCaptureError FlycaptureQueryCustomImageEx(nint context, uint uiMode, out bool pbAvailable, out uint puiMaxImagePixelsWidth, out uint puiMaxImagePixelsHeight, out uint puiPixelUnitHorz, out uint puiPixelUnitVert, out uint puiOffsetUnitHorz, out uint puiOffsetUnitVert, out uint puiPixelFormats);

    FlyCaptureError FlycaptureCheckVideoMode(nint context, FlyCaptureVideoMode videoMode, FlyCaptureFrameRate frameRate, out bool bSupported);

    FlyCaptureError FlycaptureStart(nint context, FlyCaptureVideoMode videoMode, FlyCaptureFrameRate frameRate);

    FlyCaptureError FlycaptureStartCustomImage(nint context, uint ulMode, uint ulImagePosLeft, uint ulImagePosTop, uint ulWidth, uint ulHeight, float fBandWidth, FlyCapturePixelFormat format);

    FlyCaptureError FlycaptureStartLockNext(nint context, FlyCaptureVideoMode videoMode, FlyCaptureFrameRate frameRate);

    FlyCaptureError FlycaptureStartLockNextCustomImage(nint context, uint ulMode, uint ulImagePosLeft, uint ulImagePosTop, uint ulWidth, uint ulHeight, float fBandWidth, FlyCapturePixelFormat format);

    /// <summary>
    /// The returned FlyCaptureImagePlus carries uiBufferIndex, the same kind of index that
    /// FlycaptureUnlock takes to give the buffer back.
    /// </summary>
    FlyCaptureError FlycaptureLockNext(nint context, out FlyCaptureImagePlus pimage);

    FlyCaptureError FlycaptureUnlock(nint context, uint ulBufferIndex);

    FlyCaptureError FlycaptureGrabImage2(nint context, out FlyCaptureImage pimage);

    FlyCaptureError FlycaptureStop(nint context);

    /// <summary>
    /// These return FlyCapture2Error, whose numbering differs from FlyCaptureError after 0.
    /// FLYCAPTURE_NOT_IMPLEMENTED is 4 while FC2_ERROR_NOT_IMPLEMENTED is 2, so casting one enum to
    /// the other changes the meaning.
    /// </summary>
    FlyCapture2Error Fc2GetFormat7Configuration(string serialNumber, out FlyCapture2ImageSettings imageSettings, out uint packetSize, out float percentage);

    FlyCapture2Error Fc2SetFormat7Configuration(string serialNumber, ref FlyCapture2ImageSettings imageSettings);

    FlyCapture2Error Fc2RegisterCallback(FlyCapture2Callback pfnCallback, fc2BusCallbackType callbackType, nint pParam);
}
