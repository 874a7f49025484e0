/*
 * Wraps a camera API object taken from the trunk and exposes it as a raw data source. Connect
 * looks up the EGB, frame-rate and trigger interfaces and builds the frame format display list,
 * and Start sets the capture clock. Read depends on both steps, because it stamps each frame with
 * an estimated time, a sequence number and exposure settings. Online-state notifications from the
 * API drive save, stop and disconnect, and later reconnect and restore, through the persisted
 * trunk state. Format changes reach listeners as a pre, changed and post sequence, and license
 * characters are kept AES-encrypted in the camera through the API's read and write calls.
 */
namespace Fenreria.Source.PGR2
{
    using EvsaLix.Application;
    using EvsaLix.Configuration;
    using Fenreria.DataSource;
    using Fenreria.Interfaces;
    using Fenreria.Interfaces.DataSource;
    using Fenreria.Interfaces.Events;
    using Fenreria.Interfaces.PGRCamera;
    using Fenreria.Interfaces.Privilege;
    using Fenreria.Interfaces.RawDataSource;
    using Fenreria.Interfaces.RawDataSource.Config;
    using Fenreria.Shared;
    using Fenreria.Source.PGR2.API;
    using Fenreria.Source.PGR2.Properties;
    using Fenreria.TreePattern.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// The PGC camera class.
    /// </summary>
    public class PGRRawDataSource : RawDataSourceBase, IPGR2RawDataSource, IRawCapture
    {
        [StructLayout(LayoutKind.Explicit)]
        public struct UintCharUnion
        {
            [FieldOffset(0)]
            public uint u;

            [FieldOffset(0)]
            public char[] c;

            public UintCharUnion(uint u)
            {
                this.u = u;
                c = new char[4];
            }
        }

        #region fields

        /// <summary>
        /// Set by Start and cleared by Stop. Disconnect checks it to decide whether to stop first,
        /// and Stop checks it so StopCapture runs once per Start.
        /// </summary>
        private bool _running;
        /// <summary>
        /// Assigned to each successfully read frame and then incremented, inside the lock in Read;
        /// Start resets it to 0 while _resetIDs is true.
        /// </summary>
        private ulong _sequenceID;

        /// <summary>
        /// tells if we want to reset the serial numbers upon each capture start
        /// </summary>
        private bool _resetIDs = true;

        /// <summary>
        /// Wall-clock time taken right after capture starts; Read adds the timer's elapsed time to
        /// it to build frame timestamps.
        /// </summary>
        private DateTime _baseTime;
        private readonly HiPerfTimer _hiPerfTimerObj = new HiPerfTimer();

        /// <summary>
        /// a reference to the core API object
        /// </summary>
        private readonly IPGR2API _pgr2API;

        /// <summary>
        /// information about the current camera
        /// </summary>
        private PGRCameraInfo _cameraInfo;

        /// <summary>
        /// list of supported formats
        /// </summary>
        private readonly IList<string> _supportedFrameFormats = new List<string>();

        /// <summary>
        /// a reference to the PGR exposure gain and black level interface
        /// </summary>
        private IEGB _pgrEGB;

        /// <summary>
        /// reference to the framerate interface
        /// </summary>
        private IPGR2FrameRate _pgrFrameRate;

        /// <summary>
        /// reference to the trigger config
        /// </summary>
        private ITrigger _pgrTrigger;

        /// <summary>
        /// the license bytes
        /// </summary>
        private char[] _licenses;

        /// <summary>
        /// a member for connecting the sub licensing message.
        /// Some pleases don't allow a static aka the licensing message is not an overridable static
        /// </summary>
        protected string _licensingMsg = string.Empty;

        /// <summary>
        /// Its CameraOnlineChange event is handled by cameraOnlineChangedRouter_CameraOnlineChange
        /// once the constructor registers the router with the API.
        /// </summary>
        private readonly RawDataSourceRouter _cameraOnlineChangedRouter = new RawDataSourceRouter( "PGRRawDataSource" );
        /// <summary>
        /// Listeners for frame format pre, changed and post events and for online changes;
        /// AddCallback and RemoveCallback maintain it.
        /// </summary>
        private readonly ServerChangeCollection<IRawDataSourceChange> _frameFormatCallbacks = new ServerChangeCollection<IRawDataSourceChange>();

        /// <summary>
        /// Both privilege dictionaries are built lazily; MakeUserPrivilege always builds
        /// _appPrivilege first, because the user keys are copied from it.
        /// </summary>
        private IPrivilegeDictionary _userPrivilege;
        private IPrivilegeDictionary _appPrivilege;

        /// <summary>
        /// Since the trailing edge of the trunk is destroyed before this raw data source, we need to capture the settings
        /// </summary>
        private IPersistentStateDictionary _saveCameraState;
        #endregion fields

        /// <summary>
        /// member to handle the characters that the license strings will be based upon
        /// </summary>
        private readonly List<char> _xcode = new List<char> { '?', 'S', 'P', 'B', 'L', 'M', 'Q', 'x', 'x', 'x', 'x', 'x', 'N', 'W', '2', 'D' };

