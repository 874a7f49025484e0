using System;
using System.Collections.Generic;

using Fenreria.Interfaces;

namespace Fenreria.Automation
{
	#region AProgrammableSettingsNames
	/// <summary>
	/// AProgrammableSettingsNames Enumeration
	/// Used with IAProgrammableSettings to set Programmable values.
	/// </summary>
	public enum AProgrammableSettingsNames
	{
		/// <summary>
		/// Used with IAProgrammableSettings to pick which programmable value to set.
		/// </summary>
		ThresholdPEValue,
		ThresholdPEPercent,
		DivergenceUnitMRad,
		DivergenceUnitDeg,
		FocalLength,
		DetectorDistance,
		SeparationDistance,
		FirstPointX,
		FirstPointY,
		FirstPointD,
		PercentPeakClip,
		PercentTotalClip,
		KnifeEdgeLowClip,
		KnifeEdgeMultiplier,
		MovingSlit,
		SmallestAperture
	}
	#endregion

	#region ADataSourceStatus
	/// <summary>
	/// DataSource Status
	/// </summary>
	public enum ADataSourceStatus
	{
		/// <summary>
		/// This reports the state of the running data source.
		/// </summary>
		UNAVAILABLE, RUNNING, PAUSED
	}
	#endregion

	#region AExportStatus
	/// <summary>
	/// The status returned by the IAExport.Save2DImage overloads.
	/// </summary>
	public enum AExportStatus
	{
		BAD_FILE, BAD_FRAME_NUM, BASE_FILE_EXISTS, BASE_FILE_IS_DIRECTORY,
		GOOD, NO_FILE_NAME, NO_IMAGE, READ_ONLY
	}
	#endregion

	/// <summary>
	/// Status for data load and save functions.
	/// </summary>
	public enum ASaveLoadStatus
	{
		/// <summary>
		/// Both save/load wrappers map FileManagerStatus onto these values. Any other status throws
		/// instead.
		/// </summary>
		SUCCESS,
		DOESNT_EXIST,
		PERSISTENCE_ERROR,
		READ_ONLY,
		FILETYPE_ERROR
	}

	#region AExportFormat
	/// <summary>
	/// Export Formats available.
	/// </summary>
	public enum AExportFormat
	{
		/// <summary>
		/// NONE is the first value, so a default AExportFormat is NONE.
		/// </summary>
		NONE, ASCII, BMP, GIF, JPEG, PNG, TIFF
	}
	#endregion

	#region IAOpticalScale
	/// <summary>
	/// Optical Scale interface for the Calibration object
	/// </summary>
	public interface IAOpticalScale
	{
		/// <summary>
		/// The value of the optical scale.
		/// 0 is no optical scale
		/// </summary>
		double Value { get; set; }

		/// <summary>
		/// Get or set whether the optical scale is enabled.
		/// </summary>
		bool Enable { get; set; }
	}
	#endregion

	#region IACommenting
	/// <summary>
	/// Interface for working with comments.
	/// </summary>
	public interface IACommenting
	{
		/// <summary>
		/// Get and set the current frame's comment.
		/// </summary>
		string CurrentFrameComment { get; set; }

		/// <summary>
		/// Applies comment to all frames in the buffer.
		/// </summary>
		string CommentAllBufferedFrames { set; }

		/// <summary>
		/// Get and set whether to comment new frames as they are captured.
		/// </summary>
		bool CommentNewFrames { get; set; }
	}
	#endregion

	#region ATriggerPolarity
	/// <summary>
	/// Defines a signal polarity value.
	/// </summary>
	public enum ATriggerPolarity
	{
		Negative,
		Positive
	}
	#endregion

	#region AutomationPwrEngyUnitBase
	/// <summary>
	/// Base unit for energy and power readings
	/// </summary>
	public enum AutomationPwrEngyUnitBase
	{
		/// <summary>
		/// Watts unit base
		/// </summary>
		WATTS,

		/// <summary>
		/// Joules unit base
		/// </summary>
		JOULES,

		/// <summary>
		/// No unit
		/// </summary>
		NONE
	}

