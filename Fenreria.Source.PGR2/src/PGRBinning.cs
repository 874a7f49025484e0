/*
 * Holds the selected binning mode for a camera and keeps the list of accepted modes in step with
 * the camera API. A router registered with the trunk reports frame format changes, and each one
 * reloads the supported list from the API. The setter accepts only values in that list and
 * notifies all registered listeners after it stores one.
 */
using System.Collections.Generic;
using Fenreria.Interfaces.PGRCamera;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.Source.PGR2.API;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System;
using EvsaLix.Configuration;


namespace Fenreria.Source.PGR2
{
    public class PGRBinning : SingletonRefObject, IPGRBinning
    {
        private readonly IPGR2API _pgr2API;
        /// <summary>
        /// Null until a value in the supported list has been set, and ToString returns it as it is.
        /// </summary>
        private string _binning;

        readonly ServerChangeCollection<IBinningChange> _callbackImp         = new ServerChangeCollection<IBinningChange>();
        readonly RawDataSourceRouter _formatRouter = new RawDataSourceRouter(nameof(PGRBinning));
        private IList<string> _binningList = new List<string>();

        public PGRBinning(ICoreLogicTrunk trunk)
        {
            _pgr2API = trunk.GetInterfaceX(PGRInterfaces.PGR_CAMERA_API.ToString()) as IPGR2API;
            if (_pgr2API == null)
            {
                throw new ArgumentNullException("IPGR2API");
            }
            // The handler is attached before the router is registered and refreshed, so any format
            // event raised during that refresh already reaches FrameFormatChanged and can fill the
            // list.
            _formatRouter.FrameFormatChange += FrameFormatChanged;
            trunk.AddCallback(_formatRouter);
            trunk.EventRefresh(_formatRouter);
        }

        public void FrameFormatChanged(object sender)
        {
            // Replaces the list reference rather than editing it, so a list returned earlier by
            // GetSupportedBinning keeps its old entries.
            _binningList = _pgr2API.GetSupportedBinning();
        }

        #region Implementation of IPGRBinning

        public string Binning
        {
            get { return _binning; }
            set
            {
                // Null and unsupported values are dropped without any listener call. For example,
                // with the list holding only "1x1", setting "2x2" leaves _binning unchanged.
                // Setting the current value again still notifies everyone.
                if (value == null || !_binningList.Contains(value))
                {
                    return;
                }

                _binning = value;
                _callbackImp.CallAll(cb => cb.BinningChanged(this));
            }
        }

        public int MaxBinning
        {
            get { return 0; }
            set { }
        }


        public IList<string> GetSupportedBinning()
        {
            return _binningList;
        }

        public override string ToString()
        {
            return Binning;
        }
        #endregion

        #region Implementation of ISupportServerChange

        public bool AddCallback(IServerChange callback)
        {
            return _callbackImp.AddCallback(callback as IBinningChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbackImp.RemoveCallback(callback as IBinningChange);
        }

        public void EventRefresh(IServerChange callback)
        {
            (callback as IBinningChange)?.BinningChanged(this);
        }
        #endregion
    }
}