        /// <summary>
        /// The trunk must supply the camera API under PGR_CAMERA_API, otherwise construction throws
        /// ArgumentNullException; every other member relies on _pgr2API being set.
        /// </summary>
        public PGRRawDataSource(ICoreLogicTrunk trunk)
            : base(trunk)
        {
            // A fresh GUID per instance, so two instances never share a key.
            UniqueKey = Guid.NewGuid().ToString();

            _pgr2API = _dsTrunk.GetInterfaceX( PGRInterfaces.PGR_CAMERA_API.ToString() ) as IPGR2API;
            
            if ( _pgr2API == null )
            {
                throw new ArgumentNullException( "IPGR2API" );
            }

            // Register for on-line changes
            _cameraOnlineChangedRouter.CameraOnlineChange += cameraOnlineChangedRouter_CameraOnlineChange;
            // From here on, API online transitions reach
            // cameraOnlineChangedRouter_CameraOnlineChange.
            _pgr2API.AddCallback( _cameraOnlineChangedRouter );

            // register for format changes
            var bppRouter = new BitsPerPixelRouter( "PGRRawDataSource" );
            bppRouter.BitsPerPixelChange += bppRouter_BitsPerPixelChange;

            // The as-cast targets the concrete PGRBitsPerPixel type. If the trunk holds anything
            // else, or nothing, bits-per-pixel changes are simply not relayed and no exception is
            // raised.
            var bpp = _dsTrunk.GetInterfaceX( RawDataSourceInterfaces.BITSPERPIXEL.ToString() ) as PGRBitsPerPixel;
            bpp?.AddCallback( bppRouter );
        }

        /// <summary>
        /// A bit depth change alters the frame format listeners see, so it is relayed as the full
        /// pre, changed and post sequence, in that order.
        /// </summary>
        private void bppRouter_BitsPerPixelChange(object sender)
        {
            _frameFormatCallbacks.CallAll( cb => cb.FrameFormatPreChanged( this ) );
            _frameFormatCallbacks.CallAll( cb => cb.FrameFormatChanged( this ) );
            _frameFormatCallbacks.CallAll( cb => cb.FrameFormatPostChanged( this ) );
        }

        /// <summary>
        /// event that is raised by the core server when on-line changes
        /// </summary>
        /// <param name="sender"></param>
        private void cameraOnlineChangedRouter_CameraOnlineChange(object sender)
        {
            // insure that this is an API class
            if ( sender is not IPGR2API api )
            {
                // Any sender other than the API is rejected, because the handler needs its OnLine
                // flag.
                throw new InvalidOperationException( "Expected IPGR2API here" );
            }

            // Only interested in if it transitions
            if ( api.OnLine == _isOnline )
            {
                // Only transitions count. For example, two offline notifications in a row save
                // state and disconnect once, and the second returns here.
                return;
            }

            // track the new state
            _isOnline = api.OnLine;

            // Hmmmm core server state must have changed
            if ( !_isOnline )
            {
                // Capture last ds state
                _saveCameraState = ( (IPersistent)_dsTrunk ).GetState();

                // Disconnect, but keep up with the state
                try
                {
                    // The trunk state is captured above before stopping, so it reflects the
                    // settings in use while online. Stop and Disconnect are wrapped separately, so
                    // a failing Stop does not skip Disconnect, and neither failure stops the
                    // broadcast below.
                    Stop();
                } catch {}
                try
                {
                    Disconnect();
                }
                catch {}
            }
            else
            {
                // Reconnect
                Connect( _cameraInfo.serialNumber.ToString() );

                // Restore state
                ( (IPersistent)_dsTrunk ).SetState( _saveCameraState );
            }

            // broadcast the message
            _frameFormatCallbacks.CallAll( cb => cb.CameraOnlineChanged( this ) );
        }

        #region IRawDataSource members

        /// <summary>
        /// On success it fills _cameraInfo, appends display strings to the format list and fetches
        /// the EGB, frame-rate and trigger interfaces that Read uses. Any exception is logged and
        /// false is returned, leaving _currentDSInfo as it was.
        /// </summary>
        public override bool Connect(string dsSerial)
        {
            try
            {
                // No sense in wasting time
                if ( _currentDSInfo?.SerialNumber == dsSerial && _isOnline )
                {
                    // Already online with the same serial: nothing is refreshed, including the
                    // format list and the looked-up interfaces.
                    return true;
                }

                // Do the connect
                _pgr2API.Connect( dsSerial );

                _cameraInfo = _pgr2API.GetCameraInfo();
                
                // Each element is cast to PGRFormat7ImageSettings; an element of another type
                // throws InvalidCastException, which the catch below turns into false.
                foreach (PGRFormat7ImageSettings tmpMode in _pgr2API.GetSupportedFormats())
                {
                    if (IsSP907)
                    {
                        // These strings must match the form CurrentFrameFormatName produces, so
                        // SetState can find a saved name again. For example, width 640, height 480
                        // and binning 4 give "640 x 480 2x2" on an SP907 and "640 x 480 4x4"
                        // otherwise, using integer division.
                        _supportedFrameFormats.Add(tmpMode.width + " x " + tmpMode.height + " " + (tmpMode.binning/2) + "x"+ (tmpMode.binning/2));
                    }
                    else
                    {
                        _supportedFrameFormats.Add(tmpMode.width + " x " + tmpMode.height + " " + tmpMode.binning+ "x" + tmpMode.binning);
                    }
                }

                // These as-casts leave null when the trunk lacks an interface; Read dereferences
                // the EGB, frame-rate and trigger references without checking.
                _pgrEGB = _dsTrunk.GetInterfaceX( RawDataSourceInterfaces.EGB.ToString() ) as IEGB;

                _pgrFrameRate = _dsTrunk.GetInterfaceX( RawDataSourceInterfaces.FRAMERATE.ToString() ) as IPGR2FrameRate;
                _pgrTrigger = _dsTrunk.GetInterfaceX( RawDataSourceInterfaces.TRIGGER.ToString() ) as ITrigger;
            }
            catch ( Exception error )
            {
                _logger?.Error(error, "Connection to PGR camera with serial number {Serial} failed", dsSerial);
                
                return false;
            }

            // populate ds info class
            _currentDSInfo = new DataSourceInfo( Environment.MachineName,
                _cameraInfo.modelName,
                _cameraInfo.serialNumber.ToString(),
                "Fenreria.Source.PGR2.dll",
                _cameraInfo.modelName );

            // success
            return true;
        }