	#endregion

	#region AutomationPwrEngyUnitQuantifier
	/// <summary>
	/// Unit quantifier for energy and power readings
	/// </summary>
	public enum AutomationPwrEngyUnitQuantifier
	{
		/// <summary>
		/// Mega
		/// </summary>
		MEGA,

		/// <summary>
		/// Kilo
		/// </summary>
		KILO,

		/// <summary>
		/// None
		/// </summary>
		NONE,

		/// <summary>
		/// Milli
		/// </summary>
		MILLI,

		/// <summary>
		/// Micro
		/// </summary>
		MICRO,

		/// <summary>
		/// Nano
		/// </summary>
		NANO,

		/// <summary>
		/// Pico
		/// </summary>
		PICO
	}
	#endregion

	#region IAFrame
	/// <summary>
	/// Access to the current frame: raw, unclipped and calibrated pixel data, size, and calibration
	/// state.
	/// </summary>
	public interface IAFrame
	{
		/// <summary>
		/// Event listener interface for receiving notiifcations about a new frame.
		/// </summary>
		event newFrame OnNewFrame;

		/// <summary>
		/// Array of frame data.
		/// </summary>
		int[] FrameData { get; }

		/// <summary>
		/// Single Frame data located at X, Y.
		/// </summary>
		/// <param name="X"></param>
		/// <param name="Y"></param>
		int SingleFrameData(uint X, uint Y);

		/// <summary>
		/// Array of frame data before it is rounded or clipped.
		/// </summary>
		double[] DoubleData { get; }

		/// <summary>
		/// Single Frame data located at X, Y but not rounded or clipped.
		/// </summary>
		/// <param name="X"></param>
		/// <param name="Y"></param>
		double SingleDoubleData(uint X, uint Y);

		/// <summary>
		/// Array of frame data after calibration
		/// </summary>
		double[] CalibratedData { get; }

		/// <summary>
		/// Return a single calibrated datapoint at (x, y)
		/// </summary>
		double SingleCalibratedData(uint X, uint Y);

		/// <summary>
		/// Indicates whether or not the frame has data.
		/// </summary>
		bool HasData { get; }

		/// <summary>
		/// Width of the camera image.
		/// </summary>
		int Width { get; }

		/// <summary>
		/// Height of the camera image.
		/// </summary>
		int Height { get; }

		/// <summary>
		/// Bits per pixel in the original frame data (as captured from a BeamImag LIbrary system).
		/// 8, 16 or 32.
		/// </summary>
		int OriginalBpp { get; }

		/// <summary>
		/// Indicates whether or not the frame is Baseline calibrated
		/// </summary>
		bool IsBaselineCalibrated { get; }

		/// <summary>
		/// Indicates whether or not the frame is baseline calibrated correctly.
		/// </summary>
		BaselineCalibrationStatus BaselineCalibrationStatus { get; }

		/// <summary>
		/// The Baseline Calibration Offset of the frame.
		/// </summary>
		int BaseLineOffset { get; }

		/// <summary>
		/// Indicates whether or not the frame is Frame calibrated
		/// </summary>
		bool IsFrameCalibrated { get; }

		/// <summary>
		/// Frame calibration setting from Power/ Energy Calibration
		/// </summary>
		FrameCalibrationStatus Calibration { get; }

		/// <summary>
		/// The energy unit used for BeamGage's built-in Power/Energy Calibration
		/// </summary>
		AutomationPwrEngyUnitBase EnergyUnitsBase { get; }

		/// <summary>
		/// The energy unit quantifier used for BeamGage's built-in Power/Energy Calibration
		/// </summary>
		AutomationPwrEngyUnitQuantifier EnergyUnitsQuantifier { get; }


	}
	#endregion

	#region IACalibration
	/// <summary>
	/// Interface to access BeamGage's built-in Calibration options.
	/// </summary>
	public interface IACalibration
	{
		/// <summary>
		/// OnCalibrationStatusChange Delegate
		/// Automation only works with VIRTUAL DATA SOURCE
		/// </summary>
		event CalibrationStatusDelegate OnCalibrationStatusChange;

