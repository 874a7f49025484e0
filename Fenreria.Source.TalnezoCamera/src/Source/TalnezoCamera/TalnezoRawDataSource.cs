using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Talnezo.Xeneth;
using Fenreria.DataSource;
using Fenreria.Interfaces;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.Talnezo;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces.DataSource;


namespace Fenreria.Source.TalnezoCamera
{
    public class TalnezoRawDataSource : RawDataSourceBase, 
        ITalnezoRawDataSource, IHardwareSync, ITalnezoRawCapture, EvsaLix.Configuration.IPersistent
    {
        private readonly ITalnezoAPI _talnezoAPI;
        private ITalnezoExControl _talnezoExControl;

        private readonly ServerChangeCollection<IRawDataSourceChange> _frameFormatCallbacks;
        private readonly ServerChangeCollection<IRawDataSourceLicenseChange> _licenseCallbacks;

        private IDictionary<UInt16, TalnezoCameraMetrics> _metricList;
        private UInt16 _productID = 0;
        private UInt32 _deviceNumber = 0;

        private IFrameSetter _currentFrameFormat;
        private readonly IDictionary<string, IFrameSetter> _supportedFormats;
        
        private string _licensingMsg = String.Empty;

        private char[] _license = new char[8];

        private XErrorCodes _error = XErrorCodes.XEN_API_OK;

        private IEGB _egb;
        private ITrigger _trigger;
        private IBitsPerPixel _bitsPerPixel;
        private IFrameRate _frameRate;
        private IBinning _binning;

        private UInt64 _currentSequenceID = 1;

        private readonly HiPerfTimer _hiPerfTimerObj = new HiPerfTimer();
        private DateTime _baseTime;

        private IFrameSetter _customFormat;

        private double _pixelScaleX = 30.0;
        private double _pixelScaleY = 30.0;

        private bool _disconnectPreviouslyCalled;
        private readonly object _connectionLock = new object();
        private USBDetector _usbWatcher;
	    private IDSInfo _lastDsInfo;
        private bool _isCapturing;

        public TalnezoRawDataSource(ICoreLogicTrunk trunk) : base(trunk)
        {
            // Get the talnezo camera API interface from the Trunk.
            _talnezoAPI =
                (_dsTrunk.GetInterfaceX(TalnezoCameraInterfaces.TALNEZO_API.ToString()) as ITalnezoAPI);

            _frameFormatCallbacks = new ServerChangeCollection<IRawDataSourceChange>();
            _licenseCallbacks = new ServerChangeCollection<IRawDataSourceLicenseChange>();

            // Create Supported Format Dictionary
            _supportedFormats = new Dictionary<string, IFrameSetter>();

            trunk.AddInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString(), this);
        }
        private static DataEncoding ConvertBPPtoEncoding(byte bpp)
        {
            DataEncoding dataEncoding;
            switch (bpp)
            {
                case 12:
                    dataEncoding = DataEncoding.L16_12;
                    break;
                case 14:
                    dataEncoding = DataEncoding.L16_14;
                    break;
                case 16:
                    dataEncoding = DataEncoding.L16;
                    break;
                default:
                    // Only 12, 14 and 16 bits per pixel are mapped; any other depth throws, which
                    // aborts the connect in progress because SyncToHardware calls this during
                    // ConnectToCamera.
                    throw new ArgumentException("Unexpected camera bpp format encountered in TalnezoRawDataSource.ConvertBPPtoEncoding()");
            }
            return dataEncoding;
        }
        public ushort ProductID { get { return _productID; } }
        public IFrameSetter GetCustomFormat()
        {
            return _customFormat;
        }
        public string MCUVersion
        {
            get 
            {
                TalnezoCameraMetrics m = _metricList[_productID];
                return m.TempChipType.ToString();
            }
        }
        public string FPGAVersion
        {
            get
            {
                TalnezoCameraMetrics m = _metricList[_productID];
                return m.TTBFileName;
            }
        }

        #region IRawDataSource Members

        public override bool Connect(IDSInfo dsInfo)
        {
                // Open the talnezo camera.
                ConnectToCamera(dsInfo);

				// The detector watches one fixed USB vendor and product pair. Each Connect call
				// creates a new detector and does not dispose the previous one.
				_usbWatcher = new USBDetector(6945, 33040);
				_usbWatcher.DevicePluggedIn += WhenDeviceIsPluggedIn;
				_usbWatcher.DeviceUnplugged += WhenDeviceIsUnplugged;

                // Success means a camera with the requested serial number was opened and
                // initialised; ConnectToCamera swallows its own exceptions, so a failure shows
                // only as a false result here.
                return _currentDSInfo != null && _currentDSInfo.SerialNumber == dsInfo.SerialNumber;
        }
        public override bool Connect(string uDSSerial)
        {
                // After Disconnect this overload refuses to reconnect; the IDSInfo overload does
                // not check this flag.
                if (_disconnectPreviouslyCalled) return false;
                // Open the talnezo camera.
                ConnectToCamera(uDSSerial);

				_usbWatcher = new USBDetector(6945, 33040);
				_usbWatcher.DevicePluggedIn += WhenDeviceIsPluggedIn;
				_usbWatcher.DeviceUnplugged += WhenDeviceIsUnplugged;

                return _currentDSInfo != null && _currentDSInfo.SerialNumber == uDSSerial;
        }