        /// <summary>
        /// Both steps swallow their exceptions, so the body does not throw from them.
        /// </summary>
        public override void Disconnect()
        {
            try
            {
                if (_running)
                {
                    Stop();
                }
            }
            catch { }
            try
            {
                _pgr2API.Disconnect();
            }
            catch { }
        }

        

	    /// <summary>
	    /// Returns the live list, so callers see entries that later Connect calls append.
	    /// </summary>
	    public override IList<string> GetSupportedFrameFormats()
        {
            return _supportedFrameFormats;
        }

        /// <summary>
        /// Sets the frame format by name (is kinda hard-wired for now)
        /// </summary>
        /// <param name="strFormatName"></param>
        /// <returns></returns>
        public override bool SetFrameFormatByName(string strFormatName)
        {
            // The bit depth in use is read before the mode switch and written back after it, so
            // the new format keeps that depth.
            int bpp = _pgr2API.BitsPerPixel;

            // The list position becomes the API mode number, which relies on the list order
            // matching the order GetSupportedFormats returned in Connect.
            int index = 0;
            // Matching uses Contains, not equality, so the first entry holding the text wins. For
            // example, "640 x 480" selects "640 x 480 2x2" if that entry comes first. A null name
            // makes Contains throw ArgumentNullException once the list has an entry.
            foreach ( string formatDisplayText in _supportedFrameFormats )
            {
                // am I the requested one
                if ( formatDisplayText.Contains( strFormatName ) )
                {
                    // Pre is raised before the mode changes, and changed and post after it.
                    _frameFormatCallbacks.CallAll( cb => cb.FrameFormatPreChanged( this ) );

                    _pgr2API.Mode = index;
                    _pgr2API.BitsPerPixel = bpp;

                    _frameFormatCallbacks.CallAll( cb => cb.FrameFormatChanged( this ) );
                    _frameFormatCallbacks.CallAll( cb => cb.FrameFormatPostChanged( this ) );

                    return true;
                }
                index++;
            }
            // No match: the mode is untouched and no callbacks run.
            return false;
        }

        /// <summary>
        /// Callbacks run whether or not the API accepts the region, and frame-rate listeners are
        /// told last.
        /// </summary>
        public override bool SetROIFormat(IROIFormat roiFormat)
        {
            _frameFormatCallbacks.CallAll( cb => cb.FrameFormatPreChanged( this ) );

            // The caller gives full-resolution values, and the API receives them divided by
            // binning. For example, 1280, 960, 64, 32 with binning 2 become 640, 480, 32, 16, 2.
            // SetState multiplies by binning to mirror this.
            var format = new ROIFormat( roiFormat.Width / roiFormat.Binning, 
                roiFormat.Height / roiFormat.Binning, 
                roiFormat.XOffset / roiFormat.Binning, 
                roiFormat.YOffset / roiFormat.Binning, 
                roiFormat.Binning );
            bool success = _pgr2API.SetROIFormat( format );

            _frameFormatCallbacks.CallAll( cb => cb.FrameFormatChanged( this ) );
            _frameFormatCallbacks.CallAll( cb => cb.FrameFormatPostChanged( this ) );
            // With the PGRFrameRate implementation, this only notifies its frame-rate listeners
            // that the rate may have changed.
            _pgrFrameRate.SetFormat();

            return success;
        }

        #region ISiriconCamera members

        /// <summary>
        /// Read from the API on every access, not cached.
        /// </summary>
        public override IRawFrameFormat CurrentFrameFormat => _pgr2API.CurrentFrameFormat;

        public override string CurrentFrameFormatName
        {
            get
            {
                var fmt = CurrentFrameFormat;
                // Same string form as Connect; binning 2 on an SP907 shows as "1x1".
                if (IsSP907)
                {
                    return $"{fmt.Width} x {fmt.Height} {fmt.BinningX/2}x{fmt.BinningY/2}";
                }
                return $"{fmt.Width} x {fmt.Height} {fmt.BinningX}x{fmt.BinningY}";
            }
        }

        #endregion

        /// <summary>
        /// Each read refetches camera info and overwrites both _cameraInfo and _currentDSInfo;
        /// Connect's early-return test uses the latter.
        /// </summary>
        public override IDSInfo DataSourceInfo
        {
            get
            {
                _cameraInfo = _pgr2API.GetCameraInfo();

                _currentDSInfo = new DataSourceInfo(Environment.MachineName, 
                    _cameraInfo.modelName, 
                    _cameraInfo.serialNumber.ToString(), 
                    "Fenreria.Source.PGR2.dll",
                    _cameraInfo.modelName );

                return _currentDSInfo;
            }
        }

        public override bool SupportsAutoExposure => true;

        public override bool SupportsCustomFrameFormat => true;

