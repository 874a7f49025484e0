using System;
using Fenreria.Interfaces.Pyrocam.IV;
using System.Collections.Generic;
using Fenreria.Interfaces;
using EvsaLix.Diagnostics;
using Fenreria.TreePattern.Interfaces;
using IAppLogger = EvsaLix.Diagnostics.IAppLogger;
using System.Threading.Tasks;
using System.Threading;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Pleora;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;

namespace Fenreria.Source.Pyrocam.IV
{
	/// <summary>
	/// Raw data source for the Pyrocam IV, layered on the Pleora source; it registers itself in the
	/// trunk as RD_SOURCE so the trigger and test-mode objects can find it.
	/// </summary>
	public class PyrocamIVRawDataSource : Pleora.PleoraRawDataSource
	{
		#region Members
		private readonly IPyrocamIVTestMode _testMode;
		private readonly IPyrocamTrigger _trigger;

		// let start/stop wait till the device is ssetup to serve up data.
		private readonly ManualResetEventSlim _startStopMRE;
		private int _calibrateAverage;
		#endregion

		#region Constructor
		public PyrocamIVRawDataSource(ICoreLogicTrunk trunk) : base(trunk)
		{
			// Starts signalled so the first Start does not wait; Stop clears it only when the
			// trigger mode is OFF.
			_startStopMRE = new ManualResetEventSlim(true);

			_stream = (IPleoraStream)_dsTrunk.GetInterfaceX(PleoraInterfaces.STREAM.ToString());
			if (_stream == null)
				throw new InvalidOperationException("No Stream object found in the trunk");

			_dsTrunk.AddInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString(), this);

			_trigger = _dsTrunk.GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString()) as IPyrocamTrigger;

			var testModeRouter = new PyrocamIVTestModeRouter();
			testModeRouter.PyrocamIVTestModeChange += OnTestModeChange;
			_testMode = (IPyrocamIVTestMode)_dsTrunk.GetInterfaceX(PIVDataSourceInterfaces.TEST.ToString());
			// Test-mode changes must reach this object so the frame encoding follows the mode;
			// failing to register is fatal.
			if (!((ISupportServerChange)_testMode).AddCallback(testModeRouter))
				throw new InvalidOperationException("PyrocamIVRawDataSource is unable to register for testmode change events");

