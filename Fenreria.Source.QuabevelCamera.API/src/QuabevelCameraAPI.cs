using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using EvsaLix;
using EvsaLix.Diagnostics;
using Fenreria.Interfaces.Quabevel;
using Fenreria.TreePattern;

namespace Fenreria.Source.QuabevelCamera.API
{
	public class QuabevelCameraAPI : SingletonRefObject, IQuabevelAPI, IQuabevelAPIValues, IQuabevelAPIAM, IPhosphorCoated
	{
		/// <summary>
		/// The values are the native codes, and 3 is not used. The SINGLE, DUAL and QUAD names are
		/// aliases of the values above them.
		/// </summary>
		public enum TapConfiguration
		{
			TAP_CONFIGURATION_1X1 = 0,
			TAP_CONFIGURATION_2X1 = 1,
			TAP_CONFIGURATION_1X2 = 2,
			TAP_CONFIGURATION_2X2 = 4, // QUAD
			TAP_CONFIGURATION_SINGLE = TAP_CONFIGURATION_1X1,
			TAP_CONFIGURATION_DUAL = TAP_CONFIGURATION_2X1,
			TAP_CONFIGURATION_QUAD = TAP_CONFIGURATION_2X2,
		}

		#region P/Invoke LucamAPI methods

		const string APIDLL = @"LUCAMAPI.dll";
		/// <summary>
		/// This is the byte offset in the permanent buffer where the 4-byte value slots begin.
		/// </summary>
		static int VALUES_OFFSET = 256;

		[DllImport(APIDLL, EntryPoint = "LucamNumCameras")] // num of lucam cams attached to the pc
		static extern int lucamNumCameras();
		[DllImport(APIDLL, EntryPoint = "LucamEnumCameras")] // returns array of LUCAM_VERSION, enumerates all attached cams
		static extern int lucamEnumCameras(IntPtr versionArray, uint arrayCount);
		[DllImport(APIDLL, EntryPoint = "LucamCameraOpen")] // opens connection to camera, returns handle to connection
		static extern IntPtr lucamCameraOpen(uint cameraNum);
		[DllImport(APIDLL, EntryPoint = "LucamCameraClose")] // closes connection to the camera(or cameras)
		static extern bool lucamCameraClose(IntPtr hdlCamera);
		[DllImport(APIDLL, EntryPoint = "LucamCameraReset")] // resets camera, opens connection to a ne wconnected camera
		static extern bool lucamCameraReset(IntPtr hdlCamera);
		[DllImport(APIDLL, EntryPoint = "LucamQueryVersion")] // get driver, api, firmware, fpga version and serial number
		static extern bool lucamQueryVersion(IntPtr hCamera, IntPtr Version);
		[DllImport(APIDLL, EntryPoint = "LucamGetCameraId")]  // get the camera id(model)
		static extern bool lucamGetCameraId(IntPtr hdlCamera, out IntPtr pId);
		[DllImport(APIDLL, EntryPoint = "LucamGetProperty")] // gets property of type LUCAM_CAMERA_PROPERTIES and its corresponding value
		static extern bool lucamGetProperty(IntPtr hdlCamera, LucamCameraProperties property, out float value, out LucamCameraPropFlags flags);
		[DllImport(APIDLL, EntryPoint = "LucamSetProperty")] // sets the property type and its value
		static extern bool lucamSetProperty(IntPtr hdlCamera, LucamCameraProperties property, float value, LucamCameraPropFlags flags);
		[DllImport(APIDLL, EntryPoint = "LucamPropertyRange")] // get min amd max values of bounded property type
		static extern bool lucamPropertyRange(IntPtr hdlCamera, LucamCameraProperties property, out float min, out float max, out float defaultVal, out LucamCameraPropFlags flags);
		[DllImport(APIDLL, EntryPoint = "LucamReadRegister")] // reads a camera register
		static extern bool lucamReadRegister(IntPtr hdlCamera, int address, int numReg, out int value);
		[DllImport(APIDLL, EntryPoint = "LucamWriteRegister")] // writes a camera register
		static extern bool lucamWriteRegister(IntPtr hdlCamera, int address, int numReg, ref int value);
		[DllImport(APIDLL, EntryPoint = "LucamEnumAvailableFrameRates")] // get the available frame rates
		static extern uint lucamEnumAvailableFrameRates(IntPtr hdlCamera, uint entryCount, IntPtr availableFrameRates);
		[DllImport(APIDLL, EntryPoint = "LucamStreamVideoControl")] // controls the operation of streaming video, single frame capture and trigger mode.
		static extern bool lucamStreamVideoControl(IntPtr hdlCamera, LucamStreamingVideoModes controlType, IntPtr hWnd);
		[DllImport(APIDLL, EntryPoint = "LucamTakeVideo")] // call to get numFrames of video
		static extern bool lucamTakeVideo(IntPtr hdlCamera, int numFrames, IntPtr pData);
		[DllImport(APIDLL, EntryPoint = "LucamGetFormat")] // gets the current format settings of the camera video stream.
			static extern bool lucamGetFormat(IntPtr hdlCamera, IntPtr format, out float frameRate);
		[DllImport(APIDLL, EntryPoint = "LucamSetFormat")] // sets the current format settings of the camera video stream.
		static extern bool lucamSetFormat(IntPtr hdlCamera, IntPtr format, float frameRate);
		[DllImport(APIDLL, EntryPoint = "LucamEnableFastFrames")] // enables trigger mode
		static extern bool lucamEnableFastFrames(IntPtr hdlCamera, IntPtr snapShotSettings);
		[DllImport(APIDLL, EntryPoint = "LucamTakeFastFrame")] // waits and takes a frame when it has received a trigger
		static extern bool lucamTakeFastFrame(IntPtr hdlCamera, IntPtr pData);
		[DllImport(APIDLL, EntryPoint = "LucamCancelTakeFastFrame")] // call to cancel waiting for a frame
		static extern bool lucamCancelTakeFastFrame(IntPtr hdlCamera);
		[DllImport(APIDLL, EntryPoint = "LucamDisableFastFrames")] // disables trigger mode
		static extern bool lucamDisableFastFrames(IntPtr hdlCamera);
		[DllImport(APIDLL, EntryPoint = "LucamTriggerFastFrame")] // triggers the camera
		static extern bool lucamTriggerFastFrame(IntPtr hdlCamera);

