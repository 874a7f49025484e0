/*
 * Keeps the camera frame rate in step with the current video format and notifies listeners when it
 * changes. SetFormat stores the format, reads a rate-inquiry bitmask from the camera and rebuilds
 * the supported-rate list. It then snaps the current rate onto that list and writes it back
 * through the FrameRate setter. For the custom video mode, the list instead holds one rate derived
 * from the minimum exposure. The setter writes the matching rate code to the camera register and
 * calls every registered callback. GetState and SetState persist the rate under a single key.
 */
using EvsaLix.Configuration;
using Fenreria.Interfaces;
using Fenreria.Interfaces.PGRCamera;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Fenreria.Source.PGRCamera
{
    /// <summary>
    /// FlyCapture2-specific implementation of <see cref="IFrameRate"/>
    /// </summary>
    public class PGRFrameRate : SingletonRefObject, IPGRFrameRate
    {
        readonly ICoreLogicTrunk _pgrCoreLogicTrunk;
        readonly IPGRAPI _pgrCamAPI;

        protected System.Collections.Hashtable _supportInterfaceDict;
        /// <summary>
        /// Supported frame rates for the current video mode
        /// List is built on SetFormat then frame rate is clamped to this list on frame rate selection
        /// </summary>
        private List<Double> _frameRateList = new List<Double>();

        FlyCaptureVideoMode _videoMode;
        UInt32 _rawVideoFormat;
        UInt32 _rawVideoMode;
        UInt32 _frameRateBitMask;
        Double _frameRate;

        protected ServerChangeCollection<IFrameRateChange> _callbacks;

        public PGRFrameRate(ICoreLogicTrunk trunk)
        {
            _pgrCoreLogicTrunk = trunk;
            _pgrCoreLogicTrunk.GetInterfaceX(RawDataSourceInterfaces.IRawDataSource.ToString());
            _pgrCamAPI = _pgrCoreLogicTrunk.GetInterfaceX(PGRInterfaces.PGR_CAMERA_API.ToString()) as IPGRAPI;
            _callbacks = new ServerChangeCollection<IFrameRateChange>();
        }

        /// <summary>
        /// Fetched from the trunk on every access rather than cached, so each call uses whatever
        /// context the trunk currently holds.
        /// </summary>
        IntPtr FlyCaptureContext
        {
            get { return (IntPtr)_pgrCoreLogicTrunk.GetInterfaceX(PGRInterfaces.FLYCAPTURE_CONTEXT.ToString()); }
        }

        public void SetFormat(IPGRFrameFormat pgrFrameFormat)
        {
            _videoMode = pgrFrameFormat.VideoMode;
            _rawVideoFormat = pgrFrameFormat.RawVideoFormat;
            _rawVideoMode = pgrFrameFormat.RawVideoMode;

            // Reset first so the custom mode, which skips the register read, never keeps a bitmask
            // from an earlier format.
            _frameRateBitMask = 0;
            if (_videoMode != FlyCaptureVideoMode.FLYCAPTURE_VIDEOMODE_CUSTOM)
            {
                // Each format has a 0x20-byte block of registers, with four bytes per mode; for
                // example, format 1 and mode 2 read from V_RATE_INQ_0_0 + 0x28.
                uint offset = PGRDef.V_RATE_INQ_0_0 + _rawVideoFormat * 0x20 + _rawVideoMode * 4;
                _pgrCamAPI.FlycaptureGetCameraRegister(FlyCaptureContext, offset, out _frameRateBitMask);
            }

            CalculateSupportedFrameRates();

            // This is the rate chosen under the previous format.
            double fr = FrameRate;
            if(_frameRateList.Count > 0 && !_frameRateList.Contains(fr))
            {
                // Any rate not in the list becomes the first entry if it is below it, and
                // otherwise the last entry; for example, with {7.5, 15, 30}, 2 becomes 7.5 while
                // both 20 and 100 become 30.
                fr = fr < _frameRateList[0] ? _frameRateList[0] : _frameRateList[_frameRateList.Count - 1];
            }
            FrameRate = fr;
        }

        void CalculateSupportedFrameRates()
        {
            // Clearing before replacing means a caller still holding the old list from
            // GetSupportedFrameRates sees it emptied.
            _frameRateList.Clear();
            if (_videoMode != FlyCaptureVideoMode.FLYCAPTURE_VIDEOMODE_CUSTOM)
            {
                int packetSize = 0;
                FlyCaptureBusSpeed busSpeed;
                _pgrCamAPI.FlycaptureGetBusSpeed(FlyCaptureContext, out _, out busSpeed);
                // A speed not listed here leaves packetSize at 0, so every rate with a nonzero
                // packet size is rejected below.
                switch (busSpeed)
                {
                    case FlyCaptureBusSpeed.FLYCAPTURE_S200:
                        packetSize = 1024;
                        break;
                    case FlyCaptureBusSpeed.FLYCAPTURE_S400:
                        packetSize = 2048;
                        break;
                    case FlyCaptureBusSpeed.FLYCAPTURE_S800:
                        packetSize = 4096;
                        break;
                    case FlyCaptureBusSpeed.FLYCAPTURE_S1600:
                        packetSize = 8192;
                        break;
                    case FlyCaptureBusSpeed.FLYCAPTURE_S3200:
                        packetSize = 16384;
                        break;
                }

                _frameRateList = new List<double>();
                FlyCaptureFrameRateGetPacketInfo getInfo = FlyCaptureFrameRateGetPacketInfo.FLYCAPTURE_FRAMERATE_1_875;
                double rate = 1.875;
                // The scan starts at bit 31, which pairs with 1.875; each step moves one bit lower
                // and doubles the rate, so bit 30 is 3.75 and bit 24 is 240.
                uint rateBit = 1u << 31;
                // _1P875 .. _240P000 + _120P000_1P875
                for (int i = 0; i < 32; ++i)
                {
                    if ((rateBit & _frameRateBitMask) != 0)
                    {
                        if(getInfo == FlyCaptureFrameRateGetPacketInfo.FLYCAPTURE_FRAMERATE_UNUSED)
                        {
                            // Need "120P000_1P875" instead of "120P000" here
                            getInfo++;
                        }
                        _pgrCamAPI.FlycaptureGetPacketInfo(FlyCaptureContext, _videoMode, getInfo, out FlyCapturePacketInfo info);
                        // A rate counts as supported only if its largest packet fits the packet
                        // size allowed by the bus speed.
                        if (info.uiMaxSizeBytes <= packetSize)
                        {
                            _frameRateList.Add(rate);
                        }
                    }
                    rateBit >>= 1;
                    rate *= 2;
                    // The rate and the packet-info enum advance on every pass, even for clear
                    // bits, so the bit position, rate and enum value stay aligned.
                    getInfo++;
                }
            }
            else
            {
                IEGB frameRateModel = _pgrCoreLogicTrunk.GetInterfaceX(RawDataSourceInterfaces.EGB.ToString()) as IEGB;
                frameRateModel.GetExposureRange(out _, out double eMin, out double eMax, out string msg);
                // The result is truncated to two decimals; for example, eMin = 30 gives 100000 /
                // 30 = 3333.33, which becomes 3333 and then 33.33.
                var v = (int)(100000.0 / eMin) / 100.0;
                _frameRateList.Add(v);
            }
        }

        #region IFrameRate

        /// <summary>
        /// FrameRateOn and GetFrameRateRange always throw, so callers must not rely on them for
        /// this camera.
        /// </summary>
        public bool FrameRateOn
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public double FrameRate
        {
            get
            {
                return _frameRate;
            }
            set
            {
                // A locked rate returns before storing anything and without notifying callbacks.
                if (FrameRateLock)
                {
                    return;
                }

                // In the custom mode, _frameRate is never assigned here, so the getter keeps the
                // old value, although callbacks still fire.
                if (_videoMode != FlyCaptureVideoMode.FLYCAPTURE_VIDEOMODE_CUSTOM)
                {
                    // This locks the same object as AddCallback and RemoveCallback, but CallAll
                    // below runs outside the lock.
                    lock (_callbacks)
                    {
                        foreach (_FlyCaptureFrameRateStruct f in _FlyCaptureFrameRate)
                        {
                            // The value must equal a table entry exactly for the register to be
                            // written; otherwise the loop still leaves _frameRate set to the
                            // value.
                            if (value == f.Framerate)
                            {
                                _frameRate = value;
                                // The rate's enum value is placed in the register's top three
                                // bits.
                                uint rateBit = (uint)f.FlyCaptureFrameRate << 29;
                                _pgrCamAPI.FlycaptureSetCameraRegister(FlyCaptureContext, PGRDef.CURRENT_FRAME_RATE, rateBit);
                                break;
                            }
                            _frameRate = value;
                        }
                    }
                }

                _callbacks.CallAll(cb => cb.FrameRateChanged(this));
            }
        }

        public bool FrameRateLock { get; set; }

        public List<double> GetSupportedFrameRates()
        {
            // This returns the field itself, not a copy.
            return _frameRateList;
        }

        public void GetFrameRateRange(out double iMin, out double iMax, out double iDefault)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// These are the only eight rates whose codes the FrameRate setter can write to the camera.
        /// </summary>
        readonly _FlyCaptureFrameRateStruct[] _FlyCaptureFrameRate = new _FlyCaptureFrameRateStruct[] {
            new _FlyCaptureFrameRateStruct(FlyCaptureFrameRate.FLYCAPTURE_FRAMERATE_1_875,   1.875),
            new _FlyCaptureFrameRateStruct(FlyCaptureFrameRate.FLYCAPTURE_FRAMERATE_3_75,    3.75),
            new _FlyCaptureFrameRateStruct(FlyCaptureFrameRate.FLYCAPTURE_FRAMERATE_7_5,     7.5),
            new _FlyCaptureFrameRateStruct(FlyCaptureFrameRate.FLYCAPTURE_FRAMERATE_15,      15),
            new _FlyCaptureFrameRateStruct(FlyCaptureFrameRate.FLYCAPTURE_FRAMERATE_30,      30),
            new _FlyCaptureFrameRateStruct(FlyCaptureFrameRate.FLYCAPTURE_FRAMERATE_60,      60),
            new _FlyCaptureFrameRateStruct(FlyCaptureFrameRate.FLYCAPTURE_FRAMERATE_120,     120),
            new _FlyCaptureFrameRateStruct(FlyCaptureFrameRate.FLYCAPTURE_FRAMERATE_240,     240),
        };




        struct _FlyCaptureFrameRateStruct
        {
            public readonly FlyCaptureFrameRate FlyCaptureFrameRate;
            public readonly double Framerate;
            public _FlyCaptureFrameRateStruct(FlyCaptureFrameRate f, double r)
            {
                FlyCaptureFrameRate = f; Framerate = r;
            }
        };

        #endregion
        #region IServerCallback

        public bool AddCallback(IServerChange callback)
        {

            lock (_callbacks)
            {
                return _callbacks.AddCallback(callback as IFrameRateChange);
            }
        }

        public bool RemoveCallback(IServerChange callback)
        {
            lock (_callbacks)
            {
                return _callbacks.RemoveCallback(callback as IFrameRateChange);
            }
        }

        /// <summary>
        /// This notifies only the given router, and does nothing if it is not an IFrameRateChange.
        /// </summary>
        public void EventRefresh(IServerChange yourRouter)
        {
            (yourRouter as IFrameRateChange)?.FrameRateChanged(this);
        }

        #endregion
        #region IPersistant

        public IPersistentStateDictionary GetState()
        {
            PersistentStateDictionary states = new PersistentStateDictionary();

            string key = PGRFrameRateState.FRAMERATE.ToString();
            states[key] = FrameRate;

            return states;
        }

        /// <summary>
        /// A missing key or a value that cannot be converted is swallowed, leaving the rate
        /// unchanged; a valid value goes through the setter, so the lock, register write and
        /// callbacks all apply.
        /// </summary>
        public void SetState(IPersistentStateDictionary nodes)
        {

            try
            {
                FrameRate = Convert.ToDouble(nodes[PGRFrameRateState.FRAMERATE.ToString()]);
            }
            catch { }
        }

        #endregion
    }
}