        /// <summary>
        /// Matches SetROIFormat, which divides offsets as well as sizes by binning.
        /// </summary>
        public override bool BinningAffectsROIOffsets => true;

        #endregion IRawDataSource members

        #region IPGRRawDataSource members

        public double PixelScaleXum => _pgr2API.PixelScaleXum;

        public double PixelScaleYum => _pgr2API.PixelScaleYum;

        public string FirmwareVersion => _pgr2API.FirmwareVersion;

        public bool IsFX => _pgr2API.IsFX;

        public bool IsFirefly => _pgr2API.IsFirefly;

        public bool IsUSB3 => throw new NotImplementedException();

        public bool IsSP300 => _pgr2API.IsSP300;

        /// <summary>
        /// Connect reads this flag when it builds the format list, and CurrentFrameFormatName reads
        /// it on each access. Entries already in the list keep the form they were built with.
        /// </summary>
        public bool IsSP907 
        {
            get { return _pgr2API.IsSP907; }
            set { _pgr2API.IsSP907 = value; }
        }

        public bool IsSP928 
        {
            get { return _pgr2API.IsSP928; }
            set { _pgr2API.IsSP928 = value; }
        }

        public bool IsSP920s
        {
            get { return _pgr2API.IsSP920s; }
            set { _pgr2API.IsSP920s = value;}
        }

        public bool IsSP920 
        {
            get { return _pgr2API.IsSP920; }
            set { _pgr2API.IsSP920 = value;}
        }

        public bool IsSP932 => _pgr2API.IsSP932;

        public bool Mode7 
        { 
            get { return _pgr2API.Mode7; } 
            set { _pgr2API.Mode7 = value; }
        }

        #endregion IPGRRawDataSource members

        #region IRawDataSource members

        /// <summary>
        /// Shared buffers are ignored; frames are filled by RetrieveImage in Read instead.
        /// </summary>
        public void SetSharedBuffers(IRawFrame[] sharedBuffers)
        {
            // not supported by PGR cameras (yet)
        }

	    public uint MinBuffersRequired => 2;

        public void UnlockBuffer(uint bufferIndex)
        {
            // not supported by PGR cameras (yet)
        }

	    /// <summary>
	    /// Needs a prior Connect, which sets the EGB, frame-rate and trigger references, and a
	    /// prior Start, which sets the base time and starts the timer. It returns false, without
	    /// consuming a sequence number, when the API yields no image.
	    /// </summary>
	    public bool Read(ref IRawFrame rawFrame)
        {
            double exposure;
            double gain;
            int black_level;

            // The lock keeps the setting reads, the retrieval, the timestamp and the sequence
            // number together, so concurrent readers get IDs in retrieval order. Exposure is read
            // first, before the image data is retrieved.
            lock (this)
            {
                // PGR cameras do not give us timestamps
                // so we have to do the timing

                // PGR cameras label the frames with the time the exposure
                // ended, but Fenreria cameras use the start of the exposure

                // ok to read the exposure here (since we have to 
                // baseline the time to the exposure anyway)
                // and even it is a little bit before the exposure ended we
                // want it before the data is collected
                exposure = _pgrEGB.Exposure;

                gain = _pgrEGB.Gain;
                black_level = _pgrEGB.Blacklevel;

                if ( !_pgr2API.RetrieveImage( rawFrame ) )
                {
                    return false;
                }

                // grab the time that we estimate the exposure to have finished
                // this is when the PGR time-stamped them, too.
                rawFrame.TimeStamp = _baseTime.Add( new TimeSpan( 0, 0, 0, 0, (int)( ( _hiPerfTimerObj.Elapsed * 1e3 ) + 0.5 ) ) );
                // The code treats Elapsed as seconds and the exposure as milliseconds. For
                // example, elapsed 2.5 s gives base + 2500 ms. At 13 fps, Math.Round(1000 / 13) =
                // 77 ms is subtracted for one frame period. With TriggerIn and exposure 10.4,
                // another 10 ms is subtracted, giving base + 2413 ms.
                rawFrame.TimeStamp = rawFrame.TimeStamp.Subtract( new TimeSpan( 0, 0, 0, 0, (int)Math.Round( 1e3 / _pgrFrameRate.FrameRate ) ) );

                // Start of exposure in the Fenreria way
                if ( _pgrTrigger.TriggerIn )
                {
                    rawFrame.TimeStamp = rawFrame.TimeStamp.Subtract( new TimeSpan( 0, 0, 0, 0, (int)Math.Round( exposure ) ) );
                }

                // Post-increment, so the first frame after a reset gets 0.
                rawFrame.SequenceID = _sequenceID++;
            }

            // The stamps use the values sampled before retrieval, not current ones.
            rawFrame.ExposureStamp = exposure;
            rawFrame.GainStamp = gain;
            rawFrame.BlacklevelStamp = black_level;

            rawFrame.Lens = Lens;

            rawFrame.Gamma = Gamma;

            rawFrame.PixelScaleXum = _pgr2API.PixelScaleXum;
            rawFrame.PixelScaleYum = _pgr2API.PixelScaleYum;

            // The frame rate is read again here, separately from the read used for the timestamp
            // above.
            rawFrame.FrameRate = _pgrFrameRate.FrameRate;

            // If there is video trigger, send level based on video trigger level so it shows up
            CheckVideoTrigger( ref rawFrame );

            // May be extra frames when powermeter is on, need to skip
            CheckPowerMeter( ref rawFrame );

            return true;
        }

