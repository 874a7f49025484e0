using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Pleora;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Configuration;

namespace Fenreria.Source.AlliedVision
{
    /// <summary>
    /// Lets the user choose 8 or 14 bits per pixel and puts that choice back on the camera whenever
    /// the frame format changes.
    /// </summary>
    public class AlliedVisionBitsPerPixel : SingletonRefObject, IBitsPerPixel
    {
        #region Implementation

        private readonly RawDataSourceRouter   _rawDataSourceRouter        = new(typeof(AlliedVisionBitsPerPixel).Name);
        
        private readonly ServerChangeCollection<IBitsPerPixelChange> _bitsPerPixelCallbackList = new();

        /// <summary>
        /// The two maps translate between bit depths and the camera's PixelFormat enum values. They
        /// are kept in step, so every depth maps back to itself.
        /// </summary>
        private readonly Dictionary<int, int>  _bitsPerPixelToEnum         = new();
        private readonly Dictionary<int, int>  _enumToBitsPerPixel         = new();

        // Pleora variables
        private IPleoraRawDataSource _pleoraRawDataSource;
        private List<int> _bitsPerPixelList;
        private int _bitsPerPixel;

        public AlliedVisionBitsPerPixel(ICoreLogicTrunk alliedVisionCoreLogicTrunk)
        {
            if (alliedVisionCoreLogicTrunk == null)
            {
                throw new ArgumentNullException(nameof(alliedVisionCoreLogicTrunk));
            }

            _pleoraRawDataSource = alliedVisionCoreLogicTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as IPleoraRawDataSource;
            if (_pleoraRawDataSource == null)
            {
                throw new ArgumentNullException($"{nameof(alliedVisionCoreLogicTrunk)} missing {RawDataSourceInterfaces.RAW_DATA_SOURCE}");
            }

            //
            // Set up our bit depth maps...keep them cleanly seperated from the
            // real pleora enums to keep the client view consistent.
            //
            _bitsPerPixelToEnum[8]   = 17301505;
            _bitsPerPixelToEnum[14]  = 17825829;
            // Enum 0 maps to depth 0, so a camera reporting PixelFormat 0 starts at 0 bits instead
            // of throwing.
            _enumToBitsPerPixel[0]   = 0;
            _enumToBitsPerPixel[_bitsPerPixelToEnum[8]]  = 8;
            _enumToBitsPerPixel[_bitsPerPixelToEnum[14]] = 14;
            //
            // Initialize our bit depth values
            //
            _bitsPerPixelList = new List<int> { 8, 14 } ;
            _rawDataSourceRouter.FrameFormatPreChange += FrameFormatPreChange;
            // Any other PixelFormat value the camera reports makes the dictionary lookup throw
            // KeyNotFoundException, so construction fails.
            _bitsPerPixel = _enumToBitsPerPixel[_pleoraRawDataSource!.UseEnumParameter<int>("PixelFormat", p => p.Value)];
        }

        private void FrameFormatPreChange(object sender)
        {
            //
            // Hack to preserve users bit depth selection across
            // a frame format change.
            //
            // Computers connected to one of our 1394b cameras are configured to the
            // highest bits per pixel supported by their video card needed to get the
            // max frame rate. As they range in pixel format from 8BPP for the lowest
            // supported frame rate to 14BPP for the highest supported frame rate if
            // one switches to a high frame rate with a low bits per pixel setting
            // Pleora will automatically switch to a higher bits per pixel setting
            // needed for the higher frame rate. Since this is not acceptable we must
            // preserve user bit depth.
            //
            if (!_pleoraRawDataSource!.IsConnected)
            {
                return;
            }

            // If _bitsPerPixel is 0, from enum 0, this lookup throws KeyNotFoundException, because
            // only 8 and 14 have enum values.
            _pleoraRawDataSource.UseEnumParameter("PixelFormat", p => p.Value = _bitsPerPixelToEnum[_bitsPerPixel]);
        }

        #endregion
        #region IBitsPerPixel
        /// <inheritdoc cref="IBitsPerPixel.GetSupportedBitsPerPixel"/>
        public List<int> GetSupportedBitsPerPixel()
        {
            return _bitsPerPixelList;
        }

        /// <inheritdoc cref="IBitsPerPixel.BitsPerPixel"/>
        public int BitsPerPixel
        {
            get { return _bitsPerPixel; }
            set
            {
                int oldValue = _bitsPerPixel;
                // A depth outside 8 and 14 is ignored silently and the old value is kept.
                _bitsPerPixel = _bitsPerPixelList.Contains(value) ? value : oldValue;

                // Short circuit the work if there is no change
                if (_bitsPerPixel == oldValue)
                {
                    return;
                }

                // Causes us to switch to new pixle format if if we are searching or active.
                ISupportServerChange scRdsIf = _pleoraRawDataSource;
                // The router is attached only while the frame format is being reapplied. That way
                // FrameFormatPreChange writes PixelFormat only for changes made from this setter.
                if (!scRdsIf.AddCallback(_rawDataSourceRouter))
                {
                    throw new InvalidOperationException($"{typeof(AlliedVisionBitsPerPixel).Name} was unable to register for RawDataSource change events");
                }

                // to be consistent with other types of RawDataSource devices we defregister AFTER we switch to
                // new pixel format.
                _pleoraRawDataSource.SetFrameFormatByName(_pleoraRawDataSource.CurrentFrameFormatName);

                // If SetFrameFormatByName throws, this line is never reached and the router stays
                // registered.
                if (!scRdsIf.RemoveCallback(_rawDataSourceRouter))
                {
                    throw new InvalidOperationException($"{typeof(AlliedVisionBitsPerPixel).Name} was unable to un-register for RawDataSource change events");
                }

                // Listeners are told only after the camera has been switched.
                _bitsPerPixelCallbackList.CallAll(cb => cb.BitsPerPixelChanged(this));
            }
        }
        #endregion

        #region ISupportServerChange
        /// <inheritdoc cref="ISupportServerChange.AddCallback"/>
        public bool AddCallback(IServerChange callback)
        {
            return _bitsPerPixelCallbackList.AddCallback(callback as IBitsPerPixelChange);
        }

        /// <inheritdoc cref="ISupportServerChange.RemoveCallback"/>
        public bool RemoveCallback(IServerChange callback)
        {
            return _bitsPerPixelCallbackList.RemoveCallback(callback as IBitsPerPixelChange);
        }

        /// <inheritdoc cref="ISupportServerChange.EventRefresh"/>
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        public void EventRefresh(IServerChange callback)
        {
            // A refresh sends both events to every registered listener, not only to the callback
            // passed in.
            _bitsPerPixelCallbackList.CallAll(cb => cb.BitsPerPixelChanged(this));
            _bitsPerPixelCallbackList.CallAll(cb => cb.SupportedBitsPerPixelChanged(this));
        }
        #endregion
        #region IPersistent
        public void SetState(IPersistentStateDictionary nodes)
        {
            if (nodes == null)
            {
                return;
            }

            if (nodes.ContainsKey(BPPState.BPP.ToString()))
            {
                // Goes through the setter, so a restored value can switch the camera and notify
                // listeners. An unsupported value is ignored.
                BitsPerPixel = (int)nodes[BPPState.BPP.ToString()];
            }
        }

        public IPersistentStateDictionary GetState()
        {
            IPersistentStateDictionary state = new PersistentStateDictionary();
            state[BPPState.BPP.ToString()] = _bitsPerPixel;
            return state;
        }
        #endregion
    }
}
