/*
 * Tracks the camera's bit depth by keeping a cache of the last value set here in front of the
 * camera API, and offers a fixed choice of 8 or 12 bits. Reads fall back to the API until a
 * nonzero value has been set locally. Writes go to the API first, then update the cache and notify
 * every registered listener.
 */
using System.Collections.Generic;
using Fenreria.Interfaces.PGRCamera;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.Source.PGR2.API;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System;

namespace Fenreria.Source.PGR2
{
    public class PGRBitsPerPixel : SingletonRefObject, IPGRBitsPerPixel
    {
        private readonly IPGR2API _pgr2API;
        private int _bitsPerPixel;

        private readonly List<int> _bitsPerPixelList = new List<int>();
        private readonly ServerChangeCollection<IBitsPerPixelChange> _bitsPerPixelCallbackList = new ServerChangeCollection<IBitsPerPixelChange>();

        public PGRBitsPerPixel(ISupportGetInterfaceX trunk)
        {
            _pgr2API       =  trunk.GetInterfaceX(PGRInterfaces.PGR_CAMERA_API.ToString()) as IPGR2API;
            if (_pgr2API == null) { throw new ArgumentNullException(nameof(IPGR2API)); }

            // The supported list is filled once here, and the setter passes values to the API
            // without checking them against it.
            _bitsPerPixelList.Clear();
            _bitsPerPixelList.Add(8);
            _bitsPerPixelList.Add(12);
        }
        #region Implementation of IPGRBitsPerPixel

        public int BitsPerPixel
        {
            get
            {
                if (_bitsPerPixel != 0)
                {
                    return _bitsPerPixel;
                }
                return _pgr2API.BitsPerPixel;
            }
            set
            {
                // The value is compared with the cache, not with the API. Setting 0 before any
                // other write returns at once, and after setting 12, a second 12 is skipped with
                // no API call and no notification.
                if (_bitsPerPixel==value)
                {
                    return;
                }
                _pgr2API.BitsPerPixel = value;
                _bitsPerPixel = value;
                _bitsPerPixelCallbackList.CallAll(cb=>cb.BitsPerPixelChanged(this));
            }
        }

        public List<int> GetSupportedBitsPerPixel()
        {
            // Returns the field itself, so a caller that edits the list changes what later callers
            // see.
            return _bitsPerPixelList;
        }


       
        #endregion

        #region NotWorking

        public int DefaultBitsPerPixel
        {
            set { }
        }

        public Fenreria.Interfaces.DataEncoding MasterEncoding { set { } }
        #endregion

        #region Implementation of ISupportServerChange

        public bool AddCallback(IServerChange callback)
        {
            return _bitsPerPixelCallbackList.AddCallback(callback as IBitsPerPixelChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _bitsPerPixelCallbackList.RemoveCallback(callback as IBitsPerPixelChange);
        }

        /// <summary>
        /// A refresh sends the given listener both events, for the current depth and for the
        /// supported list. A change through the setter raises only BitsPerPixelChanged.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            (callback as IBitsPerPixelChange)?.BitsPerPixelChanged(this);
            (callback as IBitsPerPixelChange)?.SupportedBitsPerPixelChanged(this);
        }
        #endregion


    }
}
