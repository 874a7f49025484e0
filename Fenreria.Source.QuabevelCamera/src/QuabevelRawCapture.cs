/*
 * Reads camera frames for a raw data source. It picks fast-frame capture or video capture from the
 * current trigger mode, and it stamps each frame with exposure, gain, sequence, timing and camera
 * metadata. The constructor pulls its collaborators from the trunk by key and subscribes to
 * trigger and camera-online changes. Those callbacks either cache the trigger mode or stop
 * streaming. Start must succeed while the camera is online before Read returns frames, because
 * Read returns false unless the source is online and Running. Start also fixes the base time and
 * starts the timer used for frame timestamps, and Stop halts both.
 */
using System;
using System.Threading.Tasks;
using Fenreria.Interfaces.Quabevel;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces;
using Fenreria;

namespace Fenreria.Source.QuabevelCamera
{
	public class QuabevelRawCapture : Fenreria.Interfaces.RawDataSource.IQuabevelRawCapture
	{
		private readonly IEGB _egb;
		private readonly IQuabevelAPI _lucamAPI;
		private readonly IQuabevelRawDataSource _rds;
		private readonly IQuabevelMultiTap _multiTap;
		private readonly IQuabevelFrameRate _frameRate;
		private readonly ICameraTemperature _temperature;
		private QuabevelTriggerMode _triggerMode;

		/// <summary>
		/// Throws InvalidOperationException when any required interface is missing from the trunk
		/// or when the trigger source refuses the callback registration.
		/// </summary>
		public QuabevelRawCapture(ICoreLogicTrunk dsTrunk)
		{
			// Get our support from the trunk
			_lucamAPI = (IQuabevelAPI) dsTrunk.GetInterfaceX("LUCAM_CAMERA_API")
			            ?? throw new InvalidOperationException("QuabevelCameraAPI not found in datasource trunk");

			_rds = dsTrunk.GetInterfaceX("RAW_DATA_SOURCE") as IQuabevelRawDataSource
			       ?? throw new InvalidOperationException("RawDataSource not found in datasource trunk");

			_egb = dsTrunk.GetInterfaceX("EGB") as IEGB
			       ?? throw new InvalidOperationException("EGB not found in datasource trunk");

			_multiTap = dsTrunk.GetInterface<IQuabevelMultiTap>("MULTITAP")
			            ?? throw new InvalidOperationException("MultiTap not found in datasource trunk");

			_frameRate = dsTrunk.GetInterface<IQuabevelFrameRate>("FRAMERATE")
			             ?? throw new InvalidOperationException("FrameRate not found in datasource trunk");

			_temperature = dsTrunk.GetInterface<ICameraTemperature>("TEMPERATURE")
			               ?? throw new InvalidOperationException("QuabevelTemperature not found in datasource trunk");


			// Get our trigger configuration
			var triggerX = (ISupportServerChange) dsTrunk.GetInterfaceX("TRIGGER")
			               ?? throw new InvalidOperationException(
				               "QuabevelRawDataSource unable to find QuabevelTrigger in trunk");

			// One router serves both trigger-in and trigger-out changes, and both feed
			// TriggerChanged, which reads the new mode from the sender.
			var triggerRoute = new TriggerRouter(nameof(QuabevelRawCapture)) { };
			triggerRoute.TriggerInChange += TriggerChanged;
			triggerRoute.TriggerOutChange += TriggerChanged;

			// try to register for the camera online notification (appropriate router for it)
			var rdsRouter = new RawDataSourceRouter(nameof(QuabevelRawCapture));
			rdsRouter.CameraOnlineChange += CameraOnlineChanged;
			_rds.AddCallback(rdsRouter);

			// Register for trigger changes, throw an exception if this fails.
			if (!triggerX.AddCallback(triggerRoute))
			{
				throw new InvalidOperationException("QuabevelRawDataSource unable to register for trigger changes");
			}
		}

		/// <summary>
		/// Any online-state change, whether going online or offline, stops streaming. Exceptions
		/// from Stop are swallowed, so camera errors never escape the notification.
		/// </summary>
		private void CameraOnlineChanged(object sender)
		{
			if (sender is not IQuabevelRawDataSource)
			{
				throw new ArgumentException("Expecting an IQuabevelRawDataSource here");
			}

			// Turn off streaming, if it is on...
			try
			{
				Stop();
			}
			catch
			{
			}
		}


		private void TriggerChanged(object sender)
		{
			if (sender is not IQuabevelTrigger trigger)
			{
				throw new ArgumentException("Expecting an ITrigger here");
			}

			// The mode is only cached here and takes effect on the next Read or Stop call.
			_triggerMode = trigger.TriggerMode;
		}

		#region interface implementation

		public bool Running { get; private set; }

