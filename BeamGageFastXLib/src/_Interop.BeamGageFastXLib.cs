/*
 * Declares the late-bound COM surface of a device-control component. It has two dispatch
 * interfaces: one of commands the program calls, and one of callbacks the component raises. Three
 * delegates copy the callback signatures. Most commands take a 16-bit device handle, often with a
 * head channel. Each returns an int and passes further results back through ref parameters.
 * Strings, lists and arrays travel as VARIANTs in ref object parameters. GetDeviceHandle turns a
 * short index into a short handle, and that handle type is what most other members take.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BeamGageFastXLib
{
    /// <summary>
    /// ComImport with a fixed Guid means the runtime binds to an existing COM interface by that
    /// Guid and never defines one itself. The Guid and every DispId below must match the
    /// component's type library, or dispatch by id will not line up.
    /// </summary>
    [ComImport]
    [Guid("188F6F52-D7B6-434A-8BF7-B4AE1D907297")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    public interface _DMivelinFastXEvents
    {
        /// <summary>
        /// parrMeasurement is marshalled as a VARIANT by reference, so a handler receives it as a
        /// plain object. Whatever the component packs into it, including the element type of any
        /// array, has to be checked at run time.
        /// </summary>
        [DispId(1)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void MeasureArrived([MarshalAs(UnmanagedType.Struct)] ref object parrMeasurement);

        /// <summary>
        /// The handle arrives as a short, the same type the command interface uses for
        /// nDeviceHandle. It can therefore be compared directly with the handle passed to
        /// StartTurboMode.
        /// </summary>
        [DispId(2)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void TurboCompleted(short nDeviceHandle);

        /// <summary>
        /// DataReady carries no payload, so a handler that wants data must fetch it with a separate
        /// call, such as GetData on the command interface.
        /// </summary>
        [DispId(3)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void DataReady();
    }

    /// <summary>
    /// ComVisible(false) keeps these delegate types out of any type library exported from this
    /// assembly. Their signatures mirror the events interface one for one, with the same parameter
    /// types and marshalling.
    /// </summary>
    [ComVisible(false)]
    public delegate void _DMivelinFastXEvents_DataReadyEventHandler();

    /// <summary>
    /// Because the parameter stays ref, a handler may assign a new object to parrMeasurement, and
    /// whoever invoked the delegate sees that object after the call returns.
    /// </summary>
    [ComVisible(false)]
    public delegate void _DMivelinFastXEvents_MeasureArrivedEventHandler([MarshalAs(UnmanagedType.Struct)] ref object parrMeasurement);

    [ComVisible(false)]
    public delegate void _DMivelinFastXEvents_TurboCompletedEventHandler(short nDeviceHandle);

    /// <summary>
    /// InterfaceIsIDispatch makes every call go through IDispatch.Invoke by DispId, not by vtable
    /// slot, so declaration order does not matter here. DispId 200 sitting between 102 and 103 is
    /// harmless, but changing any DispId value would invoke a different member of the component.
    /// </summary>
    [ComImport]
    [Guid("190B5349-135F-4274-9DC7-A6CEB5B936FC")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    public interface _DMivelinFastX
    {
        /// <summary>
        /// The caller gets two values back: the int return, and whatever the component writes into
        /// lWarning through the ref parameter.
        /// </summary>
        [DispId(1)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int OpenUSB(ref int lWarning);

        [DispId(2)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int CloseUSB();

        [DispId(3)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int GetNumberOfDevices(ref short nDeviceNumber);

        /// <summary>
        /// nRangeIndex is ref, so it is both input and output. varRangesStrings comes back as a
        /// VARIANT that the caller must cast from object to the type the component actually stored.
        /// </summary>
        [DispId(4)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int GetRanges(short nDeviceHandle, short nHeadChannel, ref short nRangeIndex, [MarshalAs(UnmanagedType.Struct)] ref object varRangesStrings);

        [DispId(100)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int GetDriverVersion(ref short nDriverVersion);

        [DispId(101)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int GetDeviceHandle(short nDeviceIndex, ref short nDeviceHandle);

        [DispId(102)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int DetectDevices();

        /// <summary>
        /// lErrorCode has the same int width as every command's return value. The text comes back
        /// by the component replacing the VARIANT in varErrorString, so the caller may pass in any
        /// initial object.
        /// </summary>
        [DispId(200)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int GetErrorFromCode(int lErrorCode, [MarshalAs(UnmanagedType.Struct)] ref object varErrorString);

        [DispId(103)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int StartCS(short nDeviceHandle);

        [DispId(104)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int StopCS(short nDeviceHandle);

        [DispId(105)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int StopAllCS();

        [DispId(5)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int SetRange(short nDeviceHandle, short nHeadChannel, short nRangeIndex);

        [DispId(6)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int SaveSettings(short nDeviceHandle, short nHeadChannel);

        /// <summary>
        /// The wavelength bounds and index are shorts, so each value must lie between -32768 and
        /// 32767. A wavelength of 40000, for example, could not be passed or returned through these
        /// parameters.
        /// </summary>
        [DispId(7)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int GetContinuousWavelengths(short nDeviceHandle, short nHeadChannel, ref short nMinWavelength, ref short nMaxWavelength, ref short nWavelengthIndex, [MarshalAs(UnmanagedType.Struct)] ref object varWavelengthsStrings);

        [DispId(8)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int GetDiscreteWavelengths(short nDeviceHandle, short nHeadChannel, ref short nWavelengthIndex, [MarshalAs(UnmanagedType.Struct)] ref object varWavelengthsStrings);

        [DispId(9)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int SetWavelengthIndex(short nDeviceHandle, short nHeadChannel, short nWavelengthIndex);

        [DispId(10)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int GetWavelengthsType(short nDeviceHandle, short nHeadChannel, [MarshalAs(UnmanagedType.Struct)] ref object varWavelengthsType);

        [DispId(11)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int ModifyWavelength(short nDeviceHandle, short nHeadChannel, short nWavelengthIndex, short nNewWavelength);

        [DispId(12)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int GetDiffuser(short nDeviceHandle, short nHeadChannel, ref short nDiffuserExist, ref short nDiffuserState);

        [DispId(13)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int SetDiffuser(short nDeviceHandle, short nHeadChannel, short nDiffuserState);

        [DispId(14)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int GetMeasurementMode(short nDeviceHandle, short nHeadChannel, ref short nMode);

        [DispId(15)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int SetMeasurementMode(short nDeviceHandle, short nHeadChannel, short nMode);

        [DispId(16)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int GetPulseLengths(short nDeviceHandle, short nHeadChannel, ref short nPulseLengthIndex, [MarshalAs(UnmanagedType.Struct)] ref object varPulseLengthsStrings);

        [DispId(17)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int SetPulseLength(short nDeviceHandle, short nHeadChannel, short nPulseLengthIndex);

        [DispId(18)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int GetExtTrigOnOff(short nDeviceHandle, short nHeadChannel, ref short nOnOff);

        [DispId(19)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int SetExtTrigOnOff(short nDeviceHandle, short nHeadChannel, short nOnOff);

        [DispId(20)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int GetExtTrigModes(short nDeviceHandle, ref short nExtTrigModeIndex, [MarshalAs(UnmanagedType.Struct)] ref object varExtTrigModesStrings);

        [DispId(21)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int SetExtTrigMode(short nDeviceHandle, short nExtTrigModeIndex);

        [DispId(22)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int GetExtTrigWindowTime(short nDeviceHandle, ref short nExtTrigWindow);

        [DispId(23)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int SetExtTrigWindowTime(short nDeviceHandle, short nExtTrigWindow);

        [DispId(24)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int GetMaxFrequency(short nDeviceHandle, short nHeadChannel, ref short nMaxFrequency);

        [DispId(25)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int GetDeviceInfo(short nDeviceHandle, ref int lSerialNum, [MarshalAs(UnmanagedType.Struct)] ref object varNameString);

        [DispId(26)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int GetChannelInfo(short nDeviceHandle, short nHeadChannel, ref int lSerialNum, [MarshalAs(UnmanagedType.Struct)] ref object varIDString, [MarshalAs(UnmanagedType.Struct)] ref object varNameString);

        [DispId(27)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int GetFilter(short nDeviceHandle, short nHeadChannel, ref short nFilterExist, ref short nFilterState);

        [DispId(28)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int SetFilter(short nDeviceHandle, short nHeadChannel, short nFilterState);

        /// <summary>
        /// The answer comes back in nExist through ref, not as the return value, so the int result
        /// and the existence answer are separate values to check.
        /// </summary>
        [DispId(106)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int IsChannelExists(short nDeviceHandle, short nHeadChannel, ref short nExist);

        [DispId(107)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int EnableDisableChannelForCS(short nDeviceHandle, short nHeadChannel, short nEnable);

        [DispId(108)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int IsChannelEnabled(short nDeviceHandle, short nHeadChannel, ref short nEnabled);

        [DispId(110)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int SetDiagnosticMode();

        [DispId(112)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int RefreshAllDevices();

        [DispId(113)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int StartTurboMode(short nDeviceHandle, ref int lWarning);

        /// <summary>
        /// lStopAfterNumber is the only int-width count among these inputs. It can exceed the 32767
        /// limit that applies to nExpectedFreq and the other short parameters.
        /// </summary>
        [DispId(114)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int ConfigChannelForTurbo(short nDeviceHandle, short nHeadChannel, short nExpectedFreq, int lStopAfterNumber, short nEnable);

        [DispId(115)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int StopTurboMode(short nDeviceHandle);

        /// <summary>
        /// lNumber is an int, the same type as GetTurboPacket's lPacketNumber, so a count read here
        /// can be used in that call without narrowing.
        /// </summary>
        [DispId(116)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int GetTurboNumberOfPackets(short nDeviceHandle, short nHeadChannel, ref int lNumber);

        /// <summary>
        /// The packet arrives the same way as in the MeasureArrived event, as a by-ref VARIANT in
        /// parrMeasurement, so code that unpacks one can be shaped like code that unpacks the
        /// other.
        /// </summary>
        [DispId(117)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int GetTurboPacket(short nDeviceHandle, short nHeadChannel, int lPacketNumber, [MarshalAs(UnmanagedType.Struct)] ref object parrMeasurement);

        [DispId(123)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int FireTimer();

        [DispId(201)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int GetThreshold(short nDeviceHandle, short nHeadChannel, ref short nThresholdIndex, [MarshalAs(UnmanagedType.Struct)] ref object varThresholdStrings);

        [DispId(202)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int SetThreshold(short nDeviceHandle, short nHeadChannel, short nThresholdIndex);

        [DispId(203)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int DeleteWavelength(short nDeviceHandle, short nHeadChannel, short nWavelengthIndex);

        /// <summary>
        /// frame is passed by value as a VARIANT, unlike Read's Answer. The component can read
        /// frame, but any replacement it makes is not visible to the caller.
        /// </summary>
        [DispId(204)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int Write(short nDeviceHandle, [MarshalAs(UnmanagedType.Struct)] object frame);

        /// <summary>
        /// Answer is ref, so the reply arrives by the component replacing the VARIANT. The caller
        /// must read the variable after the call, not the object it passed in.
        /// </summary>
        [DispId(205)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int Read(short nDeviceHandle, [MarshalAs(UnmanagedType.Struct)] ref object Answer);

        /// <summary>
        /// GetData takes no device handle, unlike most calls here, so the array it fills is not
        /// tied to a device chosen in this call.
        /// </summary>
        [DispId(206)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int GetData([MarshalAs(UnmanagedType.Struct)] ref object parray);

        /// <summary>
        /// StartCS2 has the same C# shape as StartCS but its own DispId, 207, so the two calls
        /// reach different members of the component.
        /// </summary>
        [DispId(207)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int StartCS2(short nDeviceHandle);
    }
}
