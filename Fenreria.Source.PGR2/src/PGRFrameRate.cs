/*
 * Reports a PGR2 camera's current frame rate and notifies IFrameRateChange subscribers when a
 * format is applied, using the camera API taken from the trunk. The rate is read only, and the
 * range is fixed rather than queried from the camera.
 */
using System;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System.Collections.Generic;
using Fenreria.Interfaces;
using Fenreria.Interfaces.PGRCamera;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Source.PGR2.API;
using Fenreria.Shared;

namespace Fenreria.Source.PGR2
{
    public class PGRFrameRate : SingletonRefObject, IPGR2FrameRate
	{
        #region Private member variables

        private readonly IPGR2API _pgr2API = null;
        private readonly List<double> _frameRateList = new List<double>();
        private readonly ServerChangeCollection<IFrameRateChange> _frameRateCallbackList = new ServerChangeCollection<IFrameRateChange>();  //Change callback list

        #endregion

        public PGRFrameRate(ISupportGetInterfaceX trunk)
        {
            // A missing or wrongly typed PGR_CAMERA_API interface ends construction with
            // ArgumentNullException.
            _pgr2API = trunk.GetInterfaceX(PGRInterfaces.PGR_CAMERA_API.ToString()) as IPGR2API;
            if (_pgr2API == null)
            {
                throw new ArgumentNullException(nameof(IPGR2API));
            }
        }

        #region IPGR2FrameRate Members

        /// <summary>
        /// Stored only; nothing in this class reads it.
        /// </summary>
        public bool FrameRateLock { get; set; }

        public double FrameRate
        {
            get
            {
                try
                {
                    // Rounded to one decimal, e.g. 12.96 becomes 13.0; any exception from the API
                    // yields 0.
                    return Math.Round(_pgr2API.FrameRate, 1);
                }
                catch
                {
                    return 0;
                }
            }
            // The rate cannot be set through this object.
            set { throw new NotSupportedException(); }
        }

        public void GetFrameRateRange(out double iMin, out double iMax, out double iDefault)
        {
            // Fixed range of 1 to 13 with the default at the maximum, independent of the camera.
            iMin = 1;
            iMax = 13;
            iDefault = iMax;
        }

        /// <summary>
        /// Returns the list instance itself, so callers share it with this object.
        /// </summary>
        public List<double> GetSupportedFrameRates() { return _frameRateList; }

        /// <summary>
        /// The format argument is ignored; applying any format just notifies subscribers.
        /// </summary>
        public void SetFormat(IPGRFrameFormat pgrFrameFormat)
        {
            SetFormat();
        }

        public void SetFormat()
        {
            _frameRateCallbackList.CallAll(cb => cb.FrameRateChanged(this)); //Call any callbacks currently registered
        }

        #endregion

        #region ISupportServerChange Members

        public bool AddCallback(IServerChange callback) { return _frameRateCallbackList.AddCallback(callback as IFrameRateChange); }
        public bool RemoveCallback(IServerChange callback) { return _frameRateCallbackList.RemoveCallback(callback as IFrameRateChange); }
        /// <summary>
        /// Sends one FrameRateChanged to the callback if it is an IFrameRateChange, otherwise does
        /// nothing.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            (callback as IFrameRateChange)?.FrameRateChanged(this);
        }
        #endregion
    }
}
