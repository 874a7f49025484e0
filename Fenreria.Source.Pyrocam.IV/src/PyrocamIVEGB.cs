/*
 * Exposes a camera's exposure and gain as doubles backed by the integer device parameters
 * "ExposureTimeRaw" and "GainRaw" on a raw data source that is looked up lazily from the trunk.
 * Each getter reads the device once and caches the result in a field whose -1 sentinel means "not
 * yet known". Each setter clamps to the device's range, truncates to int, writes the device and
 * the cache, then notifies the IEGBChange subscribers. While disconnected, getters return 0 and
 * setters do nothing. Saved state round-trips through these same properties.
 */
namespace Fenreria.Source.Pyrocam.IV
{
    using System;

    using TreePattern;
    using Shared;

    using EvsaLix.Configuration;

    using Interfaces.RawDataSource;
    using Interfaces.RawDataSource.Config;
    using Interfaces.Pleora;
    using Interfaces.Pyrocam.IV;

    using TreePattern.Interfaces;

    public class PyrocamIVEGB : SingletonRefObject, IEGB
    {
        public  PyrocamIVEGB(ICoreLogicTrunk trunk) : base()
        {
            _callbackImp = new ServerChangeCollection<IEGBChange>();

            _rawDsTrunk = trunk ?? throw new ArgumentNullException("trunk");
        }

    #region IEGB implementation

        public int Blacklevel
        {
            get
            {
                return 0;
            }
            set
            {
                // not implemented...
            }
        }

        public double Exposure
        {
            get
            {
                // Once a value is cached, later reads return it without querying the device again.
                if (_exposure < 0)
                {
                    if (Ds.IsConnected)
                    {
                        _exposure = Ds.UseIntegerParameter("ExposureTimeRaw", (p) => p.Value); //Get code
                    }
                    else
                    {
                        // The 0 is not cached, so a read made after the device connects still
                        // queries it.
                        return 0;
                    }
                }
                return _exposure;
            }
            set
            {
                if (Ds.IsConnected)
                {
                    // our input (double) _should_ be in range of our int (long) max and min values...
                    value = Math.Min(value, Ds.UseIntegerParameter("ExposureTimeRaw", (p) => p.Max)); //Get code
                    // Min is applied after Max. With Min 10 and Max 1000, an input of 1500 becomes
                    // 1000 and an input of 5 becomes 10.
                    value = Math.Max(value, Ds.UseIntegerParameter("ExposureTimeRaw", (p) => p.Min)); //Get code

                    // The int cast truncates, so 250.7 becomes 250. The cache holds that truncated
                    // value, so the getter returns what the device was given.
                    Ds.UseIntegerParameter("ExposureTimeRaw", (p) => (_exposure = p.Value = (int)value)); //Set  Code

                    // The notification fires after every connected write, even when the clamped
                    // value equals the previous one.
                    _callbackImp.CallAll(cb => cb.ExposureChanged(this));
                }
            }
        }

        public double Gain
        {
            get
            {
                if (_gain < 0)
                {
                    if (Ds.IsConnected)
                    {
                        _gain = Ds.UseIntegerParameter("GainRaw", (p) => p.Value); //Get code
                    }
                    else
                    {
                        return 0;
                    }
                }
                return _gain;
            }
            set
            {
                if (Ds.IsConnected)
                {
                    // our input (double) _should_ be in range of our int (long) max and min values...
                    value = Math.Min(value, Ds.UseIntegerParameter("GainRaw", (p) => p.Max));//Get code
                    value = Math.Max(value, Ds.UseIntegerParameter("GainRaw", (p) => p.Min)); //Get code

                    // Same clamp, truncate and cache steps as Exposure, applied to "GainRaw".
                    Ds.UseIntegerParameter("GainRaw", (p) => (_gain = p.Value = (int)value)); //Set Code

                    _callbackImp.CallAll(cb => cb.GainChanged(this));
                }
            }
        }

        public void GetBlacklevelRange(out int min, out int max)
        {
            throw new NotImplementedException("PyrocamIVEGB::GetBlacklevelRange");
        }

