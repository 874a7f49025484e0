using System;
using System.Collections.Generic;

#pragma warning disable 1591

namespace Fenreria.Source.TalnezoCamera
{
    using Fenreria.TreePattern;
    using Talnezo.Xeneth;
    using System.Runtime.InteropServices;
    using System.Text;
    using Fenreria.Interfaces.Talnezo;
    // The SDK's status reports, which its status callback takes (the contracts' twin is the camera's).
    using XStatusMessage = Talnezo.Xeneth.XStatusMessage;

    /// <summary>
    /// Holds at most one connected camera at a time in _connectedCamera. Every method that touches
    /// that field, apart from the IsInitialized and IsCapturing properties, does so while holding
    /// _cameraLock.
    /// </summary>
    public class TalnezoAPI : SingletonRefObject, ITalnezoAPI
    {
        /// <summary>
        /// A fixed string reported through the interface; nothing in this class reads it.
        /// </summary>
        public string API_Version => "0.2.0.1";

        /// <summary>
        /// Names of the camera properties passed to GetPropertyValueL and SetPropertyValueL. Each
        /// getter and setter pair below uses the same name, so a typo here would break reads and
        /// writes together.
        /// </summary>
        private const string INTEGRATION_TIME_PROPERTY_NAME = "IntegrationTime";
        private const string TRIGGER_DELAY_PROPERTY_NAME = "TriggerDelay";
        private const string FAN_PROPERTY_NAME = "Fan";
        private const string CAPTURE_MODE_PROPERTY_NAME = "CaptureMode";
        private const string ADCVIN_PROPERTY_NAME = "ADCVIN";
        private const string ADCVREF_PROPERTY_NAME = "ADCVREF";
        private const string VDETCOM_PROPERTY_NAME = "VDETCOM";
        private const string TEMPERATURE_PROPERTY_NAME = "Temperature";
        private const string FRAMERATE_PROPERTY_NAME = "Framerate";
        private const string TRIGGER_ACTIVATE_PROPERTY_NAME = "TriggerActivate";
        /// <summary>
        /// The property string differs from the constant's name; the multiple-readouts methods read
        /// and write whatever property is named here.
        /// </summary>
        private const string MULTIPLE_READOUTS_PROPERTY_NAME = "CMDMULRD";
        private const string LOW_GAIN_PROPERTY_NAME = "LowGain";
        /// <summary>
        /// The cooling-temperature setter and getter both use this property string.
        /// </summary>
        private const string COOLING_TEMPERATURE_PROPERTY_NAME = "SETTLE";
        /// <summary>
        /// Unit strings passed with SetPropertyValueL. The cooling setter sends the temperature
        /// unit, the three ADC setters send the ADC unit, and SetCameraRate sends the rate unit.
        /// </summary>
        private const string TEMPERATURE_PROPERTY_UNIT = "k";
        private const string ADC_PROPERTY_UNIT = "adu";
        private const string CAMERA_RATE_PROPERTY_UNIT = "int";

        /// <summary>
        /// The fraction of one second's worth of frames to drop after leaving external-trigger
        /// mode. At 60 frames per second, 60 × 0.15 = 9 frames are dropped.
        /// </summary>
        private const double SKIP_FRAME_PERCENTAGE = 0.15;

        /// <summary>
        /// A single lock guards _connectedCamera. C# lock is re-entrant on the same thread, so
        /// nested calls such as OpenCamera → CloseCamera, or SetCaptureMode → GetCaptureMode →
        /// UseCamera, do not deadlock.
        /// </summary>
        private readonly object _cameraLock = new object();

        /// <summary>
        /// Null when no camera is open. OpenCamera sets it and CloseCamera clears it.
        /// </summary>
        private XCamera _connectedCamera;

        /// <summary>
        /// The id returned by QueueFilter for the SoftwareCorrection filter, or null when no
        /// calibration is active. GetFrame uses it to reject frames while the filter is not
        /// running.
        /// </summary>
        private uint? _softwareCorrectionFilterId = null;

        /// <summary>
        /// The number of upcoming successful frames that GetFrame should discard. SetCaptureMode
        /// sets it, and each discarded frame lowers it by one.
        /// </summary>
        private int _skipFrameCount;

        /// <summary>
        /// Replaces any open camera with camera number camnum. It returns whether the SDK reports
        /// the new camera as initialised, so false means the object exists but is unusable.
        /// </summary>
        public bool OpenCamera(uint camnum)
        {
            lock (_cameraLock)
            {
                var camUri = $"cam://{camnum}";
                TalnezoTrace.Helper.Information(() => TalnezoTrace.GetTalnezoTrace($"Connecting to {camUri}"));

                // The previous connection is closed first, inside the same lock. That way two
                // cameras are never held at once, and no other caller sees a half-swapped field.
                CloseCamera();
                // Any exception from the XCamera constructor propagates from OpenCamera. By then
                // the old camera has already been closed and the field cleared.
                _connectedCamera = new XCamera(camUri, XStatusCallback);

                // Reads the new camera's Initialised flag through the IsInitialized property.
                return IsInitialized;
            }
        }

        /// <summary>
        /// The status callback handed to XCamera. Every message type is only logged, and the
        /// callback always returns Success.
        /// </summary>
        private XErrorCodes XStatusCallback(IntPtr userparameter, XStatusMessage statusMessage, uint progress, uint total)
        {
            // Progress messages log progress/total as a percentage. For example, progress 50 of
            // total 200 prints 25.00 %. If total is 0, the double division yields Infinity, or NaN
            // when progress is also 0, and that is what gets printed.
            switch (statusMessage)
            {
                case XStatusMessage.LoadLogicStatus:
                    TalnezoTrace.Helper.Information(() => TalnezoTrace.GetTalnezoTrace($"Load logic status: {(double)progress / total:P}"));
                    break;

                case XStatusMessage.LoadVideoLogicStatus:
                    TalnezoTrace.Helper.Information(() => TalnezoTrace.GetTalnezoTrace($"Load video logic status: {(double)progress / total:P}"));
                    break;

                case XStatusMessage.DataStorageStatus:
                    TalnezoTrace.Helper.Information(() => TalnezoTrace.GetTalnezoTrace($"Data storage status: {(double)progress / total:P}"));
                    break;

                case XStatusMessage.CorrectionStatus:
                    TalnezoTrace.Helper.Information(() => TalnezoTrace.GetTalnezoTrace($"Correction status: {(double)progress / total:P}"));
                    break;

                case XStatusMessage.SelfStartStatus:
                    TalnezoTrace.Helper.Information(() => TalnezoTrace.GetTalnezoTrace($"Self start status: {(double)progress / total:P}"));
                    break;

                // For this message the two 32-bit arguments are not progress counts. They are
                // joined into one 64-bit value, with total as the upper half and progress as the
                // lower half. For example, total 0x1 and progress 0x2000 give 0x100002000.
                case XStatusMessage.MessageStatus:
                    var length = ((long)total << 32) | progress;
                    // The joined value is treated as the address of a null-terminated ANSI string
                    // and read from unmanaged memory.
                    var pMessage = new IntPtr(length);
                    var message = Marshal.PtrToStringAnsi(pMessage);
                    TalnezoTrace.Helper.Information(() => TalnezoTrace.GetTalnezoTrace($"Message status: {message}"));
                    break;

                case XStatusMessage.LoadGrabberStatus:
                    TalnezoTrace.Helper.Information(() => TalnezoTrace.GetTalnezoTrace($"Load grabber status: {(double)progress / total:P}"));
                    break;

                // Any other status message is ignored.
                default:
                    break;
            }

            return XErrorCodes.Success;
        }

        /// <summary>
        /// Safe to call when nothing is open: it then returns without doing anything. Capture is
        /// not stopped here before Close is called.
        /// </summary>
        public void CloseCamera()
        {
            lock (_cameraLock)
            {
                if (_connectedCamera == null)
                {
                    return;
                }

                // The name is read before Close, while the camera object is still set.
                TalnezoTrace.Helper.Information(() => TalnezoTrace.GetTalnezoTrace($"Closing connection to {_connectedCamera.CameraName}"));
                _connectedCamera.Close();
                // Clearing the field makes UseCamera throw InvalidOperationException, and
                // IsInitialized and IsCapturing report false, until OpenCamera runs again.
                _connectedCamera = null;
            }
        }

