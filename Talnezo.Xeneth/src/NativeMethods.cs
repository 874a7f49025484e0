/*
 * Routes each call to the Xeneth camera library through one of two P/Invoke tables, choosing the
 * 32-bit Xeneth.dll or the 64-bit Xeneth64.dll on every call by testing
 * Environment.Is64BitProcess. Callers use only the outer static methods. Each one forwards its
 * arguments unchanged to the extern of the same name in N32 or N64 and returns the native result
 * as-is, with no error translation, retries or locking. P/Invoke binds an extern to its DLL on
 * that extern's first call, so a process loads only the library that matches its own bitness. The
 * uint cameraHandle is opaque here: it is never inspected or stored, only passed through.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Talnezo.Xeneth
{
	/// <summary>
	/// Internal, so only this assembly reaches the raw native calls. A new export needs a
	/// declaration in both N32 and N64 with the same signature, plus a dispatching wrapper here.
	/// Leaving out an extern breaks the build. If an extern is declared but missing from one DLL,
	/// that bitness fails with EntryPointNotFoundException on first use.
	/// </summary>
	internal static class NativeMethods
	{
		/// <summary>
		/// Returns a plain uint rather than XErrorCodes, exactly as the native function produced
		/// it. If XImageFilter is a delegate type, the marshaller turns it into a native function
		/// pointer that stays valid only while the delegate object is reachable. The caller must
		/// therefore hold its own reference for as long as the library may invoke the filter.
		/// </summary>
		public static uint XC_AddImageFilter(uint cameraHandle, XImageFilter filterCallback, IntPtr parameter)
		{
			// Read on every call rather than cached. Process bitness cannot change while the
			// process runs, so the branch taken is the same every time.
			if (Environment.Is64BitProcess)
				return N64.XC_AddImageFilter(cameraHandle, filterCallback, parameter);
			return N32.XC_AddImageFilter(cameraHandle, filterCallback, parameter);
		}

		/// <summary>
		/// Returns nothing, so this wrapper gives the caller no indication of success.
		/// deviceContext is a raw IntPtr owned by the caller and has to stay valid for the duration
		/// of the call.
		/// </summary>
		public static void XC_Blit(uint cameraHandle, IntPtr deviceContext, int x, int y, int width, int height, BlitType type)
		{
			if (Environment.Is64BitProcess)
				N64.XC_Blit(cameraHandle, deviceContext, x, y, width, height, type);
			else
				N32.XC_Blit(cameraHandle, deviceContext, x, y, width, height, type);
		}

		/// <summary>
		/// Turns a native camera pointer into the uint handle form that the other camera wrappers
		/// take; XC_HandleToCamera converts in the other direction.
		/// </summary>
		public static uint XC_CameraToHandle(IntPtr cameraPtr)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_CameraToHandle(cameraPtr);
			return N32.XC_CameraToHandle(cameraPtr);
		}

		/// <summary>
		/// Returns a plain uint, not XErrorCodes, so comparing the result against XErrorCodes
		/// members needs an explicit cast.
		/// </summary>
		public static uint XC_CloseCamera(uint cameraHandle)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_CloseCamera(cameraHandle);
			return N32.XC_CloseCamera(cameraHandle);
		}

		/// <summary>
		/// Takes the code as uint, so an XErrorCodes result from another wrapper must be cast
		/// before it is passed in. destination is marshalled as a writable character buffer, and
		/// its Capacity must be at least maximumLength. For example, new StringBuilder(256) paired
		/// with maximumLength 256 gives the native side room for everything it is told it may
		/// write.
		/// </summary>
		public static int XC_ErrorToString(uint errorCode, StringBuilder destination, int maximumLength)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_ErrorToString(errorCode, destination, maximumLength);
			return N32.XC_ErrorToString(errorCode, destination, maximumLength);
		}

		/// <summary>
		/// filterListMax is a uint here, while most other buffer lengths in this class are Int32.
		/// It reaches native code unchanged, so it must not exceed filterList.Capacity.
		/// </summary>
		public static XErrorCodes XC_FLT_GetFilterList(uint cameraHandle, StringBuilder filterList, uint filterListMax)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_FLT_GetFilterList(cameraHandle, filterList, filterListMax);
			return N32.XC_FLT_GetFilterList(cameraHandle, filterList, filterListMax);
		}

		/// <summary>
		/// Both strings go out as input-only ANSI text, the DllImport default when no CharSet is
		/// set. Characters outside the current code page are replaced during marshalling. The uint
		/// result is passed back without interpretation.
		/// </summary>
		public static uint XC_FLT_Queue(uint cameraHandle, string filterName, string filterParameters)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_FLT_Queue(cameraHandle, filterName, filterParameters);
			return N32.XC_FLT_Queue(cameraHandle, filterName, filterParameters);
		}

		/// <summary>
		/// The byte return is read as one unsigned byte, so the value is confined to 0 through 255.
		/// </summary>
		public static byte XC_GetBitSize(uint cameraHandle)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_GetBitSize(cameraHandle);
			return N32.XC_GetBitSize(cameraHandle);
		}

		/// <summary>
		/// The enum arrives as its underlying integer. A value the native side returns that
		/// ColourMode does not name is still passed through and matches no declared member.
		/// </summary>
		public static ColourMode XC_GetColourMode(uint cameraHandle)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_GetColourMode(cameraHandle);
			return N32.XC_GetColourMode(cameraHandle);
		}

		/// <summary>
		/// The void return means no error code comes back from this wrapper. The only output is the
		/// text the native side writes into list, read after the call.
		/// </summary>
		public static void XC_GetDeviceList(StringBuilder list, Int32 maximumLength)
		{
			if (Environment.Is64BitProcess)
				N64.XC_GetDeviceList(list, maximumLength);
			else
				N32.XC_GetDeviceList(list, maximumLength);
		}

		/// <summary>
		/// Hands back the native pointer unchanged. This class neither copies the data behind it
		/// nor frees it.
		/// </summary>
		public static IntPtr XC_GetFilterFrame(uint cameraHandle)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_GetFilterFrame(cameraHandle);
			return N32.XC_GetFilterFrame(cameraHandle);
		}

		/// <summary>
		/// Suits unmanaged buffers. The caller allocates and owns the memory, keeps it valid
		/// through the call, and supplies in size whatever value the native function expects for
		/// that buffer.
		/// </summary>
		public static XErrorCodes XC_GetFrame(uint cameraHandle, FrameType type, XGetFrameFlags flags, IntPtr buffer, uint size)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_GetFrame(cameraHandle, type, flags, buffer, size);
			return N32.XC_GetFrame(cameraHandle, type, flags, buffer, size);
		}

		/// <summary>
		/// All four GetFrame overloads reach the same XC_GetFrame export; C# overload resolution
		/// picks one by the type of buffer. A UInt16 array is blittable, so the marshaller pins it
		/// and passes the address of its first element. The native side writes straight into
		/// managed memory, and the pin is released when the call returns.
		/// </summary>
		public static XErrorCodes XC_GetFrame(uint cameraHandle, FrameType type, XGetFrameFlags flags, UInt16[] buffer, uint size)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_GetFrame(cameraHandle, type, flags, buffer, size);
			return N32.XC_GetFrame(cameraHandle, type, flags, buffer, size);
		}

		/// <summary>
		/// UInt32 elements take 4 bytes each. A 640 by 512 array therefore holds 327,680 elements
		/// or 1,310,720 bytes, and size must describe no more memory than that, whichever unit the
		/// native side reads it in.
		/// </summary>
		public static XErrorCodes XC_GetFrame(uint cameraHandle, FrameType type, XGetFrameFlags flags, UInt32[] buffer, uint size)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_GetFrame(cameraHandle, type, flags, buffer, size);
			return N32.XC_GetFrame(cameraHandle, type, flags, buffer, size);
		}

		/// <summary>
		/// Int32 elements have the same 4-byte layout as the UInt32 overload. The native side sees
		/// identical memory; only the managed reading of the top bit differs.
		/// </summary>
		public static XErrorCodes XC_GetFrame(uint cameraHandle, FrameType type, XGetFrameFlags flags, Int32[] buffer, uint size)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_GetFrame(cameraHandle, type, flags, buffer, size);
			return N32.XC_GetFrame(cameraHandle, type, flags, buffer, size);
		}

		public static uint XC_GetFrameCount(uint cameraHandle)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_GetFrameCount(cameraHandle);
			return N32.XC_GetFrameCount(cameraHandle);
		}

		public static uint XC_GetFrameFooterLength(uint cameraHandle)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_GetFrameFooterLength(cameraHandle);
			return N32.XC_GetFrameFooterLength(cameraHandle);
		}

		public static double XC_GetFrameRate(uint cameraHandle)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_GetFrameRate(cameraHandle);
			return N32.XC_GetFrameRate(cameraHandle);
		}

		/// <summary>
		/// Returned unchanged. Nothing in this class ties the value to the buffer or size arguments
		/// of XC_GetFrame; any such link is up to the caller.
		/// </summary>
		public static uint XC_GetFrameSize(uint cameraHandle)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_GetFrameSize(cameraHandle);
			return N32.XC_GetFrameSize(cameraHandle);
		}

		public static FrameType XC_GetFrameType(uint cameraHandle)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_GetFrameType(cameraHandle);
			return N32.XC_GetFrameType(cameraHandle);
		}

		public static uint XC_GetHeight(uint cameraHandle)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_GetHeight(cameraHandle);
			return N32.XC_GetHeight(cameraHandle);
		}

		public static uint XC_GetMaxHeight(uint cameraHandle)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_GetMaxHeight(cameraHandle);
			return N32.XC_GetMaxHeight(cameraHandle);
		}

		public static uint XC_GetMaxValue(uint cameraHandle)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_GetMaxValue(cameraHandle);
			return N32.XC_GetMaxValue(cameraHandle);
		}

		public static uint XC_GetMaxWidth(uint cameraHandle)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_GetMaxWidth(cameraHandle);
			return N32.XC_GetMaxWidth(cameraHandle);
		}

		/// <summary>
		/// directoryCode travels as its enum's underlying integer. path follows the same buffer
		/// rule as the other StringBuilder outputs: its Capacity must be at least maximumLength.
		/// </summary>
		public static XErrorCodes XC_GetPath(uint cameraHandle, XDirectories directoryCode, StringBuilder path, Int32 maximumLength)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_GetPath(cameraHandle, directoryCode, path, maximumLength);
			return N32.XC_GetPath(cameraHandle, directoryCode, path, maximumLength);
		}

		/// <summary>
		/// maximumLength is a uint here, unlike the Int32 lengths of the neighbouring string
		/// getters. The blob is still copied back as text through a StringBuilder, so a zero
		/// character inside it ends the returned string.
		/// </summary>
		public static XErrorCodes XC_GetPropertyBlob(uint cameraHandle, string propertyName, StringBuilder propertyValue, uint maximumLength)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_GetPropertyBlob(cameraHandle, propertyName, propertyValue, maximumLength);
			return N32.XC_GetPropertyBlob(cameraHandle, propertyName, propertyValue, maximumLength);
		}

		public static XErrorCodes XC_GetPropertyCategory(uint cameraHandle, string propertyName, StringBuilder category, Int32 maximumLength)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_GetPropertyCategory(cameraHandle, propertyName, category, maximumLength);
			return N32.XC_GetPropertyCategory(cameraHandle, propertyName, category, maximumLength);
		}

		/// <summary>
		/// Returns a signed Int32, the same type as the index parameter of XC_GetPropertyName, so
		/// the two can be combined without casts.
		/// </summary>
		public static Int32 XC_GetPropertyCount(uint cameraHandle)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_GetPropertyCount(cameraHandle);
			return N32.XC_GetPropertyCount(cameraHandle);
		}

		/// <summary>
		/// index is passed as given. Any range check happens only on the native side, reported
		/// through the returned XErrorCodes.
		/// </summary>
		public static XErrorCodes XC_GetPropertyName(uint cameraHandle, Int32 index, StringBuilder propertyName, Int32 maximumLength)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_GetPropertyName(cameraHandle, index, propertyName, maximumLength);
			return N32.XC_GetPropertyName(cameraHandle, index, propertyName, maximumLength);
		}

		public static XErrorCodes XC_GetPropertyRange(uint cameraHandle, string propertyName, StringBuilder propertyRange, Int32 maximumLength)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_GetPropertyRange(cameraHandle, propertyName, propertyRange, maximumLength);
			return N32.XC_GetPropertyRange(cameraHandle, propertyName, propertyRange, maximumLength);
		}

		/// <summary>
		/// low and high are passed as pointers to the caller's doubles, and the native side writes
		/// into them directly. The returned code is not checked here, so the caller has to check it
		/// before trusting either value.
		/// </summary>
		public static XErrorCodes XC_GetPropertyRangeF(uint cameraHandle, string propertyName, ref double low, ref double high)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_GetPropertyRangeF(cameraHandle, propertyName, ref low, ref high);
			return N32.XC_GetPropertyRangeF(cameraHandle, propertyName, ref low, ref high);
		}

		/// <summary>
		/// long is 64 bits in both 32-bit and 64-bit processes, so one signature works for both N32
		/// and N64.
		/// </summary>
		public static XErrorCodes XC_GetPropertyRangeL(uint cameraHandle, string propertyName, ref long low, ref long high)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_GetPropertyRangeL(cameraHandle, propertyName, ref low, ref high);
			return N32.XC_GetPropertyRangeL(cameraHandle, propertyName, ref low, ref high);
		}

		/// <summary>
		/// propertyType goes out by reference as its underlying integer. The native side writes the
		/// type into the caller's variable, and the returned code is left unchecked.
		/// </summary>
		public static XErrorCodes XC_GetPropertyType(uint cameraHandle, string propertyName, ref XPropType propertyType)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_GetPropertyType(cameraHandle, propertyName, ref propertyType);
			return N32.XC_GetPropertyType(cameraHandle, propertyName, ref propertyType);
		}

		public static XErrorCodes XC_GetPropertyUnit(uint cameraHandle, string propertyName, StringBuilder propertyUnit, Int32 maximumLength)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_GetPropertyUnit(cameraHandle, propertyName, propertyUnit, maximumLength);
			return N32.XC_GetPropertyUnit(cameraHandle, propertyName, propertyUnit, maximumLength);
		}

		public static XErrorCodes XC_GetPropertyValue(uint cameraHandle, string propertyName, StringBuilder propertyValue, Int32 maximumLength)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_GetPropertyValue(cameraHandle, propertyName, propertyValue, maximumLength);
			return N32.XC_GetPropertyValue(cameraHandle, propertyName, propertyValue, maximumLength);
		}

		public static XErrorCodes XC_GetPropertyValueF(uint cameraHandle, string propertyName, ref double propertyValue)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_GetPropertyValueF(cameraHandle, propertyName, ref propertyValue);
			return N32.XC_GetPropertyValueF(cameraHandle, propertyName, ref propertyValue);
		}

		public static XErrorCodes XC_GetPropertyValueL(uint cameraHandle, string propertyName, ref long propertyValue)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_GetPropertyValueL(cameraHandle, propertyName, ref propertyValue);
			return N32.XC_GetPropertyValueL(cameraHandle, propertyName, ref propertyValue);
		}

		public static uint XC_GetWidth(uint cameraHandle)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_GetWidth(cameraHandle);
			return N32.XC_GetWidth(cameraHandle);
		}

		/// <summary>
		/// Inverse of XC_CameraToHandle. The IntPtr is pointer-sized, 4 bytes in N32 and 8 bytes in
		/// N64, which the same declaration handles in both classes.
		/// </summary>
		public static IntPtr XC_HandleToCamera(uint cameraHandle)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_HandleToCamera(cameraHandle);
			return N32.XC_HandleToCamera(cameraHandle);
		}

		/// <summary>
		/// The extern declares a one-byte return, so the marshaller reads a single byte and maps
		/// any nonzero value to true.
		/// </summary>
		public static bool XC_IsCapturing(uint cameraHandle)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_IsCapturing(cameraHandle);
			return N32.XC_IsCapturing(cameraHandle);
		}

		/// <summary>
		/// filterId is forwarded untouched and is not checked against the camera here.
		/// </summary>
		public static bool XC_IsFilterRunning(uint cameraHandle, uint filterId)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_IsFilterRunning(cameraHandle, filterId);
			return N32.XC_IsFilterRunning(cameraHandle, filterId);
		}

		public static bool XC_IsInitialised(uint cameraHandle)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_IsInitialised(cameraHandle);
			return N32.XC_IsInitialised(cameraHandle);
		}

		/// <summary>
		/// filename goes out as ANSI text, so a path containing characters outside the current code
		/// page may not reach the library as written. The same applies to the other load and save
		/// wrappers.
		/// </summary>
		public static XErrorCodes XC_LoadCalibration(uint cameraHandle, string filename, XLoadCalibrationFlags flags)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_LoadCalibration(cameraHandle, filename, flags);
			return N32.XC_LoadCalibration(cameraHandle, filename, flags);
		}

		public static XErrorCodes XC_LoadColourProfile(uint cameraHandle, string filename)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_LoadColourProfile(cameraHandle, filename);
			return N32.XC_LoadColourProfile(cameraHandle, filename);
		}

		public static XErrorCodes XC_LoadSettings(uint cameraHandle, string filename)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_LoadSettings(cameraHandle, filename);
			return N32.XC_LoadSettings(cameraHandle, filename);
		}

		/// <summary>
		/// messageParameter is an untyped pointer. It is passed through without inspecting it or
		/// msg, and the caller owns whatever memory it points to.
		/// </summary>
		public static XErrorCodes XC_MsgImageFilter(uint cameraHandle, uint filterId, XFilterMessage msg, IntPtr messageParameter)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_MsgImageFilter(cameraHandle, filterId, msg, messageParameter);
			return N32.XC_MsgImageFilter(cameraHandle, filterId, msg, messageParameter);
		}

		/// <summary>
		/// The returned uint is the handle that the other camera wrappers take. If XStatusCallback
		/// is a delegate type, the caller must keep a managed reference to callback for as long as
		/// the library may invoke it. Once the delegate is collected, its native function pointer
		/// is no longer valid.
		/// </summary>
		public static uint XC_OpenCamera(string cameraName, XStatusCallback callback, IntPtr user)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_OpenCamera(cameraName, callback, user);
			return N32.XC_OpenCamera(cameraName, callback, user);
		}

		/// <summary>
		/// Void return, so there is no result code. priority is a signed int passed as-is.
		/// </summary>
		public static void XC_PriImageFilter(uint cameraHandle, uint filterId, int priority)
		{
			if (Environment.Is64BitProcess)
				N64.XC_PriImageFilter(cameraHandle, filterId, priority);
			else
				N32.XC_PriImageFilter(cameraHandle, filterId, priority);
		}

		/// <summary>
		/// Only forwards the flag. Its one-byte encoding is set on the extern declarations in N32
		/// and N64.
		/// </summary>
		public static XErrorCodes XC_QueueProperties(uint cameraHandle, bool trueFalse)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_QueueProperties(cameraHandle, trueFalse);
			return N32.XC_QueueProperties(cameraHandle, trueFalse);
		}

		public static void XC_RemImageFilter(uint cameraHandle, uint filterId)
		{
			if (Environment.Is64BitProcess)
				N64.XC_RemImageFilter(cameraHandle, filterId);
			else
				N32.XC_RemImageFilter(cameraHandle, filterId);
		}

		/// <summary>
		/// flags is a plain uint, so any combination of bits is forwarded without validation.
		/// </summary>
		public static XErrorCodes XC_SaveData(uint cameraHandle, string filename, uint flags)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_SaveData(cameraHandle, filename, flags);
			return N32.XC_SaveData(cameraHandle, filename, flags);
		}

		public static XErrorCodes XC_SaveSettings(uint cameraHandle, string filename)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_SaveSettings(cameraHandle, filename);
			return N32.XC_SaveSettings(cameraHandle, filename);
		}

		public static void XC_SetColourMode(uint cameraHandle, ColourMode mode)
		{
			if (Environment.Is64BitProcess)
				N64.XC_SetColourMode(cameraHandle, mode);
			else
				N32.XC_SetColourMode(cameraHandle, mode);
		}

		/// <summary>
		/// propertyValue is sent as input-only text, and maximumLength travels separately as a
		/// uint. The two are not compared with each other here.
		/// </summary>
		public static XErrorCodes XC_SetPropertyBlob(uint cameraHandle, string propertyName, string propertyValue, uint maximumLength)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_SetPropertyBlob(cameraHandle, propertyName, propertyValue, maximumLength);
			return N32.XC_SetPropertyBlob(cameraHandle, propertyName, propertyValue, maximumLength);
		}

		/// <summary>
		/// All three strings are input-only ANSI text. A null propertyUnit is marshalled as a null
		/// pointer rather than an empty string.
		/// </summary>
		public static XErrorCodes XC_SetPropertyValue(uint cameraHandle, string propertyName, string propertyValue, string propertyUnit)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_SetPropertyValue(cameraHandle, propertyName, propertyValue, propertyUnit);
			return N32.XC_SetPropertyValue(cameraHandle, propertyName, propertyValue, propertyUnit);
		}

		public static XErrorCodes XC_SetPropertyValueF(uint cameraHandle, string propertyName, double propertyValue, string propertyUnit)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_SetPropertyValueF(cameraHandle, propertyName, propertyValue, propertyUnit);
			return N32.XC_SetPropertyValueF(cameraHandle, propertyName, propertyValue, propertyUnit);
		}

		/// <summary>
		/// propertyValue is a 64-bit long in both bitnesses. The unit string follows the same
		/// marshalling as XC_SetPropertyValue.
		/// </summary>
		public static XErrorCodes XC_SetPropertyValueL(uint cameraHandle, string propertyName, long propertyValue, string propertyUnit)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_SetPropertyValueL(cameraHandle, propertyName, propertyValue, propertyUnit);
			return N32.XC_SetPropertyValueL(cameraHandle, propertyName, propertyValue, propertyUnit);
		}

		/// <summary>
		/// Returns the native code unchecked. Nothing in this class records whether capture is
		/// running.
		/// </summary>
		public static XErrorCodes XC_StartCapture(uint cameraHandle)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_StartCapture(cameraHandle);
			return N32.XC_StartCapture(cameraHandle);
		}

		/// <summary>
		/// Like XC_StartCapture, it keeps no state here. Repeated calls are forwarded each time,
		/// and the library alone decides the result.
		/// </summary>
		public static XErrorCodes XC_StopCapture(uint cameraHandle)
		{
			if (Environment.Is64BitProcess)
				return N64.XC_StopCapture(cameraHandle);
			return N32.XC_StopCapture(cameraHandle);
		}

		/// <summary>
		/// Binds each entry point to the 32-bit Xeneth.dll. It is reached only when
		/// Environment.Is64BitProcess is false, because loading a 32-bit DLL into a 64-bit process
		/// fails with BadImageFormatException.
		/// </summary>
		public static class N32
		{
			/// <summary>
			/// A const is needed because DllImport attributes require a compile-time value. As a
			/// bare file name, it is resolved through the normal Windows DLL search order.
			/// </summary>
			private const string DLL_NAME = "Xeneth.dll";
			
			/// <summary>
			/// EntryPoint names the export explicitly, so the managed method can be renamed without
			/// breaking the binding. With no CharSet given, string parameters in this class use the
			/// default ANSI marshalling.
			/// </summary>
			[DllImport(DLL_NAME, EntryPoint = "XC_AddImageFilter")]
			internal static extern uint XC_AddImageFilter(uint cameraHandle, XImageFilter filterCallback, IntPtr parameter);

			[DllImport(DLL_NAME, EntryPoint = "XC_Blit")]
			internal static extern void XC_Blit(uint cameraHandle, IntPtr deviceContext, int x, int y, int width, int height, BlitType type);

			[DllImport(DLL_NAME, EntryPoint = "XC_CameraToHandle")]
			internal static extern uint XC_CameraToHandle(IntPtr cameraPtr);

			[DllImport(DLL_NAME, EntryPoint = "XC_CloseCamera")]
			internal static extern uint XC_CloseCamera(uint cameraHandle);

			[DllImport(DLL_NAME, EntryPoint = "XC_ErrorToString")]
			internal static extern int XC_ErrorToString(uint errorCode, StringBuilder destination, int maximumLength);

			[DllImport(DLL_NAME, EntryPoint = "XC_FLT_GetFilterList")]
			internal static extern XErrorCodes XC_FLT_GetFilterList(uint cameraHandle, StringBuilder filterList, uint filterListMax);

			[DllImport(DLL_NAME, EntryPoint = "XC_FLT_Queue")]
			internal static extern uint XC_FLT_Queue(uint cameraHandle, string filterName, string filterParameters);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetBitSize")]
			internal static extern byte XC_GetBitSize(uint cameraHandle);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetColourMode")]
			internal static extern ColourMode XC_GetColourMode(uint cameraHandle);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetDeviceList")]
			internal static extern void XC_GetDeviceList(StringBuilder list, Int32 maximumLength);

			/// <summary>
			/// These five declarations spell out StdCall; the rest rely on the DllImport default,
			/// which is the platform convention and is also StdCall on 32-bit Windows. The setting
			/// matters only in this class, since 64-bit Windows has a single calling convention.
			/// </summary>
			[DllImport(DLL_NAME, EntryPoint = "XC_GetFilterFrame", CallingConvention = CallingConvention.StdCall)]
			internal static extern IntPtr XC_GetFilterFrame(uint cameraHandle);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetFrame", CallingConvention = CallingConvention.StdCall)]
			internal static extern XErrorCodes XC_GetFrame(uint cameraHandle, FrameType type, XGetFrameFlags flags, IntPtr buffer, uint size);

			/// <summary>
			/// Shares EntryPoint XC_GetFrame with three sibling declarations. Only the managed
			/// array type differs, and each array is pinned rather than copied for the call.
			/// </summary>
			[DllImport(DLL_NAME, EntryPoint = "XC_GetFrame", CallingConvention = CallingConvention.StdCall)]
			internal static extern XErrorCodes XC_GetFrame(uint cameraHandle, FrameType type, XGetFrameFlags flags, UInt16[] buffer, uint size);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetFrame", CallingConvention = CallingConvention.StdCall)]
			internal static extern XErrorCodes XC_GetFrame(uint cameraHandle, FrameType type, XGetFrameFlags flags, UInt32[] buffer, uint size);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetFrame", CallingConvention = CallingConvention.StdCall)]
			internal static extern XErrorCodes XC_GetFrame(uint cameraHandle, FrameType type, XGetFrameFlags flags, Int32[] buffer, uint size);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetFrameCount")]
			internal static extern uint XC_GetFrameCount(uint cameraHandle);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetFrameFooterLength")]
			internal static extern uint XC_GetFrameFooterLength(uint cameraHandle);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetFrameRate")]
			internal static extern double XC_GetFrameRate(uint cameraHandle);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetFrameSize")]
			internal static extern uint XC_GetFrameSize(uint cameraHandle);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetFrameType")]
			internal static extern FrameType XC_GetFrameType(uint cameraHandle);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetHeight")]
			internal static extern uint XC_GetHeight(uint cameraHandle);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetMaxHeight")]
			internal static extern uint XC_GetMaxHeight(uint cameraHandle);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetMaxValue")]
			internal static extern uint XC_GetMaxValue(uint cameraHandle);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetMaxWidth")]
			internal static extern uint XC_GetMaxWidth(uint cameraHandle);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetPath")]
			internal static extern XErrorCodes XC_GetPath(uint cameraHandle, XDirectories directoryCode, StringBuilder path, Int32 maximumLength);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetPropertyBlob")]
			internal static extern XErrorCodes XC_GetPropertyBlob(uint cameraHandle, string propertyName, StringBuilder propertyValue, uint maximumLength);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetPropertyCategory")]
			internal static extern XErrorCodes XC_GetPropertyCategory(uint cameraHandle, string propertyName, StringBuilder category, Int32 maximumLength);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetPropertyCount")]
			internal static extern Int32 XC_GetPropertyCount(uint cameraHandle);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetPropertyName")]
			internal static extern XErrorCodes XC_GetPropertyName(uint cameraHandle, Int32 index, StringBuilder propertyName, Int32 maximumLength);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetPropertyRange")]
			internal static extern XErrorCodes XC_GetPropertyRange(uint cameraHandle, string propertyName, StringBuilder propertyRange, Int32 maximumLength);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetPropertyRangeF")]
			internal static extern XErrorCodes XC_GetPropertyRangeF(uint cameraHandle, string propertyName, ref double low, ref double high);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetPropertyRangeL")]
			internal static extern XErrorCodes XC_GetPropertyRangeL(uint cameraHandle, string propertyName, ref long low, ref long high);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetPropertyType")]
			internal static extern XErrorCodes XC_GetPropertyType(uint cameraHandle, string propertyName, ref XPropType propertyType);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetPropertyUnit")]
			internal static extern XErrorCodes XC_GetPropertyUnit(uint cameraHandle, string propertyName, StringBuilder propertyUnit, Int32 maximumLength);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetPropertyValue")]
			internal static extern XErrorCodes XC_GetPropertyValue(uint cameraHandle, string propertyName, StringBuilder propertyValue, Int32 maximumLength);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetPropertyValueF")]
			internal static extern XErrorCodes XC_GetPropertyValueF(uint cameraHandle, string propertyName, ref double propertyValue);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetPropertyValueL")]
			internal static extern XErrorCodes XC_GetPropertyValueL(uint cameraHandle, string propertyName, ref long propertyValue);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetWidth")]
			internal static extern uint XC_GetWidth(uint cameraHandle);

			[DllImport(DLL_NAME, EntryPoint = "XC_HandleToCamera")]
			internal static extern IntPtr XC_HandleToCamera(uint cameraHandle);

			/// <summary>
			/// I1 makes the marshaller read a one-byte result. Without it, the default 4-byte BOOL
			/// marshalling would also read bits beyond that byte and could report true for a false
			/// result.
			/// </summary>
			[DllImport(DLL_NAME, EntryPoint = "XC_IsCapturing")]
			[return: MarshalAs(UnmanagedType.I1)]
			internal static extern bool XC_IsCapturing(uint cameraHandle);

			[DllImport(DLL_NAME, EntryPoint = "XC_IsFilterRunning")]
			[return: MarshalAs(UnmanagedType.I1)]
			internal static extern bool XC_IsFilterRunning(uint cameraHandle, uint filterId);

			[DllImport(DLL_NAME, EntryPoint = "XC_IsInitialised")]
			[return: MarshalAs(UnmanagedType.I1)]
			internal static extern bool XC_IsInitialised(uint cameraHandle);

			[DllImport(DLL_NAME, EntryPoint = "XC_LoadCalibration")]
			internal static extern XErrorCodes XC_LoadCalibration(uint cameraHandle, string filename, XLoadCalibrationFlags flags);

			[DllImport(DLL_NAME, EntryPoint = "XC_LoadColourProfile")]
			internal static extern XErrorCodes XC_LoadColourProfile(uint cameraHandle, string filename);

			[DllImport(DLL_NAME, EntryPoint = "XC_LoadSettings")]
			internal static extern XErrorCodes XC_LoadSettings(uint cameraHandle, string filename);

			[DllImport(DLL_NAME, EntryPoint = "XC_MsgImageFilter")]
			internal static extern XErrorCodes XC_MsgImageFilter(uint cameraHandle, uint filterId, XFilterMessage msg, IntPtr messageParameter);

			/// <summary>
			/// cameraName is marshalled as ANSI text, like every other string parameter here.
			/// </summary>
			[DllImport(DLL_NAME, EntryPoint = "XC_OpenCamera")]
			internal static extern uint XC_OpenCamera(string cameraName, XStatusCallback callback, IntPtr user);

			[DllImport(DLL_NAME, EntryPoint = "XC_PriImageFilter")]
			internal static extern void XC_PriImageFilter(uint cameraHandle, uint filterId, int priority);

			/// <summary>
			/// U1 sends the bool as one byte, 1 for true and 0 for false, instead of the 4-byte
			/// BOOL used by default.
			/// </summary>
			[DllImport(DLL_NAME, EntryPoint = "XC_QueueProperties")]
			internal static extern XErrorCodes XC_QueueProperties(uint cameraHandle, [MarshalAs(UnmanagedType.U1)] bool trueFalse);

			[DllImport(DLL_NAME, EntryPoint = "XC_RemImageFilter")]
			internal static extern void XC_RemImageFilter(uint cameraHandle, uint filterId);

			[DllImport(DLL_NAME, EntryPoint = "XC_SaveData")]
			internal static extern XErrorCodes XC_SaveData(uint cameraHandle, string filename, uint flags);

			[DllImport(DLL_NAME, EntryPoint = "XC_SaveSettings")]
			internal static extern XErrorCodes XC_SaveSettings(uint cameraHandle, string filename);

			[DllImport(DLL_NAME, EntryPoint = "XC_SetColourMode")]
			internal static extern void XC_SetColourMode(uint cameraHandle, ColourMode mode);

			[DllImport(DLL_NAME, EntryPoint = "XC_SetPropertyBlob")]
			internal static extern XErrorCodes XC_SetPropertyBlob(uint cameraHandle, string propertyName, string propertyValue, uint maximumLength);

			[DllImport(DLL_NAME, EntryPoint = "XC_SetPropertyValue")]
			internal static extern XErrorCodes XC_SetPropertyValue(uint cameraHandle, string propertyName, string propertyValue, string propertyUnit);

			[DllImport(DLL_NAME, EntryPoint = "XC_SetPropertyValueF")]
			internal static extern XErrorCodes XC_SetPropertyValueF(uint cameraHandle, string propertyName, double propertyValue, string propertyUnit);

			/// <summary>
			/// By value, the long is copied in for the call, as it would be without [In]. Nothing
			/// is copied back to the caller.
			/// </summary>
			[DllImport(DLL_NAME, EntryPoint = "XC_SetPropertyValueL")]
			internal static extern XErrorCodes XC_SetPropertyValueL(uint cameraHandle, string propertyName, [In] long propertyValue, string propertyUnit);

			[DllImport(DLL_NAME, EntryPoint = "XC_StartCapture")]
			internal static extern XErrorCodes XC_StartCapture(uint cameraHandle);

			[DllImport(DLL_NAME, EntryPoint = "XC_StopCapture")]
			internal static extern XErrorCodes XC_StopCapture(uint cameraHandle);			
		}
		
		/// <summary>
		/// Declares the same entry points and signatures as N32 but binds them to Xeneth64.dll. An
		/// edit to one class has to be repeated in the other, or 32-bit and 64-bit processes will
		/// marshal calls differently.
		/// </summary>
		public static class N64
		{
			/// <summary>
			/// The only difference from N32. A 64-bit process that cannot find this file fails at
			/// its first wrapper call with DllNotFoundException, even if Xeneth.dll is present.
			/// </summary>
			private const string DLL_NAME = "Xeneth64.dll";
			
			[DllImport(DLL_NAME, EntryPoint = "XC_AddImageFilter")]
			internal static extern uint XC_AddImageFilter(uint cameraHandle, XImageFilter filterCallback, IntPtr parameter);

			[DllImport(DLL_NAME, EntryPoint = "XC_Blit")]
			internal static extern void XC_Blit(uint cameraHandle, IntPtr deviceContext, int x, int y, int width, int height, BlitType type);

			[DllImport(DLL_NAME, EntryPoint = "XC_CameraToHandle")]
			internal static extern uint XC_CameraToHandle(IntPtr cameraPtr);

			[DllImport(DLL_NAME, EntryPoint = "XC_CloseCamera")]
			internal static extern uint XC_CloseCamera(uint cameraHandle);

			[DllImport(DLL_NAME, EntryPoint = "XC_ErrorToString")]
			internal static extern int XC_ErrorToString(uint errorCode, StringBuilder destination, int maximumLength);

			[DllImport(DLL_NAME, EntryPoint = "XC_FLT_GetFilterList")]
			internal static extern XErrorCodes XC_FLT_GetFilterList(uint cameraHandle, StringBuilder filterList, uint filterListMax);

			[DllImport(DLL_NAME, EntryPoint = "XC_FLT_Queue")]
			internal static extern uint XC_FLT_Queue(uint cameraHandle, string filterName, string filterParameters);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetBitSize")]
			internal static extern byte XC_GetBitSize(uint cameraHandle);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetColourMode")]
			internal static extern ColourMode XC_GetColourMode(uint cameraHandle);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetDeviceList")]
			internal static extern void XC_GetDeviceList(StringBuilder list, Int32 maximumLength);

			/// <summary>
			/// StdCall is accepted here but has no effect on x64, where one calling convention is
			/// used. It is kept identical to N32 so the two classes stay in step.
			/// </summary>
			[DllImport(DLL_NAME, EntryPoint = "XC_GetFilterFrame", CallingConvention = CallingConvention.StdCall)]
			internal static extern IntPtr XC_GetFilterFrame(uint cameraHandle);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetFrame", CallingConvention = CallingConvention.StdCall)]
			internal static extern XErrorCodes XC_GetFrame(uint cameraHandle, FrameType type, XGetFrameFlags flags, IntPtr buffer, uint size);

			/// <summary>
			/// Array overloads behave as in N32: pinned for the call, with the native side writing
			/// into the managed array.
			/// </summary>
			[DllImport(DLL_NAME, EntryPoint = "XC_GetFrame", CallingConvention = CallingConvention.StdCall)]
			internal static extern XErrorCodes XC_GetFrame(uint cameraHandle, FrameType type, XGetFrameFlags flags, UInt16[] buffer, uint size);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetFrame", CallingConvention = CallingConvention.StdCall)]
			internal static extern XErrorCodes XC_GetFrame(uint cameraHandle, FrameType type, XGetFrameFlags flags, UInt32[] buffer, uint size);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetFrame", CallingConvention = CallingConvention.StdCall)]
			internal static extern XErrorCodes XC_GetFrame(uint cameraHandle, FrameType type, XGetFrameFlags flags, Int32[] buffer, uint size);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetFrameCount")]
			internal static extern uint XC_GetFrameCount(uint cameraHandle);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetFrameFooterLength")]
			internal static extern uint XC_GetFrameFooterLength(uint cameraHandle);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetFrameRate")]
			internal static extern double XC_GetFrameRate(uint cameraHandle);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetFrameSize")]
			internal static extern uint XC_GetFrameSize(uint cameraHandle);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetFrameType")]
			internal static extern FrameType XC_GetFrameType(uint cameraHandle);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetHeight")]
			internal static extern uint XC_GetHeight(uint cameraHandle);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetMaxHeight")]
			internal static extern uint XC_GetMaxHeight(uint cameraHandle);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetMaxValue")]
			internal static extern uint XC_GetMaxValue(uint cameraHandle);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetMaxWidth")]
			internal static extern uint XC_GetMaxWidth(uint cameraHandle);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetPath")]
			internal static extern XErrorCodes XC_GetPath(uint cameraHandle, XDirectories directoryCode, StringBuilder path, Int32 maximumLength);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetPropertyBlob")]
			internal static extern XErrorCodes XC_GetPropertyBlob(uint cameraHandle, string propertyName, StringBuilder propertyValue, uint maximumLength);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetPropertyCategory")]
			internal static extern XErrorCodes XC_GetPropertyCategory(uint cameraHandle, string propertyName, StringBuilder category, Int32 maximumLength);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetPropertyCount")]
			internal static extern Int32 XC_GetPropertyCount(uint cameraHandle);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetPropertyName")]
			internal static extern XErrorCodes XC_GetPropertyName(uint cameraHandle, Int32 index, StringBuilder propertyName, Int32 maximumLength);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetPropertyRange")]
			internal static extern XErrorCodes XC_GetPropertyRange(uint cameraHandle, string propertyName, StringBuilder propertyRange, Int32 maximumLength);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetPropertyRangeF")]
			internal static extern XErrorCodes XC_GetPropertyRangeF(uint cameraHandle, string propertyName, ref double low, ref double high);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetPropertyRangeL")]
			internal static extern XErrorCodes XC_GetPropertyRangeL(uint cameraHandle, string propertyName, ref long low, ref long high);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetPropertyType")]
			internal static extern XErrorCodes XC_GetPropertyType(uint cameraHandle, string propertyName, ref XPropType propertyType);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetPropertyUnit")]
			internal static extern XErrorCodes XC_GetPropertyUnit(uint cameraHandle, string propertyName, StringBuilder propertyUnit, Int32 maximumLength);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetPropertyValue")]
			internal static extern XErrorCodes XC_GetPropertyValue(uint cameraHandle, string propertyName, StringBuilder propertyValue, Int32 maximumLength);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetPropertyValueF")]
			internal static extern XErrorCodes XC_GetPropertyValueF(uint cameraHandle, string propertyName, ref double propertyValue);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetPropertyValueL")]
			internal static extern XErrorCodes XC_GetPropertyValueL(uint cameraHandle, string propertyName, ref long propertyValue);

			[DllImport(DLL_NAME, EntryPoint = "XC_GetWidth")]
			internal static extern uint XC_GetWidth(uint cameraHandle);

			[DllImport(DLL_NAME, EntryPoint = "XC_HandleToCamera")]
			internal static extern IntPtr XC_HandleToCamera(uint cameraHandle);

			/// <summary>
			/// Same one-byte return marshalling as N32. The outer wrapper does not know which class
			/// answered, so both must read the result the same way.
			/// </summary>
			[DllImport(DLL_NAME, EntryPoint = "XC_IsCapturing")]
			[return: MarshalAs(UnmanagedType.I1)]
			internal static extern bool XC_IsCapturing(uint cameraHandle);

			[DllImport(DLL_NAME, EntryPoint = "XC_IsFilterRunning")]
			[return: MarshalAs(UnmanagedType.I1)]
			internal static extern bool XC_IsFilterRunning(uint cameraHandle, uint filterId);

			[DllImport(DLL_NAME, EntryPoint = "XC_IsInitialised")]
			[return: MarshalAs(UnmanagedType.I1)]
			internal static extern bool XC_IsInitialised(uint cameraHandle);

			[DllImport(DLL_NAME, EntryPoint = "XC_LoadCalibration")]
			internal static extern XErrorCodes XC_LoadCalibration(uint cameraHandle, string filename, XLoadCalibrationFlags flags);

			[DllImport(DLL_NAME, EntryPoint = "XC_LoadColourProfile")]
			internal static extern XErrorCodes XC_LoadColourProfile(uint cameraHandle, string filename);

			[DllImport(DLL_NAME, EntryPoint = "XC_LoadSettings")]
			internal static extern XErrorCodes XC_LoadSettings(uint cameraHandle, string filename);

			[DllImport(DLL_NAME, EntryPoint = "XC_MsgImageFilter")]
			internal static extern XErrorCodes XC_MsgImageFilter(uint cameraHandle, uint filterId, XFilterMessage msg, IntPtr messageParameter);

			/// <summary>
			/// Same as the N32 declaration. Callback lifetime and the ANSI camera name apply
			/// unchanged in a 64-bit process.
			/// </summary>
			[DllImport(DLL_NAME, EntryPoint = "XC_OpenCamera")]
			internal static extern uint XC_OpenCamera(string cameraName, XStatusCallback callback, IntPtr user);

			[DllImport(DLL_NAME, EntryPoint = "XC_PriImageFilter")]
			internal static extern void XC_PriImageFilter(uint cameraHandle, uint filterId, int priority);

			/// <summary>
			/// Same one-byte U1 encoding as in N32. A mismatch here would change what the 64-bit
			/// library receives for the same managed call.
			/// </summary>
			[DllImport(DLL_NAME, EntryPoint = "XC_QueueProperties")]
			internal static extern XErrorCodes XC_QueueProperties(uint cameraHandle, [MarshalAs(UnmanagedType.U1)] bool trueFalse);

			[DllImport(DLL_NAME, EntryPoint = "XC_RemImageFilter")]
			internal static extern void XC_RemImageFilter(uint cameraHandle, uint filterId);

			[DllImport(DLL_NAME, EntryPoint = "XC_SaveData")]
			internal static extern XErrorCodes XC_SaveData(uint cameraHandle, string filename, uint flags);

			[DllImport(DLL_NAME, EntryPoint = "XC_SaveSettings")]
			internal static extern XErrorCodes XC_SaveSettings(uint cameraHandle, string filename);

			[DllImport(DLL_NAME, EntryPoint = "XC_SetColourMode")]
			internal static extern void XC_SetColourMode(uint cameraHandle, ColourMode mode);

			[DllImport(DLL_NAME, EntryPoint = "XC_SetPropertyBlob")]
			internal static extern XErrorCodes XC_SetPropertyBlob(uint cameraHandle, string propertyName, string propertyValue, uint maximumLength);

			[DllImport(DLL_NAME, EntryPoint = "XC_SetPropertyValue")]
			internal static extern XErrorCodes XC_SetPropertyValue(uint cameraHandle, string propertyName, string propertyValue, string propertyUnit);

			[DllImport(DLL_NAME, EntryPoint = "XC_SetPropertyValueF")]
			internal static extern XErrorCodes XC_SetPropertyValueF(uint cameraHandle, string propertyName, double propertyValue, string propertyUnit);

			/// <summary>
			/// Same by-value 64-bit long as in N32. Its size does not depend on process bitness.
			/// </summary>
			[DllImport(DLL_NAME, EntryPoint = "XC_SetPropertyValueL")]
			internal static extern XErrorCodes XC_SetPropertyValueL(uint cameraHandle, string propertyName, [In] long propertyValue, string propertyUnit);

			[DllImport(DLL_NAME, EntryPoint = "XC_StartCapture")]
			internal static extern XErrorCodes XC_StartCapture(uint cameraHandle);

			/// <summary>
			/// Last 64-bit declaration. A new export needs an entry here, a matching one in N32,
			/// and a dispatching wrapper in the outer class.
			/// </summary>
			[DllImport(DLL_NAME, EntryPoint = "XC_StopCapture")]
			internal static extern XErrorCodes XC_StopCapture(uint cameraHandle);
		}
	}
}
