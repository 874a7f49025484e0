/*
 * Declares the contracts shared by camera data sources, their configuration, the report code and
 * the result engine. It holds plain structs and enums for Pyrocam III and IV hardware data,
 * interfaces for a source's connection, capture, licensing, corrections and settings, and enums
 * used as keys or state names. Many settings interfaces have a change interface beside them that
 * derives from IServerChange and IUniqueKey. Most of those callbacks are marked OneWay, so a
 * remoting caller fires them without waiting for the receiver. Several enums give one value more
 * than one name so that different callers can each use their own. No logic lives here; behaviour,
 * call order and threading belong to the implementers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml.Serialization;
using EvsaLix.Application;
using EvsaLix.Configuration;
using EvsaLix.Extensions;
using Fenreria.TreePattern.Interfaces;
using Point = System.Windows.Point;
using Rectangle = System.Drawing.Rectangle;

namespace Fenreria.Interfaces.Pyrocam.III
{
	/// <summary>
	/// Keeps one char per licence flag and three chars for a demo period's start month, start year
	/// and length in months. A C# char is two bytes, so this struct does not line up byte for byte
	/// with the one-byte fields of PyrocamIVLicense.
	/// </summary>
	public struct PyrocamIIILicenses
	{
		public char LBAPCLicense;
		public char LBABasicLicense;
		public char M2License;
		public char HWALicense;
		public char YAGMAXLicense;
		public char BeamGageLicense;
		public char DemoStartMonth;
		public char DemoStartYear;
		public char DemoMonths;
	}

	public enum PyrocamIIIPrivileges : int
	{
		TRIGGERMETHOD_PRIVILEGE = 0,
		CAMERAINFO_PRIVILEGE = 1,
		BADPIXEL_GAIN_CORRECTION_PRIVILEGE = 2,
		EGB_PRIVILEGE = 3,
		CAPTURE_PRIVILEGE = 4,
	}
}

namespace Fenreria.Interfaces.Pyrocam.IV
{
	/// <summary>
	/// Each value is the character code of its member's letter, for example 'A' is 65 and 'X' is
	/// 88, so a version letter held as a char casts straight to this enum. A letter with no member,
	/// such as 'G' (71), casts to an unnamed value rather than failing.
	/// </summary>
	public enum FPGAVersions : int
	{
		A = 65,
		B = 66,
		C = 67,
		D = 68,
		E = 69,
		F = 70,
		X = 88,
	}

	/// <summary>
	/// Written in hex the values are 0x000000, 0x200000, 0x200040, 0x280000, 0x340000, 0x3C0000,
	/// 0x300000 and 0x380000. Declaration order is therefore not value order: FLASH_GAINCHOP lies
	/// below FLASH_BADPIXCHOP, and FLASH_LICENSE sits only 64 above FLASH_FACTORY.
	/// </summary>
	public enum Flash : uint
	{
		FLASH_FIRMWARE = 0,
		FLASH_FACTORY = 2097152,
		FLASH_LICENSE = 2097216,
		FLASH_FPGA = 2621440,
		FLASH_BADPIXCHOP = 3407872,
		FLASH_BADPIXPULSE = 3932160,
		FLASH_GAINCHOP = 3145728,
		FLASH_GAINPULSE = 3670016,
	}

	public interface IPyrocamIVDieMode
	{
		bool DieMode { get; set; }
	}

	/// <summary>
	/// Deriving from RawDataSource.IGainCorrection means every implementer also carries that
	/// interface's GainCorrection on/off flag. This interface adds the correction table and three
	/// read-only status flags.
	/// </summary>
	public interface IPyrocamIVGainCorrection : RawDataSource.IGainCorrection
	{
		bool GainCorrectionAvailable { get; }
		bool GainTableChecked { get; }
		bool GainTableWritten { get; }
		float[] Table { get; set; }
	}

	public interface IPyrocamIVInfo
	{
		PIVModelNames ModelName { get; set; }
		string Format { get; }
		string DetectorWafer { get; set; }
		string DetectorDieNumber { get; set; }
		string DetectorLotNumber { get; set; }
		char[] Licenses { get; set; }
		PIVDetectorGrades DetectorGrade { get; set; }
		bool CrystalPolarityNormal { get; set; }
		bool PyroDetector { get; set; }
		bool ChopperAvailable { get; set; }
		FPGAVersions FPGAVersion { get; }
		char HardwareVersion { get; set; }
		int MaxGain { get; set; }
		void MaxGainRange(out int min, out int max, out int incr);
		PIVDecimations Decimation { get; set; }
		/// <summary>
		/// Width, Height, XOffset and YOffset are uint while their Range methods report int bounds,
		/// so checking a value against its range needs a conversion. For example, a uint above
		/// int.MaxValue turns negative under an unchecked cast to int.
		/// </summary>
		uint Width { get; set; }
		void WidthRange(out int min, out int max, out int incr);
		uint Height { get; set; }
		void HeightRange(out int min, out int max, out int incr);
		uint XOffset { get; set; }
		void XOffsetRange(out int min, out int max, out int incr);
		uint YOffset { get; set; }
		void YOffsetRange(out int min, out int max, out int incr);
		int PixelPitch { get; set; }
		int ChopperOffset { get; set; }
		void ChopperOffsetRange(out int min, out int max, out int incr);
		int ChopperParkOffset { get; set; }
		void ChopperParkOffsetRange(out int min, out int max, out int incr);
		int ChopOffset50 { get; set; }
		void ChopOffset50Range(out int min, out int max, out int incr);
		int ChopOffset25 { get; set; }
		void ChopOffset25Range(out int min, out int max, out int incr);
		bool IsSynchronized { get; }
		bool WriteInfo();
		bool WriteInfo(string filename);
		void ReadInfo(string filename);
		void ForceReadFromFlash();
	}

	public interface IPyrocamIVSWTrigger
	{
		bool SWTrigger { get; set; }
		void RateRange(out double min, out double max, out double incr);
		double Rate { get; set; }
	}

	public interface IPyrocamIVTestMode
	{
		TestModes TestMode { get; set; }
		TestingFrames TestingFrame { get; set; }
	}

	public interface IPyrocamIVVoltage
	{
		float VTest { get; set; }
		void VTestRange(out float min, out float max, out float incr);
		float VReset { get; set; }
		void VResetRange(out float min, out float max, out float incr);
	}

	public interface IPyrocamTrigger
	{
		PyrocamChopperSpeeds ChopperSpeed { get; set; }
		PyrocamTriggerModes TriggerMode { get; set; }
		double TriggerRate { get; }
		bool SuspendTriggerRate { get; set; }
		int PreTrigger { get; set; }
		void PreTriggerRange(out int min, out int max, out int incr);
	}

	/// <summary>
	/// The names show a per-axis factor of 1 &lt;&lt; value: Decimation_4x4 is 2, and 1 &lt;&lt; 2
	/// is 4.
	/// </summary>
	public enum PIVDecimations : int
	{
		Decimation_1x1 = 0,
		Decimation_2x2 = 1,
		Decimation_4x4 = 2,
		Decimation_8x8 = 3,
	}

	/// <summary>
	/// NULL is 0, so a new or zeroed field of this type reads as NULL until a grade is assigned;
	/// PIVModelNames follows the same rule.
	/// </summary>
	public enum PIVDetectorGrades : int
	{
		NULL = 0,
		A = 1,
		B = 2,
		C = 3,
	}

	public enum PIVModelNames : int
	{
		NULL = 0,
		PYIV_C = 1,
		PYIV_Cs = 2,
		PYIV_P = 3,
		PYIV_Ps = 4,
	}

	public enum PyrocamChopperSpeeds : int
	{
		CHOPPER_OFF = 0,
		CHOPPER_SPEED_25 = 1,
		CHOPPER_SPEED_50 = 2,
	}

	/// <summary>
	/// With sequential layout and Pack = 1, the marshalled form is the fields in declaration order
	/// with no padding. That is six 16-byte arrays (96 bytes) followed by ten 4-byte int and float
	/// fields (40 bytes), 136 bytes in all. Reordering, adding or resizing a field moves every
	/// offset after it.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	[Serializable]
	public struct PyrocamIVInfoStruct
	{
		/// <summary>
		/// ByValArray with SizeConst = 16 embeds each array inline as 16 bytes, so the marshalled
		/// size does not depend on the arrays' managed lengths.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
		public byte[] ModelName;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
		public byte[] DetectorWaferNumber;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
		public byte[] DetectorDieNumber;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
		public byte[] DetectorLotNumber;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
		public byte[] License;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
		public byte[] DetectorSettings;
		/// <summary>
		/// These fields begin at byte 96: DetectorWidth takes bytes 96 to 99 and the last field,
		/// ChopOffset25, takes bytes 132 to 135.
		/// </summary>
		public int DetectorWidth;
		public int DetectorXOffset;
		public int DetectorHeight;
		public int DetectorYOffset;
		public float PixelHSize;
		public float PixelVSize;
		public int ChopperPhaseOffset;
		public int ChopperParkOffset;
		public int ChopOffset50;
		public int ChopOffset25;
	}

	/// <summary>
	/// Four one-byte fields; with no StructLayout attribute a C# struct still gets sequential
	/// layout.
	/// </summary>
	public struct PyrocamIVLicense
	{
		public byte BeamGageLicense;
		public byte DemoMonth;
		public byte DemoYear;
		public byte DemoDuration;
	}

	public enum PyrocamTriggerModes : int
	{
		/// <summary>
		/// Because Edge shares 0 with PULSED, Enum.ToString and Enum.GetName for 0 may return
		/// either name, so compare values rather than names; the same holds for every alias in this
		/// file.
		/// </summary>
		PULSED = 0,
		CHOPPED = 1,
		// The name that the shared user interface's gain correction (095) gives the pulsed mode, whose
		// frames come on the trigger's edge.
		Edge = PULSED,
	}

	public enum SettingsNames : int
	{
		DETECTOR_GRADE = 0,
		CRYSTAL_POLARITY = 1,
		PYRO = 2,
		CHOPPER = 3,
		FPGA = 4,
		HARDWARE_VERSION = 5,
		MAX_GAIN = 6,
		DECIMATION = 7,
	}

	public enum TestModes : int
	{
		NORMAL = 0,
		TEST = 1,
		SIMULATION = 2,
	}

	public enum TestingFrames : int
	{
		HEAT = 0,
		COOL = 1,
	}
}

namespace Fenreria.Interfaces.RawDataSource
{
	/// <summary>
	/// GetMaxBadPixel is a read-only property despite its Get prefix, and CorrectionEnabled can
	/// only be changed through SetBadPixelCorrection.
	/// </summary>
	public interface IBadPixelCorrection
	{
		IList<IPixel> PixelList { get; set; }
		int GetMaxBadPixel { get; }
		bool CorrectionEnabled { get; }
		void SetBadPixelCorrection(bool onOff);
		bool SupportsRowColumnBadPixCorrection { get; }
	}

	/// <summary>
	/// OneWay marks these as one-way remoting calls. They must return void with no out or ref
	/// parameters, the caller does not wait for them, and an exception thrown by the receiver does
	/// not reach the caller.
	/// </summary>
	public interface IBadPixelCorrectionChange : IServerChange, IUniqueKey
	{
		[OneWay]
		void BadPixelListIsCurrent(object sender);
		[OneWay]
		void OnOffChanged(object sender);
	}

	public interface IDemoPeriod
	{
		char Month { get; }
		char Year { get; }
		char Duration { get; }
	}

	public interface IGainCorrection
	{
		bool GainCorrection { get; set; }
	}

	public interface IGainCorrectionChange : IServerChange, IUniqueKey
	{
		[OneWay]
		void OnOffChanged(object sender);
		[OneWay]
		void GainFrameWritten(object sender);
	}

	public interface IGainTableReadWrite : IServerChange, IUniqueKey
	{
		[OneWay]
		void GainTableChecked(object sender);
		[OneWay]
		void GainTableWritten(object sender);
	}

	public interface IIPConfigurator
	{
		string SetIP(string serialNumber, string ipAddress, string subnetMask, string defaultGateway);
	}

	/// <summary>
	/// The limits are a named value tuple of two ushorts, so each end lies between 0 and 65535;
	/// either field can be read by name or as Item1 and Item2.
	/// </summary>
	public interface ILimitWaveLength
	{
		(ushort start, ushort end) WaveLengthLimits { get; }
	}

	public interface IQuabevelRawCapture : IRawCapture
	{
		bool Running { get; }
	}

	public interface IPointSpread : ILimitWaveLength
	{
		ushort[] PointSpread { get; }
		Fenreria.Interfaces.DataSource.IPointSpreadError Error { get; }
		bool PersistToCamera();
	}

	public interface IRawCapture
	{
		void SetSharedBuffers(IRawFrame[] sharedBuffers);
		uint MinBuffersRequired { get; }
		void UnlockBuffer(uint bufferIndex);
		/// <summary>
		/// Read takes the frame by ref, so an implementation can replace the caller's reference
		/// with another IRawFrame. Callers should use the variable after the call rather than a
		/// copy taken before it.
		/// </summary>
		bool Read(ref IRawFrame rawFrame);
		void Start();
		void Stop();
	}

	public interface IRawDataSource : ISupportServerChange
	{
		bool Connect(string uDSSerial);
		bool Connect(Fenreria.Interfaces.DataSource.IDSInfo dsInfo);
		void Disconnect();
		IList<string> GetSupportedFrameFormats();
		bool SetROIFormat(Fenreria.Interfaces.DataSource.IROIFormat format);
		bool SetFrameFormatByName(string strFormatName);
		/// <summary>
		/// The argument is typed object, so each implementation decides what it accepts, and a
		/// wrong type can only surface at run time.
		/// </summary>
		bool AddCustomFrameFormat(object frameFormatMetric);
		bool RemoveFrameFormatByName(string strFormatName);
		IRawFrameFormat CurrentFrameFormat { get; }
		string CurrentFrameFormatName { get; }
		Fenreria.Interfaces.DataSource.IDSInfo DataSourceInfo { get; }
		bool IsOnline { get; }
		bool Lens { get; set; }
		bool LensEnabled { get; set; }
		double Gamma { get; set; }
		bool SupportsVideoTrigger { get; }
		int VideoTriggerLevel { get; set; }
		bool SupportsUltracal { get; }
		bool SupportsAutoExposure { get; }
		bool SupportsCustomFrameFormat { get; }
		bool ModelSupportsROI { get; }
		bool BinningAffectsROIOffsets { get; }
		bool SupportsPowerMeter { get; }
		bool CalibrateCamera();
	}

	public interface IRawDataSourceEnumerator
	{
		IList<Fenreria.Interfaces.DataSource.IDSInfo> EnumerateDataSources();
	}

	public interface IRawDataSourceLicense
	{
		bool IsLicensed(ApplicationTypes applicationType);
		string LicenseString { get; }
		bool LicenseThisDataSource(List<ApplicationTypes> applicationTypes, out string userMessage);
		bool LicenseThisDataSource(DateTime endDate, out string userMessage);
	}

	public interface IRawDataSourceLicenseKey : IRawDataSourceLicense
	{
		/// <summary>
		/// Three LicenseThisDataSource overloads are visible through this interface. A call passing
		/// a null literal is ambiguous between the List and string versions and does not compile,
		/// so cast the null to pick one. The DateTime overload never matches null because DateTime
		/// is a struct.
		/// </summary>
		bool LicenseThisDataSource(string licenseKey, out string userMessage);
		bool KeyIsValid(string licenseKey);
		void RemoveLicense();
		bool HasDemoLicense { get; }
	}

	public interface IRawDataSourceValues
	{
		int? GetCameraIntValue(int index);
		float? GetCameraFloatValue(int index);
		/// <summary>
		/// The overload is chosen at compile time: 3 goes to the int version and 3f to the float
		/// one. A long argument goes to the float version, because long converts implicitly to
		/// float but not to int, and a double argument matches neither.
		/// </summary>
		void SetCameraValue(int index, int value);
		void SetCameraValue(int index, float value);
	}

	public enum PointSpreadErrors : int
	{
		NO_ERROR = 0,
		FILE_NOT_FOUND = 1,
		INVALID_DATA_FORMAT = 2,
		CAMERA_WRITE_FAILED = 3,
		CAMERA_READ_FAILED = 4,
		// The names that the Quabevel plug-in's point spread (026) uses.
		NoError = NO_ERROR,
		NoFile = FILE_NOT_FOUND,
		BlockLength = INVALID_DATA_FORMAT,
		FlashWriteFailure = CAMERA_WRITE_FAILED,
		FlashReadFailure = CAMERA_READ_FAILED,
	}

	/// <summary>
	/// Every member has an explicit value, so the list is not in value order: 0 to 31 come first,
	/// then 100 to 106, then 32 last. A new member needs an unused value, since a repeated one
	/// silently becomes an alias.
	/// </summary>
	public enum RawDataSourceInterfaces : int
	{
		BAD_PIXEL_CORRECTION = 0,
		FACTORY_BAD_PIXEL_CORRECTION = 1,
		BINNING = 2,
		BITSPERPIXEL = 3,
		EGB = 4,
		EGB_SERVER = 5,
		ENUMERATOR = 6,
		ENUMERATOR_ASSEMBLY = 7,
		FRAMERATE = 8,
		GAIN_CORRECTION = 9,
		IP_CONFIGURATOR = 10,
		IP_INVALID = 11,
		LICENSING = 12,
		MULTITAP = 13,
		RAW_CAPTURE = 14,
		RAW_DATA_SOURCE = 15,
		RAW_DATA_SOURCE_TRUNK = 16,
		TRIGGER = 17,
		USB_SPEEDHIGH = 18,
		USB_SPEEDSUPER = 19,
		POINT_SPREAD = 20,
		TEMPERATURE = 21,
		// The names under which the data server (014) finds a source's enumerator, raw data source
		// and capture in its trunk, and hands it the remote services.
		IRawDataSourceEnumerator = 22,
		IRawDataSourceEnumeratorFileName = 23,
		IRawDataSource = 24,
		RawDataSource = 25,
		RawCapture = 26,
		RemoteServices = 27,
		IFrameFormatChangeCallback = 28,
		// The names under which the Pyrocam III's raw data source (111) adds itself to its trunk.
		ICameraSupportsTriggerMethod = 29,
		ICameraSupportsPowerMeter = 30,
		// The name that a camera plug-in's trunk (096) answers with no object.
		CAMERA_LIST_REFRESH = 31,
		// The names under which the SP cameras' trunk (114) holds its frame rate, its trigger and,
		// beside RAW_DATA_SOURCE, its raw data source.
		FRAME_RATE = 100,
		FREERUN_TRIGGER = 101,
		RAW_DATA_SOURCE_EX = 102,
		RAW_DATA_SOURCE_0 = 103,
		// The names under which the Talnezo cameras' trunk (119) holds its bits per pixel and, beside
		// RAW_DATA_SOURCE, its raw data source.
		BITS_PER_PIXEL = 104,
		RAW_DATA_SOURCE_LICENSE_INFO = 105,
		RAW_DATA_CRITICAL_SECTION = 106,
		// A source that multiplexes others, whose licence the main program's data source manager
		// (060) does not check.
		RawDataSourceMultiplexer = 32,
	}

	public enum RawDataSourceState : int
	{
		RAWDATASOURCE = 0,
		FRAMERATE = 1,
		EGB = 2,
		TRIGGER = 3,
	}
}

namespace Fenreria.Interfaces.RawDataSource.Config
{
	public enum BPPState : int
	{
		BPP = 0,
	}

	public enum EGBState : int
	{
		EXPOSURE = 0,
		GAIN = 1,
		BLACK_LEVEL = 2,
	}

	public interface IAutoX : IAutoXNotification, ISupportServerChange
	{
		bool AutoXOn { get; set; }
		void ToggleStart();
		/// <summary>
		/// Because avg is passed by ref, the caller must assign it before the call and then reads
		/// whatever the implementation leaves in it. Because status is out, it always holds a value
		/// once the method returns normally.
		/// </summary>
		IRawFrame ProcessFrame(IFrame frame, int minValue, int maxValue, ref int avg, out ProcessingStatus status);
	}

	public interface IAutoXCalculator
	{
		void Calculate(int maxValue, out ProcessingStatus status);
	}

	public interface IAutoXNotification : ISupportServerChange
	{
		bool AutoXInProcess { get; }
		bool AutoXEnabled { get; set; }
	}

	public interface IBinning
	{
		string Binning { get; set; }
		IList<string> GetSupportedBinning();
	}

	public interface IBinningChange : IServerChange, IUniqueKey
	{
		[OneWay]
		void BinningChanged(object sender);
	}

	public interface IBitsPerPixel
	{
		int BitsPerPixel { get; set; }
		List<int> GetSupportedBitsPerPixel();
	}

	public interface IBitsPerPixelChange : IServerChange, IUniqueKey
	{
		[OneWay]
		void BitsPerPixelChanged(object sender);
		[OneWay]
		void SupportedBitsPerPixelChanged(object sender);
	}

	/// <summary>
	/// The nullable result lets an implementation report no temperature, so callers must handle
	/// null before using the value.
	/// </summary>
	public interface ICameraTemperature
	{
		double? CameraTemperature { get; }
	}

	public interface IChopperChange : IServerChange, IUniqueKey
	{
		[OneWay]
		void ChopRateChanged(object sender);
		[OneWay]
		void ChopSyncChanged(object sender);
	}

	/// <summary>
	/// The exposure and gain ranges report a step and a units string, while the black level range
	/// reports only int bounds.
	/// </summary>
	public interface IEGB
	{
		int Blacklevel { get; set; }
		double Exposure { get; set; }
		double Gain { get; set; }
		void GetExposureRange(out double min, out double max, out double increment, out string units);
		void GetGainRange(out double min, out double max, out double increment, out string units);
		void GetBlacklevelRange(out int min, out int max);
	}

	public interface IEGBChange : IServerChange, IUniqueKey
	{
		[OneWay]
		void BlacklevelChanged(object sender);
		[OneWay]
		void ExposureChanged(object sender);
		[OneWay]
		void ExposureEnabledChanged(object sender);
		[OneWay]
		void ExposureRangeChanged(object sender);
		[OneWay]
		void GainChanged(object sender);
	}

	/// <summary>
	/// ToggleStartStop is overloaded on three interface types. Passing a null literal, or an object
	/// that implements more than one of IUltracal, ISetupEGB and IAutoX, is ambiguous and will not
	/// compile unless cast to one of them.
	/// </summary>
	public interface IEGBServer : IUltracalNotification, ISupportServerChange, ISetupEGBNotification, IAutoXNotification
	{
		void ToggleStartStop(IUltracal ultracal);
		void ToggleStartStop(ISetupEGB setupEGB);
		void ToggleStartStop(IAutoX autoX);
	}

	public interface IFrameRate
	{
		double FrameRate { get; set; }
		List<double> GetSupportedFrameRates();
		/// <summary>
		/// Unlike the other range methods here, the third out parameter is named as a default
		/// value, not a step.
		/// </summary>
		void GetFrameRateRange(out double iMin, out double iMax, out double iDefault);
	}

	public interface IFrameRateChange : IServerChange, IUniqueKey
	{
		[OneWay]
		void FrameRateChanged(object sender);
		[OneWay]
		void SupportedFrameRatesChanged(object sender);
		/// <summary>
		/// LiveFrameRateChanged carries the rate itself, while the other callbacks in this
		/// interface pass only the sender.
		/// </summary>
		[OneWay]
		void LiveFrameRateChanged(double rate);
		[OneWay]
		void CurrentRateEventDue(object sender);
	}

	public interface IGammaChange : IServerChange, IUniqueKey
	{
		[OneWay]
		void GammaChanged(object sender);
	}

	public interface IHardwareSync
	{
		void SyncToHardware();
	}

	public interface ILensChange : IServerChange, IUniqueKey
	{
		[OneWay]
		void LensChanged(object sender);
		[OneWay]
		void EnabledChanged(object sender);
	}

	public interface IMultiTap : ISupportServerChange
	{
		bool MultiTapSupported { get; }
		bool MultiTapEnabled { get; set; }
		bool MultiTap { get; set; }
	}

	public interface IMultiTapChange : IServerChange, IUniqueKey
	{
		[OneWay]
		void MultiTapChanged(object sender);
		[OneWay]
		void MultiTapEnabledChanged(object sender);
	}

	public interface IPulsedChange : IServerChange, IUniqueKey
	{
		[OneWay]
		void LockinChanged(object sender);
		[OneWay]
		void LockinPeriodChanged(object sender);
	}

	public interface IPyrocamIIICalibrateChange : IServerChange, IUniqueKey
	{
		[OneWay]
		void CalibrateChanged(object sender);
	}

	public interface IPyrocamIIIDeviceChange : IServerChange, IUniqueKey
	{
		[OneWay]
		void DeviceArrived(string serialNumber);
		[OneWay]
		void DeviceRemoved(string serialNumber);
	}

	public interface IPyrocamIVDieModeChange : IServerChange, IUniqueKey
	{
		[OneWay]
		void DieModeChanged(object sender);
	}

	public interface IPyrocamIVInfoChange : IServerChange, IUniqueKey
	{
		[OneWay]
		void InformationChanged(object sender);
	}

	public interface IPyrocamIVTestModeChange : IServerChange, IUniqueKey
	{
		[OneWay]
		void TestModeChanged(object sender);
	}

	public interface ISWTriggerChange : IServerChange, IUniqueKey
	{
		[OneWay]
		void SWTriggerEnabledChanged(object sender);
		[OneWay]
		void SWTriggerRateChanged(object sender);
	}

	public interface IServerMessage
	{
		string Caption { get; set; }
		string Message { get; set; }
		object MessageSender { get; set; }
		int MsToAutoClose { get; set; }
		bool ShowMessage { get; set; }
	}

	public interface IServerMessageChange : IServerChange, IUniqueKey
	{
		[OneWay]
		void MessageChanged(object sender);
	}

	public interface ISetupEGB : ISetupEGBNotification
	{
		void ToggleStart();
		void StartEGB();
	}

	public interface ISetupEGBCalculator
	{
		/// <summary>
		/// Out parameters must be assigned on every normal return, so exposureSet and gainSet hold
		/// values even when Calculate returns false. Check the result before applying them.
		/// </summary>
		bool Calculate(int maxValue, out double exposureSet, out double gainSet);
	}

	public interface ISetupEGBNotification
	{
		bool SetupEGBInProcess { get; }
	}

	public interface ITrigger : IPersistent
	{
		bool TriggerIn { get; set; }
		double TriggerInDelay { get; set; }
		TriggerPolarity TriggerInPolarity { get; set; }
		void GetTriggerInDelayRange(out double min, out double max, out string units);
		bool SupportsTriggerOut { get; }
		bool TriggerOut { get; set; }
		double TriggerOutDelay { get; set; }
		void GetTriggerOutDelayRange(out double min, out double max, out string units);
	}

	public interface ITriggerChange : IServerChange, IUniqueKey
	{
		[OneWay]
		void TriggerInChanged(object sender);
		[OneWay]
		void TriggerOutChanged(object sender);
		[OneWay]
		void TriggerTypeChanged(object sender);
	}

	public interface ITriggerMethodChange : IServerChange, IUniqueKey
	{
		[OneWay]
		void TriggerMethodChanged(object sender);
	}

	public interface ITriggerRateChange : IServerChange, IUniqueKey
	{
		[OneWay]
		void TriggerRateChanged(object sender);
	}

	public interface IUltracal : IUltracalNotification, ISupportServerChange
	{
		void CreateUltracalFrame();
		double StandardDeviation { get; }
		bool BeamBlocked { get; set; }
		void ToggleStart();
		/// <summary>
		/// DataSourceCoreLogicTrunk has only a setter, so the trunk can be handed in but not read
		/// back through this interface.
		/// </summary>
		ICoreLogicTrunk DataSourceCoreLogicTrunk { set; }
	}

	public interface IUltracalNotification : ISupportServerChange
	{
		bool UltracalInProcess { get; }
		int PercentAveraged { get; }
		double SNR { get; }
		IFrame UltracalFrame { get; }
	}

	public interface IUnwireCallbacks
	{
		void UnwireCallbacks();
	}

	public interface IVideoTrigger : IPersistent, ISupportServerChange
	{
		int VideoTriggerLevelIndex { get; }
		/// <summary>
		/// VideoTriggerLevel is a string here, while IRawDataSource declares an int property of the
		/// same name. A class implementing both needs an explicit interface implementation for at
		/// least one of them.
		/// </summary>
		string VideoTriggerLevel { get; set; }
		List<string> GetSupportedVideoTriggerLevels();
	}

	public interface IVideoTriggerChange : IServerChange, IUniqueKey
	{
		[OneWay]
		void VideoTriggerChanged(object sender);
	}

	public interface IVoltageChange : IServerChange, IUniqueKey
	{
		[OneWay]
		void VTestChanged(object sender);
		[OneWay]
		void VResetChanged(object sender);
	}

	public enum MultiTapState : int
	{
		MULTITAP = 0,
		MULTITAP_ENABLED = 1,
	}

	public enum MultiTapStatus : int
	{
		/// <summary>
		/// None is 0, so a new or zeroed MultiTapStatus field reads as None.
		/// </summary>
		None = 0,
		Single = 1,
		Multitap = 2,
	}

	public enum TriggerPolarity : int
	{
		/// <summary>
		/// Eight names map onto two values: 0 for Negative, OUTPUT_DEFAULT, EdgeFalling and
		/// FALLING, and 1 for Positive, EdgeRising, RISING and High. A switch over this enum can
		/// therefore have only two case labels, since a label for an alias is a duplicate case and
		/// does not compile.
		/// </summary>
		Negative = 0,
		Positive = 1,
		// The Quabevel trigger's (026) constant polarity, the enum's default.
		OUTPUT_DEFAULT = Negative,
		// The SP trigger's (114) edges.
		EdgeFalling = Negative,
		EdgeRising = Positive,
		// The SP user interface's (116) names for them.
		FALLING = Negative,
		RISING = Positive,
		// The Talnezo trigger's (119) constant polarity.
		High = Positive,
	}

	public enum TriggerState : int
	{
		TRIGGER_IN = 0,
		TRIGGER_IN_DELAY = 1,
		TRIGGER_OUT = 2,
		TRIGGER_OUT_DELAY = 3,
	}
}

namespace Fenreria.Interfaces.Report
{
	public interface IDialogWindow
	{
		/// <summary>
		/// The task yields a WPF UIElement, which can only be touched on the thread that created
		/// it. The caller should await it and use the result on that thread.
		/// </summary>
		System.Threading.Tasks.Task<UIElement> GetDialogWindow();
	}

	/// <summary>
	/// Unlike the change interfaces in the RawDataSource namespaces, these callbacks carry no
	/// OneWay attribute. A remoting caller therefore waits for each one to finish and receives its
	/// exceptions.
	/// </summary>
	public interface IPrintingStatusChange : IServerChange, IUniqueKey
	{
		void PrintStatusChanged(object sender);
	}

	public interface IReportChange : IServerChange, IUniqueKey
	{
		void ReportResults(bool results);
		void ReportBeamDisplay2D(bool beamDisplay2D);
		void ReportBeamDisplay3D(bool beamDisplay3D);
		void ReportHistogram(bool histogram);
		void ReportBeamProfileX(bool beamProfileX);
		void ReportBeamProfileY(bool beamProfileY);
		void ReportPositionalStability(bool positionalStability);
		void ReportStripCharts(bool stripCharts);
		void ReportSetup(bool setup);
		void ReportSeparatePages(bool separatePages);
		void ReportComment(bool comment);
		void ReportCenterDelta(bool centerDelta);
		void ReportCenterDeltaX(bool centerDeltaX);
		void ReportCenterDeltaY(bool centerDeltaY);
		void ReportPeakDelta(bool peakDelta);
		void ReportPeakDeltaX(bool peakDeltaX);
		void ReportPeakDeltaY(bool peakDeltaY);
		/// <summary>
		/// ReportPartitionsDict is the only callback here that passes a sender rather than a bool.
		/// </summary>
		void ReportPartitionsDict(object sender);
	}

	public interface IReportSettings : ISupportServerChange, IPersistent
	{
		bool Results { get; set; }
		bool BeamDisplay2D { get; set; }
		bool BeamDisplay3D { get; set; }
		bool Histogram { get; set; }
		bool BeamProfileX { get; set; }
		bool BeamProfileY { get; set; }
		bool PositionalStability { get; set; }
		bool Setup { get; set; }
		bool SeparatePages { get; set; }
		bool StripCharts { get; set; }
		bool Comment { get; set; }
		bool PeakDelta { get; set; }
		bool PeakDeltaX { get; set; }
		bool PeakDeltaY { get; set; }
		bool CenterDelta { get; set; }
		bool CenterDeltaX { get; set; }
		bool CenterDeltaY { get; set; }
		/// <summary>
		/// Each of the 17 bool properties has a like-named Report callback in IReportChange, and
		/// Partitions adds a bool per name beside them.
		/// </summary>
		IDictionary<string, bool> Partitions { get; set; }
	}

	public enum ReportInterfaces : int
	{
		PRINTING_TRUNK = 0,
		PRINTING_UI = 1,
		REPORT_TRUNK = 2,
		REPORT_SAVER = 3,
		REPORT_SETTINGS = 4,
		REPORT_CREATOR = 5,

		// The name that the report manager (013) keeps its user interface under.
		REPORT_UI = 6,
	}

	public enum ReportSettingsState : int
	{
		/// <summary>
		/// Members run 0 to 18 with no gaps; LIGHT, at 0, has no like-named property in
		/// IReportSettings.
		/// </summary>
		LIGHT = 0,
		RESULTS = 1,
		TWOD = 2,
		THREED = 3,
		HISTOGRAM = 4,
		ONED1 = 5,
		ONED2 = 6,
		STABILITY = 7,
		STRIP_CHARTS = 8,
		COMMENT = 9,
		SETUP = 10,
		SEPARATE = 11,
		PARTITIONS = 12,
		PEAK_DELTA = 13,
		PEAK_DELTA_X = 14,
		PEAK_DELTA_Y = 15,
		CENTER_DELTA = 16,
		CENTER_DELTA_X = 17,
		CENTER_DELTA_Y = 18,
	}

	public enum ReportStateNames : int
	{
		REPORT_TRUNK = 0,
	}
}

namespace Fenreria.Interfaces.ResultEngine
{
	public enum AperturePrivileges : int
	{
		MANUALAPERTURE_PRIVILEGE = 0,
		PARTITION_PRIVILEGE = 1,
		AUTOAPERTURE_PRIVILEGE = 2,
		BEAMWIDTHAPERTURE_PRIVILEGE = 3,
		DELTA_PRIVILEGE = 4,
	}

	public enum ApertureShape : int
	{
		Square = 0,
		Rectangle = 1,
		Circle = 2,
		Ellipse = 3,
	}

	public enum ApertureStateNames : int
	{
		Shape = 0,
		IsEnabled = 1,
		CenterXPercent = 2,
		CenterYPercent = 3,
		WidthPercent = 4,
		HeightPercent = 5,
		Rotation = 6,
	}

	public enum BeamWidthBasisSettings : int
	{
		BEAM_WIDTH_TYPE = 0,
	}

	public enum CalculationStateNames : int
	{
		Results = 0,
	}

	public enum CrosshairStateNames : int
	{
		LOCATION = 0,
		TRACKING = 1,
		ZOOM_TO_CURSOR = 2,
		SHOW_PROFILES = 3,
		SHOW_REFERENCE_PROFILES = 4,
	}

	public enum DataDrivenApertureStateNames : int
	{
		ENABLED = 0,
	}

	public enum DisplayFormatType : int
	{
		/// <summary>
		/// The members are lower-case, so ToString output is lower-case too; for example, percent
		/// gives "percent".
		/// </summary>
		number = 0,
		percent = 1,
	}
}