        /// <summary>
        /// False when no camera is open; otherwise the camera's own Initialised flag. It is read
        /// without taking _cameraLock.
        /// </summary>
        public bool IsInitialized => _connectedCamera?.Initialised ?? false;

        /// <summary>
        /// A static SDK call that needs no open connection and does not take the lock. It fills the
        /// caller's StringBuilder, which is then logged as-is.
        /// </summary>
        public void GetDeviceList(StringBuilder list)
        {
            XCamera.GetDeviceList(list);

            TalnezoTrace.Helper.Information(() => TalnezoTrace.GetTalnezoTrace($"Getting device list{Environment.NewLine}\tlist={list}"));
        }

        /// <summary>
        /// Simple reads like this throw InvalidOperationException when no camera is open, and
        /// TalnezoCameraException when the camera is uninitialized or the SDK call fails.
        /// </summary>
        public uint GetWidth() => UseCamera(camera => camera.Width);

        public uint GetHeight() => UseCamera(camera => camera.Height);

        public uint GetMaxWidth() => UseCamera(camera => camera.MaxWidth);

        public uint GetMaxHeight() => UseCamera(camera => camera.MaxHeight);

        /// <summary>
        /// Reads the camera's Capturing property without the lock, and reports false when no camera
        /// is open.
        /// </summary>
        public bool IsCapturing => _connectedCamera?.Capturing ?? false;

        /// <summary>
        /// Starts capture only if it is not already running. Without a camera, IsCapturing is
        /// false, so the call goes on into UseCamera, which throws.
        /// </summary>
        public void StartCapture()
        {
            // A quick check outside the lock. It avoids taking the lock when capture is already
            // running.
            if (IsCapturing)
            {
                return;
            }

            UseCamera(camera =>
            {
                // Checked again under the lock, through the method rather than the property, in
                // case capture started between the two checks.
                if (camera.IsCapturing())
                {
                    return;
                }

                TalnezoTrace.Helper.Information(() => TalnezoTrace.GetTalnezoTrace($"Starting capture on {camera.CameraName}"));

                camera.StartCapture();
            });
        }

        /// <summary>
        /// Unlike StartCapture, this returns quietly when no camera is open or capture is not
        /// running; it throws for neither case.
        /// </summary>
        public void StopCapture()
        {
            lock (_cameraLock)
            {
                if (_connectedCamera == null)
                {
                    return;
                }

                if (!_connectedCamera.IsCapturing())
                {
                    return;
                }

                TalnezoTrace.Helper.Information(() => TalnezoTrace.GetTalnezoTrace($"Stopping capture on {_connectedCamera.CameraName}"));

                _connectedCamera.StopCapture();
            }
        }

        /// <summary>
        /// The number of bits per pixel as reported by the SDK.
        /// </summary>
        public byte GetBitsPerPixel() => UseCamera(camera => camera.GetBitSize());

        /// <summary>
        /// Copies a raw frame into the caller's buffer of the given size. It returns true only if
        /// the SDK delivered a frame, no skipped frames remain, and, when a correction filter is
        /// queued, that filter is running.
        /// </summary>
        public bool GetFrame(IntPtr buffer, uint size)
        {
            return UseCamera(camera =>
            {
                // A failed read returns false at once and does not use up a skipped frame.
                if (!camera.GetFrame(FrameType.Raw, XGetFrameFlags.Default, buffer, size))
                {
                    return false;
                }

                // A frame that was read successfully is still thrown away while the skip counter
                // is positive. After a switch out of external trigger at 60 fps, the first 9
                // successful reads return false.
                if (_skipFrameCount > 0)
                {
                    _skipFrameCount--;
                    return false;
                }

                // When no calibration filter is queued, every frame that gets this far is
                // accepted.
                return !_softwareCorrectionFilterId.HasValue || camera.IsFilterRunning(_softwareCorrectionFilterId.Value);
            });
        }

        /// <summary>
        /// Callers can use this size to allocate the buffer they pass to GetFrame.
        /// </summary>
        public uint GetFrameSizeInBytes() => UseCamera(camera => camera.GetFrameSize());

        /// <summary>
        /// Both values come back as doubles directly from the SDK.
        /// </summary>
        public double GetFrameCount() => UseCamera(camera => camera.GetFrameCount());

        public double GetFrameRate() => UseCamera(camera => camera.GetFrameRate());

        public XErrorCodes EraseCamera(DataTypes what, int slot)
        {
            return XErrorCodes.Success;
        }

        public XErrorCodes SaveUserDataToCamera(string filename)
        {
            return XErrorCodes.Success;
        }

        public XErrorCodes LoadUserDataFromCamera(string filename)
        {
            return XErrorCodes.Success;
        }

        /// <summary>
        /// Returns the raw Temperature property. The long value is cast to uint, so a value outside
        /// 0–4294967295 wraps rather than failing.
        /// </summary>
        public uint GetTemperature()
        {
            return UseCamera(camera =>
            {
                long temperature = 0;
                // Reads the current value from the camera into a local that starts at 0.
                camera.GetPropertyValueL(TEMPERATURE_PROPERTY_NAME, ref temperature);

                return (uint)temperature;
            });
        }

        /// <summary>
        /// Writes the integration time with the unit "us". A uint always fits in the long-typed
        /// property.
        /// </summary>
        public void SetIntegrationTime(uint microsecond)
        {
            UseCamera(camera =>
            {
                // The N2 format prints, for example, 1500 as "1,500.00" under an English culture.
                // This affects only the log text, not the value sent.
                TalnezoTrace.Helper.Information(() => TalnezoTrace.GetTalnezoPropertyTrace($"Setting integration time on {camera.CameraName}", INTEGRATION_TIME_PROPERTY_NAME, $"{microsecond:N2}"));

                camera.SetPropertyValueL(INTEGRATION_TIME_PROPERTY_NAME, microsecond, @"us");
            });
        }

        /// <summary>
        /// Reads the IntegrationTime property and casts the long to uint.
        /// </summary>
        public uint GetIntegrationTime()
        {
            return UseCamera(camera =>
            {
                long integrationTime = 0;
                camera.GetPropertyValueL(INTEGRATION_TIME_PROPERTY_NAME, ref integrationTime);
                return (uint)integrationTime;
            });
        }

        /// <summary>
        /// Same pattern as SetIntegrationTime, but for the TriggerDelay property, also sent in
        /// "us".
        /// </summary>
        public void SetTriggerDelay(uint microsecond)
        {
            UseCamera(camera =>
            {
                TalnezoTrace.Helper.Information(() => TalnezoTrace.GetTalnezoPropertyTrace($"Setting trigger delay on {camera.CameraName}", TRIGGER_DELAY_PROPERTY_NAME, $"{microsecond:N2}"));

                camera.SetPropertyValueL(TRIGGER_DELAY_PROPERTY_NAME, microsecond, @"us");
            });
        }

        /// <summary>
        /// Reads the TriggerDelay property and casts the long to uint.
        /// </summary>
        public uint GetTriggerDelay()
        {

            return UseCamera(camera =>
            {
                long triggerDelay = 0;
                camera.GetPropertyValueL(TRIGGER_DELAY_PROPERTY_NAME, ref triggerDelay);
                return (uint)triggerDelay;
            });
        }

        /// <summary>
        /// The fan is stored as a long flag: true is written as 1 and false as 0, with an empty
        /// unit.
        /// </summary>
        public void SetFan(bool spin)
        {
            UseCamera(camera =>
            {
                TalnezoTrace.Helper.Information(() => TalnezoTrace.GetTalnezoPropertyTrace($"Setting fan on {camera.CameraName}", FAN_PROPERTY_NAME, $"{spin}"));

                camera.SetPropertyValueL(FAN_PROPERTY_NAME, spin ? 1 : 0, "");
            });
        }

        /// <summary>
        /// Any positive value reads as on, so 0 or a negative value reads as off.
        /// </summary>
        public bool GetFan()
        {
            return UseCamera(camera =>
            {
                long fan = 0;
                camera.GetPropertyValueL(FAN_PROPERTY_NAME, ref fan);
                return fan > 0;
            });
        }