		/// <summary>
		/// Buffers are not managed by this class: SetSharedBuffers and UnlockBuffer do nothing, and
		/// Read writes into the caller's frame.
		/// </summary>
		public uint MinBuffersRequired { get; } = 1;

		public bool Read(ref IRawFrame rawFrame)
		{
			if (!_rds.IsOnline || !Running)
			{
				return false;
			}

			// Gets a writable pointer into the caller's frame memory, so the camera call fills the
			// pixel data directly.
			var data = MemoryMap.GetMemoryPointer(rawFrame, FileMapAccessType.Write);
			Task<bool> task;

			switch (_triggerMode)
			{
				case QuabevelTriggerMode.Hardware:
				case QuabevelTriggerMode.Software:
					// Hardware and software trigger modes take a single fast frame, and metadata
					// is stamped only after that frame succeeds.
					if (!_lucamAPI.LucamTakeFastFrame(ref data))
					{
						return false;
					}

					GetFrameMetaData(rawFrame);
					break;

				default:
					// In any other mode, video capture runs on a pool thread while metadata is
					// stamped, then task.Result blocks until capture ends. On failure the frame
					// still carries metadata and the sequence id has already advanced.
					task = Task<bool>.Run(() => _lucamAPI.LucamTakeVideo(ref data));
					GetFrameMetaData(rawFrame);
					if (!task.Result)
					{
						return false;
					}

					break;
			}

			// Send software trigger if needed..
			_rds.CheckVideoTrigger(ref rawFrame);
			_rds.CheckPowerMeter(ref rawFrame);

			return true;
		}

		private void GetFrameMetaData(IRawFrame rawFrame)
		{
			rawFrame.ExposureStamp = _egb.Exposure;
			rawFrame.GainStamp = _egb.Gain;
			rawFrame.BlacklevelStamp = _egb.Blacklevel;
			// Sequence ids start at 1 and grow by one per stamped frame; Start does not reset
			// them.
			rawFrame.SequenceID = _sequenceId++;

			// elapsed time since streaming started, added to the start time
			rawFrame.TimeStamp = _baseTime.Add(new TimeSpan(0, 0, 0, 0, (int) (_highPerfTimerObj.Elapsed * 1000.0 + 0.5)));

			rawFrame.FrameRate = _frameRate.FrameRate;
			rawFrame.Lens = _rds.Lens;
			rawFrame.Gamma = _rds.Gamma;
			// The same base scale is stamped on both axes.
			rawFrame.PixelScaleXum = _rds.BasePixelScale;
			rawFrame.PixelScaleYum = _rds.BasePixelScale;

			// Extra metadata is written only for frames implementing IFrameMetadata. Multitap
			// status is recorded only when supported, and model and serial only when
			// DataSourceInfo is present.
			if (rawFrame is IFrameMetadata frameMetadata)
			{
				if (_multiTap.MultiTapSupported)
				{
					frameMetadata.SetMetadata(FrameMetadataKeys.Multitap,
						_multiTap.MultiTap ? MultiTapStatus.Multitap : MultiTapStatus.Single);
				}

				frameMetadata.SetMetadata(FrameMetadataKeys.CameraTemperature, _temperature.CameraTemperature);

				// Update camera information
				if (_rds.DataSourceInfo != null)
				{
					frameMetadata.SetMetadata(FrameMetadataKeys.DataSource, _rds.DataSourceInfo.ModelNumber);
					frameMetadata.SetMetadata(FrameMetadataKeys.DataSourceSerialNumber,
						_rds.DataSourceInfo.SerialNumber);
				}
			}
		}


		public void SetSharedBuffers(IRawFrame[] sharedBuffers)
		{
			// Do nothing
		}

		public void UnlockBuffer(uint bufferIndex)
		{
			// Do nothing
		}

		public void Start()
		{
			// Don't do anything if we are not online
			if (!_rds.IsOnline)
			{
				return;
			}

			// Streaming
			Running = _lucamAPI.LucamStreamVideoControl(LucamStreamingVideoModes.LucamStartStreaming);
			_baseTime = DateTime.Now;
			_highPerfTimerObj.Start();
		}

		public void Stop()
		{
			// Don't do anything if we are not online or not running
			if (!_rds.IsOnline || !Running)
			{
				return;
			}

			if (_triggerMode != QuabevelTriggerMode.Off)
			{
				_lucamAPI.LucamCancelTakeFastFrame();
			}

			// Streaming
			Running = !_lucamAPI.LucamStreamVideoControl(LucamStreamingVideoModes.LucamStopStreaming);
			_highPerfTimerObj.Stop();
		}

		#endregion

		private ulong _sequenceId = 1;

		private DateTime _baseTime = DateTime.MinValue;
		private readonly HiPerfTimer _highPerfTimerObj = new HiPerfTimer();
	}
}