		// Read / Write camera host memory buffer
		//
		// Provides access to camera memory available for user data.
		[DllImport(APIDLL, EntryPoint = "LucamPermanentBufferRead")]
		static extern bool lucamPermanentBufferRead(IntPtr hdlCamera, byte[] pBuff, int offset, int length);
		[DllImport(APIDLL, EntryPoint = "LucamPermanentBufferWrite")]
		static extern bool lucamPermanentBufferWrite(IntPtr hdlCamera, byte[] pBuff, int offset, int length);

		// For a given image depth, QUABEVEL CAMERAS can support multiple pixel depths. To find out the actual supported pixel
		// depth call LucamGetTruePixelDepth PEG Frame Grabber can support 8 and 12 bits of pixel data. If the camera sends 10
		// bits of data, the 10 bit data is unpacked to 12 bits and then displayed.
		[DllImport(APIDLL, EntryPoint = "LucamGetTruePixelDepth")]
		static extern bool lucamGetTruePixelDepth(IntPtr hdlCamera, ref UInt32 count);

		// Return the last error for a camera.  This is a last resort call to get information on
		// what the error may have been.  Generally this is only called if you get an API call
		// failed return value.  This interface only checks the driver thread for the last error
		// and does not switch threads to possibly get another error.  This API has been added
		// for troubleshooting purposes.
		[DllImport(APIDLL, EntryPoint = "LucamGetLastErrorForCamera")]
		static extern uint lucamGetLastErrorForCamera(IntPtr hdlCamera);

		// LucamGetVideoImageFormat
		// This API gets the details on how the image is transferred to the host. This may differ between
		// camera models. Please see the header file in this SDK for to figure out what is set.
		[DllImport(APIDLL, EntryPoint = "LucamGetVideoImageFormat")]
		static extern bool lucamGetVideoImageFormat(IntPtr hdlCamera, [OutAttribute] IntPtr lucamImageFormat);

		// LucamGetStillImageFormat
		// This API gets the details on how the image is transferred to the host. This may differ between
		// camera models. Please see the header file in this SDK for to figure out what is set.
		[DllImport(APIDLL, EntryPoint = "LucamGetStillImageFormat")]
		static extern bool lucamGetStillImageFormat(IntPtr hdlCamera, IntPtr lucamImageFormat);

		[DllImport(APIDLL, EntryPoint = "LucamRegisterEventNotification")]
		static extern IntPtr lucamRegisterEventNotification(IntPtr hdlCamera, LucamRegisteredEventFlags eventId, IntPtr eventHdl);

		[DllImport(APIDLL, EntryPoint = "LucamUnregisterEventNotification")]
		static extern bool lucamUnregisterEventNotification(IntPtr hCamera, IntPtr apiEventHdl);
		
		[DllImport(APIDLL, EntryPoint = "LucamGpioConfigure")]
		static extern bool lucamGpioConfigure(IntPtr hCamera, Byte gpoEnable);

		[DllImport(APIDLL, EntryPoint = "LucamGpoSelect")]
		static extern bool lucamGpoSelect(IntPtr hCamera, Byte gpoEnable);

		[DllImport(APIDLL, EntryPoint = "LucamGpioRead")]
		static extern bool lucamGpioRead(IntPtr hCamera, out byte gpoValues, out byte gpiValues);

		[DllImport(APIDLL, EntryPoint = "LucamGpioWrite")]
		static extern bool lucamGpioWrite(IntPtr hCamera, Byte gpoValues);

		#endregion

		/// <summary>
		/// Runs once before any member of the type is used, so the native directory is on the DLL
		/// search path before the first P/Invoke into LUCAMAPI.dll resolves.
		/// </summary>
		static QuabevelCameraAPI()
		{
			NativeMethods.SetDllDirectory(typeof (QuabevelCameraAPI).Assembly.GetNativeDirectory());
		}

		#region public interface

		public uint LucamNumCameras()
		{
			int cameraCount = lucamNumCameras();
			// The driver reports -1 as a failure, and that is turned into an exception. Any other
			// value, including zero, is returned as a count.
			if (cameraCount == -1)
			{
				throw new LucamAPIException("No quabevel cameras attached");
			}
			else
				return (uint)cameraCount;
		}