			_logger = trunk.GetInterfaceX("IAppLogger") as IAppLogger;
		}
		#endregion

		#region Callbacks
		private void OnTestModeChange(object sender)
		{
			UpdateCurrentFormat();
		}
		#endregion

		public override bool Connect(IDSInfo dsInfo)
		{
			_logger?.Information($"enumer.GetDeviceInfo({dsInfo.SerialNumber})");

			if (base.Connect(dsInfo))
			{
				if (!_connected)
					return true;

				UpdateCurrentFormat();
			}

			return _connected;
		}

		public override void Start()
		{
			// Waits at most one second for the post-stop drain; after the timeout Start proceeds
			// anyway.
			_startStopMRE.Wait(1000);
			base.Start();
		}

		public override void Stop()
		{
			if (_trigger.TriggerMode == PyrocamTriggerModes.PULSED)
				_startStopMRE.Reset();

			base.Stop();
			
			// The delay is one frame period, at least 100 ms; at 5 Hz that is 200 ms, at 25 Hz it
			// is clamped up to 100 ms.
			if (!_startStopMRE.IsSet && _frameRate != null)
			{
				Task.Run(() =>
				{
					var mSec = _frameRate.FrameRate <= 0 ? 100 : (1 / _frameRate.FrameRate) * 1000;
					mSec = Math.Max(mSec, 100);
					Task.Delay((int)mSec).Wait();			// give the device time to cycle the last set of waferframes off the wafer
					_startStopMRE.Set();
				});
			}
		}

		public override IList<string> GetSupportedFrameFormats()
		{
			// Frame formats are not selectable here; the format follows the test mode instead.
			return new List<string>();
		}

		public override bool SetFrameFormatByName(string strFormatName)
		{
			return true;
		}

		/// <summary>
		/// Called at the end of the base's Connect and when the test mode changes.
		/// to set up the current format for the current test mode.
		/// </summary>
		protected override void UpdateCurrentFormat()
		{
			if (!IsConnected)
				return;

			// Thermal mode yields MonoK14 data, every other mode Mono15; the size comes from the
			// camera's Width and Height parameters.
			_currentFormat = new RawFrame(
				(int)this.UseIntegerParameter("Width", p => p.Value),
				(int)this.UseIntegerParameter("Height", p => p.Value),
				_testMode.TestMode == TestModes.NORMAL ? DataEncoding.S16_14 : DataEncoding.S16,
				1, 1, BinType.None);

			var cameraInfo = (IPyrocamIVInfo)_dsTrunk.GetInterfaceX(PIVDataSourceInterfaces.CAMERA_INFO.ToString());
			if (cameraInfo == null)
				throw new InvalidOperationException("PyrocamIVRawDataSource is unable to get format information");

			// Both axes use the same pixel pitch, so pixels are treated as square.
			_xScale = _yScale = cameraInfo.PixelPitch;

			// To support scaling and center offset calculations, X and Y scaling factors must be set.
			// Only IRawFrame has the pixel scale values, so we need to cast the _currentFormat
			var rFrame = _currentFormat as IRawFrame;
			rFrame.PixelScaleXum = _xScale;
			rFrame.PixelScaleYum = _yScale;
		}

		public override bool CalibrateCamera()
		{
			if (!IsConnected)
				return false;

			// Cleared first so a failed calibration never leaves a stale average behind.
			_calibrateAverage = 0;

			// start the calibration and wait for it to be completed..
			this.UseBooleanParameter("Calibrate",p =>
			{
				// Blocks the calling thread until the camera clears the flag, polling every 100
				// ms; there is no timeout.
				p.Value = true;
				do
				{
					Thread.Sleep(100);
				} while (p.Value);
			});

			_calibrateAverage = (int)this.UseIntegerParameter("CalibrateAverage", p => p.Value);
			return true;
		}

		/// <summary>
		/// We need to fix exposure and calculate frame rate by the trigger mode
		/// </summary>
		/// <param name="rawFrame">the data output</param>
		/// <returns>True if a good frame, else False</returns>
		public override bool Read(ref IRawFrame rawFrame)
		{
			var rc = base.Read(ref rawFrame);
			
			// With the trigger OFF the exposure stamp is divided by 1000; otherwise the rate is
			// fixed by chopper speed (HIGH gives 25, else 50) and exposure is marked unknown with
			// -1.
			if (_trigger.TriggerMode == PyrocamTriggerModes.PULSED)
				rawFrame.ExposureStamp /= 1000.0;
			else
			{
				rawFrame.FrameRate = _trigger.ChopperSpeed == PyrocamChopperSpeeds.CHOPPER_SPEED_50 ? 25 : 50;
				rawFrame.ExposureStamp = -1.0;
			}

			rawFrame.BlacklevelStamp = -1;

			return rc;
		}

		/// <summary>
		/// Caller's convenience to get the firmware version and format it to the specific format.
		/// </summary>
		public string InternalFWVersion
		{
			get
			{
				if (!IsConnected)
					return "N/A";

				var fwVersion = this.UseIntegerParameter("FirmwareVersion", p => p.Value).ToString("x");
				string result = string.Empty;
				int i = 0;
				while (i + fwVersion.Length < 7)
				{
					i += 2;
					result = result + "00.";
				}

				// An odd digit count gets a leading zero on its first digit so every group has two
				// digits.
				if (fwVersion.Length % 2 == 1)
				{
					result = result + "0" + fwVersion.Substring(0, 1) + ".";
					fwVersion = fwVersion.Substring(1);
				}

				for (i = 0; i < fwVersion.Length / 2; i++)
				{
					result = result + fwVersion.Substring(i * 2, 2) + ".";
				}

				result = result.Remove(result.Length - 1);
				return result;
			}
		}

		public string FPGAChecksum
		{
			get
			{
				if (!IsConnected)
					return "N/A";

				string hex = this.UseIntegerParameter("FPGAChecksum", p => p.Value).ToString("x");
				// Keeps only the low six hex digits; shorter values are returned unpadded.
				return hex.Length < 6 ? hex : hex.Substring(hex.Length - 6);
			}
		}
		#region PleoraRawDataSource - things we need to add, override or support
		public override int CalibrateAverage => _calibrateAverage;

		protected override char[] LicenseChars
		{
			get
			{
				// Eight question marks stand in for the licenses when no camera or info interface
				// is available.
				var retVal = new[] { '?', '?', '?', '?', '?', '?', '?', '?' };
				if (!_connected)
					return retVal;

				var cameraInfo = (IPyrocamIVInfo)_dsTrunk.GetInterfaceX(PIVDataSourceInterfaces.CAMERA_INFO.ToString());
				if (cameraInfo == null)
					return retVal;

				return cameraInfo.Licenses;
			}

			set
			{
				if (!_connected)
				{
					// Failures are reported through _licensingMsg rather than thrown.
					_licensingMsg = "No camera is connected";
					return;
				}

				var cameraInfo = _dsTrunk.GetInterfaceX(PIVDataSourceInterfaces.CAMERA_INFO.ToString()) as IPyrocamIVInfo;
				if (cameraInfo == null)
				{
					_licensingMsg = "Unexpected error occurred while writing license to camera.";
					return;
				}

				cameraInfo.Licenses = value;
			}
		}

		/// <summary>
		/// WAD Test Manager already formats the pyrocam's firmware version with period.
		/// So we need to use our own logic tp format it.
		/// </summary>
		public override string FirmwareVersion => InternalFWVersion;
		#endregion
	}
}
