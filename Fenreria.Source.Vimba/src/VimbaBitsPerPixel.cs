/*
 * Maps the camera's PixelFormat feature to a bit depth of 8, 10 or 12 through a
 * Mono8/Mono10/Mono12 table, and maps it back to a DataEncoding. Setting BitsPerPixel does not
 * write the pixel format directly. Instead it stores the target depth, registers a router on the
 * raw data source for the duration of the call and reapplies the current frame format. The
 * router's FrameFormatPreChange handler then writes the format. Listeners hear of a change only
 * when the depth read back differs, and the depth is persisted under one key.
 */
using EvsaLix.Configuration;
using Fenreria.TreePattern;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Vimba;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenreria.Source.Vimba
{
    public class VimbaBitsPerPixel : SingletonRefObject, IVimbaBitsPerPixel, IBitsPerPixel, ISupportServerChange, IPersistent
    {
        public enum VimbaBPPState
        {
            BPP = 0,
        }

        /// <summary>
        /// These are the only pixel formats this class handles; StringToBPP reads any other camera
        /// format name as 8 bits.
        /// </summary>
        private Dictionary<string, int> BPPSettings = new Dictionary<string, int>()
        {
            { "Mono8", 8 },
            { "Mono10", 10},
            { "Mono12", 12}
        };
        private IVimbaAPI _vimbaAPI;
        private ServerChangeCollection<IBitsPerPixelChange> _bppCallbacks;
        /// <summary>
        /// Target depth passed from the setter to FrameFormatPreChange; it starts at 0, which has
        /// no table entry.
        /// </summary>
        private int _bpp;
        private RawDataSourceRouter _rdsRouter;
        private readonly ICoreLogicTrunk _trunk;

        public VimbaBitsPerPixel(ICoreLogicTrunk trunk)
        {
            _trunk = trunk;
            _vimbaAPI = _trunk.GetInterfaceX
                (VimbaInterfaces.API.ToString()) as IVimbaAPI;

            _bppCallbacks = new ServerChangeCollection<IBitsPerPixelChange>();
            // The router is subscribed once here but is registered with the raw data source only
            // while a BitsPerPixel set runs.
            _rdsRouter = new RawDataSourceRouter("VimbaBitsPerPixel");
            _rdsRouter.FrameFormatPreChange += FrameFormatPreChange;

        }
        public int BitsPerPixel
        {
            get
            {
                // Reads 0 while the camera is offline, and otherwise the mapped depth of the
                // current pixel format.
                return _vimbaAPI.VimbaCameraIsOnline ? StringToBPP(_vimbaAPI.GetVimbaEnum(VimbaFeature.PixelFormat)) : 0;
            }
            set
            {
                // A value that is already set, or not 8, 10 or 12, is ignored. Nothing happens
                // when the camera does not support the mapped format for the value.
                if (value == StringToBPP(_vimbaAPI.GetVimbaEnum(VimbaFeature.PixelFormat)) || !BPPSettings.ContainsValue(value)) return;
                // Only depths the camera lists as supported go further; for example, a set of 12
                // is dropped when only Mono8 and Mono10 are supported.
                List<int> supportedBPPs = GetSupportedBitsPerPixel();
                if (supportedBPPs == null || supportedBPPs.Count() == 0 || !supportedBPPs.Contains(value)) return;
                var rds = _trunk.GetInterfaceX(
                        RawDataSourceInterfaces.RawDataSource.ToString()
                        ) as IVimbaRawDataSource;
                int originalValue = BitsPerPixel;
                _bpp = value;
                // _bpp must be stored before the router is registered and the frame format is
                // reapplied under its current name, because the pre-change handler reads it. A
                // failure to register or unregister throws.
                if (!(rds as ISupportServerChange).AddCallback(_rdsRouter))
                    throw new InvalidOperationException("VimbaBitsPerPixel is unable to add callback to Raw Data Source ");
                rds.SetFrameFormatByName(rds.CurrentFrameFormatName);
                if(!(rds as ISupportServerChange).RemoveCallback(_rdsRouter))
                    throw new InvalidOperationException("VimbaBitsPerPixel was unable to un-register for RawDataSource change events");
                // Compares depths read back from the camera, so listeners are not called if the
                // write had no effect.
                if (originalValue != BitsPerPixel)
                {
                    _bppCallbacks.CallAll(cb => cb.BitsPerPixelChanged(this));
                }
            }

        }

        private void FrameFormatPreChange(object sender)
        {
            // Reverse lookup from depth to format name, so 10 gives "Mono10". A depth with no
            // entry, such as the initial 0, throws before anything is written.
            var bppSettingName = BPPSettings.FirstOrDefault(x => x.Value == _bpp).Key;
            if (bppSettingName == null) throw new NotImplementedException("BPP format not implemented in VimbaBitsPerPixel");
            _vimbaAPI.SetVimbaEnum(VimbaFeature.PixelFormat, bppSettingName);
        }

        public List<int> GetSupportedBitsPerPixel()
        {
            // Keeps formats that the camera reports as supported and that are also in the table,
            // in the camera's enum order; for example, Mono8 and Mono12 give [8, 12].
            return _vimbaAPI.GetVimbaEnumValues(VimbaFeature.PixelFormat)
                .Where(x => _vimbaAPI.IsEnumValueSupported(VimbaFeature.PixelFormat, x) && BPPSettings.ContainsKey(x)).Select(x => StringToBPP(x)).ToList();
        }

        public bool AddCallback(IServerChange callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("Null callback was passed in to AddCallback");
            }
            if (callback is IBitsPerPixelChange)
            {
                _bppCallbacks.AddCallback(callback as IBitsPerPixelChange);
                return true;
            }
            return false;
        }
        public bool RemoveCallback(IServerChange callback)
        {
            if (callback == null) throw new ArgumentNullException("Null callback was passed in to RemoveCallback");
            var bppCallback = callback as IBitsPerPixelChange;
            // Returns true only when the callback is a registered IBitsPerPixelChange, which is
            // then removed.
            if (_bppCallbacks.GetCallbacks().Contains(bppCallback))
            {
                _bppCallbacks.RemoveCallback(callback as IBitsPerPixelChange);
                return true;
            }
            return false;
        }

        public void EventRefresh(IServerChange callback)
        {
            if (callback == null) throw new ArgumentNullException("Null callback passed in to EventRefresh");
            IBitsPerPixelChange bppCallback = callback as IBitsPerPixelChange;
            if (bppCallback == null) return;
            bppCallback.SupportedBitsPerPixelChanged(this);
            bppCallback.BitsPerPixelChanged(this);
        }
        public IPersistentStateDictionary GetState()
        {
            IPersistentStateDictionary nodes = new PersistentStateDictionary();
            // Saves the depth read from the camera, so an offline camera saves 0, which the setter
            // rejects on restore.
            nodes[VimbaBPPState.BPP.ToString()] = this.BitsPerPixel;
            return nodes;
        }
        public void SetState(IPersistentStateDictionary state)
        {
            if (state == null) return;
            if (state.ContainsKey(VimbaBPPState.BPP.ToString()))
            {
                // The stored value must unbox as int. It goes through the full setter, including
                // the support checks and the frame-format reapplication.
                BitsPerPixel = (int)state[VimbaBPPState.BPP.ToString()];
            }
        }

        private int StringToBPP(string formatName)
        {
            try
            {
                // A name missing from the table falls back to 8 bits rather than failing.
                return BPPSettings[formatName];
            }
            catch (KeyNotFoundException)
            {
                return BPPSettings["Mono8"];
            }
        }
        public DataEncoding BitEncoding
        {
            get
            {
                // Mono10 and Mono12 map to L16_10 and L16_12; any other format name gives L8.
                switch (_vimbaAPI.GetVimbaEnum(VimbaFeature.PixelFormat))
                {
                    case "Mono10":
                        return DataEncoding.L16_10;
                    case "Mono12":
                        return DataEncoding.L16_12;
                    default:
                        return DataEncoding.L8;
                }
            }
        }
    }
}