		private void WhenDeviceIsUnplugged(object sender, EventArgs e)
		{
			// The event fires for any matching USB device, so the camera is dropped only if its
			// own serial number is no longer enumerated; unplugging a second camera of the same
			// type changes nothing.
			if (!_isOnline) return;
			if (FindAttachedCameras().Any(info => info.SerialNumber == _currentDSInfo.SerialNumber)) return;

			// The last camera info is kept so a later plug-in event can reopen the same camera by
			// its serial number.
			_lastDsInfo = _currentDSInfo;
			DisconnectFromCamera();
			// Listeners are told only after the online flag is cleared, so a listener that queries
			// the source sees it as offline.
			_isOnline = false;
			// Reset callbacks to CameraOnlineChanged
			_frameFormatCallbacks.CallAll(delegate(IRawDataSourceChange cb)
			{
				cb.CameraOnlineChanged(this);
			});
		}

		private void WhenDeviceIsPluggedIn(object sender, EventArgs e)
		{
			if (_isOnline) return;
			// A plug-in event with no camera previously lost, for example a second camera being
			// attached, is ignored.
			if (_lastDsInfo == null) return;
			if (ConnectToCamera(_lastDsInfo))
			{
				// Cleared only on a successful reconnect, so a failed attempt is retried on the
				// next plug-in event.
				_lastDsInfo = null;

				// After replug the camera has lost its NUC data, so the previously loaded NUC file
				// is loaded again when one is known.
				if (!string.IsNullOrEmpty(_talnezoExControl.NUCFileName))
				{
					_talnezoExControl.KeepSettingsOnNUCLoad = false;
					_talnezoExControl.LoadNUCFile();
					_talnezoExControl.KeepSettingsOnNUCLoad = false;
				}

				// SyncToHardware inside ConnectToCamera has already set this flag; setting it
				// again here keeps the order of state before notification explicit.
				_isOnline = true;
				// Reset callbacks to CameraOnlineChanged
				_frameFormatCallbacks.CallAll(delegate(IRawDataSourceChange cb)
				{
					cb.CameraOnlineChanged(this);
				});
			}
		}

