/*
 * Keeps a Talnezo camera's frame rate within an allowed range, writes it to the camera through the
 * API found on the trunk, and tells registered listeners when it changes. The range starts at 15
 * to 90 and is narrowed for the attached model by SyncToHardware, which reads the product ID from
 * the raw data source, sets the limits from that ID or from the API's metrics list, and then
 * re-applies the camera's current rate through the same clamping setter. Listener registration and
 * removal are locked on the callback collection, and saved state is restored through the setter,
 * so it is clamped and sent to the camera too.
 */
using EvsaLix.Configuration;
using System;
using System.Collections.Generic;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.Talnezo;
using Fenreria.Shared; using Fenreria.TreePattern; using Fenreria.TreePattern.Interfaces;


namespace Fenreria.Source.TalnezoCamera
{
    /// <summary>
    /// Frame-rate control for a Talnezo camera. The allowed range starts at 15 to 90 and is only
    /// narrowed to the attached model once SyncToHardware has run.
    /// </summary>
    public class TalnezoFrameRate : SingletonRefObject, IFrameRate, IHardwareSync, ISupportServerChange, IPersistent
    {
        private readonly ITalnezoAPI _camAPI;
        private readonly ICoreLogicTrunk _xenTrunk;
        private uint _minFrameRate = 15;
        private uint _maxFrameRate = 90;
        private uint _currentFrameRate;
        private ushort _productID;
        private readonly ServerChangeCollection<IFrameRateChange> _callbackImp;
        private readonly IDictionary<ushort, TalnezoCameraMetrics> _metricList;

        public TalnezoFrameRate(ICoreLogicTrunk trunk)
        {
            _xenTrunk = trunk;
            // The API is looked up by name and cast with as, so it is null when the trunk has no
            // matching interface; the metrics list is then left unset.
            this._camAPI = _xenTrunk.GetInterfaceX(TalnezoCameraInterfaces.TALNEZO_API.ToString()) as ITalnezoAPI;
            _callbackImp = new ServerChangeCollection<IFrameRateChange>();

            if (this._camAPI != null)
            {
                _metricList = _camAPI.CameraMetricsList;
            }
        }

        public double FrameRate
        {
            get { return _currentFrameRate; }
            // Truncates the value to a whole number, clamps it to the current range, then writes
            // it; for example, with the range at 15 to 90, setting 100 stores and sends 90, and
            // setting 29.9 sends 29.
            set
            {
                uint oldRate = _currentFrameRate;
                _currentFrameRate = (uint)value;

                if (_currentFrameRate < _minFrameRate) { _currentFrameRate = _minFrameRate; }
                if (_currentFrameRate > _maxFrameRate) { _currentFrameRate = _maxFrameRate; }

                try { _camAPI.SetCameraRate(_currentFrameRate); }
                catch { _currentFrameRate = oldRate; }
                _callbackImp.CallAll((cb) => cb.FrameRateChanged(this));
            }
        }

        /// <summary>
        /// Returns an empty list until SyncToHardware has stored a product ID, and also for any ID
        /// without its own case here.
        /// </summary>
        public List<double> GetSupportedFrameRates()
        {
            var rates = new List<double>();

            switch (_productID)
            {
                case 33040:
                    {
                        rates.Add(15);
                        rates.Add(30);
                        rates.Add(45);
                        rates.Add(60);
                        rates.Add(75);
                        rates.Add(90);
                        return rates;
                    }

                case 34345:
                    {
                        rates.Add(25);
                        return rates;
                    }
            }
            return rates;
        }

        public void GetFrameRateRange(out double iMin, out double iMax, out double iDefault)
        {
            iMin = _minFrameRate;
            iMax = _maxFrameRate;
            // The reported default is the top of the range.
            iDefault = _maxFrameRate;
        }

        /// <summary>
        /// Must run before the per-model limits and supported rates apply; until then the
        /// constructor's range and a product ID of zero are used.
        /// </summary>
        public void SyncToHardware()
        {
            var xCam = _xenTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as ITalnezoRawDataSource;
            _productID = xCam.ProductID;

            // Product 34345 is fixed at 25 for both limits; any other ID keeps the current minimum
            // and takes its maximum from the metrics list entry for that ID.
            switch (_productID)
            {
                case 34345:
                    {
                        _minFrameRate = 25;
                        _maxFrameRate = 25;
                    }
                    break;

                default:
                    _maxFrameRate = (uint)_metricList[_productID].MaxFrameRate;
                    break;
            }

            // Runs after the limits change so the rate read back from the camera is clamped to the
            // new range and listeners hear of it.
            FrameRate = _camAPI.GetCameraRate();

        }

        //I Server Change

        public bool AddCallback(IServerChange callback)
        {
            if (callback == null) { throw new ArgumentException("Null callback type was passed in to TalnezoFrameRate.AddCallback()"); }

            // Only callbacks that implement IFrameRateChange are stored; any other kind returns
            // false without being added.
            lock (_callbackImp)
            {
                if (callback is IFrameRateChange)
                    return _callbackImp.AddCallback((IFrameRateChange)callback);
            }

            return false;
        }

        public bool RemoveCallback(IServerChange callback)
        {
            if (callback == null) { throw new Exception("Null callback type was passed in to TalnezoFrameRate.RemoveCallback()"); }

            lock (_callbackImp)
            {
                if (callback is IFrameRateChange)
                    return _callbackImp.RemoveCallback((IFrameRateChange)callback);
            }

            return false;
        }

        /// <summary>
        /// Sends both notifications to this one callback right away, without registering it.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            if (callback == null) { throw new Exception("Null callback type was passed in to TalnezoFrameRate.EventRefresh()"); }
            if (!(callback is IFrameRateChange)) { return; }

            IFrameRateChange cb = (IFrameRateChange)callback;
            cb.FrameRateChanged(this);
            cb.SupportedFrameRatesChanged(this);
        }

        #region IPersist
        public IPersistentStateDictionary GetState()
        {
            var state = new PersistentStateDictionary();

            var stateVal = TalnezoFrameRateState.FRAMERATE.ToString();
            // Stores the rate as the current whole-number value, not the last value requested.
            state[stateVal] = _currentFrameRate;

            return (state);
        }

        public void SetState(IPersistentStateDictionary nodes)
        {
            try
            {
                // Going through the property clamps the saved rate and sends it to the camera; if
                // the key is missing or cannot be converted, the exception is swallowed and the
                // rate is left as it was.
                FrameRate = Convert.ToDouble(nodes[TalnezoFrameRateState.FRAMERATE.ToString()]);
            }
            catch { }
        }
        #endregion
    }
}