        /// <summary>
        /// Switches the capture mode only when it differs from the current one. Leaving
        /// ExternalTrigger also sets the frame-skip counter that GetFrame uses.
        /// </summary>
        public void SetCaptureMode(CaptureMode captureMode)
        {
            UseCamera(camera =>
            {
                // A nested call into GetCaptureMode, which takes the same lock again on this
                // thread. If it fails, the exception is wrapped twice in TalnezoCameraException,
                // keeping the same message.
                var oldCaptureMode = GetCaptureMode();
                if (captureMode == oldCaptureMode)
                {
                    return;
                }

                // The counter is set only for a switch away from ExternalTrigger. It is not set
                // for switches into it or between other modes.
                if (oldCaptureMode == CaptureMode.ExternalTrigger)
                {
                    // The camera's current frame rate is read before the mode changes. The product
                    // is truncated: 100 fps gives 15 frames, and 45 fps gives 45 × 0.15 = 6.75, so
                    // 6 frames.
                    _skipFrameCount = (int)(GetFrameRate() * SKIP_FRAME_PERCENTAGE);
                }

                TalnezoTrace.Helper.Information(() => TalnezoTrace.GetTalnezoPropertyTrace($"Setting capture mode on {camera.CameraName}", CAPTURE_MODE_PROPERTY_NAME, $"{captureMode}"));

                // The CaptureMode enum value is written as its integer.
                camera.SetPropertyValueL(CAPTURE_MODE_PROPERTY_NAME, (int)captureMode, "");
            });
        }

        /// <summary>
        /// Casts the raw property value straight to CaptureMode. A number with no matching enum
        /// member still comes back as that number.
        /// </summary>
        public CaptureMode GetCaptureMode()
        {
            return UseCamera(camera =>
            {
                long captureMode = 0;
                camera.GetPropertyValueL(CAPTURE_MODE_PROPERTY_NAME, ref captureMode);

                return (CaptureMode)captureMode;
            });
        }

        /// <summary>
        /// The millivolt argument is sent with the ADC unit string. The log shows the same number
        /// followed by that unit.
        /// </summary>
        public void SetADCVIN(ushort mV)
        {
            UseCamera(camera =>
            {
                TalnezoTrace.Helper.Information(() => TalnezoTrace.GetTalnezoPropertyTrace($"Setting ADCVIN on {camera.CameraName}", ADCVIN_PROPERTY_NAME, $"{mV} {ADC_PROPERTY_UNIT}"));

                camera.SetPropertyValueL(ADCVIN_PROPERTY_NAME, mV, ADC_PROPERTY_UNIT);
            });
        }

        /// <summary>
        /// Reads back the ADCVIN property and casts the long to ushort, so only its low 16 bits are
        /// kept.
        /// </summary>
        public ushort GetADCVIN()
        {
            return UseCamera(camera =>
            {
                long adcvin = 0;
                camera.GetPropertyValueL(ADCVIN_PROPERTY_NAME, ref adcvin);

                return (ushort)adcvin;
            });
        }

        /// <summary>
        /// Same pattern as SetADCVIN, for the ADCVREF property.
        /// </summary>
        public void SetADCVREF(ushort mV)
        {
            UseCamera(camera =>
            {
                TalnezoTrace.Helper.Information(() => TalnezoTrace.GetTalnezoPropertyTrace($"Setting ADCVREF on {camera.CameraName}", ADCVREF_PROPERTY_NAME, $"{mV} {ADC_PROPERTY_UNIT}"));

                camera.SetPropertyValueL(ADCVREF_PROPERTY_NAME, mV, ADC_PROPERTY_UNIT);
            });
        }

        public ushort GetADCVREF()
        {
            return UseCamera(camera =>
            {
                long adcvref = 0;
                camera.GetPropertyValueL(ADCVREF_PROPERTY_NAME, ref adcvref);

                return (ushort)adcvref;
            });
        }

        /// <summary>
        /// Same pattern as SetADCVIN, for the VDETCOM property.
        /// </summary>
        public void SetVDETCOM(ushort mV)
        {
            UseCamera(camera =>
            {
                TalnezoTrace.Helper.Information(() => TalnezoTrace.GetTalnezoPropertyTrace($"Setting VDETCOM on {camera.CameraName}", VDETCOM_PROPERTY_NAME, $"{mV} {ADC_PROPERTY_UNIT}"));

                camera.SetPropertyValueL(VDETCOM_PROPERTY_NAME, mV, ADC_PROPERTY_UNIT);
            });
        }

        public ushort GetVDETCOM()
        {
            return UseCamera(camera =>
            {
                long vdetcom = 0;
                camera.GetPropertyValueL(VDETCOM_PROPERTY_NAME, ref vdetcom);

                return (ushort)vdetcom;
            });
        }

        /// <summary>
        /// The kelvin value is written with the temperature unit string. The log line shows the
        /// same pairing.
        /// </summary>
        public void SetCoolingTemperature(ushort kelvin)
        {
            UseCamera(camera =>
            {
                TalnezoTrace.Helper.Information(() => TalnezoTrace.GetTalnezoPropertyTrace($"Setting cooling temperature on {camera.CameraName}", COOLING_TEMPERATURE_PROPERTY_NAME, $"{kelvin} {TEMPERATURE_PROPERTY_UNIT}"));

                camera.SetPropertyValueL(COOLING_TEMPERATURE_PROPERTY_NAME, kelvin, TEMPERATURE_PROPERTY_UNIT);
            });
        }

        /// <summary>
        /// Reads back the same property that SetCoolingTemperature writes, cast to ushort.
        /// </summary>
        public ushort GetCoolingTemperature()
        {
            return UseCamera(camera =>
            {
                long temperature = 0;
                camera.GetPropertyValueL(COOLING_TEMPERATURE_PROPERTY_NAME, ref temperature);

                return (ushort)temperature;
            });
        }

        /// <summary>
        /// Unlike the other setters, these two write a 1 or 0 flag without logging anything.
        /// </summary>
        public void SetLowGain(bool b)
        {
            UseCamera(camera => camera.SetPropertyValueL(LOW_GAIN_PROPERTY_NAME, b ? 1 : 0, ""));
        }

        public void SetMultipleReadouts(bool b)
        {
            UseCamera(camera => camera.SetPropertyValueL(MULTIPLE_READOUTS_PROPERTY_NAME, b ? 1 : 0, ""));
        }

        /// <summary>
        /// Any failure while reading the property is swallowed, so a camera without this property
        /// reads as false. A missing or uninitialized camera is rejected by UseCamera before the
        /// try block, so that still throws.
        /// </summary>
        public bool GetLowGain()
        {
            return UseCamera(camera =>
            {
                try
                {
                    long gain = 0;
                    camera.GetPropertyValueL(LOW_GAIN_PROPERTY_NAME, ref gain);
                    return gain > 0;
                }
                catch { return false; }
            });
        }

        /// <summary>
        /// Works like GetLowGain, for the multiple-readouts property. The local is named gain here
        /// too.
        /// </summary>
        public bool GetMultipleReadouts()
        {
            return UseCamera(camera =>
            {
                try
                {
                    long gain = 0;
                    camera.GetPropertyValueL(MULTIPLE_READOUTS_PROPERTY_NAME, ref gain);
                    return gain > 0;
                }
                catch { return false; }
            });
        }

        /// <summary>
        /// Opens a second, short-lived XCamera by number to read its product id and serial number.
        /// It does not use the connected camera or take _cameraLock.
        /// </summary>
        public XErrorCodes SystemInfo(uint num, ref ushort pid, ref uint serNum)
        {
            try
            {
                var camera = new XCamera("" + "cam://" + num);
                long value = 0;
                // The same local is reused for both reads. Each read overwrites it before its
                // value is cast into pid or serNum.
                camera.GetPropertyValueL("_CAM_PID", ref value);
                pid = (ushort)value;
                // pid keeps only the low 16 bits, which is the same ushort type that
                // CameraMetricsList uses for its keys.
                camera.GetPropertyValueL("_CAM_SER", ref value);
                serNum = (uint)value;
                camera.Close();
                return XErrorCodes.Success;
            }
            catch (XenethException)
            {
                // Only XenethException is mapped to NotFound; any other exception propagates to
                // the caller. A failure part-way through may already have written pid.
                return XErrorCodes.NotFound;
            }
        }