        private bool ConnectToCamera(IDSInfo dsInfo)
        {
            try
            {
                // Cleared first so that a failure anywhere below leaves the source marked as not
                // connected; InitializeTalnezoCamera sets it again only after the camera reports it
                // is initialised.
                _currentDSInfo = null;

                InitializeTalnezoCamera(dsInfo);
                // This must follow the camera initialisation: SyncToHardware reads width, height
                // and bit depth from the open camera and returns early while the current info is
                // null.
                SyncToHardware();
                // The licence is read from isolated storage under a file name built from the model
                // and serial number, so the current info must already be set.
                GetCameraLicense();
                return true;
            }
            catch (Exception)
            {
            }
            // Every failure, including an unsupported model or an initialisation timeout, ends up
            // here as false.
            return false;
        }
        private bool ConnectToCamera(string uDSSerial)
        {
            foreach (IDSInfo info in FindAttachedCameras())
            {
                if (info.SerialNumber == uDSSerial)
                {
                    return ConnectToCamera(info);
                }
            }
            return false;
        }
        /// <summary>
        /// With no enumerator registered in the trunk an empty list is returned, so connecting by
        /// serial number fails and an unplug event always disconnects the camera.
        /// </summary>
        private IList<IDSInfo> FindAttachedCameras()
        {
            IRawDataSourceEnumerator enumerator = _dsTrunk.GetInterfaceX("ENUMERATOR") as IRawDataSourceEnumerator;
            if (enumerator != null)
            {
                return enumerator.EnumerateDataSources();
            }
            return new List<IDSInfo>();
        }
        private void InitializeTalnezoCamera(IDSInfo dsInfo)
        {
            // Connect to the Talnezo camera.
            _error = XErrorCodes.XEN_API_OK;
            // The device index is reset so that the scan always starts again from device 0.
            UInt32 serialNumber = 0;
            _deviceNumber = 0;

            // Set the exposure box.  This will allow you to access Exposure and Gain values
            _talnezoExControl = _dsTrunk.GetInterfaceX(TalnezoCameraInterfaces.TALNEZO_EXCONTROL.ToString()) as ITalnezoExControl;

            // metric list needs to get initialized regardless because it is a convinience interface
            // to get camera configuration settings.
            if (_metricList == null) _metricList = _talnezoAPI.CameraMetricsList;

            // Devices are scanned in index order until SystemInfo returns an error, which ends the
            // loop when no device is left. If no serial number matches, the current info stays
            // null.
            while (_error == XErrorCodes.XEN_API_OK)
            {                
                // Get the product ID and make sure it is the correct camera.
                _error = _talnezoAPI.SystemInfo(_deviceNumber, ref _productID, ref serialNumber);

                // The serial number from the hardware is compared as its decimal string with the
                // serial number in the info.
                if (serialNumber.ToString() == dsInfo.SerialNumber)
                {
                    // Open the camera.
                    if (!_talnezoAPI.OpenCamera(_deviceNumber))
                        throw new TalnezoCameraException(
                            "Failed to OpenCamera() on Camera: " + dsInfo.ToString());

                    _dsTrunk.AddInterfaceX(
                        TalnezoCameraInterfaces.TALNEZO_SERIAL_NUMBER.ToString(),
                        dsInfo.SerialNumber);

                    // The model string is tested in this order, so a model containing both "XEVA"
                    // and "CL" is handled as XEVA.
                    if (dsInfo.ModelNumber.Contains("XEVA"))
                    {
                        // Turn on the fan on the XEVA camera
                        _talnezoAPI.SetFan(true);                                            
						_dsTrunk.AddInterfaceX(TalnezoCameraInterfaces.XENETH_INTERFACE.ToString(), new TalnezoXEVA(_dsTrunk));
                    }
                    else if (dsInfo.ModelNumber.Contains("CL"))
                    {
                        _talnezoAPI.SetFan(true);
						_dsTrunk.AddInterfaceX(TalnezoCameraInterfaces.XENETH_INTERFACE.ToString(), new TalnezoCL(_dsTrunk));
                    }
                    else if (dsInfo.ModelNumber.Contains("XS"))
                    {
						_dsTrunk.AddInterfaceX(TalnezoCameraInterfaces.XENETH_INTERFACE.ToString(), new TalnezoXS(_dsTrunk));
                    }
                    else
                    {
                        throw new TalnezoCameraException(
                           "InitializeXenCamera() method can only handle XEVA or XS or CL cameras: " + dsInfo.ToString() +
                           "are not supported");
                    }

                    _talnezoAPI.SetCaptureMode(CaptureMode.Continuous);

                    // Verify we are initialized before we move on.
                    int count = 0;
                    // Initialisation is polled up to 10 times at 500 ms, about 5 seconds at most,
                    // before it is treated as timed out.
                    while (!_talnezoAPI.IsInitialized && count < 10)
                    {
                        Thread.Sleep(500);
                        count++;
                    }

                    // A count of 10 means the wait timed out; the camera stays open, but the
                    // current info stays null, so the connect reports failure.
                    if (count < 10)
                    {
                        _currentDSInfo = dsInfo;
                        break;
                    }

                    // Camera timed out during initialize.  Display error message and exit loop.
                    IServerMessage message =
                        _dsTrunk.GetInterfaceX(TalnezoCameraInterfaces.TALNEZO_SERVER_MESSAGE.ToString()) as IServerMessage;

                    // The shared message object is locked so the four properties are set together
                    // before it is shown.
                    lock (message)
                    {
                        message.Caption = "Talnezo Camera Error";
                        message.Message = "Talnezo camera initialization timed out!";
                        message.MessageSender = this;
                        message.ShowMessage = true;
                    }
                    break;
                }
                _deviceNumber++;
            }
        }
        public override void Disconnect()
        {
            // Disconnect runs once; later calls, and calls made while no camera is connected, do
            // nothing.
            if (_disconnectPreviouslyCalled || _currentDSInfo == null) return;

            _disconnectPreviouslyCalled = true;

            try
            {
                DisconnectFromCamera();
            }
            finally
            {
				if (_usbWatcher != null)
					_usbWatcher.Dispose();

				_usbWatcher = null;
            }
        }

        private void DisconnectFromCamera()
        {
            // An uninitialised API has nothing to close.
            if (_talnezoAPI.IsInitialized == false) return;

            try
            {
                // turn off the camera if needed
                if (_talnezoAPI.IsCapturing)
                {
                    _talnezoAPI.StopCapture();
                }
            }
            catch (XenethException)
            {
            }

            try
            {
                // DataSourceInfo reads the current info, which must still be set here; it is
                // cleared only in the finally block below.
                if (DataSourceInfo.ModelNumber.Contains("XEVA"))
                {
                    _talnezoAPI.SetFan(false);
                }
            }
            catch (XenethException)
            {
            }
            finally
            {
                try
                {
                    // The camera is closed even when stopping capture or turning off the fan
                    // failed.
                    _talnezoAPI.CloseCamera();
                }
                catch (XenethException)
                {
                }

                // Reset the current info field to null.
                _currentDSInfo = null;
            }
        }

        /// <summary>
        /// Gets a default list of the supported frame formats. This list currently
        /// contains:
        ///     Standard Full Frame 
        ///     Half Size (Physical Size)
        ///     High-Res
        ///     SXGA
        ///     Quarter-Size (Physical Size)
        /// However, it is only updated when SyncToHardware() is called. Therefore, it 
        /// might not accurately reflect the current supported format types
        /// </summary>
        /// <returns>IList of the default supported frame formats</returns>
        public override IList<string> GetSupportedFrameFormats()
        {
            IList<string> formatList = new List<string>();
            foreach(string key in _supportedFormats.Keys)
            {
                formatList.Add(key);
            }
            return formatList;
        }