		// Return:
		//  number of cameras in version values
		//  version structure of attached camera
		//  these are from subsequent calls to other api calls
		public uint LucamEnumCameras(ref LucamVersion[] versionsArray, uint arrayCount)
		{
			versionsArray = null;
			int versionSize = Marshal.SizeOf(default(LucamVersion));
			// The native buffer holds arrayCount entries, and the returned array holds the cameraCount
			// entries the driver reported.
			int arraySize = versionSize*(int) arrayCount;
			IntPtr infoArray = Marshal.AllocHGlobal(arraySize);

			int cameraCount = lucamEnumCameras(infoArray, arrayCount);

			// The native buffer is freed on both the failure path and the success path.
			if (cameraCount == -1)
			{
				Marshal.FreeHGlobal(infoArray);
				throw new LucamAPIException("LucamAPI.LucamEnumCameras failed to enumerate available quabevel cameras");
			}

			var theArray = new LucamVersion[Math.Min(cameraCount, (int)arrayCount)];
			for (uint i = 0; i < theArray.Length; i++)
			{
				IntPtr indx = IntPtr.Add(infoArray, (int)(versionSize * i));
				theArray[i] = (LucamVersion)Marshal.PtrToStructure(indx,typeof(LucamVersion));
			}
			versionsArray = theArray;

			Marshal.FreeHGlobal(infoArray);

			return (uint)cameraCount;
		}

		public IntPtr LucamCameraOpen(uint cameraNum)
		{
			_lucamCamHandle = lucamCameraOpen(cameraNum);
			return _lucamCamHandle;
		}

		public bool LucamCameraClose()
		{
		    try
		    {
                var close = lucamCameraClose(_lucamCamHandle);
		        // The handle is cleared after closing, so the permanent-buffer calls then throw
		        // and the GPIO and unregister calls return false.
		        _lucamCamHandle = IntPtr.Zero;
		        return close;
		    }
		    catch
		    {
		        return false;
		    }
		    
		}

		public bool LucamCameraReset()
		{
		    try
		    {
                return lucamCameraReset(_lucamCamHandle);
		    }
		    catch
		    {
		        return false;
		    }
		}

		// Return version strings:
		//   api, api_build, driver, firmware, fpga, serialnumber
		public bool LucamQueryVersion(out LucamFormattedVersion fVersion)
		{
		    bool success = false;
		    LucamVersion version = new LucamVersion();
			IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(version));

		    try
		    {
                success = lucamQueryVersion(_lucamCamHandle, ptr);
            }
		    catch
		    {
		        success = false;
		    }
			
			// The struct is read even if the native call failed, so the strings may hold whatever
			// the buffer contained. Check the returned flag.
			version = (LucamVersion)Marshal.PtrToStructure(ptr, typeof(LucamVersion));
			Marshal.FreeHGlobal(ptr);

			fVersion.api = ConvertVersionValueToString(version.api);
			fVersion.driver = ConvertVersionValueToString(version.driver);
			fVersion.firmware = ConvertVersionValueToString(version.firmware);
			fVersion.fpga = ConvertVersionValueToString(version.fpga);
			fVersion.serialnumber = version.serialnumber.ToString();
			
			// The pixel scale is always the fixed default and is not read from the camera.
			fVersion.pixelScaleX = DEFAULT_PIXEL_SCALE.ToString();
			fVersion.pixelScaleY = DEFAULT_PIXEL_SCALE.ToString();

			return success;
		}

		// Get value of property
		public double LucamGetProperty(LucamCameraProperties property)
		{
		    float theValue;
			try
			{
				LucamCameraPropFlags err;
				var getProperty = lucamGetProperty(_lucamCamHandle, property, out theValue, out err);
				if (!getProperty)
				{
					throw new LucamAPIException("QuabevelCameraAPI.LucamGetProperty was unable to get the value for property: " + property.ToString());
				}
			}
			catch (Exception ex)
			{
				throw new LucamAPIException("QuabevelCameraAPI.LucamGetProperty failed for the following reason: " + ex.Message);
			}
			return Convert.ToDouble(theValue);
		}

        // Get the flag
        public LucamCameraPropFlags LucamGetPropertyFlag(LucamCameraProperties property)
        {
            LucamCameraPropFlags err;
            try
            {
                float theValue;
                var getProperty = lucamGetProperty(_lucamCamHandle, property, out theValue, out err);
                if (!getProperty)
                {
                    throw new LucamAPIException("QuabevelCameraAPI.LucamGetProperty was unable to get the value for property: " + property.ToString());
                }
            }
            catch (Exception ex)
            {
                throw new LucamAPIException("QuabevelCameraAPI.LucamGetProperty failed for the following reason: " + ex.Message);
            }
           return err;
        }

		// Set property value
		public bool LucamSetProperty (LucamCameraProperties property, float value, LucamCameraPropFlags flags)
		{
		    try
		    {
                return lucamSetProperty(_lucamCamHandle, property, value, flags);
            }
		    catch
		    {
		        return false;
		    }
		}