        /// <summary>
        /// The clock starts after StartCapture, so timestamps count from when capture began.
        /// _resetIDs starts true, so by default each Start restarts numbering at 0.
        /// </summary>
        public void Start()
        {
            _pgr2API.StartCapture();
            _baseTime = DateTime.Now;
            _hiPerfTimerObj.Start();

            if ( _resetIDs )
            {
                _sequenceID = 0;
            }

            _running = true;
        }

        /// <summary>
        /// The flag is cleared before StopCapture. If StopCapture throws, a second Stop does not
        /// call it again.
        /// </summary>
        public void Stop()
        {
            if ( _running )
            {
                _running = false;
                _pgr2API.StopCapture();
            }
        }

        #endregion IRawDataSource members

        #region IPrivilege members

        /// <summary>
        /// Builds the dictionaries on first use and returns the live user dictionary.
        /// </summary>
        public IPrivilegeDictionary GetPrivilege()
        {
            MakeUserPrivilege();
            return _userPrivilege;
        }

        public void GetPrivilege( ref IPrivilegeDictionary privilege )
        {
            throw new NotImplementedException();
        }

        /// <summary> Create the privilege structure for this raw data source from application </summary>
        private void MakeAppPrivilege()
        {
            // Built once per instance; later calls keep the first dictionary.
            if ( _appPrivilege != null )
            {
                return; 
            }

            // Each of the three privileges maps the Bench type to false and the other two
            // application types to true.
            _appPrivilege = new PrivilegeDictionary
            {
                [PGRPrivileges.Exposure.ToString()] = new PrivilegeDictionary
                {
                    [ApplicationTypes.Bench.ToString()] = false,
                    [ApplicationTypes.BeamViewFX.ToString()] = true,
                    [ApplicationTypes.BeamViewFXII.ToString()] = true,
                },
                [PGRPrivileges.Gain.ToString()] = new PrivilegeDictionary
                {
                    [ApplicationTypes.Bench.ToString()] = false,
                    [ApplicationTypes.BeamViewFX.ToString()] = true,
                    [ApplicationTypes.BeamViewFXII.ToString()] = true,
                },
                [PGRPrivileges.Blacklevel.ToString()] = new PrivilegeDictionary
                {
                    [ApplicationTypes.Bench.ToString()] = false,
                    [ApplicationTypes.BeamViewFX.ToString()] = true,
                    [ApplicationTypes.BeamViewFXII.ToString()] = true,
                }
            };
        }

        /// <summary> Create the privilege structure for this raw data source from the user </summary>
        private void MakeUserPrivilege()
        {
            MakeAppPrivilege();

           if ( _userPrivilege != null )
            {
                return; 
            }

            // Every known privilege name starts with an empty user dictionary, which SetPrivilege
            // may later replace.
            _userPrivilege = new PrivilegeDictionary();

            foreach ( string name in _appPrivilege.Keys )
            {
                _userPrivilege[name] = new PrivilegeDictionary();
            }
        }

        /// <summary>
        /// Supports setting the privileges
        /// </summary>
        public void SetPrivilege( IPrivilegeDictionary privilege )
        {
            // Only names present in the application dictionary are copied, so unknown names in the
            // input are ignored. A null input skips copying but still resolves below.
            MakeUserPrivilege();

            // copy in that which we know
            if ( privilege != null )
            {
                foreach ( string name in _appPrivilege.Keys )
                {
                    if ( privilege.ContainsKey( name ) )
                    {
                        try
                        {
                            // The remove is wrapped so a failure there does not block the
                            // assignment that follows.
                            _userPrivilege.Remove( name );
                        }
                        catch 
                        {}
                        _userPrivilege[name] = privilege[name];
                    }
                }
            }

            // helper
            if ( !( _dsTrunk.GetInterfaceX( PrivilegeHelperInterfaces.PRIVILEGE_HELPER.ToString() ) is IPrivilegeHelper helper ) )
            {
                // Without a privilege helper in the trunk, no resolved flags are published.
                return;
            }

            // Resolve privilege dictionaries
            foreach ( string name in _appPrivilege.Keys )
            {
                // For each privilege name and each of the three application types, the resolved
                // flag is added to the trunk under "<type>_<name>". For example, Bench with
                // Exposure gives the key "Bench_Exposure". A user entry that is not a dictionary
                // reaches the helper as null.
                bool ok = helper.IsAuthorized( ApplicationTypes.Bench,
                    _appPrivilege[name] as IPrivilegeDictionary,
                    _userPrivilege[name] as IPrivilegeDictionary );
                _dsTrunk.AddInterfaceX( ApplicationTypes.Bench.ToString() + "_" + name, ok );

                ok = helper.IsAuthorized( ApplicationTypes.BeamViewFX,
                    _appPrivilege[name] as IPrivilegeDictionary,
                    _userPrivilege[name] as IPrivilegeDictionary );
                _dsTrunk.AddInterfaceX( ApplicationTypes.BeamViewFX.ToString() + "_" + name, ok );

                ok = helper.IsAuthorized( ApplicationTypes.BeamViewFXII,
                    _appPrivilege[name] as IPrivilegeDictionary,
                    _userPrivilege[name] as IPrivilegeDictionary );
                _dsTrunk.AddInterfaceX( ApplicationTypes.BeamViewFXII.ToString() + "_" + name, ok );
            }
        }

        public bool GetEnabled(string panel)
        {
            throw new NotImplementedException();
        }