        /// <summary>
        /// Replaces any active calibration. It removes the old filter, loads the pack from the
        /// file, then queues the SoftwareCorrection filter and requires that filter to be running.
        /// </summary>
        public void LoadCalibrationPack(string filename)
        {
            // Runs in its own UseCamera call before the load. Without a connected camera, it
            // throws here, before any loading happens.
            DisableCalibration();

            UseCamera(camera =>
            {
                TalnezoTrace.Helper.Information(() => TalnezoTrace.GetTalnezoTrace($"Loading calibration pack on {camera.CameraName}{Environment.NewLine}\tfilename={filename}"));

                // Any SDK failure while loading stops the method here. It surfaces as
                // TalnezoCameraException, and no filter has been queued by this call at that
                // point.
                camera.LoadCalibration(filename, XLoadCalibrationFlags.Default);

                // The filter list is fetched inside the trace delegate, so GetFilterList runs only
                // if that delegate is invoked.
                TalnezoTrace.Helper.Information(() =>
                {
                    var stringBuilder = new StringBuilder(2048);
                    camera.GetFilterList(stringBuilder);

                    return TalnezoTrace.GetTalnezoTrace($"Available filters on {camera.CameraName}{Environment.NewLine}\tlist={stringBuilder}");
                });

                // The id is stored before the running check. If the check fails, the id stays set,
                // so GetFrame returns false while that filter is not running, and
                // DisableCalibration can still remove it.
                _softwareCorrectionFilterId = camera.QueueFilter("SoftwareCorrection");
                if (!camera.IsFilterRunning(_softwareCorrectionFilterId.Value))
                {
                    // Inside UseCamera this exception is wrapped in another TalnezoCameraException,
                    // which keeps the same message.
                    throw new TalnezoCameraException("The calibration filter could not be enabled.");
                }
            });
        }

        /// <summary>
        /// Removes the queued correction filter and clears its id, so GetFrame stops checking it.
        /// It does nothing when no filter is queued, but still throws when there is no usable
        /// camera.
        /// </summary>
        public void DisableCalibration()
        {
            UseCamera(camera =>
            {
                if (!_softwareCorrectionFilterId.HasValue)
                {
                    return;
                }

                TalnezoTrace.Helper.Information(() => TalnezoTrace.GetTalnezoTrace($"Disabling calibration pack on {camera.CameraName}"));

                // The id is cleared only after RemImageFilter returns. If removal throws, the id
                // is kept.
                camera.RemImageFilter(_softwareCorrectionFilterId.Value);
                _softwareCorrectionFilterId = null;
            });
        }

        /// <summary>
        /// Every device call runs here under _cameraLock. A missing camera raises
        /// InvalidOperationException, while an uninitialized camera or any failure inside the
        /// action raises TalnezoCameraException, with the original exception kept as the inner one.
        /// </summary>
        private void UseCamera(Action<XCamera> action)
        {
            lock (_cameraLock)
            {
                if (_connectedCamera == null)
                {
                    throw new InvalidOperationException("There is no connected camera");
                }

                if (!IsInitialized)
                {
                    throw new TalnezoCameraException("The connected camera is not intialized.");
                }

                try
                {
                    action.Invoke(_connectedCamera);
                }
                catch (Exception ex)
                {
                    throw new TalnezoCameraException(ex.Message, ex);
                }

            }
        }

        /// <summary>
        /// The value-returning twin of UseCamera, with the same lock, checks and exception
        /// wrapping. Getters nested inside another UseCamera call re-enter the lock held by the
        /// same thread.
        /// </summary>
        private T UseCamera<T>(Func<XCamera, T> func)
        {
            lock (_cameraLock)
            {
                if (_connectedCamera == null)
                {
                    throw new InvalidOperationException("There is no connected camera");
                }

                if (!IsInitialized)
                {
                    throw new TalnezoCameraException("The connected camera is not intialized.");
                }

                try
                {
                    // The lock is released only after func returns, so every SDK call a caller's
                    // lambda makes happens while the lock is held.
                    return func.Invoke(_connectedCamera);
                }
                catch (Exception ex)
                {
                    throw new TalnezoCameraException(ex.Message, ex);
                }
            }
        }

        public void SetCaptureTimeout(int millisecond) { /* no op. */ }

        /// <summary>
        /// Writes the Framerate property with the rate unit string. GetCameraRate reads back the
        /// same property.
        /// </summary>
        public void SetCameraRate(uint hz)
        {
            UseCamera(camera =>
            {
                TalnezoTrace.Helper.Information(() => TalnezoTrace.GetTalnezoPropertyTrace($"Setting camera rate on {camera.CameraName}", FRAMERATE_PROPERTY_NAME, $"{hz} {CAMERA_RATE_PROPERTY_UNIT}"));
                camera.SetPropertyValueL(FRAMERATE_PROPERTY_NAME, hz, CAMERA_RATE_PROPERTY_UNIT);
            });
        }

        /// <summary>
        /// Reads the Framerate property, which is a separate value from GetFrameRate, the SDK's
        /// measured rate.
        /// </summary>
        public uint GetCameraRate() => UseCamera(camera =>
        {
            long frameRate = 0;
            camera.GetPropertyValueL(FRAMERATE_PROPERTY_NAME, ref frameRate);
            return (uint)frameRate;
        });

        /// <summary>
        /// Writes the TriggerActivate flag as 1 or 0. There is no matching getter.
        /// </summary>
        public void SetTriggerOut(bool bActive) => UseCamera(camera => camera.SetPropertyValueL(TRIGGER_ACTIVATE_PROPERTY_NAME, bActive ? 1 : 0, ""));

