using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading;

#pragma warning disable 1591 // Ignore missing headers
namespace Talnezo.Xeneth
{
    /// <summary>
    /// Owns one native camera handle. A handle of zero means no open connection, and every instance
    /// method except Open and Close throws InvalidHandleXenethException while it is zero.
    /// </summary>
    public class XCamera
    {
        /// <summary>
        /// Zero means closed. Open refuses to run while it is non-zero, so Close must come first
        /// before a reopen.
        /// </summary>
        public uint XCHANDLE { get; private set; }                  // Xeneth API handle
        public string CameraName { get; private set; }              // Camera name in the format cameraname (current ip address)
        /// <summary>
        /// Handed to the native side at Open and kept here, which holds a managed reference to the
        /// delegate for as long as this object lives.
        /// </summary>
        public XStatusCallback StatusCallback { get; private set; } // Camera status callback function
        public IntPtr UserData { get; private set; }                // Pointer to user definable data that is returned by the the camera status callback

                                                                    // Properties
        public uint Width { get { return GetWidth(); } }             // Get current active ROI width
        public uint Height { get { return GetHeight(); } }           // Get current active ROI height
        public uint MaxWidth { get { return GetMaxWidth(); } }       // Get full width
        public uint MaxHeight { get { return GetMaxHeight(); } }     // Get full height
        public bool Capturing { get { return IsCapturing(); } }      // Indicates image capture status
        /// <summary>
        /// Reading this on a closed camera throws instead of returning false.
        /// </summary>
        public bool Initialised { get { return IsInitialised(); } }  // Wheter camera handle is initialised
        public FrameType FrameType { get { return GetFrameType(); } }
        public uint FrameSize { get { return GetFrameSize(); } }     // Returns frame size
        public uint FrameCount { get { return GetFrameCount(); } }   // Retrieves the number of frames in structure
        public double FrameRate { get { return GetFrameRate(); } }   // Returns frame rate
        /// <summary>
        /// Setting this goes through SetColourMode, which ignores any error the native call
        /// returns.
        /// </summary>
        public ColourMode ColourMode { get { return GetColourMode(); } set { SetColourMode(value); } }

        public byte BitSize { get { return GetBitSize(); } }         // Bit resolution of raw data
        public uint MaxValue { get { return GetMaxValue(); } }       // Max value of raw data
        public int PropertyCount { get { return GetPropertyCount(); } }     // Retrieve available properties from a camera
        public uint FrameFooterLength { get { return GetFrameFooterLength(); } }    // Gets byte size of frame footer
    
        #region Constructors and device list

        // Utility
        private void HandleErrorValue(XErrorCodes errorCode)
        {
            // Every case in this switch only builds text. The throw below depends on the code
            // alone, so a code missing from the switch still throws, with an empty message.
            string message = "";
            switch (errorCode)
            {
                case XErrorCodes.Ok:
                    message = "Success";
                    break;
                case XErrorCodes.Dirty:
                    message = "Internal";
                    break;
                case XErrorCodes.Bug:
                    message = "Generic";
                    break;
                case XErrorCodes.NoInit:
                    message = "Camera was not successfully initialized";
                    break;
                case XErrorCodes.LogicLoadFailed:
                    message = "Invalid logic file";
                    break;
                case XErrorCodes.InterfacError:
                    message = "Interface error";
                    break;
                case XErrorCodes.OutOfRange:
                    message = "Provided value is incapable of being produced by the hardware";
                    break;
                case XErrorCodes.NotSupported:
                    message = "Functionality not supported by this camera";
                    break;
                case XErrorCodes.NotFound:
                    message = "File or data not found.";
                    break;
                case XErrorCodes.FilterDone:
                    message = "Filter has finished processing, and will be removed";
                    break;
                case XErrorCodes.NoFrame:
                    message = "A frame was requested by calling GetFrame, but none was available";
                    break;
                case XErrorCodes.SaveError:
                    message = "Couldn't save to file";
                    break;
                case XErrorCodes.Mismatched:
                    message = "Buffer size mismatch";
                    break;
                case XErrorCodes.Busy:
                    message = "The API can not read a temperature because the camera is busy";
                    break;
                case XErrorCodes.InvalidHandle:
                    message = "An unknown handle was passed to the C API";
                    break;
                case XErrorCodes.Timeout:
                    message = "Operation timed out";
                    break;
                case XErrorCodes.Framegrabber:
                    message = "Frame grabber error";
                    break;
                case XErrorCodes.NoConversion:
                    message = "GetFrame could not convert the image data to the requested format";
                    break;
                case XErrorCodes.FilterSkipFrame:
                    message = "Filter indicates the frame should be skipped.";
                    break;
                case XErrorCodes.WrongVersion:
                    message = "Version mismatch";
                    break;
                case XErrorCodes.PacketError:
                    message = "The requested frame cannot be provided because at leat one packet has been lost";
                    break;
                case XErrorCodes.WrongFormat:
                    message = "The emissivity map you tried to set should be a 16 bit grayscale png";
                    break;
                case XErrorCodes.WrongSize:
                    message = "The emissivity map you tried to set has the wrong dimensions (w,h)";
                    break;
                case XErrorCodes.Capstop:
                    message = "Internal";
                    break;
            }
            // Ok is the only value that returns quietly. NoFrame, FilterDone and FilterSkipFrame
            // throw like any other code, so a caller that treats one of them as a normal result
            // must check for it before calling here.
            if (errorCode != XErrorCodes.Ok)
            {
                throw new XenethException(message, errorCode);
            }
        }

