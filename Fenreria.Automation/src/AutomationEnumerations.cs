namespace Fenreria.Automation
{
	#region CalibrationStatus
	/// <summary>
	/// CalibrationStatus Enumeration
	/// </summary>
	public enum CalibrationStatus
	{
		/// <summary>
		/// This is the beam detection status returned by IACalibration.Status.
		/// </summary>
		NOT_SUPPORTED,
		FAILED,
		CALIBRATING,
		READY,
		BEAM_DETECTED
	}
	#endregion

	#region BaselineCalibrationStatus
	/// <summary>
	/// BaselineCalibrationStatus Enumeration
	/// </summary>
	public enum BaselineCalibrationStatus
	{
		/// <summary>
		/// NotOn and Successful are the first two values. The later values name the setting that
		/// does not match the baseline.
		/// </summary>
		NotOn,
		Successful,
		AutoXAdjusting,
		Size,
		Location,
		Gain,
		Exposure,
		BlackLevel,
		BitsPerPixel,
		Binning,
		BitEncoding,
		FrameRate,
		Lens
	}
	#endregion

	#region FrameCalibrationStatus
	/// <summary>
	/// FrameCalibrationStatus Enumeration
	/// </summary>
	public enum FrameCalibrationStatus
	{
		/// <summary>
		/// This is the frame calibration setting from Power/Energy Calibration, as reported by
		/// IAFrame.Calibration.
		/// </summary>
		NONE,
		INTERPOLATED,
		POWER_METER
	}
	#endregion

	#region Axis
	/// <summary>
	/// Axis Enumeration
	/// </summary>
	public enum Axis
	{
		/// <summary>
		/// X pairs with the major axis and Y with the minor axis, which matches the _XM_ and _Ym_
		/// result keys.
		/// </summary>
		X_Major, Y_Minor
	}
	#endregion
}
