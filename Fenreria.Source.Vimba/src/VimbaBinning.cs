/*
 * Exposes camera binning as strings like "2x2" and always sets horizontal and vertical binning to
 * the same factor. The constructor takes the Vimba API and the raw data source from the trunk and
 * throws if either is missing. GetSupportedBinning builds the list of power-of-two factors from
 * the camera's reported maxima. It also refills the name-to-factor map that the Binning setter
 * relies on. IBinningChange listeners are told only when a write actually changes the value read
 * back from the camera.
 */
using EvsaLix.Configuration;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.Vimba;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenreria.Source.Vimba
{
    /// <summary>
    /// Target specific access to common configuration for the coreLogic trunk
    /// </summary>
    public class VimbaBinning : SingletonRefObject, IVimbaBinning, IBinning, ISupportServerChange
    {
        /// <summary>
        /// Constructor for creating the binning object on the trunk
        /// it is being attached to.
        /// </summary>
        /// <param name="trunk"><see cref="ICoreLogicTrunk"/>Trunk.</param>
        public VimbaBinning(ICoreLogicTrunk trunk)
        {
            _vimbaTrunk = trunk;
            _vimbaAPI = _vimbaTrunk.GetInterfaceX(VimbaInterfaces.API.ToString()) as IVimbaAPI;
            if (_vimbaAPI == null) { throw new ArgumentException("VimbaBinning is unable to retrieve IVimbaAPI from trunk"); }

            _binningCallbacks = new ServerChangeCollection<IBinningChange>();

            _rds = _vimbaTrunk.GetInterfaceX(
                    RawDataSourceInterfaces.RawDataSource.ToString()
                    ) as IVimbaRawDataSource;
            if (_rds == null)
            { throw new InvalidOperationException("VimbaBinning is unable to get RawDataSource from trunk"); }
            _vimbaDevice = _vimbaTrunk.GetInterfaceX
                (VimbaInterfaces.ACQUISITION.ToString()) as IVimbaFrameAcquisition;

            _rdsRouter = new RawDataSourceRouter("VimbaBitsPerPixel");

        }

        /// <summary>
        /// Reads both axes from the camera, so a camera set to 2 horizontally and 1 vertically
        /// reads as "2x1", a value never found in the supported list.
        /// </summary>
        public string Binning {
            get
            {
                return $"{_vimbaAPI.GetVimbaInt(VimbaFeature.BinningHorizontal)}x{_vimbaAPI.GetVimbaInt(VimbaFeature.BinningVertical)}";
            }
            set
            {
                // Calling GetSupportedBinning first refreshes _binningModes. With the camera
                // offline it returns an empty list, so every value is ignored, as is a value equal
                // to the current one.
                if (!GetSupportedBinning().Contains(value) || !_binningModes.ContainsKey(value) || Binning == value)
                {
                    return;
                }

                // Errors from the camera writes are swallowed. Comparing the re-read value with
                // this snapshot decides whether listeners are told, so a write that leaves the
                // value as it was sends nothing.
                var originalBinningValue = Binning;
                try
                {
                    _vimbaAPI.SetVimbaInt(VimbaFeature.BinningHorizontal, _binningModes[value]);
                    _vimbaAPI.SetVimbaInt(VimbaFeature.BinningVertical, _binningModes[value]);
                }
                catch
                {

                }
                if (Binning != originalBinningValue)
                    _binningCallbacks.CallAll(cb => cb.BinningChanged(this));
            }
        }

        /// <summary>
        /// A null callback throws and other callback types return false; an IBinningChange is added
        /// and true is returned whatever the collection reports.
        /// </summary>
        public bool AddCallback(IServerChange callback)
        {
            if (callback == null)
            {
                throw new InvalidOperationException("Null callback type was passed into VimbaBinning");
            }

            if (callback is IBinningChange)
            {
                _binningCallbacks.AddCallback(callback as IBinningChange);
                return true;
            }

            return false;
        }

        public bool RemoveCallback(IServerChange callback)
        {
            if (callback == null)
                throw new InvalidOperationException("Null callback type was passed into VimbaBinning");
            // Short-circuits: it returns false for other types or for a listener that was never
            // added, and otherwise the collection's removal result.
            return callback is IBinningChange &&
                    _binningCallbacks.GetCallbacks().Contains(callback) &&
                    _binningCallbacks.RemoveCallback(callback as IBinningChange);
        }

        public void EventRefresh(IServerChange callback)
        {

            if (callback is IBinningChange)
            {
                var cb = callback as IBinningChange;
                cb.BinningChanged(this);
            }
        }

        public IList<string> GetSupportedBinning()
        {
            // When the camera is offline, _binningModes keeps its previous contents.
            if (!_vimbaAPI.VimbaCameraIsOnline) return new List<string>();
            _binningModes.Clear();
            _vimbaAPI.GetVimbaIntMinMaxIncrement(VimbaFeature.BinningHorizontal, out int binningHorizontalMin, out int binningHorizontalMax, out int binningHorizontalIncrement);
            _vimbaAPI.GetVimbaIntMinMaxIncrement(VimbaFeature.BinningVertical, out int binningVerticalMin, out int binningVerticalMax, out int binningVerticalIncrement);
            // The factor limit is the smaller axis maximum. For example, a horizontal max of 8 and
            // a vertical max of 4 give 4, producing "1x1", "2x2" and "4x4". SP504S sources are
            // capped at 2, giving only "1x1" and "2x2".
            int maxBinning = Math.Min(binningHorizontalMax, binningVerticalMax);
            if (_rds.DataSourceInfo.IsSP504S())
            {
                maxBinning = Math.Min(2, maxBinning);
            }
            // Factors double from 1, so only powers of two are listed; a maximum below 1 yields an
            // empty list.
            for (int bin = 1; bin <= maxBinning; bin *= 2)
            {
                if (!_binningModes.ContainsKey($"{bin}x{bin}"))
                    _binningModes.Add($"{bin}x{bin}", bin);
            }
            return _binningModes.Keys.ToList();
        }

        #region Privates

        /// <summary>
        /// Local copy trunk object of the class.
        /// </summary>
        private ICoreLogicTrunk _vimbaTrunk;

        /// <summary>
        /// vimba camera API to be used for accessing camera functionality.
        /// </summary>
        private IVimbaAPI _vimbaAPI;
        /// <summary>
        /// Maps each supported name such as "4x4" to the factor written to both axes; each
        /// GetSupportedBinning call rebuilds it.
        /// </summary>
        private Dictionary<string, int> _binningModes = new Dictionary<string, int>();
        /// <summary>
        /// List of objects callbacks.
        /// </summary>
        protected ServerChangeCollection<IBinningChange> _binningCallbacks;

        /// <summary>
        /// Raw Data Source object
        /// </summary>
        private IVimbaRawDataSource _rds;
        private RawDataSourceRouter _rdsRouter;
        private readonly IVimbaFrameAcquisition _vimbaDevice;
        #endregion Privates
    }
}
