using System;
using System.Collections.Generic;
using EvsaLix.Configuration;
using Fenreria.Interfaces.Privilege;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.PowerMeter
{
    // These are the return values for most oCLMAPI functions
    public enum PMReturnType
    {
        No_Error,
        Unspecified_Failure,
        Bad_Sensor_Channel,
        Device_Not_Opened,
        Bad_Device_Handle,
        Device_Not_Available,
        Driver_Cannot_Be_Loaded, // should not really happen
        Load_File_Missing,        // LaserMonitorApi.dll or ComLMApi.dll
        Failed_To_Create_Safe_Array,   // should not really happen
        A_Channel_Is_In_Stream_Mode,
        Invalid_Argument,
        Device_Already_Opened,
        Device_Failed,
        Device_Firmware_Is_Incorrect,
        Sensor_Failed,
        Sensor_Firmware_Is_Incorrect,
        This_Sensor_Is_Not_Supported,
        Command_Failed,
        Function_Not_Implemented,
        Not_Applicable_In_This_Device,
        Not_Applicable_In_This_Sensor,
        Stream_Mode_Not_Started,
        Wavelength_Out_Of_Range,
        Param_Error,
        Save_To_Sensor_Failed
    }

    // Return values for power/energy readings
    public enum PMSampleMessage
    {
        Ok,                              // Values Energy, Power and Peak are valid
        OverRange,                       // Value=0, Energy invalid
        Saturated,                       // Value=max value, Energy invalid
        MissingPulse,                    // Value= last pulse, Energy invalid
        ResetStateInEnergyMeasurement,   // Value=0, Energy invalid
        Waiting,                         // Value=last reading, to get a reading wait for "Ok"
        Summing,                         // Value=last reading, to get a reading wait for "Ok"
        Timeout,                         // Value=last reading, Energy invalid
        PeakOver,                        // Value=Peak behyond range, power and energy are valid
        EnergyOver,                      // Energy over limit, Value and Peak behond int range
        XPositionOK = 0x00010000,        // XPosition Valid
        /// <summary>
        /// Sits in the XPosition group, so it is distinct from OverRange.
        /// </summary>
        XPositionError = 0x00010001,     // XPosition Invalid
        YPositionOK = 0x00020000,        // YPosition Valid
        /// <summary>
        /// The low bits 1 and 2 mark error and warning within each position or size group.
        /// </summary>
        YPositionError = 0x00020001,     // YPosition Invalid
        SizeOk = 0x00030000,             // Size Valid
        SizeError = 0x00030001,          // Size Invalid
        SizeWarning = 0x00030002         // Size Valid, But accuracy is not garenteed
    }

    // Return values for sample status
    public enum PMSampleStatus
    {
        StatusOk,                        // All sample Fields are valid and the current active sensor doesn't have an accuracy warning
        AccuracyWarningStatus = 0x0002   // Beamsquared: Several sample Fields are valid, but accuracy can not be guaranteed for laser with low peak power per pixel due to saturation, THz: Raw data is valid
    }

    public enum PMMeasurementMode
    {
        Energy,
        Power
    }

    /// <summary>
    /// These numbers pick the measurement kind and match the high word of the position and size
    /// codes in PMSampleMessage.
    /// </summary>
    public enum PMMeasurementType
    {
        PowerEnergyMeasurementType = 0,
        XPositionMeasurementType = 1,
        YPositionMeasurementType = 2,
        SizeMeasurementType = 3
    }

    /// <summary>
    /// Most methods return PMReturnType, and values come back through out parameters. Per the
    /// summary below, a device must be opened with OpenUSBDevice or OpenWirelessDevice before it is
    /// used.
    /// </summary>
    public interface IMivelinComLMAPI : ISupportServerChange
    {
        // API methods
        // After inital operaion need to know what is
        // supplied when channel values are returned in 
        // the GetData method
        PMReturnType GetDriverVersion(out string Info);
        /// <summary>
        /// High Level interface for Mivelin COM_API high level methods.
        /// The methods here have been set up to closely match the original COM_API docs for purposes
        /// of comparison.
        /// 
        /// User is responsible for calling OpenUSBDevice or OpenWirelessDevice with appropriate device IDs before
        /// attempting to use the device.
        /// </summary>
        /// <param name="Version"></param>
        /// <returns></returns>
        PMReturnType GetVersion(out int Version);

        /// <summary>
        /// Handle of the currently opened device.
        /// </summary>
        int DeviceHandle { get; }

        /// <summary>
        /// Serial numbers are returned as an untyped object, and callers must cast it.
        /// </summary>
        PMReturnType ScanUSB(out object SerialNumbers);


        PMReturnType OpenUSBDevice(string SerialNumber);
        PMReturnType ScanWireless(out object SerialNumbers);


        PMReturnType OpenWirelessDevice(string SerialNumber);
        PMReturnType GetKnownWirelessDevices(out object SerialNumbers);


        // The one that MUST be called to start Continuous Streaming on each channel.
        PMReturnType StartStream(int Channel);
        PMReturnType StopStream(int Channel);
        PMReturnType StopAllStreams();


        PMReturnType ResetDevice();
        /// <summary>
        /// Acts on every open device handle, not only the current one.
        /// </summary>
        PMReturnType ResetAllDevices();  // all open device handles


        bool DeviceIsOpen();  // checks the driver and OCLM to see if device is open, since it has been returned 
        PMReturnType CloseDevice();
        PMReturnType CloseAll();
        void ResetAPI();

        PMReturnType GetDeviceInfo(out string DeviceName, out string ROMVersion, out string SerialNumber);

        PMReturnType GetSensorInfo(int Channel, out string SerialNumber, out string HeadType, out string HeadName);
        PMReturnType HasSensor(int Channel, out bool Exists);
        /// <summary>
        /// The three arrays come back as untyped objects that run in parallel, one value, timestamp
        /// and status per sample.
        /// </summary>
        PMReturnType GetData(int Channel, out object ArrayValue, out object ArrayTimestamp, out object ArrayStatus);

        /// <summary>
        /// Null means no reading is available.
        /// </summary>
        int? ReadADC();
        
        PMReturnType SaveSettings(int Channel);
        PMReturnType SetMeasurementMode(int Channel, int Index);  // Power or Energy
        PMReturnType GetMeasurementMode(int Channel, out int Index, out object Options);
        PMReturnType GetCurrentMeasurementMode(int Channel, out PMMeasurementMode mode);

        /// <summary>
        /// Mode and NValue set how readings are streamed for the channel.
        /// </summary>
        PMReturnType ConfigureStreamMode(int Channel, int Mode, int NValue); // in terms of power
        PMReturnType EnableImmediateMode(int Channel);

        PMReturnType GetErrorFromCode(int ErrorCode, out string ErrorString);

        PMReturnType AddWavelength(int Channel, int Wavelength);
        PMReturnType DeleteWavelength(int Channel, int Index);
        PMReturnType SetWavelength(int Channel, int Index);
        PMReturnType GetWavelengths(int Channel, out int Index, out object Options);
        PMReturnType ModifyWavelength(int Channel, int Index, int Wavelength);
        /// <summary>
        /// Default range is 400 to 1700, unless the device overrides it.
        /// </summary>
        int MaxWavelength { get; }    // default values used for MaxWaveLength and MinWavelength are 1700/400
        int MinWavelength { get; }    // THZ is 300,000/1,600,000 and BEAMSQUARED IS 190/2254

        PMReturnType GetWavelengthsExtra(int Channel, out bool Modifiable, out int MinWavelength, out int MaxWavelength);
        
        PMReturnType SetExtTrigMode(int Index);                                       // Trigger mode, internal or external
        PMReturnType GetExtTrigModes(out int Index, out object Options);
        /// <summary>
        /// Repeated calls flood the device with commands, so limit calls to the first time or after
        /// a lost packet.
        /// </summary>
        PMReturnType GetExtTrigOnOff(int Channel, out int Index, out object Options); // Device is getting flooded with commands, limit to first time or when packet is lost,
        PMReturnType SetExtTrigOnOff(int Channel, int Index);                         // this is why this method is being commented out in programs
        PMReturnType SetExtTrigWindowTime(int ExtTrigWindowTime);
        PMReturnType GetExtTrigWindowTime(out int ExtTrigWindow);
        PMReturnType SetDiffuser(int Channel, int Index);
        PMReturnType GetDiffuser(int Channel, out int Index, out object Options);
        PMReturnType SetFilter(int Channel, int Index);
        PMReturnType GetFilter(int Channel, out int Index, out object Options);
        PMReturnType SetPulseLength(int Channel, int Index);
        PMReturnType GetPulseLengths(int Channel, out int Index, out object Options);
        PMReturnType SetRange(int Channel, int Index);
        PMReturnType GetRanges(int Channel, out int Index, out object Options);
        PMReturnType SetThreshold(int Channel, int Index);
        PMReturnType GetThreshold(int Channel, out int Index, out object Options);
        PMReturnType Read(out string Reply);
        PMReturnType Write(string Command);
    }

    /// <summary>
    /// Names the persisted state key for channel info.
    /// </summary>
    public enum ChannelInfoState
    {
        CHANNELNUMBER
    }

    /// <summary>
    /// ToString and Equals are redeclared with new, so calls through this interface go to these
    /// members.
    /// </summary>
    public interface IChannelInfo
    {
        string IDString { get; set; }
        string NameString { get; set; }
        string SerialNumber { get; set; }

        string DisplayName { get; }

        new string ToString();
        new bool Equals(object o);
    }

    public enum PMInfoState
    {
        MANUFACTURER,
        MODELNUMBER,
        SERIALNUMBER,
        FILENAME,
        EXTERNALTRIGGER,
        TRIGGER,
        SCALE,
        CONFIG
    }

    /// <summary>
    /// 
    /// NOTE: These is a LOT of redundant stuff and data types get indiscriminantly converted between int, uint, and 
    /// float etc. For robustness, certain things will break in PowerMeter already built in case of OHPIR.
    /// 
    /// Especially in PowerMeter:AlignMinimalInfo
    /// </summary>
    public interface IPMInfo
    {
        string Manufacturer { get; set; }
        string ModelNumber { get; set; }
        string SerialNumber { get; set; }
        string IPAddress { get; set; }

        bool ExternalTrigger { get; set; }

        string DisplayName { get; }

        string FileName { get; set; }

        /// <summary>
        /// Holds one entry per sensor channel on the meter.
        /// </summary>
        IList<IChannelInfo> ChannelInfo { get; set; }

        new string ToString();
        new bool Equals(object o);
    }

    public enum MivelinPowerMeterInterfaces
    {
        MIVELIN_FASTX,
        MIVELIN_USBX,
        MIVELIN_COM_LM,
        MIVELIN_EA1
    }
}