        /// <summary>
        /// Sets the default supported frame formats.  These options currently include:
        /// """Full Frame Physical, Half Size, 1280 X 1024, 1024 x 1024, 1/4 Size
        /// WARNING:  Calling this method may change the information returned by
        /// the IRawDataSource.CameraMetrics property because they have a very high
        /// coupling factor.
        /// </summary>
        /// <param name="strFormatName">Name of the desired frame format as
        /// defined by the IRawDataSource.GetCameraMetrics</param>
        /// <returns>true if the format was sucessfully set.  Otherwise, false </returns>
        public override bool SetFrameFormatByName(string strFormatName)
        {
            // An unknown name changes nothing and sends no events.
            if (_supportedFormats.ContainsKey(strFormatName) == false)
            {
                return false;
            }

            // Fire the format pre-changed event. 
            _frameFormatCallbacks.CallAll(delegate(IRawDataSourceChange cb)
            {
                cb.FrameFormatPreChanged(this);
            });

            // The pre-change event goes out before the switch. The changed and post-changed events
            // are sent even when SetFormat fails, so listeners must read the returned result or
            // the current format themselves.
            _currentFrameFormat = _supportedFormats[strFormatName];
            bool result = _currentFrameFormat.SetFormat();

            // Fire the format changed event.
            _frameFormatCallbacks.CallAll(delegate(IRawDataSourceChange cb)
            {
                cb.FrameFormatChanged(this);
            });

            // Fire the frame post-changed event.
            _frameFormatCallbacks.CallAll(delegate(IRawDataSourceChange cb)
            {
                cb.FrameFormatPostChanged(this);
            });

            return result;
        }


        /// <summary>
        /// Adds a new format to the list of supported formats.
        /// WARNING: This format should never be passed to anyone excep
        /// IWindowManager.AddObserveWimdow()
        /// BG2 - Use this method when the user does freeform ROIing - AddROIFrameFormat
        /// </summary>
        /// <param name="frameFormatMetric">A new format to be ADDED to the 
        /// source camera's list of supported camera formats.</param>
        /// <returns>true if the format was sucessfully added</returns>
        public override bool AddCustomFrameFormat(Object frameFormatMetric)
        {
            // Anything that is not an IRawFrameFormat is rejected without changing the list.
            if (frameFormatMetric is IRawFrameFormat == false) return false;

            IRawFrameFormat frameFormat = (IRawFrameFormat)frameFormatMetric;

            //Get the offsets
            int tempOffsetX = frameFormat.OffsetX;
            int tempOffsetY = frameFormat.OffsetY;


            // The old custom format is kept so it can be seen below whether the camera was using
            // it.
            IFrameSetter saveCustomFormat = _customFormat;
            if (_supportedFormats.ContainsKey(Properties.Resources.CustomROI))
            {
                // Only one custom ROI format exists at a time; adding a new one replaces the old
                // entry.
                _supportedFormats.Remove(Properties.Resources.CustomROI);
            }
            // Silly Syntax to accomidate talnezo frame format classes.
           frameFormat = new TalnezoFrameSetter(
           		    _dsTrunk,
                    frameFormat.Width,
                    frameFormat.Height,
                    frameFormat.BitEncoding, _productID)
                    { OffsetX = tempOffsetX, OffsetY = tempOffsetY };

                ((ITalnezoFrameSetter)frameFormat).MaxRoiWidth = _customFormat.MaxWidth;
                ((ITalnezoFrameSetter)frameFormat).MaxRoiHeight = _customFormat.MaxHeight;
            _supportedFormats.Add(Properties.Resources.CustomROI, (IFrameSetter)frameFormat);
            _customFormat = frameFormat as ITalnezoFrameSetter;

            // Try to set the new format in case this is the first time making the format
            // If the format already exisited, reset it.
            bool formatResult = true;
            // The new ROI is applied at once only if the old custom format was the current one;
            // otherwise it is just stored for later selection.
            if (_currentFrameFormat == saveCustomFormat)
            {
                formatResult = SetFrameFormatByName(Properties.Resources.CustomROI);
            }

            if (formatResult == false)
            {
                return false;
            }
            
            return true;
        }
        