        // Functions
        public static void GetDeviceList(StringBuilder list)
        {
            // The buffer's Capacity is passed as its length. The caller sets the capacity, which
            // limits how much of the list can come back. Any error returned here is ignored.
            NativeMethods.XC_GetDeviceList(list, list.Capacity);
        }

        // Constructors
        public XCamera(string cameraName)
        {
            // A null or empty name is rejected before any native call, so no handle is ever opened
            // for it.
            if (string.IsNullOrEmpty(cameraName))
            {
                // The same exception type is used for an empty string as for null.
                throw new ArgumentNullException("cameraName");
            }
            this.XCHANDLE = 0;
            this.CameraName = cameraName;
            this.StatusCallback = null;
            // The constructor opens the camera at once. A failed open throws, so no instance is
            // returned in that case.
            Open();
        }

        /// <summary>
        /// The callback is handed to the native open. Any error the callback returns goes back to
        /// the native side.
        /// </summary>
        public XCamera(string cameraName, XStatusCallback callback)
        {

            if (string.IsNullOrEmpty(cameraName))
            {
                throw new ArgumentNullException("cameraName");
            }
            this.XCHANDLE = 0;
            this.CameraName = cameraName;
            this.StatusCallback = callback;
            Open();
        }

        /// <summary>
        /// The user pointer is handed back unchanged to the status callback. The other constructors
        /// leave it as IntPtr.Zero.
        /// </summary>
        public XCamera(string cameraName, XStatusCallback callback, IntPtr user)
        {
            if (string.IsNullOrEmpty(cameraName))
            {
                throw new ArgumentNullException("cameraName");
            }
            this.XCHANDLE = 0;
            this.CameraName = cameraName;
            this.StatusCallback = callback;
            this.UserData = user;
            Open();
        }

        #endregion Constructors

        #region Camera Open / close

        // Summary:
        //     Initialises a camera so it can be used.
        public void Open()
        {
            // Guards against opening a second native handle over a live one, which would lose the
            // first handle without closing it.
            if (this.XCHANDLE > 0u)
            {
                throw new XenethException("Handle to camera still open, close the connection first.",
                    XErrorCodes.InvalidHandle);
            }
            // The callback and user data are fixed at open time. Changing them requires Close and
            // then Open.
            this.XCHANDLE = NativeMethods.XC_OpenCamera(this.CameraName, this.StatusCallback, this.UserData);
            // A zero handle from the native open means failure, and the field stays zero, so the
            // object remains closed.
            if (this.XCHANDLE <= 0u)
            {
                throw new XenethException(string.Format("Could not open connection to '{0}'", this.CameraName),
                    XErrorCodes.NoInit);
            }
        }

        // Summary:
        //     Closes the camera and frees all resources associated with this camera.
        public void Close()
        {
            // Calling Close twice does nothing the second time, because a zero handle skips the
            // native call.
            if (this.XCHANDLE != 0)
            {
                NativeMethods.XC_CloseCamera(this.XCHANDLE);
            }
            // The field is cleared even when it was already zero, so Open can always run after
            // Close.
            this.XCHANDLE = 0;
        }