		// Get info about the property
		// Return:
		//   current value
		//   value flags - specifies if value can be changed, mutable
		//   upper and lower bounds
		public LucamPropRange LucamPropertyRange(LucamCameraProperties property)
		{
		    LucamPropRange lucamPropRange = new LucamPropRange();
			float min, max, defaultVal = 0f;
			LucamCameraPropFlags flags;
			try
			{
				var rangeGood = lucamPropertyRange(_lucamCamHandle, property, out min, out max, out defaultVal, out flags);
				// A failed range query for PROP_SEARCH is tolerated, and the out values from the
				// driver are used as they are.
				if (!rangeGood && property != LucamCameraProperties.PROP_SEARCH)
				{
					LucamCameraError err = LucamGetLastErrorForCamera();
				    throw new LucamAPIException("QuabevelCamerAPI.LucamPropertyRange failed to aquire the range for: " + property.ToString());
				}

			}
			catch (Exception ex)
			{
				throw new LucamAPIException("QuabevelCameraAPI.LucamPropertyRange failed for the following reason: " + ex.Message);
			}

			// The current value comes from a second driver call, so a failure here throws
			// separately from the range query.
			lucamPropRange.value = LucamGetProperty(property);
			lucamPropRange.flags = flags;
			lucamPropRange.max = max; 
			lucamPropRange.min = min;
			
			// special cases
			switch (property)
			{
				case LucamCameraProperties.PROP_EXPOSURE:

					// divide bu 1000 because the max value is returned in microsec
					// get current framerate as a float
					// convert to milliseconds because the api returns milliseconds (so we need to scale it the same for the range)
					// work arround to bug in API to get max exposure time.
					if (_currentModel == LucamModel.CMYK && _currentFrameRate != 0)
						lucamPropRange.max = 1.0/_currentFrameRate*1000;
					break;

				case LucamCameraProperties.PROP_SHARPNESS:
					// If sharpness was initialized with a value below the API's minimum,
					// GetProperty() will return this value when accessed, even though it isn't quite within range.
					// We need to clamp it to the minimum in order to work it out amicably with the app's validation expectations.
					lucamPropRange.min = 1.4; // This value can not actually be set
					// Reading the range for sharpness also writes to the camera. A value below 1.4
					// is raised to 1.4 and the property is set to manual.
					var currentValue = Math.Max(1.4, LucamGetProperty(LucamCameraProperties.PROP_SHARPNESS));
					LucamSetProperty(LucamCameraProperties.PROP_SHARPNESS, (float)currentValue, LucamCameraPropFlags.FLAGS_MANUAL);
					lucamPropRange.value = currentValue;
					break;
			}

			return lucamPropRange;
		}

		/// <summary>
		/// read value from register
		/// </summary>
		/// <param name="address"></param>
		/// <param name="numReg"></param>
		/// <returns></returns>
		public uint LucamReadRegister(uint address, uint numReg)
		{
			int val; 
			try
			{
				var success = lucamReadRegister(_lucamCamHandle, (int)address, (int)numReg, out val);
				if (!success)
				{
					throw new LucamAPIException("QuabevelCameraAPI.LucamReadRegister failed");
				}
			}
			catch (Exception ex)
			{
				throw new LucamAPIException("QuabevelCameraAPI.LucamReadRegister failed for the following reason: " + ex.Message);
			}
			return (uint)val;
		}
		
		/// <summary>
		/// write a value to a Quabevel Register
		/// </summary>
		/// <param name="address"></param>
		/// <param name="numReg"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public bool LucamWriteRegister(uint address, uint numReg, uint value)
		{
			int valPrt = (int)value;

            try
            {

            	return lucamWriteRegister(_lucamCamHandle, (int)address, (int)numReg, ref valPrt);
            }
            catch
            {
                return false;
            }
		}

		// Get the format for the Quabevel camera.  This includes x,y offset, x,y size and frame rate in Hz
		// Note:  Need to convert x, y offset and x,y size values as the Quabevel api requires subsamples.  To appease P-Inspect we are returning actual Full Size pixel values.
		public bool LucamGetFormat(ref LucamFrameFormat format, out double frameRate)
		{
			bool getStatus = false;
		    frameRate = 0;
			float tmpFrameRate;
			
			var luFormat = new LucamFrameFormat();
			int formatSize = Marshal.SizeOf(luFormat);
			IntPtr ptr = Marshal.AllocHGlobal(formatSize);

			try
			{
				getStatus = lucamGetFormat(_lucamCamHandle, ptr, out tmpFrameRate);
			}
			catch
			{
				return getStatus;
			}

			IntPtr path = ptr;
			// can't test this as cherry p - old model does not support LucamGetFormatU?
			luFormat = (LucamFrameFormat)Marshal.PtrToStructure(path, typeof(LucamFrameFormat));
			format = luFormat;

			// in order to avoid problems with PInspect's validation deleting changed from offset min to fullsize... change offsets to equal full size rather than subsample
			if (GetLucamModel() == LucamModel.CHERRYPICKER || GetLucamModel() == LucamModel.CHERRYPICKERMOD)
			{
				format.xOffset -= 8;
				format.yOffset -= 4;
			}

			Marshal.FreeHGlobal(ptr);

			// The frame rate is rounded to two decimals, so 29.9700003 becomes 29.97.
			frameRate = Math.Round(tmpFrameRate, 2);

			return getStatus;
		}

