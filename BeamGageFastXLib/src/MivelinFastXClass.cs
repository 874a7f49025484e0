/*
 * Binds managed code to a COM class identified by the Guid below: creating a MivelinFastXClass
 * with new makes the runtime create that COM object, and each extern method call is routed to it.
 * No method has a managed body. Each is a runtime stub whose DispId picks the member on the COM
 * side, and PreserveSig makes each one hand back the COM result as a plain int instead of
 * throwing. Results come back through ref parameters, either 16- or 32-bit integers or VARIANTs
 * marshaled as object. The class also lists _DMivelinFastXEvents_Event among its interfaces, tying
 * it to the outgoing interface whose calls the sink helper in MiscUI.cs forwards to delegates.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BeamGageFastXLib
{
	/// <summary>
	/// The Guid is the CLSID the runtime creates. ComSourceInterfaces names _DMivelinFastXEvents as
	/// the outgoing interface, the same one _DMivelinFastXEvents_SinkHelper implements, and
	/// FCanCreate marks the class as creatable.
	/// </summary>
	[ComImport]
	[Guid("DA095CF1-C5EE-4AC9-9E87-3A46BB48F417")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComSourceInterfaces(typeof(_DMivelinFastXEvents))]
	[TypeLibType(TypeLibTypeFlags.FCanCreate | TypeLibTypeFlags.FControl)]
	public class MivelinFastXClass :
		_DMivelinFastX, MivelinFastX, _DMivelinFastXEvents_Event
	{
		/// <summary>
		/// lWarning is passed by reference so the COM side can write a value back beside the int
		/// result. Callers have to check both, since a failing call returns its code rather than
		/// raising an exception.
		/// </summary>
		[DispId(1)]
		[MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int OpenUSB(ref int lWarning);

		/// <summary>
		/// Has no device argument, so its int result is the only report of how the call went.
		/// </summary>
		[DispId(2)]
		[MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int CloseUSB();

		/// <summary>
		/// The callee writes the count into nDeviceNumber. Being a short, it cannot hold values
		/// above 32767.
		/// </summary>
		[DispId(3)]
		[MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int GetNumberOfDevices(ref short nDeviceNumber);

		/// <summary>
		/// The list comes back as a VARIANT in varRangesStrings and the index as a separate ref
		/// short. SetRange (DispId 5) takes the same device handle and head channel plus an index
		/// of the same type.
		/// </summary>
		[DispId(4)]
		[MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int GetRanges(short nDeviceHandle,
			short nHeadChannel, ref short nRangeIndex,
			[MarshalAs(UnmanagedType.Struct)] ref object varRangesStrings);

		/// <summary>
		/// DispIds jump from 4 to 100 here. The ids must match the COM type library, not the order
		/// in this file, or a call reaches the wrong member.
		/// </summary>
		[DispId(100)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int GetDriverVersion(ref short nDriverVersion);

		/// <summary>
		/// Takes an index and writes a short into nDeviceHandle, the same type and name most
		/// methods below take as their first argument.
		/// </summary>
		[DispId(101)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int GetDeviceHandle(short nDeviceIndex,
			ref short nDeviceHandle);

		[DispId(102)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int DetectDevices();

		/// <summary>
		/// Its DispId is 200 though it sits between 102 and 103. It takes an int code, the same
		/// type every method here returns, and fills varErrorString by reference.
		/// </summary>
		[DispId(200)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int GetErrorFromCode(int lErrorCode,
			[MarshalAs(UnmanagedType.Struct)] ref object varErrorString);

		[DispId(103)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int StartCS(short nDeviceHandle);

		[DispId(104)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int StopCS(short nDeviceHandle);

		/// <summary>
		/// Unlike StopCS, it takes no device handle.
		/// </summary>
		[DispId(105)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int StopAllCS();

		[DispId(5)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int SetRange(short nDeviceHandle,
			short nHeadChannel, short nRangeIndex);

		[DispId(6)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int SaveSettings(short nDeviceHandle,
			short nHeadChannel);

		/// <summary>
		/// Delivers four outputs in one call, three shorts and a VARIANT, all by reference. Each
		/// must be a caller variable, read only after the int result has been checked.
		/// </summary>
		[DispId(7)]
		[MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int GetContinuousWavelengths(short nDeviceHandle,
			short nHeadChannel, ref short nMinWavelength, ref short nMaxWavelength,
			ref short nWavelengthIndex, 
			[MarshalAs(UnmanagedType.Struct)] ref object varWavelengthsStrings);

		[DispId(8)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int GetDiscreteWavelengths(short nDeviceHandle,
			short nHeadChannel, ref short nWavelengthIndex, 
			[MarshalAs(UnmanagedType.Struct)] ref object varWavelengthsStrings);

		/// <summary>
		/// The index is passed by value here, while the getters above receive their indexes through
		/// ref parameters.
		/// </summary>
		[DispId(9)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int SetWavelengthIndex(short nDeviceHandle,
			short nHeadChannel, short nWavelengthIndex);

		[DispId(10)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int GetWavelengthsType(short nDeviceHandle,
			short nHeadChannel, [MarshalAs(UnmanagedType.Struct)] ref object varWavelengthsType);

		/// <summary>
		/// Takes both the wavelength index and the new value as shorts, so values outside -32768 to
		/// 32767 cannot be passed.
		/// </summary>
		[DispId(11)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int ModifyWavelength(short nDeviceHandle,
			short nHeadChannel, short nWavelengthIndex, short nNewWavelength);

		/// <summary>
		/// Two separate outputs come back, nDiffuserExist and nDiffuserState. GetFilter (DispId 27)
		/// uses the same exist/state pair.
		/// </summary>
		[DispId(12)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int GetDiffuser(short nDeviceHandle,
			short nHeadChannel, ref short nDiffuserExist, ref short nDiffuserState);

		[DispId(13)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int SetDiffuser(short nDeviceHandle,
			short nHeadChannel, short nDiffuserState);

		/// <summary>
		/// nMode is written by the callee, and SetMeasurementMode below takes a short of the same
		/// name by value.
		/// </summary>
		[DispId(14)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int GetMeasurementMode(short nDeviceHandle,
			short nHeadChannel, ref short nMode);

		[DispId(15)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int SetMeasurementMode(short nDeviceHandle,
			short nHeadChannel, short nMode);

		[DispId(16)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int GetPulseLengths(short nDeviceHandle,
			short nHeadChannel, ref short nPulseLengthIndex, 
			[MarshalAs(UnmanagedType.Struct)] ref object varPulseLengthsStrings);

		[DispId(17)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int SetPulseLength(short nDeviceHandle,
			short nHeadChannel, short nPulseLengthIndex);

		/// <summary>
		/// Getter and setter for the same setting share handle and head channel arguments. The
		/// getter receives the value by reference, and the setter takes it by value.
		/// </summary>
		[DispId(18)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int GetExtTrigOnOff(short nDeviceHandle,
			short nHeadChannel, ref short nOnOff);

		[DispId(19)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int SetExtTrigOnOff(short nDeviceHandle,
			short nHeadChannel, short nOnOff);

		/// <summary>
		/// Takes no head channel, unlike most methods here. The trigger-mode calls work per device
		/// handle only.
		/// </summary>
		[DispId(20)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int GetExtTrigModes(short nDeviceHandle,
			ref short nExtTrigModeIndex, [MarshalAs(UnmanagedType.Struct)] ref object varExtTrigModesStrings);

		[DispId(21)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int SetExtTrigMode(short nDeviceHandle,
			short nExtTrigModeIndex);

		[DispId(22)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int GetExtTrigWindowTime(short nDeviceHandle,
			ref short nExtTrigWindow);

		[DispId(23)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int SetExtTrigWindowTime(short nDeviceHandle,
			short nExtTrigWindow);

		[DispId(24)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int GetMaxFrequency(short nDeviceHandle,
			short nHeadChannel, ref short nMaxFrequency);

		/// <summary>
		/// Int32 is the same type as int used elsewhere. The serial number arrives as a 32-bit
		/// value, while the name arrives as a VARIANT.
		/// </summary>
		[DispId(25)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int GetDeviceInfo(short nDeviceHandle,
			ref Int32 lSerialNum, [MarshalAs(UnmanagedType.Struct)] ref object varNameString);

		/// <summary>
		/// Returns two VARIANTs at once, each marshaled on its own, along with a 32-bit serial
		/// number.
		/// </summary>
		[DispId(26)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int GetChannelInfo(short nDeviceHandle,
			short nHeadChannel, ref Int32 lSerialNum,
			[MarshalAs(UnmanagedType.Struct)] ref object varIDString,
			[MarshalAs(UnmanagedType.Struct)] ref object varNameString);

		[DispId(27)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int GetFilter(short nDeviceHandle,
			short nHeadChannel, ref short nFilterExist, ref short nFilterState);

		[DispId(28)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int SetFilter(short nDeviceHandle,
			short nHeadChannel, short nFilterState);

		/// <summary>
		/// The answer is written into nExist rather than returned. The int result only reports
		/// whether the call itself went through.
		/// </summary>
		[DispId(106)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int IsChannelExists(short nDeviceHandle,
			short nHeadChannel, ref short nExist);

		/// <summary>
		/// nEnable is a short flag passed by value, and IsChannelEnabled (DispId 108) reads it back
		/// through a ref short.
		/// </summary>
		[DispId(107)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int EnableDisableChannelForCS(short nDeviceHandle,
			short nHeadChannel, short nEnable);

		[DispId(108)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int IsChannelEnabled(short nDeviceHandle,
			short nHeadChannel, ref short nEnabled);

		[DispId(110)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int SetDiagnosticMode();

		[DispId(112)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int RefreshAllDevices();

		/// <summary>
		/// Like OpenUSB, it hands back a warning through a ref 32-bit parameter in addition to the
		/// int result.
		/// </summary>
		[DispId(113)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int StartTurboMode(short nDeviceHandle, ref Int32 lWarning);

		/// <summary>
		/// lStopAfterNumber is the only 32-bit input here. The expected frequency and the enable
		/// flag are shorts.
		/// </summary>
		[DispId(114)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int ConfigChannelForTurbo(short nDeviceHandle,
			short nHeadChannel, short nExpectedFreq, Int32 lStopAfterNumber, short nEnable);

		[DispId(115)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int StopTurboMode(short nDeviceHandle);

		/// <summary>
		/// Writes a 32-bit count into lNumber, the value that bounds the packet numbers given to
		/// GetTurboPacket.
		/// </summary>
		[DispId(116)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int GetTurboNumberOfPackets(short nDeviceHandle,
		    short nHeadChannel, ref Int32 lNumber);

		/// <summary>
		/// Fetches one packet per call, chosen by lPacketNumber, into a VARIANT. Collecting every
		/// packet takes one call per packet number.
		/// </summary>
		[DispId(117)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int GetTurboPacket(short nDeviceHandle,
			short nHeadChannel, Int32 lPacketNumber,
			[MarshalAs(UnmanagedType.Struct)] ref object parrMeasurement);

		[DispId(123)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int FireTimer();

		[DispId(201)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int GetThreshold(short nDeviceHandle,
			short nHeadChannel, ref short nThresholdIndex, 
			[MarshalAs(UnmanagedType.Struct)] ref object varThresholdStrings);

		[DispId(202)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int SetThreshold(short nDeviceHandle,
			short nHeadChannel, short nThresholdIndex);

		[DispId(203)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int DeleteWavelength(short nDeviceHandle,
			short nHeadChannel, short nWavelengthIndex);

		/// <summary>
		/// frame is passed by value, so the callee cannot replace the caller's object. Read, next,
		/// takes its VARIANT by reference so Answer can be filled.
		/// </summary>
		[DispId(204)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int Write(short nDeviceHandle,
            [MarshalAs(UnmanagedType.Struct)] object frame);

		[DispId(205)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int Read(short nDeviceHandle,
            [MarshalAs(UnmanagedType.Struct)] ref object Answer);

		/// <summary>
		/// Takes no device handle, unlike Read. The VARIANT is filled by reference.
		/// </summary>
		[DispId(206)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int GetData(
			[MarshalAs(UnmanagedType.Struct)] ref object parray);

		/// <summary>
		/// Same signature as StartCS, but DispId 207 makes it reach a different COM member.
		/// </summary>
		[DispId(207)]
        [MethodImpl(MethodImplOptions.InternalCall,
			MethodCodeType = MethodCodeType.Runtime)]
		[PreserveSig]
		public virtual extern int StartCS2(short nDeviceHandle);
	}
}
