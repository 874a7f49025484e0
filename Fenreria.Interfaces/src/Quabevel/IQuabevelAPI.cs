using System;
using System.Collections.Generic;

namespace Fenreria.Interfaces.Quabevel
{
    //
    // These interfaces will mirror core this library functions but abstract
    // or reduce the complexity to make testing easier.   External Dependencies
    // that are at the mercy of random failure need to be separated and abstracted
    // or they can become a nightmare.   Time a real time camera is involved in
    // a framework that is hard to test.
    //

    public interface IQuabevelAPI : IQuabevelAPIValues, IQuabevelAPIAM, IPhosphorCoated
    {
        // Once propagated by Camera Discovery not a part of this interface from the this point on
        // lie camera discovery (init) related features or issues and is a part of a camera configuration.

        uint LucamNumCameras();

        /// <summary>
        /// versionsArray is passed by ref so the implementation may fill or replace it; arrayCount
        /// gives the room the caller allows.
        /// </summary>
        uint LucamEnumCameras(ref LucamVersion[] versionsArray, uint arrayCount);

        /// <summary>
        /// The returned handle is a raw pointer; its lifetime ends with LucamCameraClose, which
        /// takes no handle, so only one camera is open per instance.
        /// </summary>
        IntPtr LucamCameraOpen(uint cameraNum);

        bool LucamCameraClose();

        bool LucamCameraReset();

        bool LucamQueryVersion(out LucamFormattedVersion fVersion);

        /// <summary>
        /// Returns a double while LucamSetProperty takes a float, so a value read and written back
        /// may lose precision.
        /// </summary>
        double LucamGetProperty(LucamCameraProperties property);

        LucamCameraPropFlags LucamGetPropertyFlag(LucamCameraProperties property);

        /// <summary>
        /// flags travel with the value; LucamGetPropertyFlag reads them back per property.
        /// </summary>
        bool LucamSetProperty(
            LucamCameraProperties property,
            float value, 
            LucamCameraPropFlags flags);

        /// <summary>
        /// Gives the limits a LucamSetProperty value should stay within.
        /// </summary>
        LucamPropRange LucamPropertyRange(LucamCameraProperties property);

        uint LucamReadRegister(
            uint address,
            uint numReg);

        bool LucamWriteRegister(
            uint address,
            uint numReg,
            uint value);

        // Frame Format.
        bool LucamGetFormat(
            ref LucamFrameFormat format,
            out double frameRate);

        bool LucamSetFormat(
            LucamFrameFormat format, 
            double frameRate);

        /// <summary>
        /// Returns a List, so an empty list means no rates were reported.
        /// </summary>
        List<double> LucamEnumAvailableFrameRates();

        bool LucamStreamVideoControl(LucamStreamingVideoModes mode);

        /// <summary>
        /// The buffer pointer is passed by ref; the caller supplies or receives unmanaged memory
        /// that the GC does not track.
        /// </summary>
        bool LucamTakeVideo(
            ref IntPtr data); //buffer

        // FAST FRAMES (With Trigger)
        bool LucamEnableFastFrames(
             LucamSnapShot snapShotSettings);
        bool LucamTakeFastFrame(
            ref IntPtr data);
        bool LucamCancelTakeFastFrame();
        bool LucamDisableFastFrames();

        bool LucamTriggerFastFrame();

        // Octoplus (Not Used in this library)
        bool LucamPermanentBufferRead(int offset, ref byte[] buff);
        bool LucamPermanentBufferWrite(byte[] buff, int offset);

        /// <summary>
        /// Pixel depth comes back as an out value; the bool reports success.
        /// </summary>
        bool LucamGetTruePixelDepth(out uint pixelDepth); 

        // Diagnostic
        LucamCameraError LucamGetLastErrorForCamera();

        //
        // Extra Interface Methods -- not in the core Quabevel Library.
        //
        IntPtr LucamRegisterEventNotification(
            LucamRegisteredEventFlags eventId,
            IntPtr eventHdl);
               
        bool LucamUnregisterEventNotification(IntPtr apiEventHdl);
        
        // detect which camera model
        LucamModel GetLucamModel();

        bool LucamRunning { get; }
    }
}
