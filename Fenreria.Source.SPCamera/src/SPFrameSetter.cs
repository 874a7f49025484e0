namespace Fenreria.Source.SPCamera
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using EvsaLix.Configuration;
    using Fenreria.Interfaces;
    using Fenreria.Interfaces.RawDataSource;
    using Fenreria.Interfaces.RawDataSource.Config;
    using Fenreria.Interfaces.SP;
    using Fenreria.Shared;
    using Fenreria.TreePattern.Interfaces;

    #endregion

    /// <summary>
    /// Specify the required raw frame format
    /// </summary>
    /// <remarks>
    /// How to use:
    /// 1) Create a new instance of SPFrameSetter
    /// 2) Specify the required frame format by setting the properties:
    ///     2.1) Height
    ///     2.2) Width
    ///     2.3) Bit Encoding
    ///     2.4) Bin Type, BIN_1x1 or BIN_n
    ///     2.5) Binning X, (defaults to 1.  If binning type == BIN_1x1, binning will automatically be set to 1)
    ///     2.6) Binning Y, (defaults to 1. If binning type == BIN_1x1, binning will automatically be set to 1)
    ///     2.7) Offset X, (default to 0)
    ///     2.8) Offset Y, (default to 0)
    /// 3) Call SetFormat to configure the camera driver API'S with the desired settings 
    /// 
    /// </remarks>
    [Serializable]
    public class SPFrameSetter : RawFrame, ISPFrameSetter
    {
        #region Private Data

        ISPAPI _camAPI = null;
        readonly ICoreLogicTrunk _spTrunk;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor for default constructor
        /// </summary>
        public SPFrameSetter(ICoreLogicTrunk trunk)
            : base(640, 480, Interfaces.DataEncoding.L8, 1, 1, Interfaces.BinType.None)
        {
            _spTrunk = trunk;
            CommonConstructor();

        }

        /// <summary>
        /// Constructor for user supplied arguments
        /// </summary>
        public SPFrameSetter(ICoreLogicTrunk trunk, int width, int height, DataEncoding bitEncoding, int binningX,
            int binningY, BinType binMode)
            : base(width, height, bitEncoding, binningX, binningY, binMode)
        {
            _spTrunk = trunk;
            CommonConstructor();

            // use the binningX and binningY and not base._binningX and _binningY because 
            // the base class nulls them if using BIN_1x1
            _binType = binMode;
            // These are reassigned after the base constructor so the binning the caller passed is
            // kept, even for BIN_1x1.
            _binningX = binningX;
            _binningY = binningY;
        }

        #endregion

        private void CommonConstructor()
        {
            // Every camera call and every lock in this class uses _camAPI, so the trunk must
            // expose the API interface as ISPAPI. Otherwise the as-cast leaves it null.
            _camAPI = _spTrunk.GetInterfaceX(SPCameraInterfaces.SP_CAMERA_API.ToString()) as ISPAPI;
        }

        /// <summary>
        /// Given an instance of IFrameSetter, deduce the required SP video mode and return it
        /// </summary>
        /// <param name="frameSetter">properly initialized instance of IFrameSetter</param>
        /// <returns>The requested SP video mode</returns>
        public SPCaptureVideoMode ConvertToVideoMode(IFrameSetter frameSetter)
        {
            // Zero serves here only to supply the enum type to Enum.Parse.
            SPCaptureVideoMode mode = 0;

            try
            {
                // The name follows the pattern SP_CAPTURE_VIDEOMODE_<width>x<height>Y<bits>. For
                // example, 640 by 480 at 8 bits gives "SP_CAPTURE_VIDEOMODE_640x480Y8". Any size
                // or depth with no matching enum member ends in the ArgumentException below, and
                // the parse error itself is discarded.
                string videoModeString = "SP_CAPTURE_VIDEOMODE_" + frameSetter.Width.ToString() + "x" + frameSetter.Height.ToString() + "Y" + frameSetter.BitsPerPixel.ToString();
                mode = (SPCaptureVideoMode)Enum.Parse(mode.GetType(), videoModeString);
            }
            catch
            {
                throw new ArgumentException("Unable to convert the provided IFrameSetter");
            }

            return mode;
        }

        /// <summary>
        /// Initialize the input of the camera
        /// </summary>
        public bool SetFormat()
        {
            // cache instances of the various interfaces
            ISPFrameRate frameRate =
                _spTrunk.GetInterfaceX(RawDataSourceInterfaces.FRAME_RATE.ToString()) as ISPFrameRate;
            IBitsPerPixel bitsPixel =
                _spTrunk.GetInterfaceX(SPCameraInterfaces.BITS_PER_PIXEL.ToString()) as IBitsPerPixel;
            IBinning binning =
                _spTrunk.GetInterfaceX(SPCameraInterfaces.BINNING.ToString()) as IBinning;

            SPCaptureVideoMode currVideoMode = 0;
            SPCaptureFrameRate currVideoFR = 0;
            SPCaptureError rc;

            bool camWasRunning = false;
            // Locking the shared API instance keeps the stop, the mode read and the mode change
            // from interleaving with other code that locks the same object.
            lock (_camAPI)
            {
                // The mode can only be changed while capture is stopped. camWasRunning records
                // whether capture must be restarted at the end.
                if (_camAPI.SPCaptureCameraStarted())
                {
                    camWasRunning = true;
                    rc = _camAPI.SPCaptureStop();
                    if (rc != SPCaptureError.ERROR_SUCCESS)
                    {
                        throw new SPAPIException("Failed call to \"SPCaptureStop()\" returned " + rc.ToString());
                    }
                }
                // The current frame rate is read before the mode change because it becomes the
                // default rate applied once the new mode is set.
                rc = _camAPI.SPCaptureGetCurrentVideoMode(ref currVideoMode, ref currVideoFR);
                if (rc != SPCaptureError.ERROR_SUCCESS)
                {
                    throw new SPAPIException("Failed call to \"SPCaptureGetCurrentVideoMode()\" returned " + rc.ToString());
                }

                // The mode is always requested at 60 fps, and the rate is then corrected through
                // the frame rate interface below.
                rc = _camAPI.SPCaptureSetCurrentVideoMode(ConvertToVideoMode(this), SPCaptureFrameRate.SP_CAPTURE_FRAMERATE_60_0);
                if (rc != SPCaptureError.ERROR_SUCCESS)
                {
                    throw new SPAPIException("Failed call to \"SPCaptureSetCurrentVideoMode()\" returned " + rc.ToString());
                }
            }

            frameRate.DefaultFrameRate = currVideoFR;
            (frameRate as IHardwareSync).SyncToHardware();
            // after the HardSync, we need to be check to see if the frame rate was set properly
            // if not, then we will set it ourselves
            double theFrameRate = 0;
            try
            {
                // If the old rate cannot be converted, theFrameRate stays 0, which the existing
                // comment treats as continuous.
                theFrameRate = frameRate.ConvertToDouble(currVideoFR);
            }
            catch
            {
                // continue on, not a big deal, will most likely be 0, which means continuous
                ;
            }

            // if the new frame rate == comtinuous, but is it supported right now?
            if (frameRate.GetSupportedFrameRates().Contains(theFrameRate))
            {
                // all is well
                frameRate.FrameRate = theFrameRate;
            }
            else
            {
                // must set a valid frame rate cause our theory wasn't correct
                List<double> rates = frameRate.GetSupportedFrameRates();
                // The last supported rate is taken when the previous one is not available. In this
                // method the list must be non-empty, because an empty list makes the index -1.
                frameRate.FrameRate = rates[rates.Count - 1]; // get the last in the list
            }

            (bitsPixel as IHardwareSync).SyncToHardware();
            (binning as IHardwareSync).SyncToHardware();

            // Capture is restarted only if it was running on entry, so a stopped camera stays
            // stopped.
            if (camWasRunning)
            {
                lock (_camAPI)
                {
                    rc = _camAPI.SPCaptureStart();
                }
                if (rc != SPCaptureError.ERROR_SUCCESS)
                {
                    throw new SPAPIException("Failed call to \"SPCaptureStart()\" returned " + rc.ToString());
                }
            }

            return true;
        }

        public bool SetCustomFormat()
        {
            ISPFrameRate frameRate =
                _spTrunk.GetInterfaceX(RawDataSourceInterfaces.FRAME_RATE.ToString()) as ISPFrameRate;
            IBitsPerPixel bitsPixel =
                _spTrunk.GetInterfaceX(SPCameraInterfaces.BITS_PER_PIXEL.ToString()) as IBitsPerPixel;
            IBinning binning =
                _spTrunk.GetInterfaceX(SPCameraInterfaces.BINNING.ToString()) as IBinning;
            ISPTrigger trigger =
                _spTrunk.GetInterfaceX(RawDataSourceInterfaces.FREERUN_TRIGGER.ToString()) as ISPTrigger;

            var validation = SPCustomValidation.SP_CAPTURE_CUSTOM_OK;
            SPCaptureVideoMode currVideoMode = 0;
            SPCaptureFrameRate currVideoFR = 0;
            bool camWasRunning = false;
            SPCaptureError rc;

            lock (_camAPI)
            {
                if (_camAPI.SPCaptureCameraStarted())
                {
                    camWasRunning = true;
                    var rce = _camAPI.SPCaptureStop();
                    if (rce != SPCaptureError.ERROR_SUCCESS)
                    {
                        throw new SPAPIException("Failed call to \"SPCaptureStop()\" returned " + rce.ToString());
                    }
                }
                rc = _camAPI.SPCaptureGetCurrentVideoMode(ref currVideoMode, ref currVideoFR);
                if (rc != SPCaptureError.ERROR_SUCCESS)
                {
                    throw new SPAPIException("Failed call to \"SPCaptureGetCurrentVideoMode()\" returned " + rc.ToString());
                }

                // Only BinningX chooses the driver binning code. Any value other than 1 is sent as
                // 2x2, and BinningY is not consulted.
                uint spBinning = (uint)(BinningX == 1 ? 0 : 1); // 0 == 1x1, 1 == 2x2;
                // Any depth other than 8 bits is sent as the 12-bit mono format.
                var spFormat = BitsPerPixel == 8 ? SPCapturePixelFormat.SP_CAPTURE_PIXEL_FORMAT_M08 : SPCapturePixelFormat.SP_CAPTURE_PIXEL_FORMAT_M12;
                rc = _camAPI.SPCaptureCheckCustomImage((uint)OffsetX, (uint)OffsetY, (uint)Width, (uint)Height, spBinning,
                    spFormat, SPCaptureFrameRate.SP_CAPTURE_FRAMERATE_CONTINUOUS, ref validation);
                if (rc != SPCaptureError.ERROR_SUCCESS)
                {
                    throw new SPAPIException("Failed call to \"SPCaptureCheckCustomImage()\" returned " + rc.ToString());
                }
                // When the region is rejected, the method returns false before anything is
                // applied.
                if (validation != SPCustomValidation.SP_CAPTURE_CUSTOM_OK)
                {
                    if (camWasRunning)
                    {
                        _camAPI.SPCaptureStart();
                    }
                    return false;
                }
            }

            // The custom image is applied with the same offsets, size, binning code and format
            // that were just validated, at the continuous frame rate.
            lock (_camAPI)
            {
                rc = _camAPI.SPCaptureSetCurrentCustomImage((uint)OffsetX, (uint)OffsetY, (uint)Width, (uint)Height,
                    (uint)(BinningX == 1 ? 0 : 1), BitsPerPixel == 8 ? SPCapturePixelFormat.SP_CAPTURE_PIXEL_FORMAT_M08 : SPCapturePixelFormat.SP_CAPTURE_PIXEL_FORMAT_M12, SPCaptureFrameRate.SP_CAPTURE_FRAMERATE_CONTINUOUS,
                    ref validation);
                if (rc != SPCaptureError.ERROR_SUCCESS)
                {
                    throw new SPAPIException("Failed call to \"SPCaptureSetCurrentCustomImage()\" returned " + rc.ToString());
                }
                if (validation != SPCustomValidation.SP_CAPTURE_CUSTOM_OK)
                {
                    throw new SPAPIException("Failed call to \"SPCaptureSetCurrentCustomImage()\" returned " + rc.ToString());
                }

                // set extra buffer bytes
                var currentState = (trigger as IPersistent)?.GetState();
                trigger.TriggerMode = SPTriggerMode.SP_TRIGGERMODE_OFF;
                trigger.TriggerIn = false;
                trigger.TriggerOut = false;
                trigger.TriggerInDelay = 0;
                trigger.TriggerOutDelay = 0;
                // lDataSize starts at 0 so that after the grab it holds only the size the driver
                // reports for this custom image.
                Fenreria.Interfaces.SP.SPCaptureImage ci = new Fenreria.Interfaces.SP.SPCaptureImage() { lDataSize = 0 };
                _camAPI.SPCaptureStart();
                _camAPI.SPCaptureGrabImage(ref ci);
                _camAPI.SPCaptureStop();
                // Extra bytes are the grabbed size minus FrameIntSize * 4. For 12-bit data the
                // reported size is first scaled by 16/12 to match 16-bit storage. For example,
                // lDataSize 1,200,000 becomes 1,600,000, and with FrameIntSize 307,200 (1,228,800
                // bytes) that leaves 371,200.
                _extraBufferBytes = BitsPerPixel == 12 ?
                    (int) (ci.lDataSize / (12.0 / 16.0) - (FrameIntSize * 4)) :
                    ci.lDataSize - (FrameIntSize * 4);

                // restore
                (trigger as IPersistent)?.SetState(currentState);

                // Binning
                binning.Binning = BinningX == 1 ? "1x1" : "2x2";
            }

            // Custom images use continuous capture as their default frame rate.
            frameRate.DefaultFrameRate = SPCaptureFrameRate.SP_CAPTURE_FRAMERATE_CONTINUOUS;
            ((IHardwareSync)frameRate).SyncToHardware();
            // after the HardSync, we need to be check to see if the frame rate was set properly
            // if not, then we will set it ourselves
            double theFrameRate = 0;
            try
            {
                theFrameRate = frameRate.ConvertToDouble(currVideoFR);
            }
            catch
            {
                // continue on, not a big deal, will most likely be 0, which means continuous
                ;
            }

            // if the new frame rate == comtinuous, but is it supported right now?
            if (frameRate.GetSupportedFrameRates().Contains(theFrameRate))
            {
                // all is well
                frameRate.FrameRate = theFrameRate;
            }
            else if (frameRate.GetSupportedFrameRates().Count > 0)
            {
                // must set a valid frame rate cause our theory wasn't correct
                List<double> rates = frameRate.GetSupportedFrameRates();
                // The last supported rate is used as a fallback. It is chosen only when the list
                // has entries, otherwise the rate is left as the hardware sync set it.
                frameRate.FrameRate = rates[rates.Count - 1]; // get the last in the list
            }

            (bitsPixel as IHardwareSync).SyncToHardware();
            (binning as IHardwareSync).SyncToHardware();
            // If the camera was stopped on entry it stays stopped. Otherwise it is restarted, and
            // a failed start throws.
            if (!camWasRunning)
            {
                return true;
            }
            {
                lock (_camAPI)
                {
                    rc = _camAPI.SPCaptureStart();
                }

                if (rc != SPCaptureError.ERROR_SUCCESS)
                {
                    throw new SPAPIException("Failed call to \"SPCaptureStart()\" returned " + rc.ToString());
                }

                return true;
            }
        }

        public bool CheckCustomFormat()
        {
            ISPFrameRate frameRate =
                _spTrunk.GetInterfaceX(RawDataSourceInterfaces.FRAME_RATE.ToString()) as ISPFrameRate;

            var validation = SPCustomValidation.SP_CAPTURE_CUSTOM_OK;
            SPCaptureVideoMode currVideoMode = 0;
            SPCaptureFrameRate currVideoFR = 0;

            var rc = _camAPI.SPCaptureGetCurrentVideoMode(ref currVideoMode, ref currVideoFR);
            if (rc != SPCaptureError.ERROR_SUCCESS)
            {
                throw new SPAPIException("Failed call to \"SPCaptureGetCurrentVideoMode()\" returned " + rc.ToString());
            }

            // This check sends 1 as the 2x2 binning code, as SetCustomFormat does. It validates
            // against the camera's current frame rate rather than continuous, and it neither stops
            // capture nor takes the API lock.
            uint spBinning = (uint)(BinningX == 1 ? 0 : 1); // 0 == 1x1, 1 == 2x2;
            SPCapturePixelFormat spFormat = BitsPerPixel == 8 ? SPCapturePixelFormat.SP_CAPTURE_PIXEL_FORMAT_M08 : SPCapturePixelFormat.SP_CAPTURE_PIXEL_FORMAT_M12;
            rc = _camAPI.SPCaptureCheckCustomImage((uint)OffsetX, (uint)OffsetY, (uint)Width, (uint)Height, spBinning, spFormat, currVideoFR, ref validation);
            if (rc != SPCaptureError.ERROR_SUCCESS)
            {
                throw new SPAPIException("Failed call to \"SPCaptureCheckCustomImage()\" returned " +
                                         rc.ToString());
            }

            // True only when the driver reports SP_CAPTURE_CUSTOM_OK.
            return validation != SPCustomValidation.SP_CAPTURE_CUSTOM_OK ? false : true;
        }

        #region Public Properties
        /// <summary>
        /// This property only stores a value and is persisted with the state. Nothing in this class
        /// limits Width by it.
        /// </summary>
        public int MaxRoiWidth
        {
            get
            {
                return _maxWidth;
            }
            set
            {
                _maxWidth = value;
            }
        }

        public int MaxRoiHeight
        {
            get
            {
                return _maxHeight;
            }
            set
            {
                _maxHeight = value;
            }
        }
        #endregion
        #region Peristance implementation

        /// <summary>
        /// All ten values are saved under the names from SPFrameSetterState, so SetState must read
        /// back the same keys and types.
        /// </summary>
        public override IPersistentStateDictionary GetState()
        {
            PersistentStateDictionary state = new PersistentStateDictionary();

            string key = SPFrameSetterState.WIDTH.ToString();
            state[key] = _width;
            key = SPFrameSetterState.HEIGHT.ToString();
            state[key] = _height;
            key = SPFrameSetterState.BITENCODING.ToString();
            state[key] = _bitEncoding;
            key = SPFrameSetterState.BINTYPE.ToString();
            state[key] = _binType;
            key = SPFrameSetterState.BINNINGX.ToString();
            state[key] = _binningX;
            key = SPFrameSetterState.BINNINGY.ToString();
            state[key] = _binningY;
            key = SPFrameSetterState.OFFSETX.ToString();
            state[key] = _offsetX;
            key = SPFrameSetterState.OFFSETY.ToString();
            state[key] = _offsetY;
            key = SPFrameSetterState.MAXROIWIDTH.ToString();
            state[key] = _maxWidth;
            key = SPFrameSetterState.MAXROIHEIGHT.ToString();
            state[key] = _maxHeight;
            return state;
        }

        /// <summary>
        /// A missing key leaves its field unchanged. If a stored value does not cast to its type,
        /// the exception is swallowed. Keys applied before it keep their new values and the
        /// remaining keys are skipped.
        /// </summary>
        public override void SetState(IPersistentStateDictionary nodes)
        {
            try
            {
                if (nodes.ContainsKey(SPFrameSetterState.WIDTH.ToString()))
                {
                    _width = (int)nodes[SPFrameSetterState.WIDTH.ToString()];
                }
                if (nodes.ContainsKey(SPFrameSetterState.HEIGHT.ToString()))
                {
                    _height = (int)nodes[SPFrameSetterState.HEIGHT.ToString()];
                }
                if (nodes.ContainsKey(SPFrameSetterState.BITENCODING.ToString()))
                {
                    _bitEncoding = (DataEncoding)nodes[SPFrameSetterState.BITENCODING.ToString()];
                }
                if (nodes.ContainsKey(SPFrameSetterState.BINTYPE.ToString()))
                {
                    _binType = (BinType)nodes[SPFrameSetterState.BINTYPE.ToString()];
                }
                if (nodes.ContainsKey(SPFrameSetterState.BINNINGX.ToString()))
                {
                    _binningX = (int)nodes[SPFrameSetterState.BINNINGX.ToString()];
                }
                if (nodes.ContainsKey(SPFrameSetterState.BINNINGY.ToString()))
                {
                    _binningY = (int)nodes[SPFrameSetterState.BINNINGY.ToString()];
                }
                if (nodes.ContainsKey(SPFrameSetterState.OFFSETX.ToString()))
                {
                    // Offsets and the maximum ROI size are restored through their properties,
                    // while the earlier values are written straight to the fields.
                    OffsetX = (int)nodes[SPFrameSetterState.OFFSETX.ToString()];
                }
                if (nodes.ContainsKey(SPFrameSetterState.OFFSETY.ToString()))
                {
                    OffsetY = (int)nodes[SPFrameSetterState.OFFSETY.ToString()];
                }
                if (nodes.ContainsKey(SPFrameSetterState.MAXROIWIDTH.ToString()))
                {
                    MaxRoiWidth = (int)nodes[SPFrameSetterState.MAXROIWIDTH.ToString()];
                }
                if (nodes.ContainsKey(SPFrameSetterState.MAXROIHEIGHT.ToString()))
                {
                    MaxRoiHeight = (int)nodes[SPFrameSetterState.MAXROIHEIGHT.ToString()];
                }
            }
            catch
            {
                ;
            }
        }
        #endregion
    }
}