        public bool GetEnabled(ApplicationTypes applicationType, string panel)
        {
            throw new NotImplementedException();
        }
    #endregion IPrivilege members

    #region IPersistent members

        /// <summary>
        /// the set of exposure configuration settings
        /// </summary>
        public IPersistentStateDictionary GetState()
        {
            // get curent state
            var rdsnodes = new PersistentStateDictionary
            {
                [PGRRawDataSourceState.CURRENT_FRAME_FORMAT.ToString()] = CurrentFrameFormatName,
                ["ROIFORMAT"] = _pgr2API.CurrentFrameFormat.Width + "," + _pgr2API.CurrentFrameFormat.Height + "," + _pgr2API.CurrentFrameFormat.OffsetX + "," + _pgr2API.CurrentFrameFormat.OffsetY + "," + _pgr2API.CurrentFrameFormat.BinningX
            };

            // The bit depth and binning entries are added only when the trunk supplies those
            // interfaces.
            var bpp = _dsTrunk.GetInterfaceX( RawDataSourceInterfaces.BITSPERPIXEL.ToString() ) as IPGRBitsPerPixel;

            if ( bpp != null )
            {
                rdsnodes[PGRRawDataSourceState.BITS_PER_PIXEL.ToString()] = bpp.BitsPerPixel;
            }

            var binning = _dsTrunk.GetInterfaceX( RawDataSourceInterfaces.BINNING.ToString() ) as IPGRBinning;
            if ( binning != null )
            {
                rdsnodes[PGRRawDataSourceState.BINNING.ToString()] = binning.Binning;
            }

            // The backing fields are stored directly, while SetState restores through the Lens and
            // Gamma properties.
            rdsnodes[PGRRawDataSourceState.LENS.ToString()] = _lens;
            rdsnodes[PGRRawDataSourceState.GAMMA.ToString()] = _gamma;

            rdsnodes[VideoTriggerState.VIDEOTRIGGERLEVEL.ToString()] = _videoTriggerLevel;

            return rdsnodes;
        }

        /// <summary>
        /// the configuration settings for this raw data source
        /// </summary>
        public void SetState( IPersistentStateDictionary nodes )
        {
            // A null dictionary restores nothing.
            if ( nodes == null )
            {
                return;
            }

            // restore system capability

            // Format
            if ( !SetFrameFormatByName( nodes[PGRRawDataSourceState.CURRENT_FRAME_FORMAT.ToString()] as string ) )
            {
                // If names have changed... assume ROI
                if ( nodes["ROIFORMAT"] is string roiFormat )
                {
                    // Used only when the saved name no longer matches any entry. GetState saves
                    // camera-side values, for example "640,480,32,16,2". Binning 2 scales them to
                    // 1280, 960, 64, 32, which SetROIFormat divides back to 640, 480, 32, 16.
                    // Fewer than five fields, or a non-number, throws from here.
                    string[] fields = roiFormat.Split( ',' );

                    var binning = int.Parse( fields[4] );

                    int w = int.Parse( fields[0] ) * binning;
                    int h = int.Parse( fields[1] ) * binning;
                    int x = int.Parse( fields[2] ) * binning;
                    int y = int.Parse( fields[3] ) * binning;

                    var rf = new ROIFormat( w, h, x, y, binning );

                    // The result is discarded, so the restore continues with the remaining
                    // settings either way.
                    _ = SetROIFormat( rf );
                }
            }

            // BPP
            try
            {
                ( (IBitsPerPixel)_dsTrunk.GetInterfaceX( RawDataSourceInterfaces.BITSPERPIXEL.ToString() ) )
                    .BitsPerPixel = GetInt( nodes[PGRRawDataSourceState.BITS_PER_PIXEL.ToString()] );
            }
            catch
            {
            }

            // Each setting sits in its own try, so a missing or wrongly typed value skips only
            // that setting.
            try
            {
                Lens = GetBool( nodes[PGRRawDataSourceState.LENS.ToString()] );
            }
            catch
            {
            }

            try
            {
                // The unboxing cast needs a boxed double; an int or a string throws and is
                // ignored.
                Gamma = (double)nodes[PGRRawDataSourceState.GAMMA.ToString()];
            }
            catch
            {
            }

            // Restored only when present; a value boxed as anything but int throws here, outside
            // any try.
            if ( nodes.ContainsKey( VideoTriggerState.VIDEOTRIGGERLEVEL.ToString() ) )
            {
                VideoTriggerLevel = (int)nodes[VideoTriggerState.VIDEOTRIGGERLEVEL.ToString()];
            }
        }

        /// <summary>
        /// Get an int
        /// </summary>
        private static int GetInt(object o)
        {
            // Accepts a boxed int or a numeric string, so "12" gives 12; any other type, such as a
            // boxed long, throws ArgumentException.
            switch ( o )
            {
                case int i:
                    return i;
                case string s:
                    return int.Parse( s );
                default:
                    throw new ArgumentException( "Unexpected object type." );
            }
        }

        /// <summary>
        /// Get a bool
        /// </summary>
        private static bool GetBool(object o)
        {
            // Accepts a boxed bool or a string that bool.Parse accepts, which ignores case; any
            // other type throws ArgumentException.
            switch ( o )
            {
                case bool b:
                    return b;
                case string s:
                    return bool.Parse( s );
                default:
                    throw new ArgumentException( "Unexpected object type." );
            }
        }

        #endregion IPersistent members

        #region ICallback members

        /// <summary>
        /// A unique string based on the interface
        /// </summary>
        public string UniqueKey { get; }