		/// <summary>
		/// we need to set the format to be full resultion instead of subsample becasue of p-inspects validation deleting changed since it is expecting full resultion not subsample resolution
		/// </summary>
		/// <param name="format"></param>
		/// <param name="frameRate"></param>
		/// <returns></returns>
		public bool LucamSetFormat(LucamFrameFormat format, double frameRate)
		{
			bool setStatus;
			LucamFrameFormat currentFormat  = new LucamFrameFormat();
            
			float newFrameRate = (float)frameRate;
			double currentFramerate;

			// The current format is captured first so that a rejected format can be written back.
			LucamGetFormat(ref currentFormat, out currentFramerate); // making sure we are not over writing set values based on default values

			if (GetLucamModel() == LucamModel.CHERRYPICKER || GetLucamModel() == LucamModel.CHERRYPICKERMOD)
			{
				// This is the counterpart of the subtraction in LucamGetFormat. Both methods must
				// change together or offsets drift by 8 and 4 on each round trip.
				format.xOffset += 8;
				format.yOffset += 4;
				currentFormat.xOffset += 8;
				currentFormat.yOffset += 4;
			}
			
			int formatSize = Marshal.SizeOf(format);
			var formatPtr = Marshal.AllocHGlobal(formatSize);
			Marshal.StructureToPtr(format, formatPtr, true);

			try
			{
				setStatus = lucamSetFormat(_lucamCamHandle, formatPtr, newFrameRate);
				LucamCameraError err = LucamGetLastErrorForCamera();
			}
			catch
			{
				setStatus = false;
			}

			// On failure the previous format and frame rate are reapplied, and the recorded frame
			// rate becomes the restored rate rather than the requested one.
			if (!setStatus) // what else can we do if sttus is false?
			{
				newFrameRate = (float) currentFramerate;
				var curFormatPtr = Marshal.AllocHGlobal(Marshal.SizeOf(currentFormat));
				Marshal.StructureToPtr(currentFormat, curFormatPtr, true);
				// set it back to the old format at least.
				lucamSetFormat(_lucamCamHandle, curFormatPtr, newFrameRate);
				Marshal.FreeHGlobal(curFormatPtr);
			}

			// This cached rate drives the exposure maximum in LucamPropertyRange.
			_currentFrameRate = newFrameRate;

			Marshal.FreeHGlobal(formatPtr);


			return setStatus;
		}

		public List<double> GetFrameRates()
		{
			uint entries;
			IntPtr rates = IntPtr.Zero;

			try
			{
				// Calling first with a count of zero returns how many rates exist. The buffer is
				// then sized for that many floats and the call is repeated to fill it.
				entries = lucamEnumAvailableFrameRates(_lucamCamHandle, 0, rates);
				rates = Marshal.AllocHGlobal((int) entries*sizeof (float));
				lucamEnumAvailableFrameRates(_lucamCamHandle, entries, rates);
			}
			catch
			{
				throw new LucamAPIException("lucamEnumAvailableFramesRates failed to execute properly");
			}

			float[] tmpArray = new float[entries];
			Marshal.Copy(rates, tmpArray, 0, (int) entries);
			Marshal.FreeHGlobal(rates);

			List<double> outArr = new List<double>();

			foreach (float t in tmpArray)
			{
				outArr.Add(Math.Round(t, 2));
			}

			return outArr;
		}

		/// <summary>
		/// gets and enumerates available framerates by calling the api method and marshaling the data properly
		/// </summary>
		/// <returns>a structure of available frame rates</returns>
		public List<double> LucamEnumAvailableFrameRates()
		{
			uint entries;
			IntPtr rates = IntPtr.Zero;

			try
			{
				// This uses the same two-call pattern as GetFrameRates: the first call gets the
				// count and the second fills the buffer.
				entries = lucamEnumAvailableFrameRates(_lucamCamHandle, 0, rates);
				rates = Marshal.AllocHGlobal((int) entries*sizeof (float));
				lucamEnumAvailableFrameRates(_lucamCamHandle, entries, rates);
			}
			catch
			{
				throw new LucamAPIException("lucamEnumAvailableFramesRates failed to execute properly");
			}

			float[] tmpArray = new float[(int) entries];
			Marshal.Copy(rates, tmpArray, 0, (int) entries);
			Marshal.FreeHGlobal(rates);

			List<double> outArr = new List<double>();

			foreach (var t in tmpArray)
			{
				outArr.Add(Math.Round(t, 2));
			}

			return outArr;
		}

		/// <summary>
		/// call this to stop the camera or to start it
		/// </summary>
		/// <param name="mode"></param>
		/// <returns></returns>
		public bool LucamStreamVideoControl(LucamStreamingVideoModes mode)
		{
		    try
		    {
				var videoMode = lucamStreamVideoControl(_lucamCamHandle, mode, IntPtr.Zero);

		        // The running flag is true only after a successful START. Any other mode, or any
		        // failure, clears it.
		        LucamRunning = videoMode && mode == LucamStreamingVideoModes.START;
		        return videoMode;
		    }
		    catch
		    {
		        return false;
		    }
		}

		/// <summary>
		/// call to take a picture based off of the video streaming
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public bool LucamTakeVideo(ref IntPtr data)
		{
		    try
		    {
                // Exactly one frame is captured into the caller's buffer, which must be large
                // enough for the current format.
                return lucamTakeVideo(_lucamCamHandle, 1, data);
		    }
		    catch
		    {
		        return false;
		    }
		}

		/// <summary>
		/// enables fastframes property by setting triggermode to software
		/// </summary>
		/// <param name="snapShotSettings"></param>
		/// <returns></returns>
		public bool LucamEnableFastFrames(LucamSnapShot snapShotSettings)
		{
			bool setStatus;

			int snapShotSettingsSize = Marshal.SizeOf(snapShotSettings);
			var snapShotSettingsPointer = Marshal.AllocHGlobal(snapShotSettingsSize);
			// The native copy is freed after the call whether it succeeded or not.
			Marshal.StructureToPtr(snapShotSettings, snapShotSettingsPointer, true);

			try
			{
				setStatus = lucamEnableFastFrames(_lucamCamHandle, snapShotSettingsPointer);
			}
			catch
			{
				setStatus = false;
			}
			Marshal.FreeHGlobal(snapShotSettingsPointer);

			return setStatus;
		}