		/// <summary>
		/// Automation only works with VIRTUAL DATA SOURCE
		/// </summary>
		void Ultracal();

		/// <summary>
		/// Automation only works with VIRTUAL DATA SOURCE
		/// </summary>
		void SetupEGB();

		/// <summary>
		/// Runs the Optical Focus Test.  This attempts to determine the minimum size spot that can be resolved based on current configuration.
		/// It runs until it reaches a lockdown or some other issue arises. It optimizes gain and exposure to get the best result.  
		/// 
		/// ** Please note this does not change the current camera configuration **
		/// </summary>
		void AutoX();

		/// <summary>
		/// Is the Automatic Dynamic Scale Adjustment Feature of the Optical Focus Test enabled
		/// </summary>
		bool AutoXIsEnabled { get; }

		/// <summary>
		/// Start the Automatic Dynamic Scale Adjustment feature of the Optical Focus Test.
		/// This will re-focus using the Optical Focus Test every time there is a camera change that requires a new Ultracal
		/// </summary>
		void EnableAutoX();

		/// <summary>
		/// Disble the Automatic Dynamic Scale Adjustment
		/// </summary>
		void DisableAutoX();

		/// <summary>
		/// Returns the Beam Detection Status
		/// </summary>
		CalibrationStatus Status { get; }

		/// <summary>
		/// Reset to the Beam Detection algorithm
		/// </summary>
		void IgnoreBeam();
	}
	#endregion

	#region IAExport
	/// <summary>
	/// Automation interface for exporting image and setup data.
	/// </summary>
	public interface IAExport
	{
		/// <summary>
		/// Saves 2D data from "FrameBuffer" to "FileName"
		/// Only the single data source situations have been tested, Automation does not handle multitple
		/// datasources during a Save2Image call.
		/// </summary>
		/// <param name="fileName">Name of the file to be saved.</param>
		/// <param name="extNumber">The frame extension.</param>
		/// <param name="frameBufferIndex">The frame buffer index (0 is the most recent frame/source).</param>
		/// <param name="format">The desired export format.</param>
		AExportStatus Save2DImage(string fileName, uint extNumber, uint frameBufferIndex, AExportFormat format);

		/// <summary>
		/// Saves the 2D data from the duve folder.
		/// Only the single data source situations have been tested, Automation does not handle multitple
		/// datasources during a Save2Image call.
		/// </summary>
		/// <param name="extNumber">The frame extension.</param>
		/// <param name="frameBufferIndex">The frame buffer index (0 is the most recent frame/source).</param>
		AExportStatus Save2DImage(uint extNumber, uint frameBufferIndex);
	}
	#endregion

	#region IAPartitionResults
	/// <summary>
	/// Allows a partition to be selected for inspecting its results
	/// </summary>
	public interface IAPartitionResults
	{
		/// <summary>
		/// Sets the current partition for inspecting its results.
		/// If no parameter is passed, then current-partition is set to null, and its results are accessed.
		/// </summary>
		/// <param name="name"></param>
		void SetPartition(string name = null);

		/// <summary>
		/// Returns a list of all the partition names.
		/// </summary>
		System.Collections.Generic.IList<string> PartitionNames { get; }
	}
	#endregion

	#region IAProcessor
	/// <summary>
	/// Processing settings. UltracalSubtractionOn loses to ProcessorMode when both are set.
	/// </summary>
	public interface IAProcessor
	{
		/// <summary>
		/// Turn on or off the Ultracal subtraction mode.  
		/// 
		/// ** Please note, if UltracalSubtractionOn and ProcessorMode are set simulateniously
		/// then the current value of ProcessorMode takes presidence
		/// </summary>
		bool UltracalSubtractionOn { get; set; }

		/// <summary>
		/// Set averaging on an integer scale from 0 - 32 honoring an expoential scale.
		/// </summary>
		ushort Averaging { get; set; }

		/// <summary>
		/// Set summing on an integer scale of 1 - 32 honoring an expoential scale.
		/// </summary>
		ushort Summing { get; set; }
	}
	#endregion

