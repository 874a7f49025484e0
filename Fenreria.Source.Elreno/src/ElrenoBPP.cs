/*
 * Exposes the camera's bits-per-pixel setting by translating between bit depths 8 to 16 and values
 * of the data source's PixelFormat enum parameter, using two lookup tables. Reads query the camera
 * each time. A write is stored in _bpp and takes effect when the current frame format is
 * re-applied while a router is registered; the router's FrameFormatPreChange handler then writes
 * the pixel format. Subscribers are notified when the camera-reported depth changes, and GetState
 * persists the last requested depth.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvsaLix.Configuration;
using Fenreria.Interfaces.Pleora;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.Elreno
{
    public class ElrenoBPP : SingletonRefObject,
       IBitsPerPixel, ISupportServerChange, IPersistent
    {
        readonly IPleoraRawDataSource _ds;

        readonly ServerChangeCollection<IBitsPerPixelChange> _callbacks;

        /// <summary>
        /// Last requested depth, 0 until one is set; FrameFormatPreChange writes it to the camera
        /// and GetState saves it in place of the camera's reading.
        /// </summary>
        private int _bpp;

        /// <summary>
        /// _enumToBpp inverts this table and also maps 0 to 0; a key absent from either table makes
        /// the indexer throw KeyNotFoundException.
        /// </summary>
        readonly Dictionary<int, int> _bppToEnum = new Dictionary<int, int>();
        readonly Dictionary<int, int> _enumToBpp = new Dictionary<int, int>();

        readonly RawDataSourceRouter _rawDataSourceRouter = new RawDataSourceRouter("ElrenoBPP");

        public ElrenoBPP(ICoreLogicTrunk trunk)
        {
            if (trunk == null)
            {
                throw new ArgumentNullException("trunk");
            }

            _ds = (IPleoraRawDataSource)trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString());

            _bppToEnum[8] = 0x01080001;
            _bppToEnum[10] = 0x01100003;
            _bppToEnum[12] = 0x01100005;
            _bppToEnum[14] = 0x01100025;
            _bppToEnum[16] = 0x01100007;

            _enumToBpp[0] = 0;
            _enumToBpp[_bppToEnum[8]] = 8;
            _enumToBpp[_bppToEnum[10]] = 10;
            _enumToBpp[_bppToEnum[12]] = 12;
            _enumToBpp[_bppToEnum[14]] = 14;
            _enumToBpp[_bppToEnum[16]] = 16;

            _callbacks = new ServerChangeCollection<IBitsPerPixelChange>();

            _rawDataSourceRouter.FrameFormatPreChange += FrameFormatPreChange;
        }

        /// <summary>
        /// Writes the pending _bpp as PixelFormat during the re-apply that the setter starts; it is
        /// skipped while disconnected.
        /// </summary>
        private void FrameFormatPreChange(object sender)
        {
            if (!_ds.IsConnected)
            {
                return;
            }

            _ds.UseEnumParameter("PixelFormat", p => p.Value = _bppToEnum[_bpp]);
        }

        #region IBitsPerPixel Members
        public int BitsPerPixel
        {
            get
            {
                if (_ds.IsConnected)
                {
                    return _enumToBpp[_ds.UseEnumParameter("PixelFormat", p => p.Value)];
                }
                return 0;
            }
            set
            {
                // The supported list comes from the camera, so while disconnected it is empty and
                // every value is ignored.
                if (!GetSupportedBitsPerPixel().Contains(value))
                {
                    // not a supported setting
                    return;
                }

                // sets up the next frame
                var prevBpp = BitsPerPixel;
                _bpp = value;
                // Registering the router only around SetFrameFormatByName limits the pixel-format
                // write to this one re-apply of the unchanged format name; if registration or
                // removal fails the setter throws, with _bpp already updated.
                if (!_ds.AddCallback(_rawDataSourceRouter))
                {
                    throw new InvalidOperationException("ElrenoBPP was unable to register for RawDataSource change events");
                }
                _ds.SetFrameFormatByName(_ds.CurrentFrameFormatName);
                if (!_ds.RemoveCallback(_rawDataSourceRouter))
                {
                    throw new InvalidOperationException("ElrenoBPP was unable to un-register for RawDataSource change events");
                }

                var newBpp = BitsPerPixel;
                // Subscribers hear only of a real change in the camera's reading, e.g. 8 to 12;
                // requesting the current depth fires nothing.
                if (prevBpp != newBpp)
                {
                    _callbacks.CallAll(cb => cb.BitsPerPixelChanged(this));
                }
            }
        }

        public List<int> GetSupportedBitsPerPixel()
        {
            var values = new List<int>();
            if (!_ds.IsConnected)
            {
                return values;
            }

            _ds.UseEnumParameter("PixelFormat",
                p => values.AddRange(p.PossibleValues.Select(value => _enumToBpp[value.ValueInt])));

            return values;
        }
        #endregion

        #region ISupportServerChange Members

        public bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as IBitsPerPixelChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IBitsPerPixelChange);
        }

        public void EventRefresh(IServerChange callback)
        {
            // Pushes the current depth to one subscriber; any other callback type throws.
            var bChange = callback as IBitsPerPixelChange;
            if (bChange == null)
            {
                throw new InvalidOperationException("Expected and IBitsPerPixelChange");
            }
            bChange.BitsPerPixelChanged(this);
        }

        #endregion

        #region IPersistent Members

        public void SetState(IPersistentStateDictionary nodes)
        {
            if (nodes == null)
            {
                return;
            }

            // Restoring goes through the setter, so a saved depth that the camera does not list is
            // dropped.
            if (nodes.ContainsKey(ElrenoBPPState.BPP.ToString()))
            {
                BitsPerPixel = (int)nodes[ElrenoBPPState.BPP.ToString()];
            }
        }

        public IPersistentStateDictionary GetState()
        {
            var nodes = new PersistentStateDictionary();

            nodes[ElrenoBPPState.BPP.ToString()] = _bpp;

            return nodes;
        }
        #endregion
    }
}