		/// <summary>
		/// calling this will Trigger the camera when in triggermode (fastframescenteredcrosshair view)
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public bool LucamTakeFastFrame(ref IntPtr data)
		{
		    try
		    {
                return lucamTakeFastFrame(_lucamCamHandle, data);
		    }
		    catch
		    {
		        return false;
		    }
		}

		/// <summary>
		/// this should cancel the taking of a fastframe
		/// </summary>
		/// <returns></returns>
		public bool LucamCancelTakeFastFrame()
		{
		    try
		    {
                return lucamCancelTakeFastFrame(_lucamCamHandle);
		    }
		    catch
		    {
		        return false;
		    }
		}

		/// <summary>
		/// disables fastframes property by setting triggermode to none
		/// </summary>
		/// <returns></returns>
		public bool LucamDisableFastFrames()
		{
		    try
		    {
                return lucamDisableFastFrames(_lucamCamHandle);
		    }
		    catch
		    {
		        return false;
		    }
		}

		public bool LucamTriggerFastFrame()
		{
            try
            {
                return lucamTriggerFastFrame(_lucamCamHandle);
            }
            catch
            {
                return false;
            }
		}

        /// <summary>
        /// Ensures the Lucam device connection is open, using the handle _lucamCamHandle.
        ///     This method will be updated if we switch to a cameraId implementation.
        ///     If the lucam device connection is closed, it will throw a LucamAPIException.
        /// </summary>
        private void ThrowIfLucamHandleInvalid()
        {
            if (_lucamCamHandle == IntPtr.Zero)
            {
                throw new LucamAPIException("The lucam device is not connected.");
            }
        }

		/// <summary>
		/// This API function reads data from the optional user data buffer on the host. THE APPLICATION IS RESPONSIBLE FOR
		/// NOT OVERFLOWING THE MAXIMUM SIZE.
		/// </summary>
		/// <param name="offset">
		/// an offset in buffer to read.
		/// If an offset is exceeding the maximum size of PermanentBuffer then it returns FALSE (call LucamGetLastErrorForCamera to get details).
        /// If (offset + buff array length) is exceeding the maximum size of PermanentBuffer then it returns FALSE (call LucamGetLastErrorForCamera to get details)
		/// </param>
		/// <param name="buffer">an array with data to read</param>
		/// <returns></returns>
		public bool LucamPermanentBufferRead(int offset, ref byte[] buffer)
		{
            // This throws when no camera is open, rather than passing a zero handle to the driver.
            ThrowIfLucamHandleInvalid();
            // The read length is always the full array length, so the array size decides how many
            // bytes are read.
            return lucamPermanentBufferRead(_lucamCamHandle, buffer, offset, buffer.Length);
		}


		/// <summary>
		/// This API function writes data to the optional user data buffer on the host. THE APPLICATION IS RESPONSIBLE FOR NOT
		/// OVERFLOWING THE MAXIMUM SIZE.
		/// </summary>
		/// <param name="buff">an array with data to write</param>
		/// <param name="offset">an offset in buffer to write.
		/// If an offset is exceeding the maximum size of PermanentBuffer then it returns FALSE (call LucamGetLastErrorForCamera to get details).
		/// If (offset + buff array length) is exceeding the maximum size of PermanentBuffer then it returns FALSE (call LucamGetLastErrorForCamera to get details)
		/// </param>
		/// <returns></returns>
		public bool LucamPermanentBufferWrite(byte[] buff, int offset)
		{
            ThrowIfLucamHandleInvalid();
            // The whole array is written starting at the given offset.
            return lucamPermanentBufferWrite(_lucamCamHandle, buff, offset, buff.Length);
		}

		/// <summary>
		///This API function returns the pixel depth hardware supports for the image sent from the camera.
		///Pixel depths are 10, or 12 bits. 10 bits are unpacked to 12 - thesefore 12 bits = true pixel depth.
		/// </summary>
		/// <param name="pixelDepth"></param>
		/// <returns></returns>
		public bool LucamGetTruePixelDepth(out uint pixelDepth)
		{
			// Zero is passed in and the driver overwrites it on success.
			pixelDepth = 0;
			return lucamGetTruePixelDepth(_lucamCamHandle, ref pixelDepth);
		}

		/// <summary>
		/// this API function  returns the last error for a camera.
		/// Generally this is only called if you get an API call failed return value.
		/// This interface only checks the driver thread for the last error and does not switch threads to possibly get
		/// another error.
		/// </summary>
		/// <returns></returns>
		public LucamCameraError LucamGetLastErrorForCamera()
		{
			return (LucamCameraError)lucamGetLastErrorForCamera(_lucamCamHandle);
		}
		
		/// <summary>
		/// use this call to register a windows event handle to be signaled when the associated ModelEventID event occurs -- 
		/// This results in an event handler (in this case private void ProcessFastframeSwitchEvent(... in CamQuabevel.cs) when a fastframe button is triggered.
		/// </summary>
		/// <param name="eventId"></param>
		/// <param name="eventHdl"></param>
		/// <returns></returns>
		public IntPtr LucamRegisterEventNotification(LucamRegisteredEventFlags eventId, IntPtr eventHdl)
		{
			return lucamRegisterEventNotification(_lucamCamHandle, eventId, eventHdl);
		}