	#region ADataSource
	/// <summary>
	/// Interface for accessing various settable data source values
	/// </summary>
	public interface IADataSource
	{
		/// <summary>
		/// Returns a list of the the names of the data sources
		/// </summary>
		string[] DataSourceList { get; }

		/// <summary>
		/// Get or set the data source.
		/// Acceptable values: try  string[] DataSourceList for all valid values
		/// </summary>
		string DataSource { get; set; }

		/// <summary>
		/// Return the status of the running data source
		/// </summary>
		ADataSourceStatus Status { get; }

		/// <summary>
		/// Starts the data source from the currently displayed frame.
		/// </summary>
		void Start();

		/// <summary>
		/// Stops the data source.
		/// </summary>
		void Stop();

		/// <summary>
		/// Returns true when the data source is OnLine.
		/// </summary>
		bool Online { get; }

		/// <summary>
		/// OnOfflineChange Delegate
		/// </summary>
		event EventHandler<OnOfflineEventArgs> OnOfflineChange;
	}
	#endregion

	#region EGBDesignator
	/// <summary>
	/// Designators that allow setting/ getting exposure, gain, and black level values.
	/// </summary>
	public enum EGBDesignator
	{
		/// <summary>
		/// These designators select the quantity for the IADataSourceEGB range, increment, units,
		/// Get and Set calls.
		/// </summary>
		EXPOSURE,
		GAIN,
		BLACKLEVEL
	}
	#endregion

	#region IADataSourceEGB
	/// <summary>
	/// Automation interface to set the exposure, gain, and blacklevel of a camera
	/// </summary>
	public interface IADataSourceEGB
	{
		/// <summary>
		/// Returns the minimum value that can be set for the passed in EGB Designator
		/// </summary>
		double RangeMax(EGBDesignator egb);

		/// <summary>
		/// Returns the maximum value that can be set for the passed in EGB Designator
		/// </summary>
		double RangeMin(EGBDesignator egb);

		/// <summary>
		/// Returns the amount to increment for the passed in EGB Designator
		/// </summary>
		double Increment(EGBDesignator egb);

		/// <summary>
		/// Returns the units for the passed in EGB Designator
		/// </summary>
		string Units(EGBDesignator egb);

		/// <summary>
		/// Sets the value to use for the passed in EGB Designator.
		/// The value must fall between the Max and Min values defined by RangeMax and RangeMin respectivley.
		/// For best results, make sure the value falls on an increment that is a multiple of the increment defined by 
		/// the Increment method for the passed in EGB Designator.
		/// </summary>
		/// <param name="egb">The designator used to assign a value</param>
		/// <param name="value">The value to set</param>
		void Set(EGBDesignator egb, double value);

		/// <summary>
		/// Returns the current value for the passed in EGB Designator.
		/// </summary>
		/// <param name="egb">The designator used to get a value</param>
		double Get(EGBDesignator egb);
	}
	#endregion

	#region IADataSourceExternalTrigger
	/// <summary>
	/// Interface for External Triggering
	/// </summary>
	public interface IADataSourceExternalTrigger
	{
		/// <summary>
		/// The maximum trigger delay that can be set.
		/// </summary>
		double DelayMax { get; }

		/// <summary>
		/// The minimum trigger delay that can be set.
		/// </summary>
		double DelayMin { get; }

		/// <summary>
		/// Trigger delay units.
		/// </summary>
		string DelayUnits { get; }

		/// <summary>
		/// Get and set the trigger delay.
		/// </summary>
		double Delay { get; set; }

		/// <summary>
		/// Get or set whether the trigger is on or off.
		/// </summary>
		bool TriggerIn { get; set; }

		/// <summary>
		/// Get or set the type of trigger.
		/// </summary>
		ATriggerPolarity Polarity { get; set; }
	}
	#endregion

	#region IADataSourceVideoTrigger
	/// <summary>
	/// Interface for video triggering
	/// </summary>
	public interface IADataSourceVideoTrigger
	{
		/// <summary>
		/// The current selected Video Trigger Level
		/// </summary>
		string VideoTriggerLevel { get; set; }