        #endregion ICallback members

        #region IOptionalCallback members

        /// <summary>
        /// Registers with this class's list and with the base, and reports success if either
        /// accepted it.
        /// </summary>
        public override bool AddCallback(IServerChange callback)
        {
            // Keep simple track of what the callback is interested in
            bool success = _frameFormatCallbacks.AddCallback( callback as IRawDataSourceChange );
            success |= base.AddCallback( callback );
            return success;
        }

        public override bool RemoveCallback(IServerChange callback)
        {
            // Forget the callback is interested in
            return _frameFormatCallbacks.RemoveCallback( callback as IRawDataSourceChange );
        }

        /// <summary>
        /// Replays online, format and supported-format state, then gamma, then the base class
        /// events, so a new listener starts in step.
        /// </summary>
        public override void EventRefresh(IServerChange callback)
        {
            // Raise the events to get the caller up to date with the server
            (callback as IRawDataSourceChange)?.CameraOnlineChanged( this );
            (callback as IRawDataSourceChange)?.FrameFormatChanged( this );
            (callback as IRawDataSourceChange)?.SupportedFrameFormatsChanged( this );
            (callback as IGammaChange)?.GammaChanged( this );

            base.EventRefresh( callback );
        }

        #endregion IOptionalCallback members

        #region Licensing stuff

        /// <summary>
        /// licenses are 16 bytes; this gives the LicenseChars C# client
        /// </summary>
        protected override char[] LicenseChars
        {
            // Resets to sixteen placeholders on every read, so an unconnected camera or a failed
            // validation yields them. The 8-word block is tried first, then the 4-word block.
            get
            {
                // if no camera just return an empty byte array
                _licenses = new char[] { '?', '?', '?', '?', '?', '?', '?', '?', '?', '?', '?', '?', '?', '?', '?', '?' };

                if ( !_pgr2API.IsConnected )
                {
                    return _licenses;
                }

                // read the PGR license bytes
                uint[] flashData = new uint[8];

                _pgr2API.ReadLicense( flashData );

                // make a byte array
                _cameraInfo = _pgr2API.GetCameraInfo();
                // Eight 32-bit words become 32 bytes in memory byte order.
                byte[] encrypted = new byte[flashData.Length * 4];
                Buffer.BlockCopy( flashData, 0, encrypted, 0, encrypted.Length );

                // The key text is the model name followed by the serial number; encryption must
                // build it the same way.
                byte[] decrypted = DecryptLicenseToChar( _cameraInfo.modelName + _cameraInfo.serialNumber, encrypted );

                // convert to char
                if ( decrypted[0] == 'D' )
                {
                    // demo
                    if ( decrypted[0] == decrypted[4] && decrypted[1] == decrypted[5] && decrypted[2] == decrypted[6] && decrypted[3] == decrypted[7] )
                    {
                        // Demo data is accepted when it starts with 'D' and bytes 0–3 repeat as
                        // bytes 4–7.
                        return _licenses = Encoding.UTF8.GetChars( decrypted );
                    }
                }
                else
                {
                    bool isLicensed = true;
                    // Production license, validate characters
                    foreach ( byte b in decrypted )
                    {
                        char c = (char)b;
                        // Any byte outside the _xcode set rejects the block, and the 4-word block
                        // is tried next.
                        if ( !_xcode.Contains( c ) )
                        {
                            isLicensed = false;
                            break;
                        }
                    }
                    if ( isLicensed )
                    {
                        return _licenses = Encoding.UTF8.GetChars( decrypted );
                    }
                }

                //Try the 4 byte block as well
                //read the PGR license bytes
                uint[] flashData2 = new uint[4];

                // The setter fills this block with the first eight license characters.
                _pgr2API.ReadLicense( flashData2 );

                //make a byte array
                _cameraInfo = _pgr2API.GetCameraInfo();
                byte[] encrypted2 = new byte[flashData2.Length * 4];
                Buffer.BlockCopy( flashData2, 0, encrypted2, 0, encrypted2.Length );

                byte[] decrypted2 = DecryptLicenseToChar( _cameraInfo.modelName + _cameraInfo.serialNumber, encrypted2 );

                // convert to char
                if ( decrypted2[0] == 'D' )
                {
                    // demo
                    if ( decrypted2[0] == decrypted2[4] && decrypted2[1] == decrypted2[5] && decrypted2[2] == decrypted2[6] && decrypted2[3] == decrypted2[7] )
                    {
                        return _licenses = Encoding.UTF8.GetChars( decrypted2 );
                    }
                }
                else
                {
                    bool isLicensed = true;
                    // Production license, validate characters
                    foreach ( byte b in decrypted2 )
                    {
                        char c = (char)b;
                        if ( !_xcode.Contains( c ) )
                        {
                            isLicensed = false;
                            break;
                        }
                    }
                    if ( isLicensed )
                    {
                        return _licenses = Encoding.UTF8.GetChars( decrypted2 );
                    }
                }

                // Neither block passed, so the placeholders stand.
                return _licenses;
            }
            set
            {
                _licenses = new char[] { '?', '?', '?', '?', '?', '?', '?', '?', '?', '?', '?', '?', '?', '?', '?', '?' };

                if ( !_pgr2API.IsConnected )
                {
                    // Only eight placeholders here, and nothing is written to the camera.
                    _licenses = new char[] { '?', '?', '?', '?', '?', '?', '?', '?' };
                    _licensingMsg = "No camera is connected";
                    return;
                }

                // Input is copied over the sixteen placeholders: a shorter value leaves trailing
                // '?', and a longer one throws IndexOutOfRangeException.
                for ( int i = 0; i < value.Length; i++ )
                {
                    _licenses[i] = value[i];
                }

                // make a byte array
                _cameraInfo = _pgr2API.GetCameraInfo();
                byte[] encrypted = EncryptLicenseToByte( _cameraInfo.modelName + _cameraInfo.serialNumber, _licenses );

                // Sixteen characters encrypt to 32 bytes under PKCS7 padding, which splits into
                // eight words.
                uint[] bigBuffer = new uint[8] { BitConverter.ToUInt32( encrypted, 0 ),
                                                 BitConverter.ToUInt32( encrypted, 4 ),
                                                 BitConverter.ToUInt32( encrypted, 8 ),
                                                 BitConverter.ToUInt32( encrypted, 12 ),
                                                 BitConverter.ToUInt32( encrypted, 16 ),
                                                 BitConverter.ToUInt32( encrypted, 20 ),
                                                 BitConverter.ToUInt32( encrypted, 24 ),
                                                 BitConverter.ToUInt32( encrypted, 28 ) };

                _pgr2API.WriteLicense( bigBuffer );

                //Write the first 8 bytes as well
                char[] _licenses1half = _licenses.SubArray( 0, 8 );
                // Eight characters encrypt to 16 bytes, which fill the four words that the
                // getter's fallback reads.
                byte[] encrypted2 = EncryptLicenseToByte( _cameraInfo.modelName + _cameraInfo.serialNumber, _licenses1half );

                uint[] smallBuffer = new uint[4] { BitConverter.ToUInt32( encrypted2, 0 ),
                                                   BitConverter.ToUInt32( encrypted2, 4 ),
                                                   BitConverter.ToUInt32( encrypted2, 8 ),
                                                   BitConverter.ToUInt32( encrypted2, 12 ) };

                _pgr2API.WriteLicense( smallBuffer );

                _licensingMsg = Properties.Resources.licenseLicensedSuccessA + "\n";
            }
        }

