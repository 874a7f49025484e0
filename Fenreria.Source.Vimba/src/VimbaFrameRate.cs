/*
 * Provides the frame-rate component for a Vimba camera and keeps SP504S cameras at their maximum
 * acquisition rate. At construction it registers a router with the raw data source. After each
 * frame format change reported through that router, an SP504S camera has its acquisition frame
 * rate set to the camera's own frame rate limit, and all registered IFrameRateChange callbacks are
 * notified.
 */
using Fenreria.Interfaces.Vimba;
using Fenreria.Interfaces.DataSource;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using System.Collections.Generic;
using System;

namespace Fenreria.Source.Vimba
{
    public class VimbaFrameRate : SingletonRefObject, IFrameRate
    {
        private ServerChangeCollection<IFrameRateChange> _frameRateCallbacks;
        private IVimbaRawDataSource _rds;
        private RawDataSourceRouter _rdsRouter;

        private ICoreLogicTrunk _vimbaTrunk;
        private IVimbaAPI _vimbaAPI;

        /// <summary>
        /// The constructor throws InvalidOperationException if the raw data source refuses the
        /// router, so an instance never exists without that subscription.
        /// </summary>
        public VimbaFrameRate(ICoreLogicTrunk trunk)
        {
            _vimbaTrunk = trunk;
            _vimbaAPI = _vimbaTrunk.GetInterfaceX(VimbaInterfaces.API.ToString()) as IVimbaAPI;

            _frameRateCallbacks = new ServerChangeCollection<IFrameRateChange>();
            _rds = _vimbaTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as IVimbaRawDataSource;

            _rdsRouter = new RawDataSourceRouter("VimbaFrameRate");
            if (!_rds.AddCallback(_rdsRouter))
            {
                throw new InvalidOperationException("VimbaFrameRate is unable to add callback to Raw Data Source ");
            }
            _rdsRouter.FrameFormatPostChange += (s) =>
            {
                if(_rds.DataSourceInfo.IsSP504S())
                {
                    SetMaxFrameRate();
                }
            };
            // The handler is attached before this refresh. If the refresh raises
            // FrameFormatPostChange, the frame rate limit is applied once, right at construction.
            _rds.EventRefresh(_rdsRouter);
        }

        #region Access
        public double FrameRate
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

        public void GetFrameRateRange(out double min, out double max, out double defaultRate)
        {
            min = 0;
            max = 1;
            defaultRate = 1;
        }

        public List<double> GetSupportedFrameRates()
        {
            return new List<double>();
        }

        #endregion

        #region ServerChange

        /// <summary>
        /// Returns true for any IFrameRateChange without checking the collection's own result, and
        /// rejects every other callback type.
        /// </summary>
        public bool AddCallback(IServerChange callback)
        {
            if (callback is IFrameRateChange)
            {
                _frameRateCallbacks.AddCallback(callback as IFrameRateChange);
                return true;
            }
            return false;
        }

        public bool RemoveCallback(IServerChange callback)
        {
            if (callback is IFrameRateChange)
            {
                _frameRateCallbacks.RemoveCallback(callback as IFrameRateChange);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sends FrameRateChanged before SupportedFrameRatesChanged.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            if (callback is IFrameRateChange)
            {
                (callback as IFrameRateChange).FrameRateChanged(this);
                (callback as IFrameRateChange).SupportedFrameRatesChanged(this);
            }
        }

        #endregion

        /// <summary>
        /// Copies the camera's AcquisitionFrameRateLimit value into AcquisitionFrameRateAbs. If
        /// either access throws, the rate is left as it was, yet the callbacks are still told the
        /// frame rate changed.
        /// </summary>
        private void SetMaxFrameRate()
        {
             try
            {
                _vimbaAPI.SetVimbaFloat(VimbaFeature.AcquisitionFrameRateAbs,
                    _vimbaAPI.GetVimbaFloat(VimbaFeature.AcquisitionFrameRateLimit));
            }
            catch (Exception)
            {
               //Camera does not support the frame rate limit feature
            }

            _frameRateCallbacks.CallAll(cb => cb.FrameRateChanged(this));
        }
    }
}