		/// <summary>
		/// List of supported Video Trigger Levels
		/// </summary>
		System.Collections.Generic.List<string> SupportedVideoTriggerLevels { get; }
	}
	#endregion

	#region IAFrameBuffer
	/// <summary>
	/// Automation interface for accessing values related to buffering images.
	/// Starting with Version 5.6, the Automation Interface updates as the source changes.
	/// </summary>
	public interface IAFrameBuffer
	{
		/// <summary>
		/// Sets which buffer to display.
		/// This is the equivalent of buffer playback on the BeamImage application.
		/// </summary>
		uint BufferSlot { set; }

		/// <summary>
		/// Returns the running count of the current buffer source.
		/// If the buffer source is a file library, this returns the count of the
		/// number of images loaed into memory.
		/// </summary>
		uint Current { get; }

		/// <summary>
		/// Gets or sets whether the current frame is locked.
		/// </summary>
		bool LockCurrentFrame { get; set; }

		/// <summary>
		/// Gets or sets whether all frames in the buffer are locked.
		/// Setting to false unlocks all.
		/// </summary>
		bool AllFramesLocked { get; set; }

		/// <summary>
		/// Sets how many frames can be buffered.
		/// </summary>
		uint Capacity { get; set; }
	}
	#endregion

	#region IAPowerEnergy
	/// <summary>
	/// Interface for Power/ Energy Calibration
	/// </summary>
	public interface IAPowerEnergy
	{
		/// <summary>
		/// Removes the frame calibration from the power meter calculation engine
		/// </summary>
		void RemoveCalibration();

		/// <summary>
		/// Performs a frame calibration using a built in default unit quantifier.
		/// </summary>
		/// <param name="inputValue">The power or energy value measured by a powermeter</param>
		/// <param name="b">The unit base of inputValue (either Watts or Joules).</param>
		void CalibrateFrame(double inputValue, AutomationPwrEngyUnitBase b);

		/// <summary>
		/// Performa a frame calibration by passing in the unit base and quantifier for inputValue
		/// </summary>
		/// <param name="inputValue">The measured value</param>
		/// <param name="b">The base unit for inputValue</param>
		/// <param name="q">The unit quantifier for inputValue</param>
		void CalibrateFrame(double inputValue, AutomationPwrEngyUnitBase b, AutomationPwrEngyUnitQuantifier q);
	}
	#endregion

	#region IABeamMaker
	/// <summary>
	/// Use to set various camera simulator settings
	/// </summary>
	public interface IABeamMaker
	{
		/// <summary>
		/// Get whether or not the current simulator is a valid camera
		/// </summary>
		bool IsValid { get; }

		/// <summary>
		/// Set the camera name
		/// </summary>
		void SimulateCamera(AutomationBeamMakerCameras cameraName);

		/// <summary>
		/// Get and Set simulated beam width
		/// </summary>
		double Width { get; set; }

		/// <summary>
		/// Get and Set simulated beam height
		/// </summary>
		double Height { get; set; }

		/// <summary>
		/// Get and Set simulated beam rotation
		/// </summary>
		double Rotation { get; set; }

		/// <summary>
		/// Get and Set simulated beam intensity
		/// </summary>
		double Intensity { get; set; }
	}

	/// <summary>
	/// These are the simulated cameras that IABeamMaker.SimulateCamera accepts.
	/// </summary>
	public enum AutomationBeamMakerCameras
	{
		PYROCAM_IV,
		NOISY_PYROCAM_IV
	}
	#endregion

	#region IABloomingCorrection
	/// <summary>
	/// Use this interface to enable or disable blooming correction
	/// </summary>
	public interface IABloomingCorrection
	{
		/// <summary>
		/// Get or set if the blooming correction is on or off
		/// </summary>
		bool Enabled { get; set; }

		/// <summary>
		/// Get or set the wavelength used in blooming correction calculations
		/// </summary>
		int Wavelength { get; set; }

		/// <summary>
		/// Reports whether blooming correction can be used with the current setup.
		/// </summary>
		bool CorrectionIsAvailable { get; }
	}
	#endregion
}