        /// <summary> Encrypt license using FENRERIA key </summary>
        private byte[] EncryptLicenseToByte(string encryptionKey, char[] license)
        {
            byte[] encrypted;
            using ( var myAes = new AesManaged() )
            {
                // Short key text is padded with dots to 16 characters; for example, a 10-character
                // key gets six dots.
                while ( encryptionKey.Length < 16 )
                {
                    encryptionKey += ".";
                }

                // For a 16-character license, the key text is doubled; a 16-character key then
                // yields 32 key bytes, while an 8-character license keeps 16. DecryptLicenseToChar
                // doubles on 32 encrypted bytes to derive the same key.
                if ( license.Length == 16 )
                {
                    encryptionKey = encryptionKey + encryptionKey;
                }

                byte[] key = Encoding.ASCII.GetBytes( encryptionKey );

                // A fixed 16-character ASCII IV, matching the AES block size; decryption must use
                // the same value.
                byte[] iv = Encoding.ASCII.GetBytes( "--==FENRERIA==--" );

                ICryptoTransform encryptor = myAes.CreateEncryptor( key, iv );
                encrypted = new byte[16];
                // If the transform throws, the preallocated 16-byte array is returned instead.
                try
                {
                    encrypted = encryptor.TransformFinalBlock( Encoding.ASCII.GetBytes( license ), 0, license.Length );
                }
                catch { }
            }
            return encrypted;
        }

        /// <summary> Decrypt license using the camera key </summary>
        private static byte[] DecryptLicenseToChar(string encryptionKey, byte[] encrypted)
        {
            byte[] decrypted;
            using ( var myAes = new AesManaged() )
            {
                while ( encryptionKey.Length < 16 )
                {
                    encryptionKey += ".";
                }

                // 32 encrypted bytes come from a 16-character license, so the key is doubled
                // exactly as EncryptLicenseToByte doubles it.
                if ( encrypted.Length == 32 )
                {
                    encryptionKey = encryptionKey + encryptionKey;
                }

                byte[] key = Encoding.ASCII.GetBytes( encryptionKey );

                byte[] iv = Encoding.ASCII.GetBytes( "--==FENRERIA==--" );

                ICryptoTransform encryptor = myAes.CreateDecryptor( key, iv );
                // Returned unchanged if decryption throws, for example on a wrong key.
                decrypted = new byte[8];
                try
                {
                    decrypted = encryptor.TransformFinalBlock( encrypted, 0, encrypted.Length );
                }
                catch { }
            }
            return decrypted;
        }

        /// <summary> Get the current licensing state </summary>
        protected override IDemoPeriod DemoLicensePeriod
        {
            get
            {
                var demoPeriod = new DemoPeriod();
                try
                {
                    // Reads whatever the last LicenseChars get or set stored. Before either has
                    // run the field is null, and the catch returns the default period.
                    if ( _licenses[0] == 'D' ) // 'D' for demo
                    {
                        // A demo period is built from the three characters after 'D'.
                        demoPeriod = new DemoPeriod( _licenses[1], _licenses[2], _licenses[3] );
                    }
                }
                catch { }
                return demoPeriod;
            }
        }

        /// <summary> Get the information about what was the result of the latest license set attempt, I may be prepend something to this string </summary>
        protected override string LicensingResultString => _licensingMsg;

        #endregion Licensing stuff
    }
}
