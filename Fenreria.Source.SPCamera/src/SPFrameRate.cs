using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.SP;

using EvsaLix.Configuration;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Shared;

namespace Fenreria.Source.SPCamera
{
    /// <summary>
    /// Frame Rate data source object.
    /// Represents the frame rate of the camera's current video mode and
    /// the list of frame rates supported by that mode.
    /// </summary>
    public class SPFrameRate : SingletonRefObject, ISPFrameRate, IFrameRate, IHardwareSync, ISupportServerChange, IPersistent
    {
        private readonly ISPAPI _camAPI;

        private readonly ICoreLogicTrunk _spTrunk;

        /// <summary>
        /// This is used as the lock that serialises a frame rate change against callback add and
        /// remove.
        /// </summary>
        private readonly ServerChangeCollection<IFrameRateChange> _frameRateCallbackImp;

        /// <summary>
        /// Supported rates of the current video mode, rebuilt on every SyncToHardware. It is also
        /// used as its own lock.
        /// </summary>
        private readonly IList<double> _supportedRates;

        private double _frameRate;

        public SPFrameRate(ICoreLogicTrunk trunk)
        {
            _spTrunk = trunk;

            _frameRateCallbackImp = new ServerChangeCollection<IFrameRateChange>();

            _supportedRates = new List<double>();

            _camAPI = trunk.GetInterfaceX(SPCameraInterfaces.SP_CAMERA_API.ToString()) as ISPAPI;
        }
        
        /// <summary>
        /// converter function - converts the SPCaptureFrameRate enum to double 
        /// </summary>
        /// <param name="frameRate"></param>
        /// <returns></returns>
        public double ConvertToDouble(SPCaptureFrameRate frameRate)
        {
            double retRate;

	        char[] seperator = {'_'};
            // Expects enum names shaped like SP_CAPTURE_FRAMERATE_<int>_<frac>, so that parts 3
            // and 4 form the number. Example: _7_5 gives 7.5. en-US is fixed so that "." always
            // parses as the decimal point.
            var result = frameRate.ToString().Split(seperator);

		    try
            {
		        retRate = double.Parse(result[3] + "." + result[4], new CultureInfo("en-US"));
		    }
            catch
            {
		        throw new ArgumentException("Unable to convert the requested Frame Rate");
		    }

		    return retRate;
        } // End SPFrameRate.ConvertToDouble()

        /// <summary>
        /// converter function - converts a double into the SPCaptureFrameRate enum
        /// </summary>
        /// <param name="frameRate"></param>
        /// <returns></returns>
        public SPCaptureFrameRate ConvertToFrameRate(double frameRate)
        {
            SPCaptureFrameRate tempFram = 0;

	        try
            {
	            // convert the current frame rate to a SPCaptureFrameRate enum...
                var decimalChars = System.Globalization.NumberFormatInfo.CurrentInfo.
                    NumberDecimalSeparator.ToCharArray();
		        var results = frameRate.ToString().Split(decimalChars);

		        // A whole number has no separator. Example: 30 becomes "30_0".
		        if (results.Length == 1)
		        {
			        results = new string[2];
			        results[0] = frameRate.ToString();
			        results[1] = "0";
		        }

                var current = @"SP_CAPTURE_FRAMERATE_" + results[0] + "_" + results[1];

                // Parse it into an SPCaptureFrameRate
                tempFram = (SPCaptureFrameRate)Enum.Parse(tempFram.GetType(), current); 
	        }
	        catch
            {
		        throw new ArgumentException("Unable to convert the provided frameRate");
	        }
		    return tempFram;
        } // End SPFrameRate.ConvertToFrameRate()