        public void GetExposureRange(out double min, out double max, out double increment, out string units)
        {
            // initialize default values
            min = max = increment = 0;
            units = @"µs";

            // When disconnected, the caller gets 0 for min, max and increment, still labelled with
            // microsecond units.
            if (Ds.IsConnected)
            {
                min = Ds.UseIntegerParameter("ExposureTimeRaw", (p) => p.Min); //Get Code
                max = Ds.UseIntegerParameter("ExposureTimeRaw", (p) => p.Max); //Get Code
                increment = Ds.UseIntegerParameter("ExposureTimeRaw", (p) => p.Incr); //Get Code
            }
        }

        public void GetGainRange(out double min, out double max, out double increment, out string units)
        {
            // initialize default values
            min = max = increment = 0;
            units = string.Empty;

            if (Ds.IsConnected)
            {
                max = Ds.UseIntegerParameter("GainRaw", (p) => p.Max); //Get Code

                var info = (IPyrocamIVInfo)_rawDsTrunk.GetInterfaceX(PIVDataSourceInterfaces.CAMERA_INFO.ToString());

                if (info != null)
                {
                    // The device's Max is replaced by the camera info's MaxGain whenever that
                    // interface is present in the trunk.
                    max = info.MaxGain;
                }

                min = Ds.UseIntegerParameter("GainRaw", (p) => p.Min); //Get Code
                increment = Ds.UseIntegerParameter("GainRaw", (p) => p.Incr); //Get Code
            }
        }

        public bool AddCallback(IServerChange callback)
        {
            // The `as` cast turns an object that is not an IEGBChange into null before it reaches
            // the collection.
            return _callbackImp.AddCallback(callback as IEGBChange);
        }

        public void EventRefresh(IServerChange callback)
        {
            // check if the callback object is subscribed to our callback interface
            if (callback is IEGBChange cb)
            {
                // Pushes the current state to this one callback only. A range notification is sent
                // for exposure but not for gain.
                cb.ExposureChanged(this);
                cb.ExposureRangeChanged(this);
                cb.GainChanged(this);
            }
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbackImp.RemoveCallback(callback as IEGBChange);
        }
    #endregion

    #region IPersistent implementation

        public void SetState(IPersistentStateDictionary nodes)
        {
            if (nodes is null)
                return;

            if (nodes.ContainsKey(PyrocamIVEGBState.EXPOSURE.ToString()))
            {
                // Assigning through the property means the restored value is clamped and callbacks
                // fire, or is ignored while disconnected. The unboxing cast throws
                // InvalidCastException unless a boxed double is stored.
                Exposure = (double)nodes[PyrocamIVEGBState.EXPOSURE.ToString()];
            }

            if (nodes.ContainsKey(PyrocamIVEGBState.GAIN.ToString()))
            {
                Gain = (double)nodes[PyrocamIVEGBState.GAIN.ToString()];
            }
        }

        public IPersistentStateDictionary GetState()
        {
            var res = new PersistentStateDictionary();

            // An uncached read while disconnected stores 0 here.
            res[PyrocamIVEGBState.EXPOSURE.ToString()] = Exposure;
            res[PyrocamIVEGBState.GAIN.ToString()] = Gain;

            return res;
        }

    #endregion

        private IPleoraRawDataSource Ds
        {
            get
            {
                if (_ds is null)
                {
                    // The data source is resolved once and kept. If the trunk has none, the
                    // exception below is thrown by any member that reaches Ds.
                    _ds = (IPleoraRawDataSource)_rawDsTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString());
                }

                return _ds ?? throw new InvalidOperationException("Unable to find the PleaoraRawDataSource");
            }
        }

        private readonly ICoreLogicTrunk _rawDsTrunk;
        private IPleoraRawDataSource _ds; 

        private readonly ServerChangeCollection<IEGBChange> _callbackImp;

        // last read or set double precision value of exposure from the range of discrete values
        private double _exposure = -1.0;

        // last read or set double precision value of gain from the range of discrete values
        private double _gain = -1.0;
    }
}