        /// <summary>
        /// Removes the desired frame format from the _supportedFormat
        /// dictionary. The dictionary is indexed by the name of the frame format.
        /// The default support frame format name list currently includes: """
        /// "Quarter-Size" "Half Size" "Full Frame" "1280 x 1024" "1024 x 1024"
        /// </summary>
        /// <param name="strFormatName">The name of the desired frame format to
        /// be removed</param>
        /// <returns>true if the format was sucessfully removed. Otherwise, false</returns>
        public override bool RemoveFrameFormatByName(string strFormatName)
        {
            //if the main.exe tell us to disable ROI Windows, reset ROI to default
            // go ahead and delete the format from our supported format, do not need to send out a msg box
            if (strFormatName != this.CurrentFrameFormatName)
            {
                // The format in use is never removed, and an unknown name returns false.
                if (_supportedFormats.ContainsKey(strFormatName))
                {
                    _supportedFormats.Remove(strFormatName);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Gets the current frame format as defined by Talnezo.Xeneth
        /// </summary>
        /// <value>The current frame format.</value>
        /// <returns>As defined by the Talnezo.Xeneth.IXenethFrameSetter</returns>
        public override IRawFrameFormat CurrentFrameFormat {
            get { return _currentFrameFormat; }
        }
        /// <summary>
        /// Gets the current name of the current frame format.
        /// </summary>
        /// <value>The name of the current frame format.</value>
        /// <returns>As defined by the Talnezo.Xeneth.IXenethFrameSetter</returns>
        public override string CurrentFrameFormatName {
            // The format's ToString value is also its key in the supported format list.
            get { return _currentFrameFormat.ToString(); }
        }

        public override IDSInfo DataSourceInfo
        {
            get
            {
                // A new copy is returned on each call; reading this while no camera is connected
                // throws because the current info is null.
                IDSInfo info = new DataSourceInfo(_currentDSInfo.MachineName,
                                                  _currentDSInfo.DataSourceName,
                                                  _currentDSInfo.SerialNumber,
                                                  _currentDSInfo.FileName,
                                                  _currentDSInfo.ModelNumber);
                return info;
            }
        }

        public override double Gamma
        {
            set
            {
                if (_gamma != value)
                {
                    // Values outside 0.1 to 10 are silently ignored. The callbacks fire only for a
                    // real change.
                    if (value >= 0.1 && value <= 10)
                    {
                        _gamma = value;
                        // Notify all registered callback objects of the gamma change.
                        lock (_gammaCallbacks)
                        {
                            _gammaCallbacks.CallAll(delegate(IGammaChange cb)
                            {
                                cb.GammaChanged(this);
                            });
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Calibrates the camera based on matching the current light intensty
        /// with a value between 0..255. Calibration may be needed to correct
        /// dead pixels.
        /// </summary>
        /// <returns>true if the camera was sucessfully calibrated.
        ///otherwise false.</returns>
        public override bool CalibrateCamera()
        {
            return true;
        }

        #endregion

        #region IHardwareSync Members

        public void SyncToHardware()
        {
            // Get the hardware interface controls
            _egb = _dsTrunk.GetInterfaceX(RawDataSourceInterfaces.EGB.ToString()) as IEGB;
            _trigger = _dsTrunk.GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString()) as ITrigger;
            _bitsPerPixel = _dsTrunk.GetInterfaceX(RawDataSourceInterfaces.BITS_PER_PIXEL.ToString()) as IBitsPerPixel;
            _frameRate = _dsTrunk.GetInterfaceX(RawDataSourceInterfaces.FRAME_RATE.ToString()) as IFrameRate;
            _binning = _dsTrunk.GetInterfaceX(RawDataSourceInterfaces.BINNING.ToString()) as IBinning;        

            // We are syncing with the camera on initialization so the current Frame Format 
            // will be full frame.
            if (_currentDSInfo == null) return;

            uint width = _talnezoAPI.GetWidth();
            uint height = _talnezoAPI.GetHeight();

            byte bpp = _talnezoAPI.GetBitsPerPixel();

            // Convert from the BitsPerPixel to DataEncoding field.
            DataEncoding dataEncoding = ConvertBPPtoEncoding(bpp);
            
            _currentFrameFormat = new TalnezoFrameSetter(
                _dsTrunk,
                (Int32) width,
                (Int32) height,
                dataEncoding, _productID);

            // The pixel scale is stored at sync time and stamped onto every frame by Read.
            _pixelScaleX = ((IRawFrame)_currentFrameFormat).PixelScaleXum;
            _pixelScaleY = ((IRawFrame)_currentFrameFormat).PixelScaleYum;

            // Create Dictionary of supported formats and set the current format.
            if (_supportedFormats.ContainsKey(_currentFrameFormat.ToString()) == false)
            {
                _supportedFormats.Add(
                    _currentFrameFormat.ToString(), 
                    _currentFrameFormat);
            }

            (_egb as IHardwareSync).SyncToHardware();
            (_trigger as IHardwareSync).SyncToHardware();
            (_bitsPerPixel as IHardwareSync).SyncToHardware();
            (_frameRate as IHardwareSync).SyncToHardware();
            (_binning as IHardwareSync).SyncToHardware();

            // Set the Framerate to be max, since we currently don't allow it to be changed by the
            // user... in the future, this may change
            List<double> frameRates = _frameRate.GetSupportedFrameRates();
            // The supported list is expected in rising order with the highest rate last; an empty
            // list throws here.
            _frameRate.FrameRate = frameRates[frameRates.Count - 1];


            // Set only after every control has synced, so a sync that throws leaves the source
            // offline.
            _isOnline = true;
        }
        /// <summary>
        /// Not used by Talnezo
        /// </summary>
        /// <param name="sharedBuffers"></param>
        public void SetSharedBuffers(IRawFrame[] sharedBuffers)
        {
        }

        /// <summary>
        /// Talnezo gets a snapshot of the current frame and puts it in memory, we always
        /// have the option of copying the completed frame to the user
        /// </summary>
        public uint MinBuffersRequired
        {
            get 
            { 
                return 1; 
            }
        }
        public void UnlockBuffer(uint bufferIndex)
        {
        }

        /// <summary>
        /// NOTE: this Shared buffer is probably larger than what is needed for a particular format
        /// But we do not change the Shared buffer size based on the current format, 
        /// FrameMetrics always points to an area with "Full Frame Raw" size
        /// </summary>
        /// <param name="rawFrame"></param>
        /// <returns></returns>
        public bool Read(ref IRawFrame rawFrame)
        {            
            try
            {
                //return a live snapshot of the camera or the last "triggered frame"
                uint size = _talnezoAPI.GetFrameSizeInBytes();
                // FrameIntSize counts 4-byte units, so a frame of 40 units holds 160 bytes; a
                // Talnezo frame larger than that is refused rather than written past the end of the
                // shared buffer.
                if (size > rawFrame.FrameIntSize * 4)
                    throw new TalnezoCameraException("Shared buffer is to small for the Talnezo API data");

                IntPtr pData = MemoryMap.GetMemoryPointer(rawFrame, FileMapAccessType.Write);

                // Check for timeout or other problems while reading frame or if we are not capturing.
                if (!_talnezoAPI.GetFrame(pData, size))
                    return false;

                // The capture check comes after GetFrame, so a frame read after Stop is still
                // copied into the buffer but reported as not read, and the sequence counter does
                // not advance for it.
                if (!IsCapturing)
                    return false;

                //Calculate the FrameData TimeStamp
                rawFrame.TimeStamp = _baseTime.Add(
                    new TimeSpan(0, 0, 0, 0, (int) ((_hiPerfTimerObj.Elapsed*1000) + 0.5)));

                // Start resets the counter to 0, so after Start the first frame read carries
                // sequence ID 0; the field initialiser of 1 applies only to reads made before any
                // Start.
                rawFrame.SequenceID = _currentSequenceID++;
                rawFrame.ExposureStamp = _egb.Exposure;
                rawFrame.GainStamp = _egb.Gain;
                rawFrame.BlacklevelStamp = _egb.Blacklevel;
                rawFrame.Lens = Lens;
                rawFrame.Gamma = Gamma;
                rawFrame.PixelScaleXum = _pixelScaleX;
                rawFrame.PixelScaleYum = _pixelScaleY;
                rawFrame.FrameRate = 0.0D;

                var metadata = rawFrame as IFrameMetadata;
                if (metadata != null && _currentDSInfo != null)
                {
                    metadata.SetMetadata(FrameMetadataKeys.DataSource, _currentDSInfo.ModelNumber);
                    metadata.SetMetadata(FrameMetadataKeys.DataSourceSerialNumber, _currentDSInfo.SerialNumber);
                }

                if (_frameRate != null)
                {
                    rawFrame.FrameRate = _frameRate.FrameRate;
                }
            }
            catch (Exception)
            {
                //catch instance, exceptions caught here should only be XenethException
                return false;
            }

            // These run only after a successful read, so trigger and power meter tags always
            // belong to a frame that was actually stamped.
            CheckVideoTrigger(ref rawFrame);
            // tag the frame with the updated power meter reading at the same time
            CheckPowerMeter(ref rawFrame);
            
            return true;
        }

        /// <summary>
        /// Both flags must be set: Stop clears only the local flag and leaves the hardware
        /// streaming, so Read starts returning false at once without stopping the camera.
        /// </summary>
        bool IsCapturing { get { return _isCapturing && _talnezoAPI.IsCapturing; } }


        public void Start()
        {
            // The frame rate is saved before the start and written back afterwards, so a start
            // that changes the rate does not change the rate the user sees.
            double storeFrameRate = _frameRate.FrameRate;

            SynchronousStart();
            _frameRate.FrameRate = storeFrameRate;

            _baseTime = DateTime.Now;
            _hiPerfTimerObj.Start();
            _currentSequenceID = 0;
        }
        public void SynchronousStart()
        {
            _isCapturing = true;
            if (!_talnezoAPI.IsCapturing)
            {
                _talnezoAPI.StartCapture();
            }
        }

        public void Stop()
        {
            _isCapturing = false;
            _hiPerfTimerObj.Stop();
        }
        /// <summary>
        /// Only this call stops the hardware; Stop just stops handing out frames.
        /// </summary>
        public void SynchronousStop()
        {
            _talnezoAPI.StopCapture();
        }        
        
        public bool IsStreaming
        {
            get{ return _talnezoAPI.IsCapturing; }
        }

        #endregion

        #region ServerObject Dynamic Casting

        public override bool AddCallback(IServerChange callback)
        {
            if (callback == null)
            {
                throw new ArgumentException(
                    "Null callback type was passed in to TalnezoRawDataSource.AddCallback()");
            }

            bool cbFound = false;
            // Get the IRawDataSourceChange callback interface.
            lock(_frameFormatCallbacks)
            {
                IRawDataSourceChange frameCB = callback as IRawDataSourceChange;
                if (frameCB != null)
                    cbFound |= _frameFormatCallbacks.AddCallback(frameCB);
            }
            lock (_licenseCallbacks)
            {
                // Get the IRawDataSourceLicenseChange callback interface.
                IRawDataSourceLicenseChange licenseCB = callback as IRawDataSourceLicenseChange;

                if (licenseCB != null)
                    cbFound |= _licenseCallbacks.AddCallback(licenseCB);
            }
            lock (_gammaCallbacks)
            {
                // Get the IGammaChange callback interface.
                IGammaChange gammaCB = callback as IGammaChange;
                if (gammaCB != null)
                    cbFound |= _gammaCallbacks.AddCallback(gammaCB);
            }

            cbFound |= base.AddCallback(callback);

            //No need to handle IHardwareSync callbacks because that type of callback is
            // only dependent on lost connection with a  server, which the ServerObjectBase
            // handles itself.
            return cbFound;
        }
        /// <summary>
        /// </summary>
        /// <param name="callback"></param>
        public override bool RemoveCallback(IServerChange callback)
        {
            if (callback == null)
            {
                throw new Exception(
                    "Null callback type was passed in to TalnezoRawDataSource.RemoveCallback()");
            }

            bool cbFound = false;
            lock (_frameFormatCallbacks)
            {
                // Get the IRawDataSourceChange callback interface.
                IRawDataSourceChange frameCB = callback as IRawDataSourceChange;
                if (frameCB != null)
                    cbFound |= _frameFormatCallbacks.RemoveCallback(frameCB);
            }
            lock (_licenseCallbacks)
            {
                // Get the IRawDataSourceLicenseChange callback interface.
                IRawDataSourceLicenseChange licenseCB = callback as IRawDataSourceLicenseChange;

                

                if (licenseCB != null)
                    cbFound |= _licenseCallbacks.RemoveCallback(licenseCB);
            }
            lock (_gammaCallbacks)
            {
                // Get the IGammaChange callback interface.
                IGammaChange gammaCB = callback as IGammaChange;
                if (gammaCB != null)
                    cbFound |= _gammaCallbacks.RemoveCallback(gammaCB);
            }

            cbFound |= base.RemoveCallback(callback);

            //No need to handle IHardwareSync callbacks because that type of callback is
            // only dependent on lost connection with a  server, which the ServerObjectBase
            // handles itself.
            return cbFound;

        }
        public override void EventRefresh(IServerChange callback)
        {
            // Pull all callback values if possible.
            if (callback == null)
            {
                throw new Exception(
                    "Null callback type was passed in to TalnezoRawDataSource.EventRefresh()");
            }
            // Get the IRawDataSourceChange callback interface.
            else if (callback is IRawDataSourceChange)
            {
                IRawDataSourceChange frameCB = callback as IRawDataSourceChange;
                frameCB.CameraOnlineChanged(this);
                frameCB.FrameFormatChanged(this);
                frameCB.SupportedFrameFormatsChanged(this);
            }
            // Get the IGammaChange callback interface.
            else if (callback is IGammaChange)
            {
                IGammaChange gammaCB = callback as IGammaChange;
                gammaCB.GammaChanged(this);
            }


            base.EventRefresh(callback);
        }
        #endregion

        #region IRawDataSourceLicense Members
        protected override char[] LicenseChars
        {
            get
            {
                // camera could have been unble when Licensing class was created,
                // check to see if camera is online and deal with the License now
                if (_isOnline)
                {
                    try
                    {
                        GetCameraLicense();
                    }
                    catch { }
                }
                return _license;
            }
            set
            {
                // While offline the given licence is not stored or written, and only the status
                // message changes.
                if (_isOnline == false || _license == null) // it is `just initing
                {
                    _licensingMsg = Properties.Resources.licenseNoCamera;
                }
                else
                {
                    _license = value;

                    // Should be a space delimiter for a Demo License
                    if (_license[0] != 'D')
                    {
                        _license[5] = '0';
                        _license[6] = '0';
                        _license[7] = '0';
                    }

                    try
                    {
                        SetCameraLicense();
                    }
                    catch
                    {
                        _licensingMsg = Properties.Resources.licenseWriteError;
                        return;
                    }
                    _licensingMsg = Properties.Resources.licenseWriteSuccess;
                }
            }
        }
        protected override IDemoPeriod DemoLicensePeriod
        {
            get
            {
                DemoPeriod dp = new DemoPeriod();
                // return an empty DemoPeriod (-999s).
                if (!_isOnline)
                {
                    _licensingMsg = Properties.Resources.licenseNoCamera;
                    return dp;
                }

                // do normal stuff
                try
                {
                    GetCameraLicense();
                }
                catch (Exception e)
                {
                    _licensingMsg = e.Message;
                    return dp;
                }
                _licensingMsg = Properties.Resources.licenseReadSuccess;
                // Positions 5, 6 and 7 hold the demo month, year and duration, the same layout the
                // setter writes.
                return new DemoPeriod(_license[5], _license[6], _license[7]);
            }
            set
            {
                if (!_isOnline)
                {
                    _licensingMsg = Properties.Resources.licenseNoCamera;
                    return;
                }

                // The new period is written into the licence held in memory before saving, so a
                // failed save still leaves the change in memory.
                _license[5] = value.Month;
                _license[6] = value.Year;
                _license[7] = value.Duration;

                // do normal stuff
                try
                {
                    SetCameraLicense();
                }
                catch (Exception e)
                {
                    _licensingMsg = Properties.Resources.licenseWriteError + " " + e.Message;
                    return;
                }
                _licensingMsg = Properties.Resources.licenseWriteSuccess;
            }
        }
        protected override string LicensingResultString
        {
            get
            {
                return _licensingMsg;
            }
        }

        private void GetCameraLicense()
        {
            IsolatedStorageFile store = IsolatedStorageFile.GetMachineStoreForAssembly();
            try
            {
                String filename = _currentDSInfo.ModelNumber + _currentDSInfo.SerialNumber +
                                  ".license";
                IsolatedStorageFileStream istream = new IsolatedStorageFileStream(filename, FileMode.Open, FileAccess.Read, store);
                // Up to 64 bytes are read; each byte is turned into one character as is, with no
                // text decoding.
                byte[] licenseString = new byte[8 * 8];

                int num = istream.Read(licenseString, 0, 8 * 8);
                istream.Close();

                // clear license and convert from bytes to chars
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < num; i++)
                {
                    sb.Append((char)licenseString[i]);
                }

                // see if it is good format and put into license
                String licenseStripped = Cryptography.Decrypt(sb.ToString(), "<LICENSE_KEY_PLACEHOLDER>");
                // Only the first 8 decrypted characters are kept. A missing file, a decrypt
                // failure or a shorter result leaves the licence as it was, which may be partly
                // overwritten.
                for (int i = 0; i < 8; i++)
                    _license[i] = licenseStripped[i];
            }
            catch (Exception)
            {
            }
        }
        private void SetCameraLicense()
        {
            IsolatedStorageFile store = IsolatedStorageFile.GetMachineStoreForAssembly();

            try
            {
                String filename = _currentDSInfo.ModelNumber + _currentDSInfo.SerialNumber +
                                  ".license";
                IsolatedStorageFileStream istream =
                    new IsolatedStorageFileStream(filename, FileMode.Create, FileAccess.Write, store);
                String licenseString = new String(_license);

                // encrypt string so BS2 can't read it
                String encryptedString = Cryptography.Encrypt(licenseString, "<LICENSE_KEY_PLACEHOLDER>");

                // write the stream
                istream.Write(Encoding.UTF8.GetBytes(encryptedString), 0, encryptedString.Length);
                istream.Close();

                // notify listeners of license change
                lock (_licenseCallbacks)
                {
                    _licenseCallbacks.CallAll(delegate(IRawDataSourceLicenseChange cb)
                    {
                        cb.CameraLicenseChanged(this);
                    });
                }
            }
            catch (Exception )
            {
            }
            
        }
        #endregion
        #region IPersistent Members

        public EvsaLix.Configuration.IPersistentStateDictionary GetState()
        {
            var states = new EvsaLix.Configuration.PersistentStateDictionary();
            string key;

            key = TalnezoRawDataSourceState.LENS.ToString();
            // The lens is stored as text and read back with bool.Parse; gamma and trigger level
            // are stored as values.
            states[key] = _lens.ToString();

            key = TalnezoRawDataSourceState.GAMMA.ToString();
            states[key] = _gamma;
        
            key = VideoTriggerState.VIDEOTRIGGERLEVEL.ToString();
            states[key] = _videoTriggerLevel;

            return states;
        }

        public void SetState(EvsaLix.Configuration.IPersistentStateDictionary nodes)
        {
            //Load Lens state
            try
            {
                // A missing or unreadable entry keeps the current value, so older saved states
                // still load.
                Lens = bool.Parse(nodes[TalnezoRawDataSourceState.LENS.ToString()] as string);
            }
            catch
            {
                //changing from defaults if found, and nothing if not.
            }

            //Load Gamma state
            try
            {
                Gamma = double.Parse(nodes[TalnezoRawDataSourceState.GAMMA.ToString()].ToString());
            }
            catch
            {
                //changing from defaults if found, and nothing if not.
            }

            if (nodes.ContainsKey(VideoTriggerState.VIDEOTRIGGERLEVEL.ToString()))
            {
                // The cast requires the stored value to be a boxed int; any other type throws
                // here, because this step has no catch.
                VideoTriggerLevel = (int) nodes[VideoTriggerState.VIDEOTRIGGERLEVEL.ToString()];
            }
        }

        #endregion
    }
}