        /// <summary>
        /// Frame Rate setter/getter.
        /// Only values from the supported frame rates of the current video mode are accepted.
        /// </summary>
        public double FrameRate
        {
            get { return _frameRate; }
            set
            {
                // Setting the current rate again does nothing, and no restart or callbacks happen.
                if (value == FrameRate)
                    return;

                // Before the first SyncToHardware there are no supported rates, so every set is
                // silently ignored.
                if ((_supportedRates == null) || (_supportedRates.Count == 0))
                    return;

                // lock our callbacks to stop updates while we try and set the data...
                lock (_frameRateCallbackImp)
                {
                    lock (_supportedRates)
                    {
                        foreach (var rateValue in _supportedRates)
                        {
                            // Only an exact double match in the supported list is applied. Any
                            // other value is silently ignored.
                            if (rateValue != value) continue;
                            
                            // try and get the corresponding exposure and blacklevel components...
                            var egb =  _spTrunk
                                .GetInterfaceX(RawDataSourceInterfaces.EGB.ToString()) as IEGB;
                            
                            var bits = _spTrunk
                                .GetInterfaceX(SPCameraInterfaces.BITS_PER_PIXEL.ToString()) as IBitsPerPixel;
                            
                            SPCaptureVideoMode video = 0;
                            SPCaptureFrameRate fram = 0;
                            var start = false;

                            // The camera has to be stopped to change video mode. It is restarted
                            // only if it was running before.
                            lock (_camAPI)
                            {
                                SPCaptureError ret;
                                // make sure the camera is stopped...
                                if (_camAPI.SPCaptureCameraStarted())
                                {
                                    start = true;
                                    ret = _camAPI.SPCaptureStop();
                                    if (ret != SPCaptureError.SP_CAPTURE_OK)
                                    {
                                        throw new SPAPIException("Failed call to \"SPCaptureStop()\" returned " +
                                                                 ret.ToString());
                                    }
                                }

                                // get the current video mode...
                                ret = _camAPI.SPCaptureGetCurrentVideoMode(ref video, ref fram);
                                if (ret != SPCaptureError.SP_CAPTURE_OK)
                                {
                                    throw new SPAPIException("Failed call to \"SPCaptureGetCurrentVideoMode()\" returned " +
                                                             ret.ToString());
                                }

                                // set the new video mode...
                                ret = _camAPI.SPCaptureSetCurrentVideoMode(video, ConvertToFrameRate(value));
                                if (ret != SPCaptureError.SP_CAPTURE_OK)
                                {
                                    throw new SPAPIException("Failed call to \"SPCaptureSetCurrentVideoMode()\" returned " +
                                                             ret.ToString());
                                }

                                // restart the camera...
                                if (start)
                                {
                                    ret = _camAPI.SPCaptureStart();
                                    if (ret != SPCaptureError.SP_CAPTURE_OK)
                                    {
                                        throw new SPAPIException("Failed call to \"SPCaptureStart()\" returned " +
                                                                 ret.ToString());
                                    }
                                }
                            }
                            
                            // save off the new value
                            _frameRate = rateValue;

                            // if we were able to get exposure and gain values, sync their values..
                            (egb as IHardwareSync)?.SyncToHardware();
                            (bits as IHardwareSync)?.SyncToHardware();
                            
                            // tell the world
                            _frameRateCallbackImp.CallAll(cb => cb.FrameRateChanged(this));
                        }
                    }
                }
            }
        }

        // Implements IFrameRate interface
        public List<double> GetSupportedFrameRates()
        {
            // A copy is returned so that callers never iterate the live list while a sync rebuilds
            // it.
            var temp = new List<double>();
            lock (_supportedRates)
            {
                temp.AddRange(_supportedRates);
            }

            return temp;
        }

        public SPCaptureFrameRate DefaultFrameRate { get; set; }

        #region IHardwareSync Members