		/// <summary>
		/// counterpart to RegisterEventNotification -- removes the event handle from the registered list.
		/// </summary>
		/// <param name="apiEventHdl"></param>
		/// <returns></returns>
		public bool LucamUnregisterEventNotification(IntPtr apiEventHdl)
		{
			try
			{
                // A closed handle returns false without calling the driver.
                return (_lucamCamHandle != IntPtr.Zero) && lucamUnregisterEventNotification(_lucamCamHandle, apiEventHdl);
			}
			catch 
			{
			    return false;
			}
		
		}

		// Get model of the lucam from the API
		public LucamModel GetLucamModel()
		{
			IntPtr returnValue = IntPtr.Zero;
			// The cached model is cleared before the query, so a failed or unknown lookup never
			// leaves a stale model behind for the exposure special case.
			_currentModel = LucamModel.UNKNOWN;
			try
			{
				lucamGetCameraId(_lucamCamHandle, out returnValue);
			}
			catch (Exception ex)
			{
				throw new LucamAPIException("QuabevelCameraAPI.GetLucamModel() failed for the following reason: " + ex.Message);
			}

			// The id is formatted as uppercase hex with at least two digits, so an id of 0x634
			// becomes "634" and matches the case label. An id not listed leaves the model as NONE.
			var lucamModelNum = String.Format("{0:x2}", returnValue.ToInt32()).ToUpper(CultureInfo.InvariantCulture);
		    switch (lucamModelNum)
		    {
		        case "1C8":
		        case "2C8":
		            _currentModel = LucamModel.OEM_P1;
		            break;

		        case "602":
		        case "6A2":
		            _currentModel = LucamModel.GENCP;
		            break;

		        case "604":
		        case "6A4":
		            _currentModel = LucamModel.GENCS;
		            break;

		        case "616":
		            _currentModel = LucamModel.CMYK;
		            break;
                    
		        case "634":
		            // For these ids the model also depends on the coating flag, so this branch
		            // reads camera memory and throws if no camera is open.
		            _currentModel = IsCoated ? LucamModel.CHERRYPICKERMOD : LucamModel.CHERRYPICKER;
		            break;

		        case "807":
		            _currentModel = LucamModel.OEM_PC307;
		            break;

		        case "801":
		            _currentModel = IsCoated ? LucamModel.OEM_PC300C : LucamModel.OEM_PC300;
		            break;
		    }
			return _currentModel;
		}

		#endregion

		#region coated phosphor stuff for CP-Series and SP-Series (all Quabevels actually)
		public bool IsCoated
		{
			get
			{
				// Bit 0 of the byte at permanent-buffer offset 0xFFFF is the flag, and a cleared
				// bit means coated. A failed read still returns byte 0, which reads as coated, and
				// the failure is left in Error.
				return (this.ReadPhosphorSetting & 0x01) == 0;
			}
			set
			{
				Error = PhosphorCoatedErrors.None;
				byte luActualValue = this.ReadPhosphorSetting;
				// Nothing is written when the flag already has the requested value.
				if (value == ((luActualValue & 0x01) == 0))
					return;
				// Only bit 0 changes and the other seven bits are kept. For example 0x03 becomes
				// 0x02 when set to coated, and 0x02 becomes 0x03 when set to uncoated.
				luActualValue = (byte)(value ? (luActualValue & 0xFE) : (luActualValue | 0x01));
				if (!this.LucamPermanentBufferWrite(new byte[] { luActualValue }, 0xFFFF))
					Error = PhosphorCoatedErrors.CouldNotOpenTheComponentRegistryToSetTheSetting;
			}
		}

		/// <summary>
		/// Each read resets Error first, so Error reflects only the most recent access.
		/// </summary>
		private byte ReadPhosphorSetting
		{
			get
			{
				Error = PhosphorCoatedErrors.None;
				byte[] luActualValue = new byte[1];
				if (!this.LucamPermanentBufferRead(0xFFFF, ref luActualValue))
					Error = PhosphorCoatedErrors.CouldNotOpenTheComponentRegistryToReadTheSetting;
				return luActualValue[0];
			}
		}

		public PhosphorCoatedErrors Error { get; private set; }

		#endregion

		public bool LucamRunning { get; private set; }

		private IntPtr _lucamCamHandle = IntPtr.Zero;
		private LucamModel _currentModel = LucamModel.UNKNOWN;
		/// <summary>
		/// This value is reported as both pixel scales in LucamQueryVersion.
		/// </summary>
		public static double DEFAULT_PIXEL_SCALE = 4.4;
		private double _currentFrameRate;
		private readonly IAppLogger _logger;

		public QuabevelCameraAPI(IAppLogger logger)
		{
			_logger = logger;
		}

		#region conversion and other methods

