/*
 * Exposes the camera's bad pixel settings by forwarding them to the camera API object fetched from
 * the trunk at construction. The pixel list and its maximum are read and written straight through
 * that API, with no local copy. Correction is always reported as on, and row/column correction is
 * always reported as unsupported. Change listeners are kept in a collection and can be refreshed
 * one at a time.
 */
using System;
using System.Collections.Generic;
using Fenreria.Interfaces.PGRCamera;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.Source.PGR2.API;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Configuration;

namespace Fenreria.Source.PGR2
{
    public class PGRBadPixelCorrection : SingletonRefObject, IPGRBadPixelCorrection
    {
        private readonly IPGR2API   _pgr2API;
        readonly ServerChangeCollection<IBadPixelCorrectionChange> _callbackImp = new ServerChangeCollection<IBadPixelCorrectionChange>();


        public PGRBadPixelCorrection(ISupportGetInterfaceX trunk)
        {
            // The lookup key is the enum name as text. The as cast gives null both when nothing is
            // registered and when the object is not an IPGR2API, and both cases throw below.
            _pgr2API = trunk.GetInterfaceX(PGRInterfaces.PGR_CAMERA_API.ToString()) as IPGR2API;
            if (_pgr2API == null)
            {
                throw new ArgumentNullException("IPGR2API");
            }
        }
        #region Implementation of IPGRBadPixelCorrection

        public IList<Fenreria.Interfaces.IPixel> PixelList
        {
            get
            {

                return _pgr2API.BadPixelList;
            }

            set
            {


                // Setting goes straight to the API and does not notify the listeners in the
                // callback collection.
                _pgr2API.BadPixelList = value;
            }
        }

        public int GetMaxBadPixel
        {
            get { return _pgr2API.MaxBadPixel; }
        }

        public bool CorrectionEnabled
        {
            get
            {
                return true;
            }
        }

        public bool SupportsRowColumnBadPixCorrection    {
            get { return false; }
        }

        public void SetBadPixelCorrection(bool onOff)
        {

        }
        #endregion

        #region Implementation of ISupportServerChange

        public bool AddCallback(IServerChange callback)
        {
            return _callbackImp.AddCallback(callback as IBadPixelCorrectionChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbackImp.RemoveCallback(callback as IBadPixelCorrectionChange);
        }

        /// <summary>
        /// Only the given listener is told, and only if it implements IBadPixelCorrectionChange;
        /// other listener types are skipped by the null-conditional call.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            (callback as IBadPixelCorrectionChange)?.OnOffChanged(this);
        }
        #endregion

        public void SetState(IPersistentStateDictionary nodes)
        {

        }

        /// <summary>
        /// A fresh empty dictionary is returned on each call, and SetState ignores its input, so no
        /// state of this object is saved or restored.
        /// </summary>
        public IPersistentStateDictionary GetState()
        {
            return new PersistentStateDictionary();

        }
    }
}
