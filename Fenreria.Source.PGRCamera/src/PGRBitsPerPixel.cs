/*
 * Tracks the camera's bits-per-pixel setting. The supported values come from the master encoding:
 * 8 always, plus one higher depth for the three 16-bit encodings handled. Setting BitsPerPixel
 * reapplies the raw data source's current frame format so the new depth is used. If the source
 * refuses, the old value is restored; if it succeeds, IBitsPerPixelChange callbacks are notified.
 */
using System;
using System.Collections.Generic;
using Fenreria.Interfaces;
using Fenreria.Interfaces.PGRCamera;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.PGRCamera
{
    public class PGRBitsPerPixel : SingletonRefObject, IPGRBitsPerPixel
    {
        private int _bitsPerPixel;
        private DataEncoding _masterEncoding;
        private List<int> _bitsPerPixelList;
        private readonly ServerChangeCollection<IBitsPerPixelChange> _callbackImp;
        private readonly ICoreLogicTrunk _dsTrunk;

        public PGRBitsPerPixel(ICoreLogicTrunk dsTrunk)
        {
            _dsTrunk = dsTrunk;
            if (_dsTrunk == null)
            {
                throw new InvalidOperationException("Invalid DataSource Trunk used to create the PGRBitsPerPixel");
            }

            _callbackImp = new ServerChangeCollection<IBitsPerPixelChange>();
            _masterEncoding = DataEncoding.L8;
            CalculateSupportedBitsPerPixel();
            // Starts at the highest supported depth. With the L8 default the list is {8}, so this
            // is 8.
            _bitsPerPixel = _bitsPerPixelList[_bitsPerPixelList.Count - 1];
        }

        private void CalculateSupportedBitsPerPixel()
        {
            // Encodings other than the three L16 cases add nothing. For example, L16_12 gives {8,
            // 12}.
            _bitsPerPixelList = new List<int> { 8 };
            switch (_masterEncoding)
            {
                case DataEncoding.L16_10:
                    _bitsPerPixelList.Add(10);
                    break;
                case DataEncoding.L16_12:
                    _bitsPerPixelList.Add(12);
                    break;
                case DataEncoding.L16_14:
                    _bitsPerPixelList.Add(14);
                    break;
            }
        }

        /// <summary>
        /// Write-only. Changing the encoding resets the depth to the highest supported value, for
        /// example 14 for L16_14, without notifying callbacks.
        /// </summary>
        public DataEncoding MasterEncoding
        {
            set
            {
                _masterEncoding = value;
                CalculateSupportedBitsPerPixel();
                _bitsPerPixel = _bitsPerPixelList[_bitsPerPixelList.Count - 1];
            }
        }

        public int BitsPerPixel
        {
            get { return _bitsPerPixel; }
            set
            {
                int oldBits = _bitsPerPixel;
                // The new value is stored before the frame format is reapplied, and is restored to
                // oldBits when reapplying fails.
                _bitsPerPixel = value;
                // The raw data source is looked up in the trunk by its interface name, and an
                // exception is thrown when it is absent.
                IRawDataSource ds = (IRawDataSource)_dsTrunk.GetInterfaceX(RawDataSourceInterfaces.IRawDataSource.ToString());
                if (ds == null)
                {
                    throw new InvalidOperationException("PGRBitsPerPixel unable to find raw data source in trunk");
                }
                IList<string> formatNames = ds.GetSupportedFrameFormats();
                string formatName = ds.CurrentFrameFormatName;
                bool pass;
                // A named format still in the supported list is reapplied by name. Otherwise an
                // ROI format is rebuilt from the current frame.
                if (formatNames.Contains(formatName))
                {
                    pass = ds.SetFrameFormatByName(ds.CurrentFrameFormatName);
                }
                else
                {
                    IRawFrameFormat rff = ds.CurrentFrameFormat;
                    int b = rff.BinningX;
                    // Width, height and offsets are all multiplied by BinningX, and the binning is
                    // passed on unchanged. For example, a 640-wide frame at BinningX 2 requests
                    // width 1280.
                    pass = ds.SetROIFormat(new ROIFormat(rff.Width * b, rff.Height * b, rff.OffsetX * b, rff.OffsetY * b, rff.BinningX));
                }
                if (!pass)
                {
                    _bitsPerPixel = oldBits;
                    return;
                }
                // Callbacks fire only after the format was reapplied successfully.
                lock (_callbackImp)
                    _callbackImp.CallAll((cb) => cb.BitsPerPixelChanged(this));
            }
        }

        public List<int> GetSupportedBitsPerPixel()
        {
            return _bitsPerPixelList;
        }

        #region ISupportServerChange Members

        public bool AddCallback(IServerChange callback)
        {
            // Unlike the binning class, there is no lock here. A callback of another type is
            // passed to the collection as null.
            return _callbackImp.AddCallback(callback as IBitsPerPixelChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return (_callbackImp.RemoveCallback(callback as IBitsPerPixelChange));
        }

        /// <summary>
        /// Reports both the current depth and the supported list to this one callback.
        /// </summary>
        public void EventRefresh(IServerChange yourRouter)
        {
            IBitsPerPixelChange ourCallback = yourRouter as IBitsPerPixelChange;
            if (ourCallback == null)
                return;
            ourCallback.BitsPerPixelChanged(this);
            ourCallback.SupportedBitsPerPixelChanged(this);
        }

        #endregion

        /// <summary>
        /// Sets the depth directly, without reapplying the frame format or notifying callbacks.
        /// </summary>
        public int DefaultBitsPerPixel
        {
            set
            {
                _bitsPerPixel = value;
            }
        }
    }
}
