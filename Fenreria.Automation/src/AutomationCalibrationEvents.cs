/*
 * Relays status-change notifications from one IACalibration to subscribers of its own
 * parameterless OnCalibrationStatusChange event. It hooks the source in the constructor and
 * unhooks it in the finalizer.
 */
using Fenreria.TreePattern;
using Fenreria.Interfaces;

namespace Fenreria.Automation
{
	public class AutomationCalibrationEvents : SingletonRefObject
	{
		private readonly IACalibration _calibration;

		public event NonRemotingCalibrationStatusDelegate OnCalibrationStatusChange;

		public AutomationCalibrationEvents(IACalibration calibration)
		{
			this._calibration = calibration;
			this._calibration.OnCalibrationStatusChange += this.calibration_OnCalibrationStatusChange;
		}

		public void calibration_OnCalibrationStatusChange(IACalibration sender)
		{
			// The null check keeps a change with no subscribers from throwing.
			if (this.OnCalibrationStatusChange != null) this.OnCalibrationStatusChange();
		}

		~AutomationCalibrationEvents()
		{
			try
			{
				this._calibration.OnCalibrationStatusChange -= this.calibration_OnCalibrationStatusChange;
			}
			catch
			{
			}
		}
	}
}
