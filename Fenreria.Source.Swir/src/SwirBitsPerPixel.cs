/*
 * Exposes the SWIR camera's pixel bit depth as a setting and keeps it in step with the camera's
 * PixelFormat enum parameter. A cached depth is held in _bpp. Reads query the camera when it is
 * online and fall back to the cache otherwise. Writing a depth stores it in the cache, briefly
 * subscribes a router to the raw data source and re-applies the current frame format. That makes
 * the frame-format pre-change handler push the cached depth into PixelFormat. Listeners registered
 * through AddCallback hear about depth changes, and GetState/SetState persist the cached depth.
 */
using System;
using System.Collections.Generic;
using Fenreria.Interfaces.Pleora;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Configuration;

namespace Fenreria.Source.Swir
{
    public sealed class SwirBitsPerPixel : SingletonRefObject, IBitsPerPixel, ISupportServerChange, IPersistent
    {
        private readonly IPleoraRawDataSource _swirRDS;
        /// <summary>
        /// Paired lookup tables between PixelFormat enum values and bit depths, filled in the
        /// constructor as exact inverses of each other.
        /// </summary>
        private readonly Dictionary<uint, int> _enumToBpp = new Dictionary<uint, int>();
        private readonly Dictionary<int, uint> _bppToEnum = new Dictionary<int, uint>();
        private int _bpp;
        private readonly ServerChangeCollection<IBitsPerPixelChange> _callbacks;
        /// <summary>
        /// This router is attached to the raw data source only while the BitsPerPixel setter runs,
        /// so FrameFormatPreChange fires only inside that window.
        /// </summary>
        private readonly RawDataSourceRouter _rawDataSourceRouter = new RawDataSourceRouter(nameof(SwirBitsPerPixel));

        public SwirBitsPerPixel(ICoreLogicTrunk trunk)
        {
            if (trunk == null)
            {
                throw new ArgumentNullException(nameof(trunk));
            }
            _swirRDS = trunk.GetInterfaceX("RAW_DATA_SOURCE") as IPleoraRawDataSource
                       ?? throw new InvalidOperationException($"{nameof(SwirBitsPerPixel)} is unable to retrieve the raw data source");

            _enumToBpp[17301505u] = 8;
            _bppToEnum[8] = 17301505u;
            _enumToBpp[17825795u] = 10;
            _bppToEnum[10] = 17825795u;
            _enumToBpp[17825797u] = 12;
            _bppToEnum[12] = 17825797u;
            _enumToBpp[17825829u] = 14;
            _bppToEnum[14] = 17825829u;

            _callbacks = new ServerChangeCollection<IBitsPerPixelChange>();
            _rawDataSourceRouter.FrameFormatPreChange += FrameFormatPreChange;

            // The initial depth comes from an online camera's PixelFormat mapped through the
            // table. An unrecognized format or an offline camera gives 14, so every possible
            // result is a key of _bppToEnum.
            _bpp = _swirRDS.IsOnline
                ? _swirRDS.UseEnumParameter("PixelFormat", p => _enumToBpp.ContainsKey((uint)p.Value) ? _enumToBpp[(uint)p.Value] : 14)
                : 14;
        }

        private void FrameFormatPreChange(object sender)
        {
            if (!(sender is IRawDataSource rds))
            {
                throw new InvalidOperationException($"{nameof(SwirBitsPerPixel)} received a FrameFormatPreChange event from an invalid source");
            }
            if (!rds.IsOnline)
            {
                return;
            }

            // Writes the cached depth as PixelFormat before the new frame format takes effect.
            // _bpp only ever holds 8, 10, 12 or 14, so the reverse lookup always finds a key.
            _swirRDS.UseEnumParameter("PixelFormat", p => p.Value = (int)_bppToEnum[_bpp]);
        }

        public int BitsPerPixel
        {
            get
            {
                if (!_swirRDS.IsOnline)
                {
                    return _bpp;
                }
                var bpp = _swirRDS.UseEnumParameter("PixelFormat", p => p.Value);
                // The camera's value wins when online. An unrecognized format returns the cached
                // depth, and the cache itself is not updated here.
                return _enumToBpp.ContainsKey((uint)bpp) ? _enumToBpp[(uint)bpp] : _bpp;
            }
            set
            {
                // Only 8 and 14 pass this check, even though the tables also map 10 and 12; any
                // other value is silently dropped.
                if (!GetSupportedBitsPerPixel().Contains(value))
                {
                    return;
                }
                var old = _bpp;
                _bpp = value;
                // Re-applying the current frame format by name fires FrameFormatPreChange through
                // the router, which is what writes the new depth to the camera. The router is
                // removed again afterwards.
                if (!_swirRDS.AddCallback(_rawDataSourceRouter))
                {
                    throw new InvalidOperationException($"{nameof(SwirBitsPerPixel)} was unable to register for RawDataSource change events");
                }
                _swirRDS.SetFrameFormatByName(_swirRDS.CurrentFrameFormatName);
                if (!_swirRDS.RemoveCallback(_rawDataSourceRouter))
                {
                    throw new InvalidOperationException($"{nameof(SwirBitsPerPixel)} was unable to un-register for RawDataSource change events");
                }
                // Listeners are told only when the cached depth changed, not when the camera's
                // format did.
                if (old != _bpp)
                {
                    _callbacks.CallAll(cb => cb.BitsPerPixelChanged(this));
                }
            }
        }

        public List<int> GetSupportedBitsPerPixel()
        {
            return new List<int>
            {
                8,
                14
            };
        }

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
            if (!(callback is IBitsPerPixelChange bpc))
            {
                return;
            }

            bpc.BitsPerPixelChanged(this);
            bpc.SupportedBitsPerPixelChanged(this);
        }

        public IPersistentStateDictionary GetState()
        {
            // Persists the cached depth, which may differ from the camera's value while online.
            return new PersistentStateDictionary
            {
                [BPPState.BPP.ToString()] = _bpp
            };
        }

        public void SetState(IPersistentStateDictionary state)
        {
            if (state == null)
            {
                return;
            }
            if (state.ContainsKey(BPPState.BPP.ToString()))
            {
                // Goes through the setter, so an unsupported stored value is ignored and a
                // supported one is written to the camera. The stored object must unbox to int.
                BitsPerPixel = (int)state[BPPState.BPP.ToString()];
            }
        }
    }
}