        /// <summary>
        /// Returns wheter the camera connection has been initialised (true) or not (false).
        /// </summary>
        /// <returns>bool</returns>
        public bool IsInitialised()
        {
            if (this.XCHANDLE == 0)
            {
                throw new InvalidHandleXenethException();
            }
            return NativeMethods.XC_IsInitialised(this.XCHANDLE);
        }
        #endregion Camera open / close


        #region Camera maintenance

        // Summary:
        //     Returns the width of the active ROI.
        public uint GetWidth()
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            return NativeMethods.XC_GetWidth(this.XCHANDLE);
        }

        // Summary:
        //     Returns the height of the active ROI.
        public uint GetHeight()
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            return NativeMethods.XC_GetHeight(this.XCHANDLE);
        }

        // Summary:
        //     Returns the full with of the image (if windowing has taken place).
        public uint GetMaxWidth()
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            return NativeMethods.XC_GetMaxWidth(this.XCHANDLE);
        }

        // Summary:
        //     Returns the full height of the image (if windowing has taken place).
        public uint GetMaxHeight()
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            return NativeMethods.XC_GetMaxHeight(this.XCHANDLE);
        }

        // Summary:
        //     Determines status of image capture.
        public bool IsCapturing()
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            return NativeMethods.XC_IsCapturing(this.XCHANDLE);
        }

        // Summary:
        //     Starts capturing image(s).
        public void StartCapture()
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            // Error codes from start and stop go through HandleErrorValue, so any non-Ok result
            // throws.
            HandleErrorValue(NativeMethods.XC_StartCapture(this.XCHANDLE));
        }

        // Summary:
        //     Stops capturing image(s).
        public void StopCapture()
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            HandleErrorValue(NativeMethods.XC_StopCapture(this.XCHANDLE));
        }
        #endregion Camera maintenance

        #region Frame processing

        // Summary:
        //     Adds an image filter to the camera filter queue for processing
        //     the frames.
        //
        // Parameters:
        //   flt:
        //     An image filter function.
        //
        //   parameter:
        //     A variable that will be passed to the image filter callback
        //     function.
        //
        // Returns:
        //     If there are no errors, this function will return a filter
        //     handle. This handle can be used to access the filter at a later
        //     time.
        public uint AddImageFilter(XImageFilter flt, IntPtr parameter)
        {
            // The returned id is the only way to reach this filter later, through MsgImageFilter,
            // RemImageFilter, PriImageFilter or IsFilterRunning. The delegate passed in must stay
            // referenced by the caller for as long as the filter is queued.
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            return NativeMethods.XC_AddImageFilter(this.XCHANDLE, flt, parameter);
        }

        // Summary:
        //     Sends a message to an image filter in the image filter queue.
        //
        // Parameters:
        //   filterId:
        //     The filter to which this message is directed. This is the same
        //     handle that AddImageFilter returns.
        //
        //   msg:
        //     The message.
        //
        //   messageParameter:
        //     An optional parameter for this message. The content is message
        //     specific. If no parameter is passed to it, pass Zero.
        public void MsgImageFilter(uint filterId, XFilterMessage msg, IntPtr messageParameter)
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            HandleErrorValue(NativeMethods.XC_MsgImageFilter(this.XCHANDLE, filterId, msg, messageParameter));
        }

        // Summary:
        //     Removes a filter from the image filter queue.
        //
        // Parameters:
        //   filterId:
        //     The filter to which this message is directed. This is the same
        //     handle that AddImageFilter returns.
        public void RemImageFilter(uint filterId)
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            // The native return value is dropped, so removing an unknown id never throws.
            NativeMethods.XC_RemImageFilter(this.XCHANDLE, filterId);
        }

        // Summary:
        //     Changes the priority of a filter in the image filter queue.
        //
        // Parameters:
        //   filterId:
        //     The filter to which this message is directed. This is the same
        //     handle that AddImageFilter returns.
        //
        //   priority:
        //     The priority. Use negative values to give a filter a higher
        //     priority.
        public void PriImageFilter(uint filterId, int priority)
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            // Negative values raise the priority. The native return value is dropped.
            NativeMethods.XC_PriImageFilter(this.XCHANDLE, filterId, priority);
        }

        // Summary:
        //     Determines if the filter queue is currently being run.
        //
        // Parameters:
        //   filterId:
        //     The filter to which this message is directed. This is the same
        //     handle that AddImageFilter returns.
        //
        // Returns:
        //     TRUE if the queue is being run, FALSE if not.
        public bool IsFilterRunning(uint filterId)
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            return NativeMethods.XC_IsFilterRunning(this.XCHANDLE, filterId);
        }

        // Summary:
        //     Renders last received and processed image to some medium.
        //
        // Parameters:
        //   deviceContext:
        //     A platform-dependent variable. On Windows, it is a HDC
        //     returned by GetDC or BeginPaint on a control of a window.
        //
        //   x:
        //     The x-coordinate of the upper-left corner of the destination
        //     rectangle in logical units.
        //
        //   y:
        //     The y-coordinate of the upper-left corner of the destination
        //     rectangle in logical units.
        //
        //   width:
        //     The width, in logical units, of the source and destination
        //     rectangle.
        //
        //   height:
        //     The height, in logical units, of the source and destination
        //     rectangle.
        //
        //   type:
        //     An element of the BlitType enumeration.
        public void Blit(IntPtr deviceContext, int x, int y, int width, int height, BlitType type)
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            // Width and height describe both the source and the destination rectangle. The native
            // return value is dropped.
            NativeMethods.XC_Blit(this.XCHANDLE, deviceContext, x, y, width, height, type);
        }
        #endregion Frame processing

        #region Image Properties

        // Summary:
        //     Sets the colour mode.
        //
        // Parameters:
        //   mode:
        //     The colour mode. To combine several settings, do a bitwise OR.
        public void SetColourMode(ColourMode mode)
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            // The flags can be combined, for example Mode16 | Invert gives 257.
            NativeMethods.XC_SetColourMode(this.XCHANDLE, mode);
        }

        // Summary:
        //     Returns the colour mode.
        public ColourMode GetColourMode()
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            return NativeMethods.XC_GetColourMode(this.XCHANDLE);
        }

        // Summary:
        //     Enables or disables a false color profile.
        //
        // Parameters:
        //   filename:
        //     A path to the false color profile, or an empty string to disable.
        public void LoadColourProfile(string filename)
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            // An empty string disables the false colour profile instead of loading a file.
            HandleErrorValue(NativeMethods.XC_LoadColourProfile(this.XCHANDLE, filename));
        }
        #endregion Image Properties


        #region Frame retrieval and access

        // Summary:
        //     Returns the frame type to which frames will be converted to by
        //     calling the GetFrame function.
        //
        // Returns:
        //     A frame type.
        public FrameType GetFrameType()
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            return NativeMethods.XC_GetFrameType(this.XCHANDLE);
        }

        // Summary:
        //     Returns the number of bytes needed to hold the frame data and the
        //     footer.
        public uint GetFrameSize()
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            // This size includes the footer, so it is the buffer size to use for a frame fetched
            // together with its footer.
            return NativeMethods.XC_GetFrameSize(this.XCHANDLE);
        }

        // Summary:
        //     Returns the bit resolution of the raw data.
        public byte GetBitSize()
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            return NativeMethods.XC_GetBitSize(this.XCHANDLE);
        }

        // Summary:
        //     Returns the largest value that can be represented with GetBitSize
        //     bits.
        public uint GetMaxValue()
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            return NativeMethods.XC_GetMaxValue(this.XCHANDLE);
        }

        // Summary:
        //     Returns a pointer to the working frame of the image filter queue.
        //
        // Returns:
        //     A pointer to a frame.
        public IntPtr GetFilterFrame()
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            // The pointer is owned by the native filter queue. This method never frees it.
            return NativeMethods.XC_GetFilterFrame(this.XCHANDLE);
        }

        // Summary:
        //     Retrieves a frame from the camera.
        //
        // Parameters:
        //   type:
        //     The frame type you want after the conversion is done. Most
        //     plugins support Native, Gray8Bpp, and Gray16Bpp. To get a color
        //     image back, use 32Bpp.
        //
        //   flags:
        //     Optional flags. The flags are described in the enum
        //     XGetFrameFlags. Combine flags with a regular OR.
        //
        //   buffer:
        //     A chunk of memory this function will write the frame data to.
        //
        // Returns:
        //     TRUE if there were no errors, FALSE if an XERR_NO_FRAME error
        //     occurred.
        public bool GetFrame(FrameType type, XGetFrameFlags flags, IntPtr buffer, uint size)
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            // The buffer must hold at least size bytes. The native side writes up to that many
            // bytes into it.
            XErrorCodes lastError = NativeMethods.XC_GetFrame(this.XCHANDLE, type, flags, buffer, size);

            // NoFrame is reported as false, not as an exception, so callers can poll without
            // catching. Other codes throw, and the return after the throw is never reached.
            if (lastError == XErrorCodes.NoFrame)
            {
                return false;
            }
            else if (lastError == XErrorCodes.Ok)
            {
                return true;
            }
            else
            {
                HandleErrorValue(lastError);
                return false;
            }
        }

        // Summary:
        //     Retrieves a frame from the camera.
        //
        // Parameters:
        //   type:
        //     The frame type you want after the conversion is done. Most
        //     plugins support Native, Gray8Bpp, and Gray16Bpp. To get a color
        //     image back, use 32Bpp.
        //
        //   buffer:
        //     An ushort array this function writes the frame data to
        public void GetFrame(FrameType type, XGetFrameFlags flags, ushort[] buffer, uint size)
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            // The array overloads have no NoFrame special case, so an empty queue throws
            // XenethException here. The size argument is not checked against the array length in
            // this wrapper.
            HandleErrorValue(NativeMethods.XC_GetFrame(this.XCHANDLE, type, flags, buffer, size));
        }


        // Summary:
        //     Retrieves a frame from the camera.
        //
        // Parameters:
        //   type:
        //     The frame type you want after the conversion is done. Most
        //     plugins support Native, Gray8Bpp, and Gray16Bpp. To get a color
        //     image back, use 32Bpp.
        //
        //   buffer:
        //     An uint array this function writes the frame data to
        public void GetFrame(FrameType type, XGetFrameFlags flags, uint[] buffer, uint size)
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            HandleErrorValue(NativeMethods.XC_GetFrame(this.XCHANDLE, type, flags, buffer, size));
        }

        // Summary:
        //     Retrieves a frame from the camera.
        //
        // Parameters:
        //   type:
        //     The frame type you want after the conversion is done. Most
        //     plugins support Native, Gray8Bpp, and Gray16Bpp. To get a color
        //     image back, use 32Bpp.
        //
        //   buffer:
        //     An int array this function writes the frame data to
        public void GetFrame(FrameType type, XGetFrameFlags flags, int[] buffer, uint size)
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            HandleErrorValue(NativeMethods.XC_GetFrame(this.XCHANDLE, type, flags, buffer, size));
        }


        // Summary:
        //     Returns the frame count. This is the total number of frames
        //     captured.
        public uint GetFrameCount()
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            return NativeMethods.XC_GetFrameCount(this.XCHANDLE);
        }

        // Summary:
        //     Returns the current frame rate. This value is a rolling average,
        //     representing the average frame rate over the past 5-ish seconds.
        public double GetFrameRate()
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            // The value is a rolling average over the last few seconds, so it lags behind sudden
            // changes in rate.
            return NativeMethods.XC_GetFrameRate(this.XCHANDLE);
        }

        // Summary:
        //     Saves the current image in the frame grabber's internal frame
        //     buffer to a file on disk. Usually, that buffer will contain the
        //     last captured image, but if plugins are active the buffer may
        //     contain something else.
        //
        // Parameters:
        //   filename:
        //     A filename. The file format (XRAW, TIFF, PNG, PGM, ...) is
        //     determined from it's extension.
        //
        //   flags:
        //     Flags, currently only the '4Bpp' flag is supported. When this
        //     flag is given, 4 times the data will be written (this applies
        //     mostly to 8 bit cameras).
        public void SaveData(string filename, uint flags)
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            // The file format follows from the extension of filename.
            HandleErrorValue(NativeMethods.XC_SaveData(this.XCHANDLE, filename, flags));
        }

        // Summary:
        //     Loads a settings file pertaining to the camera's configuration,
        //     and not involving windowing, filtering, binning or colouring.
        //
        // Parameters:
        //   filename:
        //     The XML configuration file.
        public void LoadSettings(string filename)
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            HandleErrorValue(NativeMethods.XC_LoadSettings(this.XCHANDLE, filename));
        }

        // Summary:
        //     Loads correction data.
        //
        // Parameters:
        //   filename:
        //     The correction data file.
        //
        //   flags:
        //     One or more flags (defined in enum)
        public void LoadCalibration(string filename, XLoadCalibrationFlags flags)
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            HandleErrorValue(NativeMethods.XC_LoadCalibration(this.XCHANDLE, filename, flags));
        }

        // Summary:
        //     Saves all relevant settings to the XML configuration file.
        //     Existing settings are overwritten.
        //
        // Parameters:
        //   filename:
        //     Output XML configuration file
        public void SaveSettings(string filename)
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            HandleErrorValue(NativeMethods.XC_SaveSettings(this.XCHANDLE, filename));
        }

        // Summary:
        //     Gets an appropriate path for opening/saving files
        //     SdkResources and Xeneth correspond to the root installation
        //     directory.
        //
        // Parameters:
        //   directoryCode:
        //     The directory you want to use.
        //
        //   path:
        //     A buffer allocated by the caller.
        //
        //   maximumLength:
        //     The maximum length (in bytes) that may be written to 'path'.
        public void GetPath(XDirectories directoryCode, StringBuilder path, int maximumLength)
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            // maximumLength is passed as given and is not checked against the capacity of path.
            HandleErrorValue(NativeMethods.XC_GetPath(this.XCHANDLE, directoryCode, path, maximumLength));
        }

        #endregion Frame retrieval and access

        #region Camera properties

        // Summary:
        //     Retrieve available properties from a camera.
        //
        // Returns:
        //     The number of properties available.
        public int GetPropertyCount()
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            return NativeMethods.XC_GetPropertyCount(this.XCHANDLE);
        }

        // Summary:
        //     Retrieve a property name.
        //
        // Parameters:
        //   index:
        //     The index of the property for which to return the name.
        //
        //   propertyName:
        //     A buffer in which the name is saved.
        //
        //   maximumLength:
        //     The size of the buffer 'propertyName'.
        public void GetPropertyName(int index, ref string propertyName, int maximumLength)
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            // The buffer is sized to maximumLength so the native write fits inside it. A name
            // longer than that is cut off or reported as an error by the native side.
            StringBuilder name = new StringBuilder(maximumLength);
            HandleErrorValue(NativeMethods.XC_GetPropertyName(this.XCHANDLE, index, name, maximumLength));
            propertyName = name.ToString();
        }

        // Summary:
        //     Retrieve the range of a property as a string.
        //
        // Parameters:
        //   propertyName:
        //     A property name.
        //
        //   propertyRange:
        //     A buffer in which the property range is saved, in a string
        //     representation.
        //
        //   maximumLength:
        //     The size of the buffer that the camera should write to. Ditto.
        public void GetPropertyRange(string propertyName, ref string propertyRange, int maximumLength)
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            StringBuilder value = new StringBuilder(maximumLength);
            HandleErrorValue(NativeMethods.XC_GetPropertyRange(this.XCHANDLE, propertyName, value, maximumLength));
            propertyRange = value.ToString();
        }

        // Summary:
        //     Retrieve the range of a property as long integers.
        //
        // Parameters:
        //   propertyName:
        //     A property name.
        //
        //   low:
        //     A variable where the lowest value will be written to.
        //
        //   high:
        //     A variable where the highest value will be written to.
        public void GetPropertyRangeL(string propertyName, ref long low, ref long high)
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            // low and high are written only by the native call. Their values before the call are
            // sent across as inputs, and after a thrown error their contents are not defined.
            HandleErrorValue(NativeMethods.XC_GetPropertyRangeL(this.XCHANDLE, propertyName, ref low, ref high));
        }

        // Summary:
        //     Retrieve the range of a property as double values.
        //
        // Parameters:
        //   propertyName:
        //     A property's name.
        //
        //   low:
        //     A variable where the lowest value will be written to.
        //
        //   high:
        //     A variable where the highest value will be written to.
        public void GetPropertyRangeF(string propertyName, ref double low, ref double high)
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            HandleErrorValue(NativeMethods.XC_GetPropertyRangeF(this.XCHANDLE, propertyName, ref low, ref high));
        }

        // Summary:
        //     Retrieve the type of a property.
        //
        // Parameters:
        //   propertyName:
        //     The name of the property.
        //
        //   propertyType:
        //     A variable into which the type of the property has to be
        //     written. This is a combination of an XPropType enum and RO/RW
        //     attribute.
        public void GetPropertyType(string propertyName, ref XPropType propertyType)
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            // The returned value mixes a base type in the low byte with attribute bits. Mask it
            // with XPropType.BaseMask and XPropType.AttrMask before comparing.
            HandleErrorValue(NativeMethods.XC_GetPropertyType(this.XCHANDLE, propertyName, ref propertyType));
        }

        // Summary:
        //     Gets the category of a property.
        //
        // Parameters:
        //   propertyName:
        //     The name of the property.
        //
        //   category:
        //     A variable into which the category of the property has to be
        //     written.
        public void GetPropertyCategory(string propertyName, ref string category, int maximumLength)
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            StringBuilder value = new StringBuilder(maximumLength);
            HandleErrorValue(NativeMethods.XC_GetPropertyCategory(this.XCHANDLE, propertyName, value, maximumLength));
            category = value.ToString();
        }

        // Summary:
        //     Gets the engineering unit of a property.
        //
        // Parameters:
        //   propertyName:
        //     The name of the property.
        //
        //   propertyUnit:
        //     A variable into which the property unit has to be written.
        public void GetPropertyUnit(string propertyName, ref string propertyUnit, int maximumLength)
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            StringBuilder unit = new StringBuilder(maximumLength);
            HandleErrorValue(NativeMethods.XC_GetPropertyUnit(this.XCHANDLE, propertyName, unit, maximumLength));
            propertyUnit = unit.ToString();
        }

        // Summary:
        //     Assigns a new value to a property.
        //
        // Parameters:
        //   propertyName:
        //     A property name.
        //
        //   propertyValue:
        //     The new value for that property. If the property to set has an
        //     engineering unit, propertyUnit is ignored.
        //
        //   propertyUnit:
        //     The requested unit (optional).
        public void SetPropertyValue(string propertyName, string propertyValue, string propertyUnit)
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            // propertyUnit is ignored when the property already has an engineering unit.
            HandleErrorValue(NativeMethods.XC_SetPropertyValue(this.XCHANDLE, propertyName, propertyValue, propertyUnit));
        }

        // Summary:
        //     Assigns a new value to a property.
        //
        // Parameters:
        //   propertyName:
        //     A property name.
        //
        //   propertyValue:
        //     The new value for that property. If the property to set has an
        //     engineering unit, propertyUnit is ignored.
        //
        //   propertyUnit:
        //     The requested unit (optional).
        public void SetPropertyValueL(string propertyName, long propertyValue, string propertyUnit)
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            HandleErrorValue(NativeMethods.XC_SetPropertyValueL(this.XCHANDLE, propertyName, propertyValue, propertyUnit));
        }

        // Summary:
        //     Assigns a new value to a property.
        //
        // Parameters:
        //   propertyName:
        //     A property name.
        //
        //   propertyValue:
        //     The new value for that property. If the property to set has an
        //     engineering unit, propertyUnit is ignored.
        //
        //   propertyUnit:
        //     The requested unit (optional).
        public void SetPropertyValueF(string propertyName, double propertyValue, string propertyUnit)
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            HandleErrorValue(NativeMethods.XC_SetPropertyValueF(this.XCHANDLE, propertyName, propertyValue, propertyUnit));
        }

        // Summary:
        //     Assigns a BLOB to a property. The camera will make a copy of the
        //     supplied value. There is no support in Xeneth for writing part of
        //     the data or breaking it up in multiple buffers. This also means
        //     that you will need one unused blob property for every 4K of data
        //     you need to store.
        //
        // Parameters:
        //   propertyName:
        //     A property name.
        //
        //   propertyValue:
        //     A buffer holding a BLOB. The supplied data may contain NULLs.
        //
        //   maximumLength:
        //     The number of octets 'propertyValue' may take.
        public void SetPropertyBlob(string propertyName, string propertyValue, uint maximumLength)
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            // The value is marshalled as a string, so its bytes follow the string marshalling of
            // the declaration, even though a blob may contain NUL characters.
            HandleErrorValue(NativeMethods.XC_SetPropertyBlob(this.XCHANDLE, propertyName, propertyValue, maximumLength));
        }

        // Summary:
        //     Get the value of the property.
        //
        // Parameters:
        //   propertyName:
        //     A property name.
        //
        //   propertyValue:
        //     An existing variable where the new value for that property will
        //     be written to.
        //
        //   maximumLength:
        //     The size of the variable 'propertyValue'.
        public void GetPropertyValue(string propertyName, ref string propertyValue, int maximumLength)
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            StringBuilder value = new StringBuilder(maximumLength);
            HandleErrorValue(NativeMethods.XC_GetPropertyValue(this.XCHANDLE, propertyName, value, maximumLength));
            propertyValue = value.ToString();
        }

        // Summary:
        //     Get the value of the property.
        //
        // Parameters:
        //   propertyName:
        //     A property name.
        //
        //   propertyValue:
        //     An existing variable where the new value for that property will
        //     be written to.
        public void GetPropertyValueL(string propertyName, ref long propertyValue)
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            HandleErrorValue(NativeMethods.XC_GetPropertyValueL(this.XCHANDLE, propertyName, ref propertyValue));
        }

        // Summary:
        //     Get the value of the property.
        //
        // Parameters:
        //   propertyName:
        //     A property name.
        //
        //   propertyValue:
        //     An existing variable where the new value for that property will
        //     be written to.
        public void GetPropertyValueF(string propertyName, ref double propertyValue)
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            HandleErrorValue(NativeMethods.XC_GetPropertyValueF(this.XCHANDLE, propertyName, ref propertyValue));
        }

        // Summary:
        //     Retrieves a BLOB.
        //
        // Parameters:
        //   propertyName:
        //     A property name.
        //
        //   propertyValue:
        //     An existing buffer of 'maximumLength' octets where the value will
        //     be written to.
        //
        //   maximumLength:
        //     The number of octets 'propertyValue' may take.
        public void GetPropertyBlob(string propertyName, ref string propertyValue, uint maximumLength)
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            // The int cast means any maximumLength above int.MaxValue becomes a negative capacity,
            // and the StringBuilder constructor then throws ArgumentOutOfRangeException.
            StringBuilder value = new StringBuilder((int)maximumLength);
            HandleErrorValue(NativeMethods.XC_GetPropertyBlob(this.XCHANDLE, propertyName, value, maximumLength));
            // ToString stops at the first NUL the marshaller finds, so blob data after an embedded
            // NUL is lost.
            propertyValue = value.ToString();
        }

        // Summary:
        //     Qeueus Property changes.
        public void QueueProperties(bool trueFalse)
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            // The flag switches property queueing on (true) or off (false).
            HandleErrorValue(NativeMethods.XC_QueueProperties(this.XCHANDLE, trueFalse));
        }

        #endregion Camera properties

        #region Filter functions

        // Summary:
        //     Get frame footer length
        public uint GetFrameFooterLength()
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            return NativeMethods.XC_GetFrameFooterLength(this.XCHANDLE);
        }

        // Summary:
        //     Retrieves a list of available filters
        //
        // Parameters:
        //   filterList:
        //     A buffer that receives the filter names; its capacity is the
        //     maximum length that may be written.
        public void GetFilterList(StringBuilder filterList)
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            // The native call gets the buffer's Capacity as its maximum length. The native return
            // value is dropped.
            NativeMethods.XC_FLT_GetFilterList(this.XCHANDLE, filterList, (uint)filterList.Capacity);
        }

        // Summary:
        //     Queue a filter
        //
        // Parameters:
        //   filterName:
        //     The name of the filter to add.
        //
        //   parameters:
        //     The filter parameters (optional).
        //
        public uint QueueFilter(string filterName, string parameters = null)
        {
            if (this.XCHANDLE == 0)
                throw new InvalidHandleXenethException();
            // A null parameters value becomes an empty string before the native call.
            return NativeMethods.XC_FLT_Queue(this.XCHANDLE, filterName, parameters ?? string.Empty);
        }
        #endregion Filter functions

    }
}