        /// <summary>
        /// Returns a fixed table of camera descriptions, keyed by a ushort product id that repeats
        /// each entry's first constructor argument.
        /// </summary>
        public IDictionary<ushort, TalnezoCameraMetrics> CameraMetricsList
        {
            get
            {
                // A new dictionary is built on every get, so callers may change their copy without
                // affecting later reads.
                IDictionary<ushort, TalnezoCameraMetrics> dictionary = new Dictionary<ushort, TalnezoCameraMetrics>();
                // Dictionary.Add throws ArgumentException on a duplicate key. Each entry added
                // below must therefore use a product id not used before, or the getter fails every
                // time it is read.
                dictionary.Add(26214, new TalnezoCameraMetrics(26214, "unknown.ttb", "Invalid product identifier", "Xeva2USB-40", 1, ADType.AD7894, ROType.ReadOutISC9809, 0, 1, 1, 12, 0, 0, 320, 256, 0, XDeviceType.XTypeFPA, false, false, null, null, null, false, false, 0.0, 0.0, 1));
                dictionary.Add(34581, new TalnezoCameraMetrics(34581, "unknown.ttb", "XEVA-CL-FPA-T2SL-2.35-320-TE4-350Hz", "Xeva2USB-40", 1, ADType.AD7894, ROType.ReadOutISC9809, 1, 1, 0, 14, 1, 0, 320, 256, 0, XDeviceType.XTypeFPA, true, false, null, null, null, false, false, 100.0, 0.0, 1));
                dictionary.Add(33032, new TalnezoCameraMetrics(33032, "xcsvgh6_1.ttb", "XEVA-USB-FPA-320-60Hz", "Xeva2USB-40", 1, ADType.AD7894, ROType.ReadOutISC9809, 0, 1, 1, 12, 0, 0, 320, 256, 0, XDeviceType.XTypeFPA, true, false, null, null, null, false, false, 60.0, 0.0, 1));
                dictionary.Add(33033, new TalnezoCameraMetrics(33033, "xcsvgh6_1.ttb", "XEVA-USB-FPA-320-60Hz", "Xeva2USB-40", 1, ADType.LTC1865, ROType.ReadOutISC9809, 0, 1, 1, 12, 0, 0, 320, 256, 0, XDeviceType.XTypeFPA, true, false, null, null, null, false, false, 60.0, 0.0, 1));
                dictionary.Add(33040, new TalnezoCameraMetrics(33040, "xccvgh6_1.ttb", "XEVA-USB-FPA-320-100Hz", "Xeva2USB-40", 1, ADType.AD7894, ROType.ReadOutISC9809, 1, 1, 0, 12, 1, 0, 320, 256, 0, XDeviceType.XTypeFPA, true, false, null, null, null, false, false, 120.0, 0.0, 1));
                dictionary.Add(33041, new TalnezoCameraMetrics(33041, "xccvgh6_1.ttb", "XEVA-USB-FPA-320-100Hz", "Xeva2USB-40", 1, ADType.LTC1865, ROType.ReadOutISC9809, 1, 1, 0, 12, 1, 0, 320, 256, 0, XDeviceType.XTypeFPA, true, false, null, null, null, false, false, 120.0, 0.0, 1));
                dictionary.Add(34352, new TalnezoCameraMetrics(34352, "xcsvgh10_1.ttb", "XEVA-USB-FPA-640-15Hz", "Xeva2USB-40", 1, ADType.AD7894, ROType.ReadOutISC9705, 0, 1, 1, 12, 0, 0, 640, 512, 0, XDeviceType.XTypeFPA, true, true, null, null, null, true, false, 30.0, 0.0, 1));
                dictionary.Add(33044, new TalnezoCameraMetrics(33044, "xcsvgh8_1.ttb", "XEVA-USB-FPA-320-60Hz Water Cooled", "Xeva2USB-40", 2, ADType.LTC1865, ROType.ReadOutISC9809, 0, 1, 0, 14, 0, 0, 320, 256, 0, XDeviceType.XTypeFPA, false, false, null, null, null, false, false, 60.0, 0.0, 1));
                dictionary.Add(33045, new TalnezoCameraMetrics(33045, "xccvgh8_1.ttb", "XEVA-USB-FPA-320-100Hz Water Cooled", "Xeva2USB-40", 2, ADType.LTC1865, ROType.ReadOutISC9809, 1, 1, 0, 14, 0, 0, 320, 256, 0, XDeviceType.XTypeFPA, false, false, null, null, null, false, false, 120.0, 0.0, 1));
                dictionary.Add(34306, new TalnezoCameraMetrics(34306, "usb3xmid.ttb", "XMID-USB-FPA-320-60Hz", "Xeva2USB-40", 1, ADType.LTC1865vXMID, ROType.ReadOutISC9705, 0, 1, 0, 14, 1, 0, 320, 256, 0, XDeviceType.XTypeFPA, true, true, null, null, null, false, false, 120.0, 0.0, 1));
                dictionary.Add(34304, new TalnezoCameraMetrics(34304, "usb3xmid.ttb", "XMID-USB-FPA-320-100Hz", "Xeva2USB-40", 1, ADType.LTC1865vXMID, ROType.ReadOutISC9705, 1, 1, 0, 14, 1, 0, 320, 256, 0, XDeviceType.XTypeFPA, true, true, null, null, null, false, false, 120.0, 0.0, 1));
                dictionary.Add(33047, new TalnezoCameraMetrics(33047, "xtirlogic2b0.ttb", "XPORT-FPA-320", "XTIR USB", 1, ADType.AD7894, ROType.ReadOutNone, 1, 1, 0, 14, 0, 0, 320, 240, 0, XDeviceType.XTypeXTIR, false, false, null, null, null, false, false, 120.0, 0.0, 1));
                dictionary.Add(33048, new TalnezoCameraMetrics(33048, "xccvgh18_1.ttb", "XPORT-FPA-384", "XTIR USB", 1, ADType.AD7894, ROType.ReadOutNone, 1, 1, 0, 14, 0, 0, 384, 288, 0, XDeviceType.XTypeXTIR, false, false, null, null, null, false, false, 120.0, 0.0, 1));
                dictionary.Add(33049, new TalnezoCameraMetrics(33049, "xccvgh18_1.TTB", "XPORT-FPA-320-NTSC", "XTIR USB", 1, ADType.AD7894, ROType.ReadOutNone, 1, 1, 1, 14, 0, 0, 320, 240, 0, XDeviceType.XTypeXTIR, true, false, null, null, null, false, false, 60.0, 0.0, 1));
                dictionary.Add(33056, new TalnezoCameraMetrics(33056, "xccvgh18_1.TTB", "XPORT-FPA-384-PAL", "XTIR USB", 1, ADType.AD7894, ROType.ReadOutNone, 1, 1, 1, 14, 0, 0, 384, 288, 0, XDeviceType.XTypeXTIR, true, false, null, null, null, false, false, 50.0, 0.0, 1));
                dictionary.Add(34353, new TalnezoCameraMetrics(34353, "xevaxs_ntsc.ttb", "XS-USB-FPA-320-60Hz-NTSC", "Xeva2USB-40", 2, ADType.XevaXS, ROType.ReadOutISC9809, 1, 1, 1, 14, 0, 0, 320, 256, 0, XDeviceType.XTypeFPA, true, true, null, null, null, true, false, 60.0, 60.0, 1));
                dictionary.Add(34354, new TalnezoCameraMetrics(34354, "xevaxs_pal.ttb", "XS-USB-FPA-320-60Hz-PAL", "Xeva2USB-40", 2, ADType.XevaXS, ROType.ReadOutISC9809, 1, 1, 1, 14, 0, 0, 320, 256, 0, XDeviceType.XTypeFPA, true, true, null, null, null, true, false, 60.0, 60.0, 1));
                dictionary.Add(34358, new TalnezoCameraMetrics(34358, "xevaxs_pal.ttb", "XS-USB-FPA-320-60Hz", "Xeva2USB-40", 2, ADType.XevaXS, ROType.ReadOutISC9809, 1, 1, 1, 14, 0, 0, 320, 256, 0, XDeviceType.XTypeFPA, true, true, null, null, null, true, false, 60.0, 60.0, 1));
                dictionary.Add(34360, new TalnezoCameraMetrics(34360, "xccvgh19_1.ttb", "XS-USB-FPA-320-100Hz", "Xeva2USB-40", 2, ADType.XevaXS, ROType.ReadOutISC9809, 1, 1, 1, 14, 0, 0, 320, 256, 0, XDeviceType.XTypeFPA, true, true, null, null, null, true, false, 100.0, 100.0, 1));
                dictionary.Add(34368, new TalnezoCameraMetrics(34368, "xccvgh19_2.ttb", "XS-USB-FPA-320-100Hz-power over USB", "Xeva2USB-40", 2, ADType.XevaXS, ROType.ReadOutISC9809, 1, 1, 1, 14, 0, 0, 320, 256, 0, XDeviceType.XTypeFPA, true, true, null, null, null, true, false, 100.0, 100.0, 1));
                dictionary.Add(5130, new TalnezoCameraMetrics(5130, "xevaxs_ntsc.ttb", "XS-USB-FPA-320-60Hz-NTSC-Hamamatsu", "Xeva2USB-40", 2, ADType.XevaXS, ROType.ReadOutISC9809, 1, 1, 1, 14, 0, 0, 320, 256, 0, XDeviceType.XTypeFPA, true, true, null, null, null, true, false, 60.0, 60.0, 1));
                dictionary.Add(5131, new TalnezoCameraMetrics(5131, "xevaxs_pal.ttb", "XS-USB-FPA-320-60Hz-PAL-Hamamatsu", "Xeva2USB-40", 2, ADType.XevaXS, ROType.ReadOutISC9809, 1, 1, 1, 14, 0, 0, 320, 256, 0, XDeviceType.XTypeFPA, true, true, null, null, null, true, false, 60.0, 60.0, 1));
                dictionary.Add(33030, new TalnezoCameraMetrics(33030, "xccfgh4_1.ttb", "XEVA-LVDS-FPA-320-100Hz", "Xeva2USB-40", 1, ADType.AD7894, ROType.ReadOutISC9809, 1, 0, 0, 12, 0, 0, 320, 256, 1, XDeviceType.XTypeFPA, true, false, "pcilvds.ttb", null, "CCi4 LVDS", false, false, 120.0, 120.0, 1));
                dictionary.Add(34336, new TalnezoCameraMetrics(34336, "xccfgh11_1.ttb", "XEVA-LVDS-FPA-320-350Hz", "Xeva2USB-40", 4, ADType.AD7894, ROType.ReadOutISC9809, 1, 0, 0, 12, 0, 0, 320, 256, 1, XDeviceType.XTypeFPA, true, false, "pcilvds.ttb", null, "CCi4 LVDS", false, false, 310.0, 0.0, 1));
                dictionary.Add(34356, new TalnezoCameraMetrics(34356, "xccfgh5_2.ttb", "XEVA-CL-FPA-320-60Hz", "Xeva2USB-40", 4, ADType.LTC1865, ROType.ReadOutISC9809, 1, 0, 0, 14, 0, 0, 320, 256, 1, XDeviceType.XTypeFPA, true, false, "pcicl.ttb", null, "BCi4 CL", false, false, 350.0, 60.0, 1));
                dictionary.Add(34359, new TalnezoCameraMetrics(34359, "xccfgh5_2.ttb", "XEVA-CL-FPA-320-100Hz", "Xeva2USB-40", 4, ADType.LTC1865, ROType.ReadOutISC9809, 1, 0, 0, 14, 0, 0, 320, 256, 1, XDeviceType.XTypeFPA, true, false, "pcicl.ttb", null, "BCi4 CL", false, false, 350.0, 120.0, 1));
                dictionary.Add(33034, new TalnezoCameraMetrics(33034, "xccfgh5_2.ttb", "XEVA-CL-FPA-320-350Hz", "Xeva2USB-40", 4, ADType.LTC1865, ROType.ReadOutISC9809, 1, 0, 0, 14, 0, 0, 320, 256, 1, XDeviceType.XTypeFPA, true, false, "pcicl.ttb", null, "BCi4 CL", false, false, 350.0, 350.0, 1));
                dictionary.Add(34361, new TalnezoCameraMetrics(34361, "xccfgh15.ttb", "XEVA-CL-FPA-640-25Hz", "Xeva2USB-40", 4, ADType.LTC1865, ROType.ReadOutISC9901, 1, 0, 0, 14, 0, 0, 640, 512, 1, XDeviceType.XTypeFPA, true, false, "pcicl.ttb", null, "BCi4 CL", false, false, 90.0, 25.0, 1));
                dictionary.Add(34345, new TalnezoCameraMetrics(34345, "xccfgh15.ttb", "XEVA-CL-FPA-640-100Hz", "Xeva2USB-40", 4, ADType.LTC1865, ROType.ReadOutISC9901, 1, 0, 0, 14, 0, 0, 640, 512, 1, XDeviceType.XTypeFPA, true, false, "pcicl.ttb", null, "BCi4 CL", false, false, 100.0, 100.0, 1));
                dictionary.Add(34321, new TalnezoCameraMetrics(34321, "xc_cl.ttb", "XEVA-CL-FPA-2.5-320-TE4-60Hz", "Xeva2USB-40", 4, ADType.LTC1865vBLACKY, ROType.ReadOutNone, 1, 0, 0, 14, 0, 0, 320, 256, 1, XDeviceType.XTypeFPA, false, false, "pcicl.ttb", null, "BCi4 CL", false, false, 120.0, 60.0, 1));
                dictionary.Add(34320, new TalnezoCameraMetrics(34320, "xc_cl.ttb", "XEVA-CL-FPA-2.5-320-TE4-100Hz", "Xeva2USB-40", 4, ADType.LTC1865vBLACKY, ROType.ReadOutNone, 1, 0, 0, 14, 0, 0, 320, 256, 1, XDeviceType.XTypeFPA, false, false, "pcicl.ttb", null, "BCi4 CL", false, false, 120.0, 120.0, 1));
                dictionary.Add(34322, new TalnezoCameraMetrics(34322, "xccfgh20.ttb", "XMID-CL-FPA-320-60Hz", "Xeva2USB-40", 4, ADType.LTC1865vXMID, ROType.ReadOutISC9901, 1, 0, 0, 14, 0, 0, 320, 256, 1, XDeviceType.XTypeFPA, false, true, "pcicl.ttb", null, "BCi4 CL", true, false, 350.0, 60.0, 1));
                dictionary.Add(34323, new TalnezoCameraMetrics(34323, "xccfgh20.ttb", "XMID-CL-FPA-320-350Hz", "Xeva2USB-40", 4, ADType.LTC1865vXMID, ROType.ReadOutISC9901, 1, 0, 0, 14, 0, 0, 320, 256, 1, XDeviceType.XTypeFPA, false, true, "pcicl.ttb", null, "BCi4 CL", true, false, 350.0, 0.0, 1));
                dictionary.Add(34324, new TalnezoCameraMetrics(34324, "8614.ttb", "XMID-CL-FPA-640-25Hz", "Xeva2USB-40", 4, ADType.LTC1865vXMID, ROType.ReadOutISC9901, 1, 0, 0, 14, 0, 0, 640, 512, 1, XDeviceType.XTypeFPA, false, false, "pcicl.ttb", null, "BCi4 CL", false, false, 120.0, 55.0, 1));
                dictionary.Add(34325, new TalnezoCameraMetrics(34325, "xccfgh24.ttb", "XMID-CL-FPA-640-90Hz", "Xeva2USB-40", 4, ADType.LTC1865vXMID, ROType.ReadOutISC9901, 1, 0, 0, 14, 0, 0, 640, 512, 1, XDeviceType.XTypeFPA, false, false, "pcicl.ttb", null, "BCi4 CL", false, false, 120.0, 198.0, 1));
                dictionary.Add(33280, new TalnezoCameraMetrics(33280, "xcslnh6_1.ttb", "XEVA-USB-LIN-512", "XTEST USB", 1, ADType.AD7894, ROType.ReadOutNone, 1, 1, 1, 16, 0, 0, 512, 512, 0, XDeviceType.XTypeLin, true, false, null, null, null, false, false, 0.0, 0.0, 1));
                dictionary.Add(33281, new TalnezoCameraMetrics(33281, "xcslnh6_1.ttb", "XEVA-USB-LIN-128", "XTEST USB", 1, ADType.AD7894, ROType.ReadOutNone, 1, 1, 1, 16, 0, 0, 512, 512, 0, XDeviceType.XTypeLin, true, false, null, null, null, false, false, 0.0, 0.0, 1));
                dictionary.Add(33282, new TalnezoCameraMetrics(33282, "xcslnh6_2.ttb", "XEVA-USB-LIN-512-Double Sampling", "XTEST USB", 1, ADType.AD7894, ROType.ReadOutNone, 1, 1, 1, 16, 0, 0, 512, 512, 0, XDeviceType.XTypeLin, true, false, null, null, null, false, false, 0.0, 0.0, 2));
                dictionary.Add(33283, new TalnezoCameraMetrics(33283, "xcslnh6_2.ttb", "XEVA-USB-LIN-128-Double Sampling", "XTEST USB", 1, ADType.AD7894, ROType.ReadOutNone, 1, 1, 1, 16, 0, 0, 512, 512, 0, XDeviceType.XTypeLin, true, false, null, null, null, false, false, 0.0, 0.0, 2));
                dictionary.Add(33285, new TalnezoCameraMetrics(33285, "xcclnh5.ttb", "XEVA-CL-LIN-512", "XTEST USB", 1, ADType.AD7894, ROType.ReadOutNone, 1, 1, 1, 16, 0, 0, 512, 512, 1, XDeviceType.XTypeLin, true, false, "pcicl.ttb", null, "BCi4 CL", false, false, 0.0, 0.0, 1));
                dictionary.Add(33296, new TalnezoCameraMetrics(33296, "xcclnh5_f_dyn.ttb", "Dynosense 300", "XTEST USB", 1, ADType.AD7894, ROType.ReadOutNone, 1, 1, 1, 16, 0, 0, 512, 512, 1, XDeviceType.XTypeLin, true, false, "pcicl.ttb", null, "BCi4 CL", false, false, 0.0, 0.0, 1));
                dictionary.Add(33301, new TalnezoCameraMetrics(33301, "xcclnh5_f.ttb", "XEVA-CL-LIN-512 fast", "XTEST USB", 1, ADType.AD7894, ROType.ReadOutNone, 1, 1, 1, 16, 0, 0, 512, 512, 1, XDeviceType.XTypeLin, true, false, "pcicl.ttb", null, "BCi4 CL", false, false, 0.0, 0.0, 1));
                dictionary.Add(33057, new TalnezoCameraMetrics(33057, "xccvgh22_1.ttb", "XEVA-USB-Short-Int", "XTEST USB", 1, ADType.LTC1865, ROType.ReadOutISC9809, 1, 1, 0, 12, 1, 0, 320, 256, 0, XDeviceType.XTypeFPA, true, false, null, null, null, false, false, 120.0, 0.0, 1));
                dictionary.Add(33024, new TalnezoCameraMetrics(33024, "xcsvgh1_1.ttb", "H1 VGA 30 MHz, Capture Single", "Xeva2USB", 1, ADType.AD7894, ROType.ReadOutISC9809, 0, 1, 1, 12, 0, 0, 320, 256, 0, XDeviceType.XTypeFPA, false, false, null, null, null, false, false, 60.0, 0.0, 1));
                dictionary.Add(33025, new TalnezoCameraMetrics(33025, "xccvgh1_1.ttb", "H1 VGA 30 Mhz, Capture Continuous", "Xeva2USB", 1, ADType.AD7894, ROType.ReadOutISC9809, 1, 1, 0, 12, 0, 0, 320, 256, 0, XDeviceType.XTypeFPA, false, false, null, null, null, false, false, 120.0, 0.0, 1));
                dictionary.Add(33026, new TalnezoCameraMetrics(33026, "xccvgh1_3.ttb", "H1 VGA 30 MHz XMID over USB", "Xeva2USB", 1, ADType.AD7894, ROType.ReadOutISC9705, 1, 1, 1, 14, 0, 1, 320, 256, 0, XDeviceType.XTypeFPA, false, false, null, null, null, false, false, 120.0, 0.0, 1));
                dictionary.Add(33027, new TalnezoCameraMetrics(33027, "xcsvgh2_1.ttb", "H2 VGA version fast, Capture Single", "Xeva2USB-40", 1, ADType.AD7894, ROType.ReadOutISC9809, 0, 1, 1, 12, 0, 0, 320, 256, 0, XDeviceType.XTypeFPA, false, false, null, null, null, false, false, 60.0, 0.0, 1));
                dictionary.Add(33028, new TalnezoCameraMetrics(33028, "xccvgh2_1.ttb", "H2 VGA version fast, Capture Continuous", "Xeva2USB-40", 1, ADType.AD7894, ROType.ReadOutISC9809, 1, 1, 0, 12, 0, 0, 320, 256, 0, XDeviceType.XTypeFPA, false, false, null, null, null, false, false, 120.0, 0.0, 1));
                dictionary.Add(33029, new TalnezoCameraMetrics(33029, "xccfgh3_1.ttb", "XEVA-TTL-FPA-320-100Hz", "Xeva2USB-40", 1, ADType.AD7894, ROType.ReadOutISC9809, 1, 0, 0, 12, 0, 0, 320, 256, 0, XDeviceType.XTypeFPA, false, false, null, null, null, false, false, 120.0, 0.0, 1));
                dictionary.Add(33031, new TalnezoCameraMetrics(33031, "xccfgh5_1.ttb", "XEVA-CL-FPA-320-350Hz 12b - Deprecated", "Xeva2USB-40", 4, ADType.AD7894, ROType.ReadOutISC9809, 1, 0, 0, 12, 0, 0, 320, 256, 1, XDeviceType.XTypeFPA, false, true, "pcicl.ttb", null, "BCi4 CL", false, false, 310.0, 0.0, 1));
                dictionary.Add(33042, new TalnezoCameraMetrics(33042, "xcsfuh7_1.ttb", "H7 VGA XevaIII version, Capture Single", "Xeva2USB-40", 1, ADType.AD7894, ROType.ReadOutISC9809, 0, 0, 0, 12, 0, 0, 320, 256, 0, XDeviceType.XTypeFPA, false, false, null, null, null, false, false, 120.0, 0.0, 1));
                dictionary.Add(33043, new TalnezoCameraMetrics(33043, "xccfuh7_1.ttb", "H7 VGA XevaIII version, Capture Continuous", "Xeva2USB-40", 1, ADType.AD7894, ROType.ReadOutISC9809, 1, 0, 0, 12, 0, 0, 320, 256, 0, XDeviceType.XTypeFPA, false, false, null, null, null, false, false, 120.0, 0.0, 1));
                dictionary.Add(33046, new TalnezoCameraMetrics(33046, "xtirusb.ttb", "XPORT-FPA-320 (old)", "XTIR USB", 1, ADType.AD7894, ROType.ReadOutNone, 1, 1, 0, 14, 0, 0, 320, 240, 0, XDeviceType.XTypeXTIR, false, false, null, null, null, false, false, 120.0, 0.0, 1));
                dictionary.Add(33536, new TalnezoCameraMetrics(33536, "xcsvgh1_1.ttb", "H1 Direct Injection, VGA 30 MHz, Capture Single", "Xeva2USB", 1, ADType.AD7894, ROType.ReadOutISC9705, 0, 1, 1, 12, 0, 0, 320, 256, 0, XDeviceType.XTypeFPA, false, true, null, null, null, false, false, 60.0, 0.0, 1));
                dictionary.Add(33537, new TalnezoCameraMetrics(33537, "xccvgh1_1.ttb", "H1 Direct Injection, VGA 30 Mhz, Capture Continuous", "Xeva2USB", 1, ADType.AD7894, ROType.ReadOutISC9705, 1, 1, 0, 12, 0, 0, 320, 256, 0, XDeviceType.XTypeFPA, false, true, null, null, null, false, false, 120.0, 0.0, 1));
                dictionary.Add(33539, new TalnezoCameraMetrics(33539, "xcsvgh2_1.ttb", "H2 Direct Injection, VGA version fast, Capture Single", "Xeva2USB-40", 1, ADType.AD7894, ROType.ReadOutISC9705, 0, 1, 1, 12, 0, 0, 320, 256, 0, XDeviceType.XTypeFPA, false, true, null, null, null, false, false, 60.0, 0.0, 1));
                dictionary.Add(33540, new TalnezoCameraMetrics(33540, "xccvgh2_1.ttb", "H2 Direct Injection, VGA version fast, Capture Continuous", "Xeva2USB-40", 1, ADType.AD7894, ROType.ReadOutISC9705, 1, 1, 0, 12, 0, 0, 320, 256, 0, XDeviceType.XTypeFPA, false, true, null, null, null, false, false, 120.0, 0.0, 1));
                dictionary.Add(33541, new TalnezoCameraMetrics(33541, "xccfgh3_1.ttb", "H3 Direct Injection, TTL version fast, Capture Continuous", "Xeva2USB-40", 1, ADType.AD7894, ROType.ReadOutISC9705, 1, 0, 0, 12, 0, 0, 320, 256, 0, XDeviceType.XTypeFPA, false, true, null, null, null, false, false, 120.0, 0.0, 1));
                dictionary.Add(33542, new TalnezoCameraMetrics(33542, "xccfgh4_1.ttb", "H4 LVDS - Direct Injection", "Xeva2USB-40", 1, ADType.AD7894, ROType.ReadOutISC9705, 1, 0, 0, 12, 0, 0, 320, 256, 1, XDeviceType.XTypeFPA, false, true, "pcilvds.ttb", null, "CCi4 LVDS", false, false, 120.0, 0.0, 1));
                dictionary.Add(33543, new TalnezoCameraMetrics(33543, "xccfgh5_1.ttb", "H5 X-Fast - Direct Injection", "Xeva2USB-40", 4, ADType.AD7894, ROType.ReadOutISC9705, 1, 0, 0, 12, 0, 0, 320, 256, 1, XDeviceType.XTypeFPA, false, true, "pcicl.ttb", null, "BCi4 CL", false, false, 310.0, 0.0, 1));
                dictionary.Add(33544, new TalnezoCameraMetrics(33544, "xcsvgh6_1.ttb", "H6 Direct Injection, VGA XevaIII version, Capture Single T1", "Xeva2USB-40", 1, ADType.AD7894, ROType.ReadOutISC9705, 0, 1, 1, 12, 0, 0, 320, 256, 0, XDeviceType.XTypeFPA, true, true, null, null, null, false, false, 60.0, 0.0, 1));
                dictionary.Add(33545, new TalnezoCameraMetrics(33545, "xcsvgh6_1.ttb", "H6 Direct Injection, VGA XevaIII version, Capture Single T2", "Xeva2USB-40", 1, ADType.LTC1865, ROType.ReadOutISC9705, 0, 1, 1, 12, 0, 0, 320, 256, 0, XDeviceType.XTypeFPA, true, true, null, null, null, false, false, 60.0, 0.0, 1));
                dictionary.Add(33552, new TalnezoCameraMetrics(33552, "xccvgh6_1.ttb", "H6 Direct Injection, VGA XevaIII version, Capture Continuous T1", "Xeva2USB-40", 1, ADType.AD7894, ROType.ReadOutISC9705, 1, 1, 0, 12, 1, 0, 320, 256, 0, XDeviceType.XTypeFPA, true, true, null, null, null, true, false, 120.0, 0.0, 1));
                dictionary.Add(33553, new TalnezoCameraMetrics(33553, "xccvgh6_1.ttb", "H6 Direct Injection, VGA XevaIII version, Capture Continuous T2", "Xeva2USB-40", 1, ADType.LTC1865, ROType.ReadOutISC9705, 1, 1, 0, 12, 1, 0, 320, 256, 0, XDeviceType.XTypeFPA, true, true, null, null, null, false, false, 120.0, 0.0, 1));
                dictionary.Add(33554, new TalnezoCameraMetrics(33554, "xcsfuh7_1.ttb", "H7 Direct Injection, VGA XevaIII version, Capture Single", "Xeva2USB-40", 1, ADType.AD7894, ROType.ReadOutISC9705, 0, 0, 0, 12, 0, 0, 320, 256, 0, XDeviceType.XTypeFPA, false, true, null, null, null, false, false, 60.0, 0.0, 1));
                dictionary.Add(33555, new TalnezoCameraMetrics(33555, "xccfuh7_1.ttb", "H7 Direct Injection, VGA XevaIII version, Capture Continuous", "Xeva2USB-40", 1, ADType.AD7894, ROType.ReadOutISC9705, 1, 0, 0, 12, 0, 0, 320, 256, 0, XDeviceType.XTypeFPA, false, true, null, null, null, false, false, 120.0, 0.0, 1));
                dictionary.Add(33556, new TalnezoCameraMetrics(33556, "xcsvgh8_1.ttb", "H8 Direct Injection, FPA XO Water Cooled version Single", "Xeva2USB-40", 2, ADType.LTC1865, ROType.ReadOutISC9705, 0, 1, 0, 14, 0, 0, 320, 256, 0, XDeviceType.XTypeFPA, false, true, null, null, null, false, false, 60.0, 0.0, 1));
                dictionary.Add(33557, new TalnezoCameraMetrics(33557, "xccvgh8_1.ttb", "H8 Direct Injection, FPA XO Water Cooled version Continuous", "Xeva2USB-40", 2, ADType.LTC1865, ROType.ReadOutISC9705, 1, 1, 0, 14, 0, 0, 320, 256, 0, XDeviceType.XTypeFPA, false, true, null, null, null, false, false, 120.0, 0.0, 1));
                dictionary.Add(34048, new TalnezoCameraMetrics(34048, "bci4-3u20nf.ttb", "BCi4", "BCi4 USB3", 4, ADType.AD7894, ROType.ReadOutNone, 0, 1, 0, 12, 0, 0, 1280, 1024, 0, XDeviceType.XTypeBCI4, false, false, null, null, null, false, false, 16.0, 0.0, 1));
                dictionary.Add(34049, new TalnezoCameraMetrics(34049, "xvis.TTB", "XVIS", "BCi4 USB3", 4, ADType.AD7894, ROType.ReadOutNone, 0, 1, 0, 12, 0, 0, 1280, 1024, 0, XDeviceType.XTypeBCI4, false, false, null, null, null, false, false, 16.0, 0.0, 1));
                dictionary.Add(34355, new TalnezoCameraMetrics(34355, "xccfgh13_1.ttb", "XOEM-CL-FPA-640-100-WHY", "Xeva2USB-40", 4, ADType.AD7894, ROType.ReadOutISC9705, 1, 0, 0, 14, 0, 0, 640, 512, 1, XDeviceType.XTypeFPA, true, true, "pcicl.ttb", null, "BCi4 CL", false, false, 120.0, 0.0, 1));
                dictionary.Add(34560, new TalnezoCameraMetrics(34560, "xccvgh6_1.ttb", "XOEM-Fermionics MCT", "Xeva2USB-40", 1, ADType.AD7894, ROType.ReadOutISC9705, 1, 1, 0, 12, 1, 0, 320, 256, 0, XDeviceType.XTypeFPA, true, true, null, null, null, true, false, 120.0, 0.0, 1));
                dictionary.Add(34561, new TalnezoCameraMetrics(34561, "xccvgh14.ttb", "XOEM-USB-FPA-384-60Hz", "Xeva2USB-40", 1, ADType.AD7894, ROType.ReadOutOEM, 0, 1, 1, 12, 0, 0, 384, 288, 0, XDeviceType.XTypeFPA, true, true, null, null, null, true, false, 120.0, 0.0, 1));
                dictionary.Add(34562, new TalnezoCameraMetrics(34562, "xcsvgh10_1.ttb", "XOEM-USB-FPA-640-30Hz", "Xeva2USB-40", 1, ADType.AD7894, ROType.ReadOutOEM, 0, 1, 1, 12, 0, 0, 640, 512, 0, XDeviceType.XTypeFPA, true, true, null, null, null, true, false, 30.0, 0.0, 1));
                dictionary.Add(34357, new TalnezoCameraMetrics(34357, "xccvgh16_1.ttb", "XEVA-USB-FPA-640-100hz (NiesP)", "Xeva2USB-40", 4, ADType.LTC1865, ROType.ReadOutISC9901, 1, 1, 0, 14, 0, 0, 640, 512, 0, XDeviceType.XTypeFPA, false, false, null, null, null, false, false, 120.0, 0.0, 1));
                dictionary.Add(61440, new TalnezoCameraMetrics(61440, "cheetah.ttb", "Cheetah", "Xeva2USB-40", 2, ADType.XevaXS, ROType.ReadOutISC9809, 1, 1, 1, 14, 0, 0, 320, 256, 0, XDeviceType.XTypeFPA, true, true, null, null, null, true, false, 1800.0, 0.0, 1));
                dictionary.Add(34305, new TalnezoCameraMetrics(34305, "xccfgh23_1.ttb", "XMID-LVDS-FPA-320-100Hz", "Xeva2USB-40", 1, ADType.LTC1865vXMID, ROType.ReadOutISC9705, 1, 1, 0, 12, 1, 0, 320, 256, 1, XDeviceType.XTypeFPA, true, true, "pcilvds.ttb", null, "CCi4 LVDS", false, false, 120.0, 0.0, 1));
                dictionary.Add(45079, new TalnezoCameraMetrics(45079, "xccvgh17.ttb", "XOEM-Hamamatsu", "Xeva2USB-40", 1, ADType.AD7894, ROType.ReadOutOEM, 0, 1, 1, 12, 0, 0, 640, 512, 0, XDeviceType.XTypeFPA, true, true, null, null, null, true, false, 30.0, 0.0, 1));
                dictionary.Add(34307, new TalnezoCameraMetrics(34307, "xccfgh15.ttb", "Cheetah CL", "Xeva2USB-40", 4, ADType.LTC1865, ROType.ReadOutISC9901, 1, 0, 0, 8, 0, 0, 640, 512, 1, XDeviceType.XTypeFPA, true, false, "pcicl.ttb", null, "BCi4 CL", false, false, 120.0, 90.0, 1));
                // The same filled table is returned from every get, with no dependence on whether
                // a camera is connected.
                return dictionary;
            }
        }

    }
}

#pragma warning restore 1591
