/*
 * Provides exposure control for the SWIR camera through its ExposureTime float parameter, while
 * gain and black level are fixed at zero. Exposure is held in milliseconds in _exposure and scaled
 * by 1000 when written to and read from the camera. The raw data source is resolved through the
 * trunk on first use of RDS and then cached. A router registered at construction refreshes the
 * cached exposure whenever the camera's online state changes. Every refresh notifies listeners of
 * a range change.
 */
using EvsaLix.Configuration;
using System;
using Fenreria.Interfaces.Pleora;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.Swir
{
    public class SwirEGB : SingletonRefObject, IEGB, ISupportServerChange, IPersistent
    {
        /// <summary>
        /// These set the range, step and units (ms) that GetExposureRange applies. The tolerance
        /// turns near-equal writes into no-ops.
        /// </summary>
        private const double MAX_EXPOSURE = 200.0;
        private const double MIN_EXPOSURE = 0.01;
        private const double EXPOSURE_INCREMENT = 0.01;
        private const double EXPOSURE_TOLERANCE = 0.0001;

        private readonly PropertyDoubleStruct _exposure = new PropertyDoubleStruct();
        private readonly ServerChangeCollection<IEGBChange> _callbacks = new ServerChangeCollection<IEGBChange>();

        private readonly ISupportGetInterfaceX _swirCLT;
        private IPleoraRawDataSource _swirRDS;
        private RawDataSourceRouter _rdsRouter;

        public SwirEGB(ISupportGetInterfaceX swirCLT)
        {
            if (swirCLT == null)
            {
                throw new ArgumentNullException(nameof(swirCLT));
            }
            _swirCLT = swirCLT ?? throw new ArgumentNullException("SwirEGB missing SwirCLT");
            _rdsRouter = new RawDataSourceRouter(nameof(SwirEGB));
            _rdsRouter.CameraOnlineChange += OnCameraOnlineChange;
            // Reading RDS here resolves the raw data source at construction, so building this
            // object fails if the trunk cannot supply one.
            if (!RDS.AddCallback(_rdsRouter))
            {
                throw new InvalidOperationException($"{nameof(SwirEGB)} was unable to add callback to raw data source");
            }
        }

        private void OnCameraOnlineChange(object sender)
        {
            // Refreshes the cached exposure from the camera and raises ExposureRangeChanged; the
            // out values are discarded.
            GetExposureRange(out var _, out var _, out var _, out var _);
        }

        public double Exposure
        {
            // Returns the cached value without reading the camera. The cache is refreshed by the
            // setter, GetExposureRange and online-state changes.
            get { return _exposure.value; }
            set
            {
                // Writes are dropped while the camera is offline, and when they are within 0.0001
                // of the cached value.
                if (!RDS.IsOnline || Math.Abs(_exposure.value - value) < EXPOSURE_TOLERANCE)
                {
                    return;
                }

                GetExposureRange(out var _, out var _, out var _, out var _);
                _exposure.value = value;
                // Clamps to the range just reset by GetExposureRange, e.g. 250 becomes 200 and
                // 0.005 becomes 0.01.
                _exposure.value = Math.Max(_exposure.value, _exposure.min);
                _exposure.value = Math.Min(_exposure.value, _exposure.max);

                // The value is scaled by 1000 for the camera (200 is written as 200000) and then
                // read back, so the cache holds what the camera actually accepted.
                RDS.UseFloatParameter("ExposureTime", p => p.Value = (float)_exposure.value * 1000f);
                RDS.UseFloatParameter("ExposureTime", p => _exposure.value = p.Value / 1000f);
                _callbacks.CallAll(cb => cb.ExposureChanged(this));
            }
        }

        public void GetExposureRange(out double min, out double max, out double increment, out string units)
        {
            // Limits are reset to the constants on every call. The camera is asked only for the
            // current exposure, not for its range.
            _exposure.min = MIN_EXPOSURE;
            _exposure.max = MAX_EXPOSURE;
            _exposure.increment = EXPOSURE_INCREMENT;
            _exposure.units = "ms";
            if (RDS.IsConnected && RDS.IsOnline)
            {
                RDS.UseFloatParameter("ExposureTime", p => _exposure.value = p.Value / 1000f);
            }
            min = _exposure.min;
            max = _exposure.max;
            increment = _exposure.increment;
            units = _exposure.units;
            // Listeners hear ExposureRangeChanged on every call, even though the limits are always
            // the same constants.
            _callbacks.CallAll(cb => cb.ExposureRangeChanged(this));
        }

        /// <summary>
        /// Gain always reads 0 and writes are discarded, matching the all-zero range below.
        /// </summary>
        public double Gain
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

        public void GetGainRange(out double min, out double max, out double increment, out string units)
        {
            min = 0;
            max = 0;
            increment = 0;
            units = "dB";
        }

        /// <summary>
        /// Black level likewise always reads 0 and ignores writes.
        /// </summary>
        public int Blacklevel
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

        public void GetBlacklevelRange(out int min, out int max)
        {
            min = 0;
            max = 0;
        }

        public bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as IEGBChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IEGBChange);
        }

        public void EventRefresh(IServerChange callback)
        {
            if (!(callback is IEGBChange egb))
            {
                return;
            }

            egb.ExposureChanged(this);
            egb.ExposureRangeChanged(this);
        }

        public IPersistentStateDictionary GetState()
        {
            IPersistentStateDictionary egbState = new PersistentStateDictionary();
            egbState[EGBState.EXPOSURE.ToString()] = Exposure;
            return egbState;
        }

        public void SetState(IPersistentStateDictionary nodes)
        {
            if (nodes == null)
            {
                return;
            }

            if (nodes.ContainsKey(EGBState.EXPOSURE.ToString()))
            {
                // Goes through the setter, so a stored exposure is not applied if the camera is
                // offline during restore, and is clamped otherwise. The stored object must unbox
                // to double.
                Exposure = (double)nodes[EGBState.EXPOSURE.ToString()];
            }
        }

        private IPleoraRawDataSource RDS
        {
            get
            {
                // Resolved once and cached. The direct cast throws if the registered object is not
                // an IPleoraRawDataSource.
                _swirRDS = _swirRDS ?? (IPleoraRawDataSource)_swirCLT.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString());
                return _swirRDS ?? throw new InvalidOperationException("Unable to find the PleaoraRawDataSource");
            }
        }
    }
}