		// Convert Version value to String
		// Conversion methods obtained from .NET htmload demo...
		static string ConvertVersionValueToString(UInt32 value)
		{
			string strValue = string.Format("{0:X8}", value);
			System.Text.StringBuilder sb = new StringBuilder();

			List<string> groupedValues = new List<string>();

			for (int i = 0; i < strValue.Length; i++)
			{
				if ((i % 2 == 0) && (i != 0))
				{
					groupedValues.Add(sb.ToString());
					// The builder holds exactly two hex digits at this point, so removing two
					// characters empties it for the next group.
					sb.Remove(0, 2);
				}
				sb.Append(strValue[i]);
			}

			groupedValues.Add(sb.ToString());
			// This empties the builder so it can be reused to join the groups.
			sb.Remove(0, 2);

			// The separator comes from the current culture's currency decimal separator, so the
			// text differs between cultures.
			char[] seperators = System.Globalization.NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator.ToCharArray();

			for (int i = 0; i < groupedValues.Count; i++)
			{
				if (i != 0)
					sb.Append(seperators[0]);
				sb.Append(Convert.ToInt32(groupedValues[i], 16));
			}

			char[] zeros = new char[] { seperators[0], '0' };

			string versionString = sb.ToString().TrimStart(zeros);

			return versionString;
		}

		/// <summary>
		/// union of int and a byte array of 4 bytes in length for the purpose of converting int to 4 bytes
		/// </summary>
		[StructLayout(LayoutKind.Explicit)]
		public struct ByteIntUnion
		{
			[FieldOffset(0)]
			public byte b0;
			[FieldOffset(1)]
			public byte b1;
			[FieldOffset(2)]
			public byte b2;
			[FieldOffset(3)]
			public byte b3;

			[FieldOffset(0)]
			public int i;
		}

		/// <summary>
		/// union of float and int for the purpose of converting float to 4 bytes.
		/// </summary>
		[StructLayout(LayoutKind.Explicit)]
		public struct FloatIntUnion
		{
			[FieldOffset(0)]
			public float f;
			[FieldOffset(0)]
			public int i;
		}

		public int? GetCameraIntValue(int offset)
		{
			// offset is the offset to the 128 reserved items that are available in UserDataBuffer.  each in is 4 bytes.
			// offset is just the bank of 4 bytes we wish to read and then inpterpret as an int, float, raw bytes.			
			byte[] array = new byte[4];
			// read the memory
			bool readBool = LucamPermanentBufferRead(VALUES_OFFSET+(offset*4),ref array);
			
			if (!readBool)
            {
                return null;
            }
			
			// The bytes are laid back over the int in the same order SetCameraValue wrote them, so
			// a value written and then read comes back unchanged on the same machine.
			ByteIntUnion ax;
			ax.i = 0;
			ax.b0 = array[0];
			ax.b1 = array[1];
			ax.b2 = array[2];
			ax.b3 = array[3];

			return ax.i;
		}

		public float? GetCameraFloatValue(int offset)
		{
			int? myint = GetCameraIntValue(offset);
			if (!myint.HasValue) return null;

			// The stored bits are reinterpreted as a float, not converted, so the int 0x3F800000
			// reads back as 1.0f.
			FloatIntUnion luv;
			luv.f = 0.0f;
			luv.i = myint.Value;
			// A slot holding NaN bits is reported as 0 so callers never receive NaN. Infinities
			// pass through unchanged.
			if (float.IsNaN(luv.f))
			{
				luv.f = 0.0f;
			}
			float retVal =luv.f;
			return (retVal);
		}


		public void SetCameraValue(int offset, int value)
		{
			ByteIntUnion ax;
			ax.b0 = 0;
			ax.b1 = 0;
			ax.b2 = 0;
			ax.b3 = 0;
			ax.i = value;

			// offset is the offset to the 128 reserved items that are available in UserDataBuffer.  each in is 4 bytes.
			// offset is just the 32bit (4 byte) value to the bank that we wish to write to i.e. 0 would be the start at 256, 1 would be next bank at 260, etc. 


		    byte[] array =
		    {
		        ax.b0,
		        ax.b1,
		        ax.b2,
		        ax.b3
		    };
			// The byte offset is VALUES_OFFSET plus four bytes per slot, so slot 0 is byte 256,
			// slot 1 is 260 and slot 3 is 268.
			LucamPermanentBufferWrite(array, VALUES_OFFSET+(offset*4));
		}

		/// <summary>
		/// The float's raw bit pattern is stored through the int overload, so GetCameraFloatValue
		/// on the same slot returns the same value.
		/// </summary>
		public void SetCameraValue(int offset, float value)
		{
			FloatIntUnion luv;
			luv.i = 0;
			luv.f = value;
			SetCameraValue(offset, luv.i);
		}

		#endregion

		public bool LucamGpioConfigure(Byte gpoEnable)
		{
            return lucamGpioConfigure(_lucamCamHandle, gpoEnable);
		}

        public bool LucamGpoSelect(byte gpoEnable)
        {
            return lucamGpoSelect(_lucamCamHandle, gpoEnable);
        }

		public bool LucamGpioRead(out byte gpoValues, out byte gpiValues)
		{
		    gpoValues = 0;
		    gpiValues = 0;
            try
            {
                // The outputs stay zero when no camera is open or the call throws.
                return (_lucamCamHandle != IntPtr.Zero) && lucamGpioRead(_lucamCamHandle, out gpoValues,
                    out gpiValues);
            }
            catch
            {
                return false;
            }
		}

		public bool LucamGpioWrite(Byte gpoValues)
		{
		    try
		    {
                return (_lucamCamHandle != IntPtr.Zero) && lucamGpioWrite(_lucamCamHandle, gpoValues);
		    }
		    catch
		    {
		        return false;
		    }
		}
	}
}
