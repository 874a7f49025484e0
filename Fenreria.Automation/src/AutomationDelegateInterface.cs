using System;

namespace Fenreria.Automation
{
	#region Delegates

	#region CalibrationStatusDelegate
	/// <summary>
	/// Delegate type for automation CalibrationStatus event
	/// </summary>
	/// <param name="sender"></param>
	public delegate void CalibrationStatusDelegate(IACalibration sender);
	#endregion

	#endregion
}