        /// <summary>
        /// Sync the frame rate with the hardware.
        /// </summary>
        public void SyncToHardware()
        {
            // The stored rate is reset to 0 so that the FrameRate set below is never skipped by
            // the equal-value check.
            _frameRate = 0;
            SPCaptureVideoMode video = 0;
            SPCaptureFrameRate currentFrameRate = 0, maxRate = 0;
            var rateNames = Enum.GetNames(currentFrameRate.GetType());
            
            // on every sync, try and get what the hardware is capable of...
            var ret = _camAPI.SPCaptureGetCurrentVideoMode(ref video, ref currentFrameRate);
            if (ret != SPCaptureError.SP_CAPTURE_OK)
            {
                throw new SPAPIException("Failed call to \"SPCaptureGetCurrentVideoMode()\" returned");
            }

            // try and check all the framerates...
            lock (_supportedRates)
            {
                _supportedRates.Clear();
                // Every enum name is probed against the current video mode. Parse or SDK failures
                // just skip that entry, so the list follows enum declaration order.
                foreach (var item in rateNames)
                {
                    var supported = false;
                    try
                    {
                        maxRate = (SPCaptureFrameRate) Enum.Parse(maxRate.GetType(), item);
                        ret = _camAPI.SPCaptureCheckVideoMode(video, maxRate, ref supported);
                        if ((ret == SPCaptureError.SP_CAPTURE_OK) && supported)
                        {
                            double parsed;
                            try
                            {
                                parsed = ConvertToDouble(maxRate);
                            }
                            catch
                            {
                                continue;
                            }
                            // check for a non working value before adding to the list of supported frame rates...
                            
                            _supportedRates.Add(parsed);
                        }
                    }
                    catch
                    {
                        // nothing to do... failures expected
                    }
                }
            }
            _frameRateCallbackImp.CallAll(cb => cb.SupportedFrameRatesChanged(this));
            try
            {
                // there might not be any supported frame rates
                if (_supportedRates.Count == 0)
                    return;

                // A configured default is used unless it equals the value 10, in which case the
                // mode's current rate is used. If the chosen rate does not convert, the fallback
                // below applies.
                FrameRate = DefaultFrameRate != SPCaptureFrameRate.SP_CAPTURE_FRAMERATE_CONTINUOUS ? ConvertToDouble(DefaultFrameRate) : ConvertToDouble(currentFrameRate);
            }
            catch
            {
                // The last entry in the list is taken, which assumes the enum is declared in
                // ascending rate order.
                FrameRate = _supportedRates[_supportedRates.Count - 1];  // the highest frame rate
            }
        }

        #endregion

        /// <summary>
        /// Get the frame rate range within this beam is set and operating.
        /// </summary>
        /// <param name="iMin">Minimum allowed frame rate.</param>
        /// <param name="iMax">Current maximum allowed frame rate.</param>
        /// <param name="iDefault">Default frame rate.</param>
        public void GetFrameRateRange(out double iMin, out double iMax, out double iDefault)
        {
            throw new NotImplementedException("SPFrameRate.GetFrameRateRange()");
        }

        #region ISupportServerChange Members

        /// <summary>
        /// Register for callbacks for status values changed on the server
        /// </summary>
        public bool AddCallback(IServerChange callback)
        {
            if (callback == null)
                throw new ArgumentException("Null callback type was passed in to SPFrameRate.AddCallback()");

            lock (_frameRateCallbackImp)
            {
                return (_frameRateCallbackImp.AddCallback(callback as IFrameRateChange));
            }
        }

        /// <summary>
        /// Unregister for callbacks for status values changed on the server
        /// </summary>
        public bool RemoveCallback(IServerChange callback)
        {
            if (callback == null)
                throw new ArgumentException("Null callback type was passed in to SPFrameRate.RemoveCallback()");

            lock (_frameRateCallbackImp)
            {
                return (_frameRateCallbackImp.RemoveCallback(callback as IFrameRateChange));
            }
        }

        /// <summary>
        /// Refresh the data on this events by re-raising them
        /// </summary>
        /// <param name="callback"></param>
        public void EventRefresh(IServerChange callback)
        {
            if (callback == null)
                throw new ArgumentException("Null callback type was passed in to SPFrameRate.EventRefresh() ");

            // A callback of another type is ignored without an error.
            var _cb = callback as IFrameRateChange;
            if (_cb == null) return;
            
            _cb.FrameRateChanged(this);
            _cb.SupportedFrameRatesChanged(this);
        }

        #endregion

        #region IPersistent Interface Implementation

        public IPersistentStateDictionary GetState()
        {
            IPersistentStateDictionary ips = new PersistentStateDictionary();
            ips[SPFrameRateState.FRAMERATE.ToString()] = FrameRate;
            return ips;
        }

        public void SetState(IPersistentStateDictionary nodes)
        {
            try
            {
                FrameRate = Convert.ToDouble(nodes[SPFrameRateState.FRAMERATE.ToString()]);
            }
            catch { }
        }

        #endregion
    }
}
