/*
 * Hosts an ActiveX control in a Windows Forms AxHost so that .NET code can call the control's
 * methods and handle its events. AxHost creates the COM object from the class id. AttachInterfaces
 * then casts that object to _DMivelinFastX and stores it in ocx. CreateSink connects an event
 * multicaster to the control's event interface through a connection-point cookie, which DetachSink
 * later disconnects. Every public method checks ocx, throws InvalidActiveXStateException when it
 * is null, and otherwise forwards its arguments (including ref values the control writes back) and
 * returns the control's int unchanged. The internal RaiseOn methods fire the three public .NET
 * events, and the argument classes and delegates at the end define what handlers receive.
 */
namespace AxBeamGageFastXLib {
    using System;
    using System.ComponentModel;
    using System.Drawing.Design;
    
    
    /// <summary>
    /// DesignTimeVisible lets the Windows Forms designer show the control in the toolbox.
    /// ClsidAttribute records the same class id that the constructor passes to AxHost. DefaultEvent
    /// makes MeasureArrived the event the designer wires up when the control is double-clicked.
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(true)]
    [System.Windows.Forms.AxHost.ClsidAttribute("{da095cf1-c5ee-4ac9-9e87-3a46bb48f417}")]
    [System.ComponentModel.DefaultEvent("MeasureArrived")]
    public class AxMivelinFastX : System.Windows.Forms.AxHost {

        /// <summary>
        /// Typed reference to the hosted control. Only AttachInterfaces sets it, and nothing in
        /// this class sets it back to null, so the null guards only catch calls made before that
        /// assignment or after a failed cast.
        /// </summary>
        private BeamGageFastXLib._DMivelinFastX ocx;
        
        /// <summary>
        /// Event sink built in CreateSink from this host. Holding it in a field keeps it reachable
        /// for as long as the connection is in place.
        /// </summary>
        private AxMivelinFastXEventMulticaster eventMulticaster;
        
        /// <summary>
        /// Set in CreateSink and used by DetachSink to disconnect. It stays null if CreateSink's
        /// try block throws before the assignment.
        /// </summary>
        private System.Windows.Forms.AxHost.ConnectionPointCookie cookie;
        
        /// <summary>
        /// Passes the class id string to AxHost, which uses it to create the COM object. The string
        /// matches the ClsidAttribute on the class.
        /// </summary>
        public AxMivelinFastX() : 
                base("da095cf1-c5ee-4ac9-9e87-3a46bb48f417") {
        }

        /// <summary>
        /// Because nExtTrigWindow is ref, the control sees the caller's current value and may
        /// overwrite it. After the call, the caller's variable holds whatever the control wrote.
        /// </summary>
        public virtual int GetExtTrigWindowTime(short nDeviceHandle, ref short nExtTrigWindow) {
            // ocx is null until AttachInterfaces stores the interface, or if that cast failed and
            // was absorbed. This guard turns such a call into an InvalidActiveXStateException
            // naming the method, instead of a NullReferenceException on the line below. The same
            // guard opens every wrapper in this class.
            if ((this.ocx == null)) {
                // MethodInvoke marks the failed access as a method call rather than a property get
                // or set.
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetExtTrigWindowTime", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            // The int comes straight from the control. The wrapper neither checks nor maps it, so
            // any status meaning belongs to the control.
            int returnValue = this.ocx.GetExtTrigWindowTime(nDeviceHandle, ref nExtTrigWindow);
            return returnValue;
        }
        
        /// <summary>
        /// nExtTrigWindow goes by value here, so unlike the Get counterpart above, only the int
        /// result comes back to the caller.
        /// </summary>
        public virtual int SetExtTrigWindowTime(short nDeviceHandle, short nExtTrigWindow) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetExtTrigWindowTime", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.SetExtTrigWindowTime(nDeviceHandle, nExtTrigWindow);
            return returnValue;
        }
        
        /// <summary>
        /// nHeadChannel selects a channel on the device given by nDeviceHandle. The control's value
        /// for nMaxFrequency replaces whatever the caller passed in.
        /// </summary>
        public virtual int GetMaxFrequency(short nDeviceHandle, short nHeadChannel, ref short nMaxFrequency) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetMaxFrequency", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.GetMaxFrequency(nDeviceHandle, nHeadChannel, ref nMaxFrequency);
            return returnValue;
        }
        
        /// <summary>
        /// varNameString is object because the COM side fills a VARIANT, so callers must cast it to
        /// the type they expect. lSerialNum is written back as an int.
        /// </summary>
        public virtual int GetDeviceInfo(short nDeviceHandle, ref int lSerialNum, ref object varNameString) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetDeviceInfo", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.GetDeviceInfo(nDeviceHandle, ref lSerialNum, ref varNameString);
            return returnValue;
        }
        
        /// <summary>
        /// The three ref outputs reach the control in this exact order. varIDString and
        /// varNameString are both object, so swapping them at a call site compiles and silently
        /// exchanges the two results.
        /// </summary>
        public virtual int GetChannelInfo(short nDeviceHandle, short nHeadChannel, ref int lSerialNum, ref object varIDString, ref object varNameString) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetChannelInfo", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.GetChannelInfo(nDeviceHandle, nHeadChannel, ref lSerialNum, ref varIDString, 
                ref varNameString);
            return returnValue;
        }
        
        /// <summary>
        /// Fills two short outputs in one call. The wrapper gives no meaning to either value and
        /// passes both through unchanged.
        /// </summary>
        public virtual int GetFilter(short nDeviceHandle, short nHeadChannel, ref short nFilterExist, ref short nFilterState) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetFilter", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.GetFilter(nDeviceHandle, nHeadChannel, ref nFilterExist, ref nFilterState);
            return returnValue;
        }
        
        /// <summary>
        /// Setter paired by name with GetFilter. nFilterState goes by value, so the caller's
        /// variable is not touched.
        /// </summary>
        public virtual int SetFilter(short nDeviceHandle, short nHeadChannel, short nFilterState) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetFilter", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.SetFilter(nDeviceHandle, nHeadChannel, nFilterState);
            return returnValue;
        }
        
        /// <summary>
        /// The answer arrives in nExist, separate from the int return. The wrapper does not combine
        /// the two, so callers read each one on its own.
        /// </summary>
        public virtual int IsChannelExists(short nDeviceHandle, short nHeadChannel, ref short nExist) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("IsChannelExists", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.IsChannelExists(nDeviceHandle, nHeadChannel, ref nExist);
            return returnValue;
        }
        
        /// <summary>
        /// A single method covers both directions. nEnable is a short passed through as is, so the
        /// meaning of each value is decided entirely by the control.
        /// </summary>
        public virtual int EnableDisableChannelForCS(short nDeviceHandle, short nHeadChannel, short nEnable) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("EnableDisableChannelForCS", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.EnableDisableChannelForCS(nDeviceHandle, nHeadChannel, nEnable);
            return returnValue;
        }
        
        /// <summary>
        /// Read-side partner by name of EnableDisableChannelForCS. The result lands in nEnabled,
        /// not in the return value.
        /// </summary>
        public virtual int IsChannelEnabled(short nDeviceHandle, short nHeadChannel, ref short nEnabled) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("IsChannelEnabled", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.IsChannelEnabled(nDeviceHandle, nHeadChannel, ref nEnabled);
            return returnValue;
        }
        
        /// <summary>
        /// Takes no device handle, so nothing in this wrapper scopes the change to a particular
        /// device.
        /// </summary>
        public virtual int SetDiagnosticMode() {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetDiagnosticMode", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.SetDiagnosticMode();
            return returnValue;
        }
        
        /// <summary>
        /// Takes no arguments. The wrapper keeps no device list, so any handles a caller already
        /// holds are not updated here.
        /// </summary>
        public virtual int RefreshAllDevices() {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("RefreshAllDevices", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.RefreshAllDevices();
            return returnValue;
        }
        
        /// <summary>
        /// lWarning is a ref int separate from the int return, so one call can hand back both a
        /// return value and a warning value.
        /// </summary>
        public virtual int StartTurboMode(short nDeviceHandle, ref int lWarning) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("StartTurboMode", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.StartTurboMode(nDeviceHandle, ref lWarning);
            return returnValue;
        }
        
        /// <summary>
        /// lStopAfterNumber is an int while the other numbers are short. It can therefore carry
        /// counts above 32767, whereas each short argument is limited to -32768 through 32767 by
        /// its type.
        /// </summary>
        public virtual int ConfigChannelForTurbo(short nDeviceHandle, short nHeadChannel, short nExpectedFreq, int lStopAfterNumber, short nEnable) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ConfigChannelForTurbo", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.ConfigChannelForTurbo(nDeviceHandle, nHeadChannel, nExpectedFreq, lStopAfterNumber, nEnable);
            return returnValue;
        }
        
        /// <summary>
        /// Takes only the device handle, whereas ConfigChannelForTurbo is given a channel as well.
        /// </summary>
        public virtual int StopTurboMode(short nDeviceHandle) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("StopTurboMode", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.StopTurboMode(nDeviceHandle);
            return returnValue;
        }
        
        /// <summary>
        /// lNumber receives an int for one channel, the same width as the lPacketNumber index that
        /// GetTurboPacket takes.
        /// </summary>
        public virtual int GetTurboNumberOfPackets(short nDeviceHandle, short nHeadChannel, ref int lNumber) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetTurboNumberOfPackets", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.GetTurboNumberOfPackets(nDeviceHandle, nHeadChannel, ref lNumber);
            return returnValue;
        }
        
        /// <summary>
        /// parrMeasurement is ref object, so the control decides what to put there. The wrapper
        /// returns it without conversion, and the caller must cast it.
        /// </summary>
        public virtual int GetTurboPacket(short nDeviceHandle, short nHeadChannel, int lPacketNumber, ref object parrMeasurement) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetTurboPacket", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.GetTurboPacket(nDeviceHandle, nHeadChannel, lPacketNumber, ref parrMeasurement);
            return returnValue;
        }
        
        /// <summary>
        /// No arguments and no outputs besides the int result.
        /// </summary>
        public virtual int FireTimer() {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("FireTimer", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.FireTimer();
            return returnValue;
        }
        
        /// <summary>
        /// Returns a short index through nThresholdIndex and an object through varThresholdStrings.
        /// SetThreshold takes an index of the same short type.
        /// </summary>
        public virtual int GetThreshold(short nDeviceHandle, short nHeadChannel, ref short nThresholdIndex, ref object varThresholdStrings) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetThreshold", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.GetThreshold(nDeviceHandle, nHeadChannel, ref nThresholdIndex, ref varThresholdStrings);
            return returnValue;
        }
        
        /// <summary>
        /// Index-only setter. No strings are passed back in, only the short nThresholdIndex.
        /// </summary>
        public virtual int SetThreshold(short nDeviceHandle, short nHeadChannel, short nThresholdIndex) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetThreshold", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.SetThreshold(nDeviceHandle, nHeadChannel, nThresholdIndex);
            return returnValue;
        }
        
        /// <summary>
        /// Picks the entry by nWavelengthIndex, the same kind of short index that
        /// SetWavelengthIndex and ModifyWavelength take.
        /// </summary>
        public virtual int DeleteWavelength(short nDeviceHandle, short nHeadChannel, short nWavelengthIndex) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("DeleteWavelength", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.DeleteWavelength(nDeviceHandle, nHeadChannel, nWavelengthIndex);
            return returnValue;
        }
        
        /// <summary>
        /// frame is object passed by value, so the control receives it as a VARIANT and the
        /// caller's reference is never replaced.
        /// </summary>
        public virtual int Write(short nDeviceHandle, object frame) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("Write", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.Write(nDeviceHandle, frame);
            return returnValue;
        }
        
        /// <summary>
        /// answer is ref object and the control may replace it, so a value the caller passed in may
        /// not survive the call.
        /// </summary>
        public virtual int Read(short nDeviceHandle, ref object answer) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("Read", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.Read(nDeviceHandle, ref answer);
            return returnValue;
        }
        
        /// <summary>
        /// Unlike Read, takes no device handle. parray comes back through ref as an object.
        /// </summary>
        public virtual int GetData(ref object parray) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetData", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.GetData(ref parray);
            return returnValue;
        }
        
        /// <summary>
        /// A separate entry point from StartCS. Both take only a device handle, and the wrapper
        /// does nothing to keep them apart.
        /// </summary>
        public virtual int StartCS2(short nDeviceHandle) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("StartCS2", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.StartCS2(nDeviceHandle);
            return returnValue;
        }
        
        /// <summary>
        /// Takes no device handle. lWarning comes back by ref beside the int result, as it does in
        /// StartTurboMode.
        /// </summary>
        public virtual int OpenUSB(ref int lWarning) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("OpenUSB", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.OpenUSB(ref lWarning);
            return returnValue;
        }
        
        /// <summary>
        /// The wrapper keeps no open or closed flag, so calling this twice sends both calls to the
        /// control.
        /// </summary>
        public virtual int CloseUSB() {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("CloseUSB", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.CloseUSB();
            return returnValue;
        }
        
        /// <summary>
        /// nDeviceNumber is a short, so the largest count it can hold is 32767.
        /// </summary>
        public virtual int GetNumberOfDevices(ref short nDeviceNumber) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetNumberOfDevices", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.GetNumberOfDevices(ref nDeviceNumber);
            return returnValue;
        }
        
        /// <summary>
        /// Same shape as GetThreshold: a short index plus an object come back by ref. SetRange
        /// takes a short index of this kind.
        /// </summary>
        public virtual int GetRanges(short nDeviceHandle, short nHeadChannel, ref short nRangeIndex, ref object varRangesStrings) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetRanges", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.GetRanges(nDeviceHandle, nHeadChannel, ref nRangeIndex, ref varRangesStrings);
            return returnValue;
        }
        
        /// <summary>
        /// The version arrives as a single short through ref. How that number is encoded is left to
        /// the control.
        /// </summary>
        public virtual int GetDriverVersion(ref short nDriverVersion) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetDriverVersion", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.GetDriverVersion(ref nDriverVersion);
            return returnValue;
        }
        
        /// <summary>
        /// Turns nDeviceIndex into nDeviceHandle. The device-scoped methods in this class take the
        /// handle, not the index, as their nDeviceHandle argument.
        /// </summary>
        public virtual int GetDeviceHandle(short nDeviceIndex, ref short nDeviceHandle) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetDeviceHandle", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.GetDeviceHandle(nDeviceIndex, ref nDeviceHandle);
            return returnValue;
        }
        
        /// <summary>
        /// Takes no arguments. The wrapper does not refresh any cached state, because it keeps
        /// none.
        /// </summary>
        public virtual int DetectDevices() {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("DetectDevices", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.DetectDevices();
            return returnValue;
        }
        
        /// <summary>
        /// lErrorCode is an int, the same type every wrapper here returns. The text comes back
        /// through varErrorString as an object.
        /// </summary>
        public virtual int GetErrorFromCode(int lErrorCode, ref object varErrorString) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetErrorFromCode", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.GetErrorFromCode(lErrorCode, ref varErrorString);
            return returnValue;
        }
        
        /// <summary>
        /// Device-scoped start. Its counterpart StopCS also takes only the handle.
        /// </summary>
        public virtual int StartCS(short nDeviceHandle) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("StartCS", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.StartCS(nDeviceHandle);
            return returnValue;
        }
        
        /// <summary>
        /// Stops the device given by nDeviceHandle. StopAllCS covers the call without a handle.
        /// </summary>
        public virtual int StopCS(short nDeviceHandle) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("StopCS", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.StopCS(nDeviceHandle);
            return returnValue;
        }
        
        /// <summary>
        /// Device-independent form of StopCS, so it takes no handle.
        /// </summary>
        public virtual int StopAllCS() {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("StopAllCS", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.StopAllCS();
            return returnValue;
        }
        
        /// <summary>
        /// Takes the range as a short index by value, so no output comes back besides the int.
        /// </summary>
        public virtual int SetRange(short nDeviceHandle, short nHeadChannel, short nRangeIndex) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetRange", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.SetRange(nDeviceHandle, nHeadChannel, nRangeIndex);
            return returnValue;
        }
        
        /// <summary>
        /// Scoped by both device handle and channel. No value comes back besides the int.
        /// </summary>
        public virtual int SaveSettings(short nDeviceHandle, short nHeadChannel) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SaveSettings", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.SaveSettings(nDeviceHandle, nHeadChannel);
            return returnValue;
        }
        
        /// <summary>
        /// Four ref outputs are filled in one call, and the last is an object. The argument order
        /// must stay exactly as the control expects, because three of the outputs share the short
        /// type and a swap would compile.
        /// </summary>
        public virtual int GetContinuousWavelengths(short nDeviceHandle, short nHeadChannel, ref short nMinWavelength, ref short nMaxWavelength, ref short nWavelengthIndex, ref object varWavelengthsStrings) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetContinuousWavelengths", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.GetContinuousWavelengths(nDeviceHandle, nHeadChannel, ref nMinWavelength, ref nMaxWavelength, 
                ref nWavelengthIndex, ref varWavelengthsStrings);
            return returnValue;
        }
        
        /// <summary>
        /// Like GetContinuousWavelengths, but without the min and max outputs: only the index and
        /// the object come back.
        /// </summary>
        public virtual int GetDiscreteWavelengths(short nDeviceHandle, short nHeadChannel, ref short nWavelengthIndex, ref object varWavelengthsStrings) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetDiscreteWavelengths", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.GetDiscreteWavelengths(nDeviceHandle, nHeadChannel, ref nWavelengthIndex, ref varWavelengthsStrings);
            return returnValue;
        }
        
        /// <summary>
        /// Setter for the short index that the two wavelength getters return.
        /// </summary>
        public virtual int SetWavelengthIndex(short nDeviceHandle, short nHeadChannel, short nWavelengthIndex) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetWavelengthIndex", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.SetWavelengthIndex(nDeviceHandle, nHeadChannel, nWavelengthIndex);
            return returnValue;
        }
        
        /// <summary>
        /// The type comes back as an object, not a short, so callers must cast varWavelengthsType.
        /// </summary>
        public virtual int GetWavelengthsType(short nDeviceHandle, short nHeadChannel, ref object varWavelengthsType) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetWavelengthsType", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.GetWavelengthsType(nDeviceHandle, nHeadChannel, ref varWavelengthsType);
            return returnValue;
        }
        
        /// <summary>
        /// Two shorts sit side by side: nWavelengthIndex picks the entry and nNewWavelength is the
        /// value sent. Because they share a type, swapping them would compile.
        /// </summary>
        public virtual int ModifyWavelength(short nDeviceHandle, short nHeadChannel, short nWavelengthIndex, short nNewWavelength) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ModifyWavelength", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.ModifyWavelength(nDeviceHandle, nHeadChannel, nWavelengthIndex, nNewWavelength);
            return returnValue;
        }
        
        /// <summary>
        /// Same two-output shape as GetFilter, with existence and state filled by one call.
        /// </summary>
        public virtual int GetDiffuser(short nDeviceHandle, short nHeadChannel, ref short nDiffuserExist, ref short nDiffuserState) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetDiffuser", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.GetDiffuser(nDeviceHandle, nHeadChannel, ref nDiffuserExist, ref nDiffuserState);
            return returnValue;
        }
        
        /// <summary>
        /// Setter paired by name with GetDiffuser. The state goes by value.
        /// </summary>
        public virtual int SetDiffuser(short nDeviceHandle, short nHeadChannel, short nDiffuserState) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetDiffuser", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.SetDiffuser(nDeviceHandle, nHeadChannel, nDiffuserState);
            return returnValue;
        }
        
        /// <summary>
        /// The mode comes back as a short through ref for one channel.
        /// </summary>
        public virtual int GetMeasurementMode(short nDeviceHandle, short nHeadChannel, ref short nMode) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetMeasurementMode", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.GetMeasurementMode(nDeviceHandle, nHeadChannel, ref nMode);
            return returnValue;
        }
        
        /// <summary>
        /// Sends nMode by value for one channel.
        /// </summary>
        public virtual int SetMeasurementMode(short nDeviceHandle, short nHeadChannel, short nMode) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetMeasurementMode", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.SetMeasurementMode(nDeviceHandle, nHeadChannel, nMode);
            return returnValue;
        }
        
        /// <summary>
        /// The getter name is plural and the setter below is singular. The getter returns a short
        /// index and an object, and the setter takes only the index.
        /// </summary>
        public virtual int GetPulseLengths(short nDeviceHandle, short nHeadChannel, ref short nPulseLengthIndex, ref object varPulseLengthsStrings) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetPulseLengths", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.GetPulseLengths(nDeviceHandle, nHeadChannel, ref nPulseLengthIndex, ref varPulseLengthsStrings);
            return returnValue;
        }
        
        /// <summary>
        /// Takes the short index chosen from GetPulseLengths by value.
        /// </summary>
        public virtual int SetPulseLength(short nDeviceHandle, short nHeadChannel, short nPulseLengthIndex) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetPulseLength", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.SetPulseLength(nDeviceHandle, nHeadChannel, nPulseLengthIndex);
            return returnValue;
        }
        
        /// <summary>
        /// Per-channel on/off value returned through ref. The trigger mode methods below take no
        /// channel.
        /// </summary>
        public virtual int GetExtTrigOnOff(short nDeviceHandle, short nHeadChannel, ref short nOnOff) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetExtTrigOnOff", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.GetExtTrigOnOff(nDeviceHandle, nHeadChannel, ref nOnOff);
            return returnValue;
        }
        
        /// <summary>
        /// Per-channel setter. nOnOff goes by value.
        /// </summary>
        public virtual int SetExtTrigOnOff(short nDeviceHandle, short nHeadChannel, short nOnOff) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetExtTrigOnOff", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.SetExtTrigOnOff(nDeviceHandle, nHeadChannel, nOnOff);
            return returnValue;
        }
        
        /// <summary>
        /// Device-level, with no channel argument: a short index and an object come back by ref.
        /// </summary>
        public virtual int GetExtTrigModes(short nDeviceHandle, ref short nExtTrigModeIndex, ref object varExtTrigModesStrings) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetExtTrigModes", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.GetExtTrigModes(nDeviceHandle, ref nExtTrigModeIndex, ref varExtTrigModesStrings);
            return returnValue;
        }
        
        /// <summary>
        /// Device-level setter for the index from GetExtTrigModes.
        /// </summary>
        public virtual int SetExtTrigMode(short nDeviceHandle, short nExtTrigModeIndex) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetExtTrigMode", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.SetExtTrigMode(nDeviceHandle, nExtTrigModeIndex);
            return returnValue;
        }
        
        /// <summary>
        /// Fired only through RaiseOnMeasureArrived, which skips the call when nothing is
        /// subscribed.
        /// </summary>
        public event _DMivelinFastXEvents_MeasureArrivedEventHandler MeasureArrived;
        
        /// <summary>
        /// Fired only through RaiseOnTurboCompleted. Handlers receive the device handle in the
        /// argument object.
        /// </summary>
        public event _DMivelinFastXEvents_TurboCompletedEventHandler TurboCompleted;
        
        /// <summary>
        /// Uses plain System.EventHandler, so handlers receive no data beyond sender and EventArgs.
        /// </summary>
        public event System.EventHandler DataReady;

        /// <summary>
        /// AxHost calls this to hook up events. It reads ocx, which only AttachInterfaces sets. If
        /// building the multicaster or the cookie throws, the catch leaves cookie unset, no control
        /// events reach the .NET events, and no exception reaches the caller.
        /// </summary>
        protected override void CreateSink() {
            try {
                this.eventMulticaster = new AxMivelinFastXEventMulticaster(this);
                // Subscribes eventMulticaster to the control's _DMivelinFastXEvents connection
                // point. The cookie is kept so the link can be broken in DetachSink.
                this.cookie = new System.Windows.Forms.AxHost.ConnectionPointCookie(this.ocx, this.eventMulticaster, typeof(BeamGageFastXLib._DMivelinFastXEvents));
            }
            catch (System.Exception) {
            }
        }
        
        /// <summary>
        /// AxHost calls this when the control is being torn down. A cookie left null by a failed
        /// CreateSink makes Disconnect throw a NullReferenceException, and the catch absorbs it.
        /// </summary>
        protected override void DetachSink() {
            try {
                this.cookie.Disconnect();
            }
            catch (System.Exception) {
            }
        }
        
        /// <summary>
        /// AxHost calls this once the COM object exists. GetOcx returns it as object, and the cast
        /// throws if the object does not implement _DMivelinFastX. The catch then leaves ocx null,
        /// so every wrapper throws InvalidActiveXStateException.
        /// </summary>
        protected override void AttachInterfaces() {
            try {
                this.ocx = ((BeamGageFastXLib._DMivelinFastX)(this.GetOcx()));
            }
            catch (System.Exception) {
            }
        }
        
        /// <summary>
        /// The null check skips the call when no handler is attached, because invoking a null
        /// delegate would throw. sender and e are forwarded unchanged.
        /// </summary>
        internal void RaiseOnMeasureArrived(object sender, _DMivelinFastXEvents_MeasureArrivedEvent e) {
            if ((this.MeasureArrived != null)) {
                this.MeasureArrived(sender, e);
            }
        }
        
        /// <summary>
        /// Same pattern as RaiseOnMeasureArrived, for TurboCompleted.
        /// </summary>
        internal void RaiseOnTurboCompleted(object sender, _DMivelinFastXEvents_TurboCompletedEvent e) {
            if ((this.TurboCompleted != null)) {
                this.TurboCompleted(sender, e);
            }
        }
        
        /// <summary>
        /// Same pattern again. The EventArgs instance is passed through as received.
        /// </summary>
        internal void RaiseOnDataReady(object sender, System.EventArgs e) {
            if ((this.DataReady != null)) {
                this.DataReady(sender, e);
            }
        }
    }

    /// <summary>
    /// Holds the control's measurement as an object. The field is public and not readonly, and
    /// every handler receives the same instance, so a handler that replaces it changes what later
    /// handlers see.
    /// </summary>
    public class _DMivelinFastXEvents_MeasureArrivedEvent {
        
        public object parrMeasurement;
        
        public _DMivelinFastXEvents_MeasureArrivedEvent(object parrMeasurement) {
            this.parrMeasurement = parrMeasurement;
        }
    }

    /// <summary>
    /// Carries only the device handle, as a short. It has the same public, writable field layout as
    /// the measurement argument class.
    /// </summary>
    public class _DMivelinFastXEvents_TurboCompletedEvent {
        
        public short nDeviceHandle;
        
        public _DMivelinFastXEvents_TurboCompletedEvent(short nDeviceHandle) {
            this.nDeviceHandle = nDeviceHandle;
        }
    }

    /// <summary>
    /// Handlers take the argument class directly rather than an EventArgs subclass, so they cannot
    /// be attached as System.EventHandler. DataReady is the only one of the three events that uses
    /// plain EventArgs.
    /// </summary>
    public delegate void _DMivelinFastXEvents_MeasureArrivedEventHandler(object sender, _DMivelinFastXEvents_MeasureArrivedEvent e);

    /// <summary>
    /// Same shape as the MeasureArrived delegate, but carries the turbo argument class.
    /// </summary>
    public delegate void _DMivelinFastXEvents_TurboCompletedEventHandler(object sender, _DMivelinFastXEvents_TurboCompletedEvent e);
}
