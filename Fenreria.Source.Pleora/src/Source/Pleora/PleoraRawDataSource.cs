/*
 * Turns a network camera reached through the Pleora API into a raw frame source. The stream,
 * device, enumerator, system, buffer factory and other helpers are fetched by string keys from the
 * data source trunk. Connect, then SetSharedBuffers, then Start, then UnlockBuffer for each frame
 * slot; after that Read hands out filled frames and UnlockBuffer requeues them, with dictionaries
 * mapping frame keys, slot indexes and buffer IDs. When the device reports itself offline, camera
 * state is saved, the device is disconnected, and a background thread polls for it, reconnects and
 * restores that state. The class also reads and writes license characters kept in the device's
 * DeviceUserID parameter and can move the camera to a static IP configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using EvsaLix.Diagnostics;
using EvsaLix.Extensions;
using Fenreria.DataSource;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Pleora;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.Source.Pleora.API;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Configuration;
using Fenreria.Interfaces.DataSourceManager;

namespace Fenreria.Source.Pleora
{
    /// <summary>
    /// Flags such as _connected, _running, _inRecovery and _searchingForLostDevice are plain fields
    /// shared between the caller's threads and the recovery and restart threads this class starts.
    /// </summary>
    public class PleoraRawDataSource : RawDataSourceBase, IPleoraRawDataSource, IRawCapture, IPersistent
    {
        #region Locals

        /// <summary>
        /// Taken from the trunk in the constructor, which throws if it is missing, so it is
        /// non-null for the life of the object.
        /// </summary>
        protected IPleoraStream _stream;

        /// <summary>
        /// Set from the device's Connect result in both Connect overloads and cleared in the
        /// finally block of Disconnect.
        /// </summary>
        protected bool _connected;
        /// <summary>
        /// Fetched again from the trunk on every Connect, so it always refers to the device of the
        /// latest connection attempt.
        /// </summary>
        protected IPleoraDevice _device;
        /// <summary>
        /// True only when AcquisitionStart succeeded in Start; Read returns false and UnlockBuffer
        /// does nothing while it is false.
        /// </summary>
        protected bool _running;
        /// <summary>
        /// Starts as an empty RawFrame; SetFrameFormatByName parses a format name into this same
        /// object instead of replacing it.
        /// </summary>
        protected IRawFrameFormat _currentFormat;
        #endregion

        /// <summary>
        /// The stream check comes before the object registers itself under RAW_DATA_SOURCE, so a
        /// constructor that throws leaves no registration in the trunk.
        /// </summary>
        public PleoraRawDataSource(ICoreLogicTrunk trunk)
            : base(trunk)
        {
            _stream = _dsTrunk.GetInterfaceX("STREAM") as IPleoraStream;
            if (_stream == null)
            {
                throw new InvalidOperationException("No Stream object found in the trunk");
            }

            // Other parts of the trunk look the raw data source up by this key.
            _dsTrunk.AddInterfaceX("RAW_DATA_SOURCE", this);
            _frameFormatCallbackImp = new ServerChangeCollection<IRawDataSourceChange>();
            _gammaCallbacks = new ServerChangeCollection<IGammaChange>();
            // The router is attached to the device as a callback in Connect; its
            // CameraOnlineChange event is how device online and offline changes reach this class.
            _onOffRouter.CameraOnlineChange += CameraOnlineChange;
            _currentFormat = new RawFrame();
        }

        #region Fields
        protected RawDataSourceRouter _onOffRouter = new RawDataSourceRouter("PleoraRawDataSource");
        /// <summary>
        /// Starts signalled. CameraOnlineChange resets it when the camera is lost and the recovery
        /// thread sets it again, and Read waits up to 100 ms on it before touching the stream.
        /// </summary>
        protected ManualResetEvent _offOnLineEvent = new ManualResetEvent(true);
        /// <summary>
        /// Started in Start. Read multiplies Elapsed by 1000 and adds the result as milliseconds to
        /// _baseTime.
        /// </summary>
        protected HiPerfTimer _hiPerfTimer = new HiPerfTimer();
        /// <summary>
        /// IDs of buffers currently handed to the stream; UnlockBuffer adds them, while Read and
        /// Stop remove them.
        /// </summary>
        protected List<ulong> _queuedBufID = new List<ulong>();
        /// <summary>
        /// Read throws unless more than this many buffers are queued, so at least five must be
        /// queued before each read.
        /// </summary>
        protected uint _minimumBuffersRequired = 4;
        /// <summary>
        /// Keyed by buffer ID, which SetSharedBuffers sets equal to the frame's index in the shared
        /// array.
        /// </summary>
        private Dictionary<ulong, IPleoraBuffer> _buffers = new Dictionary<ulong, IPleoraBuffer>();
        /// <summary>
        /// For each slot index handed out by Read, the buffer ID it holds until UnlockBuffer
        /// requeues it.
        /// </summary>
        protected Dictionary<uint, ulong> _readIndexToBufID = new Dictionary<uint, ulong>();
        protected Dictionary<string, ulong> _frameKeyToBufID = new Dictionary<string, ulong>();
        /// <summary>
        /// Because SetSharedBuffers gives each buffer the ID equal to its index, this map and
        /// _frameKeyToBufID hold the same numbers for each key.
        /// </summary>
        protected Dictionary<string, uint> _frameKeyToIndex = new Dictionary<string, uint>();
        /// <summary>
        /// Post-incremented on each successful Read, so the first frame gets 1; nothing in this
        /// class resets it.
        /// </summary>
        protected uint _sequenceID = 1;

        /// <summary>
        /// Subscribers for frame format changes and for camera online changes.
        /// </summary>
        protected ServerChangeCollection<IRawDataSourceChange> _frameFormatCallbackImp;
        protected IFrameRate _frameRate;
        /// <summary>
        /// True while the recovery thread reconnects and restores state: Start returns early, Stop
        /// skips device commands, and Read does not start a consumer restart.
        /// </summary>
        protected bool _inRecovery;
        protected bool _started;
        /// <summary>
        /// Captured in Start together with the timer start, so frame timestamps count from the
        /// start of acquisition.
        /// </summary>
        protected DateTime _baseTime;
        /// <summary>
        /// The caller's frames; UnlockBuffer looks a slot up here by index to find its frame key.
        /// </summary>
        protected IRawFrame[] _sharedBuffers;
        /// <summary>
        /// Checked before Read starts a consumer restart thread, and set while that thread runs, so
        /// further access violations during the restart do not start another one.
        /// </summary>
        protected bool _accessViolation;
        protected IEGB _egb;
        protected double _xScale;
        protected double _yScale;

        /// <summary>
        /// Returned through LicensingResultString; the license setter writes a message here when it
        /// cannot proceed.
        /// </summary>
        protected string _licensingMsg = string.Empty;
        private char[] _licenses;
        /// <summary>
        /// Set first thing in Stop and cleared in Start; Read returns false while it is set.
        /// </summary>
        private bool _stopping;
        protected double? _temperature;
        /// <summary>
        /// Decided by TemperatureSelection after each Connect; GetTemperature reads the device only
        /// when it is true.
        /// </summary>
        private bool _hasTemperatureSensor;
        /// <summary>
        /// Taken from the device info's MAC address; PollForCameraRecovery uses it to find the lost
        /// device again.
        /// </summary>
        private string _deviceIdentifier;
        /// <summary>
        /// True during Disconnect, so the offline notice the disconnect itself causes does not save
        /// state or start recovery.
        /// </summary>
        private bool _disconnecting;
        /// <summary>
        /// Keeps the recovery poll loop running; Connect and Disconnect clear it, which ends any
        /// poll in progress.
        /// </summary>
        private bool _searchingForLostDevice;
        /// <summary>
        /// Captured from the trunk when the camera goes offline, and applied again once the
        /// recovery thread reconnects.
        /// </summary>
        private IPersistentStateDictionary _saveCameraState;

        /// <summary>
        /// Sixteen entries, one for each 4-bit value. The license getter maps each nibble to the
        /// character at that index, and the setter maps characters back with IndexOf. Because 'x'
        /// fills six positions, IndexOf returns the first of them, 6.
        /// </summary>
        private readonly List<char> _xcode = new List<char>
        {
            '?', 'S', 'P', 'B', 'L', 'M', 'x', 'x', 'x', 'x', 'x', 'x', 'N', 'W', '2', 'D'
        };
        #endregion

        /// <summary>
        /// Handles device online notices from the router. Notices from other devices and repeated
        /// notices of the current state are ignored. A loss that is not caused by Disconnect saves
        /// the camera state, blocks Read, disconnects and starts polling. Every notice that gets
        /// past the filters is passed on to subscribers.
        /// </summary>
        private void CameraOnlineChange(object sender)
        {
            var device = sender as IPleoraDevice;
            if (device == null)
            {
                throw new InvalidOperationException("Expected an IPleoraDevice here");
            }
            if (device != _device)
            {
                return;
            }
            if (device.OnLine == _isOnline)
            {
                return;
            }
            // The state is read from the trunk before Disconnect runs, while the device is still
            // attached.
            if (!device.OnLine && !_disconnecting)
            {
                _saveCameraState = ((IPersistent)_dsTrunk).GetState();
            }

            // The equal case has already returned, so toggling makes _isOnline match
            // device.OnLine.
            _isOnline = !_isOnline;
            if (!IsOnline && !_disconnecting)
            {
                // Reset before disconnecting, so a concurrent Read waits on the event and returns
                // false instead of reaching a stream that is being torn down.
                _offOnLineEvent.Reset();
                Disconnect();
                // Must come after Disconnect: Disconnect clears _searchingForLostDevice, and the
                // poll sets it back to true; in the other order, the loop would stop at once.
                PollForCameraRecovery();
            }
            _frameFormatCallbackImp.CallAll(cb => cb.CameraOnlineChanged(this));
        }

        /// <summary>
        /// The background thread asks the system for the device by its stored identifier once a
        /// second until it is found or the flag is cleared. It then tries Connect up to five times,
        /// one second apart. On success it restores the saved state; otherwise it marks the source
        /// offline. Either way it signals the event so that Read no longer waits.
        /// </summary>
        private void PollForCameraRecovery()
        {
            _searchingForLostDevice = true;
            new Thread(() =>
            {
                var sys = _dsTrunk.GetInterfaceX("SYSTEM") as IPleoraSystem;
                if (sys == null)
                {
                    throw new InvalidOperationException("No PleoraSystem found in the trunk");
                }

                string ipAddress = null;
                while (_searchingForLostDevice && ipAddress == null)
                {
                    ipAddress = sys.FindDevice(_deviceIdentifier);
                    // The sleep also follows a successful find, so there is always a one-second
                    // pause before reconnecting.
                    Thread.Sleep(1000);
                }

                // A Connect or Disconnect from elsewhere cleared the flag; the thread leaves the
                // state as that call set it.
                if (!_searchingForLostDevice)
                {
                    return;
                }

                // _inRecovery is set before the connect attempts so that Start and Stop take their
                // recovery branches while the state is being restored.
                _isOnline = true;
                _inRecovery = true;
                // Connect(IDSInfo) runs this machine name through AddressOf, so the address the
                // system found is the one it connects to.
                _currentDSInfo.MachineName = ipAddress;

                // Five attempts, each after a one-second sleep, so giving up takes at least five
                // seconds.
                for (int i = 0; i < 5; ++i)
                {
                    Thread.Sleep(1000);
                    Connect(_currentDSInfo);
                    if (_connected)
                    {
                        break;
                    }
                }

                // This runs while _inRecovery is still true, so any Start or Stop reached during
                // the restore takes its recovery branch.
                if (_connected)
                {
                    ((IPersistent)_dsTrunk).SetState(_saveCameraState);
                }
                else
                {
                    _isOnline = false;
                }

                _inRecovery = false;
                // Signalled only after _inRecovery is cleared, so Read resumes against the final
                // connection state.
                _offOnLineEvent.Set();
                if (_connected)
                {
                    // Subscribers hear a second online change only when the reconnect succeeded.
                    _frameFormatCallbackImp.CallAll(cb => cb.CameraOnlineChanged(this));
                }
            }).Start();

        }

        #region IRawDataSource Members
        #region Initialization and Disconnection
        private static string AddressOf(string machineName)
        {
            return machineName[0] == '_' ? machineName.Split('_')[1] : machineName;
        }

        /// <summary>
        /// Connects by the address in dsInfo. A null dsInfo returns false, and an existing
        /// connection whose serial contains the requested one returns true without reconnecting. On
        /// success it fills in the MAC, mask and gateway, attaches the online router, marks the
        /// source online and keeps dsInfo as the current info.
        /// </summary>
        public override bool Connect(IDSInfo dsInfo)
        {
            _searchingForLostDevice = false;
            if (dsInfo == null)
            {
                return false;
            }

            if (_connected)
            {
                // This is a substring test: a current serial "AB123" accepts a request for "123".
                // A null current info counts as no match.
                if (_currentDSInfo?.SerialNumber.Contains(dsInfo.SerialNumber) ?? false)
                {
                    return true;
                }
            }

            // A local machine name carries no camera address, so the enumerator's entry with the
            // same serial supplies it.
            if (dsInfo.MachineName == Environment.MachineName)
            {
                _logger?.Information("Enumerating to get IP address");
                var enumerator = _dsTrunk.GetInterfaceX("DEVICE_ENUMERATOR") as IPleoraDSEnumerator;
                string host = enumerator.EnumerateDataSources().FirstOrDefault(x => x.SerialNumber.Equals(dsInfo.SerialNumber))?.MachineName;
                if (host == null)
                {
                    return false;
                }
                // The address is written back into the caller's dsInfo.
                dsInfo.MachineName = host;
            }

            // Both flags are cleared before the attempt, so a failed connect leaves the source
            // disconnected and not running.
            _connected = false;
            _running = false;
            _logger?.Information("dsInfo.IPAddress = " + dsInfo.MachineName);
            _logger?.Information("dsInfo.SerialNumber = " + dsInfo.SerialNumber);
            _logger?.Information("dsInfo.ModelNumber = " + dsInfo.ModelNumber);

            string ip = AddressOf(dsInfo.MachineName);

            _device = _dsTrunk.GetInterfaceX("DEVICE") as IPleoraDevice;
            if (_device == null)
            {
                throw new InvalidOperationException("No PleoraDevice was found in the trunk");
            }

            _logger?.Information("_device.Connect(_connectedDeviceInfo)");
            _connected = _device.Connect(ip);

            _logger?.Information("_device.Connect(_connectedDeviceInfo)=" + _connected);
            if (_connected)
            {
                var enumer = _dsTrunk.GetInterfaceX("DEVICE_ENUMERATOR") as IPleoraDSEnumerator;
                // A missing enumerator or device info is tolerated here; in that case
                // _deviceIdentifier keeps its previous value.
                var info = enumer?.GetDeviceInfo(dsInfo.SerialNumber);
                if (info != null)
                {
                    _deviceIdentifier = info.GetMACAddress;
                    dsInfo.SubnetMask = info.GetSubnetMask;
                    dsInfo.Gateway = info.GetDefaultGateway;
                }           
                (_device as ISupportServerChange)?.AddCallback(_onOffRouter);
                // Online again also after a recovery that gave up, so the next loss is heard.
                _isOnline = true;
                // The caller's object itself is kept, so the fields written above and the address
                // written later during recovery end up on it.
                _currentDSInfo = dsInfo;
            }
            
            // Runs whether or not the connect succeeded, and sets _hasTemperatureSensor for
            // GetTemperature.
            TemperatureSelection();

            return _connected;
        }

        /// <summary>
        /// Connects by serial number through the enumerator's device info. Unknown serials and
        /// devices with an invalid network configuration return false before any device is fetched.
        /// On success it builds a new current info from the enumerated data.
        /// </summary>
        public override bool Connect(string dsSerial)
        {
            _searchingForLostDevice = false;
            if (_connected)
            {
                // Same substring match as the other overload.
                if (_currentDSInfo?.SerialNumber.Contains(dsSerial) ?? false)
                {
                    return true;
                }
            }

            _connected = false;
            _running = false;

            // A direct cast: a missing entry gives null and the check below throws, while an entry
            // of another type throws InvalidCastException here.
            var enumer = (IPleoraDSEnumerator)_dsTrunk.GetInterfaceX("DEVICE_ENUMERATOR");
            if (enumer == null)
            {
                throw new InvalidOperationException("No Pleora Enumerator was found in the trunk");
            }

            _logger?.Information("enumer.GetDeviceInfo(" + dsSerial + ")");
            var info = enumer.GetDeviceInfo(dsSerial);
            if (info == null)
            {
                _logger?.Information("_connectedDeviceInfo == null");
                return false;
            }
            _logger?.Information("_connectedDeviceInfo.IPAddress = " + info.IPAddress);
            _logger?.Information("_connectedDeviceInfo.SerialNumber = " + info.SerialNumber);
            _logger?.Information("_connectedDeviceInfo.VendorName = " + info.VendorName);
            _logger?.Information("_connectedDeviceInfo.ModelName = " + info.ModelName);
            _logger?.Information("_connectedDeviceInfo.Model = " + info.Model);

            if (!info.ValidConfiguration)
            {
                _logger?.Information(" " + info.IPAddress + " is not a valid configuration for any network adapter");
                return false;
            }

            _device = _dsTrunk.GetInterfaceX("DEVICE") as IPleoraDevice;
            if (_device == null)
            {
                throw new InvalidOperationException("No PleoraDevice was found in the trunk");
            }
            _logger?.Information("_device.Connect(_connectedDeviceInfo)");
            _connected = _device.Connect(info);

            _logger?.Information("_device.Connect(_connectedDeviceInfo)=" + _connected);
            if (_connected)
            {
                (_device as ISupportServerChange)?.AddCallback(_onOffRouter);
                _isOnline = true;

                // The vendor name is lowercased and tested against each known substring in turn,
                // and the first match picks the implementation assembly name. Any other vendor
                // gets this assembly's name.
                string impName;
                if (info.VendorName.ToLower().Contains("allied"))
                {
                    impName = "Fenreria.Source.AlliedVision.dll";
                }
                else if (info.VendorName.ToLower().Contains("basler"))
                {
                    impName = "Fenreria.Source.Basler.dll";
                }
                else if (info.VendorName.ToLower().Contains("elreno"))
                {
                    impName = "Fenreria.Source.Elreno.dll";
                }
                else if (info.VendorName.ToLower().Contains("point grey"))
                {
                    impName = "Fenreria.Source.PGR.dll";
                }
                else if (info.VendorName.ToLower().Contains("fenreria"))
                {
                    impName = "Fenreria.Source.Pyrocam.IV.dll";
                }
                else
                {
                    impName = "Fenreria.Source.Pleora.dll";
                }

                _deviceIdentifier = info.GetMACAddress;
                // A fresh info object is built from the enumerated device, unlike the other
                // overload, which keeps the caller's object.
                _currentDSInfo = new DataSourceInfo(info.IPAddress, info.ModelName, info.SerialNumber, impName, info.ModelName)
                {
                    SubnetMask = info.GetSubnetMask,
                    Gateway = info.GetDefaultGateway
                };
            }
            TemperatureSelection();

            return _connected;
        }

        #region Temperature

        /// <summary>
        /// Called at the end of both Connect overloads. Besides setting the selector, it records in
        /// _hasTemperatureSensor whether DeviceTemperature can be read.
        /// </summary>
        protected virtual void TemperatureSelection()
        {
            //specifies temperature selection for DeviceTemperature parameter
            //this base implementation assumes the camera has DeviceTemperature and DeviceTemperatureSelector parameters
            //which determine which temperature sensor will be read
            //if these parameters do not exist, or if there are no valid PossibleValues for the selector, then this function does nothing
            //otherwise, this function reads the possible values for the selector
            //if 'Sensor' exists as a possible value, then set the selector to that
            //else if 'MainBoard' exists as a possible value, then set the selector to that
            //otherwise, the selector is left unchanged

            try
            {
                //check for DeviceTemperature parameter
                float? test = default(float?);
                // A missing parameter shows up as ArgumentException. A parameter whose value is
                // null, or an action that never runs, leaves test null and also means no sensor.
                this.UseFloatParameter("DeviceTemperature", p => test = p.Value);
                _hasTemperatureSensor = test.HasValue;
            }
            catch (ArgumentException)
            {
                _hasTemperatureSensor = false;
            }

            //check for DeviceTemperatureSelector parameter
            List<IPleoraEnumEntry> selections = new List<IPleoraEnumEntry>();
            try
            {
                // If the action never runs, selections stays empty and the method returns at the
                // count check below.
                this.UseEnumParameter("DeviceTemperatureSelector", p => selections = p.PossibleValues);
            }
            catch (ArgumentException)
            {
                //selector parameter doesn't exist so exit
                return;
            }

            // Display name and value string are both compared without regard to case; "Sensor"
            // wins over "MainBoard", and the first match is used.
            List<IPleoraEnumEntry> availableSelections = selections.Where(x => x.DisplayName.CaseInsensitiveEquals("Sensor") ||
                x.ValueString.CaseInsensitiveEquals("Sensor")).ToList();

            if (availableSelections.Count == 0)
            {
                availableSelections = selections.Where(x => x.DisplayName.CaseInsensitiveEquals("MainBoard") ||
                x.ValueString.CaseInsensitiveEquals("MainBoard")).ToList();
            }

            if (availableSelections.Count == 0)
            {
                return;
            }

            // Unlike the two probes above, this write is not wrapped in a catch.
            this.UseEnumParameter("DeviceTemperatureSelector", p => p.Value = availableSelections[0].ValueInt);
        }

        #endregion

        /// <summary>
        /// _disconnecting covers the whole teardown. Even when not connected, the call still ends
        /// any recovery poll, because _searchingForLostDevice is cleared first.
        /// </summary>
        public override void Disconnect()
        {
            _disconnecting = true;
            _searchingForLostDevice = false;
            if (!_connected)
            {
                _disconnecting = false;
                return;
            }
            try
            {
                // Stop runs first, so the acquisition stop command is sent while the device is
                // still connected.
                Stop();
                if (_device != null)
                {
                    _device.Disconnect();
                    (_device as ISupportServerChange)?.RemoveCallback(_onOffRouter);
                }
                base.Disconnect();
            }
            finally
            {
                // In the finally block, so _connected is cleared even when Stop or the device
                // disconnect throws.
                _connected = false;
            }
            _disconnecting = false;
        }
        #endregion

        #region Frame I/O
        public override IRawFrameFormat CurrentFrameFormat
        {
            get { return _currentFormat; }
        }

        /// <summary>
        /// Formats _currentFormat through the base helper, the same form GetState saves.
        /// </summary>
        public override string CurrentFrameFormatName
        {
            get
            {
                return FrameFormatToString(_currentFormat);
            }
        }
        public override IDSInfo DataSourceInfo
        {
            get { return (_currentDSInfo != null && _currentDSInfo.MachineName[0] != '_') || _connected ? _currentDSInfo : null; }
        }

        public override IList<string> GetSupportedFrameFormats()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Subscribers get pre-change, changed and post-change notices, and the last two fire even
        /// if parsing fails. The result is false when the name does not parse, or when the format's
        /// IFrameSetter fails to apply it to the device.
        /// </summary>
        public override bool SetFrameFormatByName(string strFormatName)
        {
            bool result = false;

            _frameFormatCallbackImp.CallAll(cb => cb.FrameFormatPreChanged(this));
            if (StringToFrameFormat(strFormatName, _currentFormat))
            {
                result = true;
                var formatter = _currentFormat as IFrameSetter;
                if (formatter != null)
                {
                    result = formatter.SetFormat();
                }
            }

            UpdateCurrentFormat();
            _frameFormatCallbackImp.CallAll(cb => cb.FrameFormatChanged(this));
            _frameFormatCallbackImp.CallAll(cb => cb.FrameFormatPostChanged(this));
            return result;
        }

        /// <summary>
        /// Empty here; it runs between the format change and the changed notice, for subclasses to
        /// refresh derived state.
        /// </summary>
        protected virtual void UpdateCurrentFormat()
        {

        }

        public uint MinBuffersRequired
        {
            get { return _minimumBuffersRequired; }
        }

        /// <summary>
        /// The caller passes the frame for the slot it expects to be filled next, identified by
        /// UniqueKey. On a match, the slot is recorded as held, and the frame is stamped with time,
        /// sequence, camera settings, scales, encoding, trigger and power data and metadata. Each
        /// failure path returns false without stamping.
        /// </summary>
        public virtual bool Read(ref IRawFrame rawFrame)
        {
            if (!_connected || !_running || _stopping)
            {
                // The sleep stops a caller that loops on Read from spinning while the source is
                // stopped or disconnected.
                Thread.Sleep(100);
                return false;
            }

            // Blocks while the camera is lost and recovery is running; after 100 ms without the
            // event, the read is abandoned.
            if (!_offOnLineEvent.WaitOne(100))
            {
                return false;
            }

            // With exactly five queued the read proceeds, while four or fewer throw rather than
            // return false.
            if (_queuedBufID.Count <= _minimumBuffersRequired)
            {
                throw new InvalidOperationException("Read will violate minimum queued buffer limit: " + _minimumBuffersRequired);
            }

            IPleoraBuffer buffer = null;
            try
            {
                IPleoraResult res;
                // Both the call's own result and the out result must be OK.
                if (!_stream.RetrieveBuffer(ref buffer, out res).OK || !res.OK)
                {
                    return false;
                }
            }
            catch (AccessViolationException)
            {
                // Instead of handling the fault inline, a separate thread stops and starts the
                // consumer from the trunk, and this read returns false at once.
                if (!_accessViolation && !_inRecovery)
                {
                    var consumer = (ISourceStartStop)_dsTrunk.GetInterfaceX("CONSUMER");
                    new Thread(() =>
                    {
                        _accessViolation = true;
                        consumer.Stop();
                        consumer.Start();
                        _accessViolation = false;
                    }).Start();
                }

                return false;
            }

            // The caller's frame must map to the same index as the buffer the stream returned. On
            // a mismatch the buffer goes straight back to the stream; PENDING is the code this
            // class treats as a successful queue, and that case only skips the frame.
            if (_frameKeyToIndex[rawFrame.UniqueKey] != buffer.ID)
            {
                if (_stream.QueueBuffer(_buffers[buffer.ID]).Code == (uint)PleoraResultCodes.PENDING)
                {
                    return false;
                }

                throw new InvalidOperationException("Enqueue buffer failure");
            }

            // The slot index now names the buffer the stream filled, and UnlockBuffer will requeue
            // that buffer.
            _readIndexToBufID[_frameKeyToIndex[rawFrame.UniqueKey]] = buffer.ID;

            // The buffer leaves the queued set here and returns to it only through UnlockBuffer.
            _queuedBufID.Remove(buffer.ID);

            // Elapsed 1.2345 gives 1234.5, which Math.Round's default to-even rounding makes 1234
            // ms after _baseTime.
            rawFrame.TimeStamp = _baseTime.Add(new TimeSpan(0, 0, 0, 0, (int)Math.Round(_hiPerfTimer.Elapsed * 1000)));
            rawFrame.SequenceID = _sequenceID++;
            if (EGB != null)
            {
                rawFrame.BlacklevelStamp = EGB.Blacklevel;
                rawFrame.GainStamp = EGB.Gain;
                rawFrame.ExposureStamp = EGB.Exposure;
            }

            rawFrame.PixelScaleXum = _xScale;
            rawFrame.PixelScaleYum = _yScale;

            if (FrameRate != null)
            {
                rawFrame.FrameRate = FrameRate.FrameRate;
            }

            // _lens and _gamma are inherited state, which SetState and the Gamma setter change.
            rawFrame.Lens = _lens;
            rawFrame.Gamma = _gamma;
            rawFrame.BitEncoding = _currentFormat.BitEncoding;

            // Zero here unless a subclass overrides CalibrateAverage.
            rawFrame.SubtractionOffset = CalibrateAverage;
            // Both calls take the frame by ref, so they may replace the frame object before the
            // remaining steps.
            CheckVideoTrigger(ref rawFrame);
            CheckPowerMeter(ref rawFrame);

            // Read from the device on every frame; it is null when there is no sensor or the read
            // failed.
            _temperature = GetTemperature();

            // Metadata is written only to frames that implement IFrameMetadata.
            var meta = rawFrame as IFrameMetadata;
            if (meta != null)
            {
                if (_temperature.HasValue && _temperature.HasValue)
                {
                    meta.SetMetadata(FrameMetadataKeys.CameraTemperature, _temperature);
                }

                // DataSourceInfo can be null while disconnected with an underscore-prefixed name,
                // so model and serial are then left out.
                if (DataSourceInfo != null)
                {
                    meta.SetMetadata(FrameMetadataKeys.DataSource, DataSourceInfo.ModelNumber);
                    meta.SetMetadata(FrameMetadataKeys.DataSourceSerialNumber, DataSourceInfo.SerialNumber);
                }
            }

            return true;
        }

        /// <summary>
        /// Returns null when there is no sensor or when the read throws ArgumentException or
        /// PleoraException; any other exception propagates.
        /// </summary>
        protected virtual double? GetTemperature()
        {
            double? temp = default(double?);
            //read the temperature if there is a 'DeviceTemperature' parameter
            if (_hasTemperatureSensor)
            {
                try
                {
                    this.UseFloatParameter("DeviceTemperature", p => temp = p.Value);
                }
                catch (Exception e)
                {
                    if (!(e is ArgumentException || e is PleoraException))
                    {
                        // A bare throw rethrows the original exception with its stack trace.
                        throw;
                    }
                }
            }

            return temp;
        }
        #endregion

        #region Buffer Management
        /// <summary>
        /// Resets the buffer factory and all bookkeeping, then creates one Pleora buffer per shared
        /// frame, attached to that frame's writable memory map. Buffer IDs equal array positions,
        /// so frames with keys A, B, C get IDs 0, 1, 2. Nothing is queued here; UnlockBuffer does
        /// that after Start.
        /// </summary>
        public void SetSharedBuffers(IRawFrame[] sharedBuffers)
        {
            IPleoraBufferFactory bufferFactory = _dsTrunk.GetInterfaceX("BUFFER_FACTORY") as IPleoraBufferFactory;
            if (bufferFactory == null)
            {
                throw new InvalidOperationException("No BufferFactory object found in the trunk");
            }

            bufferFactory.Reset();

            _queuedBufID.Clear();
            _readIndexToBufID.Clear();
            _frameKeyToBufID.Clear();
            _frameKeyToIndex.Clear();
            // A new dictionary replaces the old one, so buffers from an earlier call are no longer
            // referenced here.
            _buffers = new Dictionary<ulong, IPleoraBuffer>();

            _sharedBuffers = sharedBuffers;

            uint index = 0;
            foreach (var frame in sharedBuffers)
            {
                var buffer = bufferFactory.NewBuffer;
                buffer.ID = index;
                _buffers[buffer.ID] = buffer;

                // A failed attach throws partway through, leaving the earlier frames' buffers
                // attached and mapped.
                if (!buffer.Attach(MemoryMap.GetMemoryPointer(frame, FileMapAccessType.Write), (uint)MemoryMap.Sizeof(frame)).OK)
                {
                    throw new InvalidOperationException("Failed to attach memory map to buffer");
                }

                _frameKeyToBufID[frame.UniqueKey] = buffer.ID;
                // Post-increment: the frame is stored under the current index, which then advances
                // for the next frame.
                _frameKeyToIndex[frame.UniqueKey] = index++;
            }
        }
        #endregion

        #region Start/Stop
        /// <summary>
        /// Does nothing when already started or while recovery runs, and throws when not connected.
        /// It negotiates packet size with up to five tries 100 ms apart, opens the stream to the
        /// camera address, points the device at it, adjusts stream settings on GEV devices and
        /// enables streaming. It then requires at least ten queueable buffers and sends
        /// AcquisitionStart. _running and _started follow that command's result.
        /// </summary>
        public virtual void Start()
        {
            _stopping = false;
            if (_started || _inRecovery)
            {
                return;
            }

            if (!_connected)
            {
                throw new InvalidOperationException("No camera is connected");
            }

            bool packSizeOK = false;
            for (int i = 0; i < 5; ++i)
            {
                packSizeOK = _device.NegotiatePacketSize().OK;
                if (packSizeOK)
                {
                    break;
                }

                Thread.Sleep(100);
            }

            if (!packSizeOK)
            {
                throw new InvalidOperationException("The device failed to negotiate packet size");
            }

            if (!_stream.Open(AddressOf(_currentDSInfo.MachineName)).OK)
            {
                throw new InvalidOperationException("The Stream failed to open");
            }

            if (!_device.SetStreamDestination(_stream).OK)
            {
                throw new InvalidOperationException("The device failed to set the stream destination");
            }

            // Each stream parameter is changed only if the stream exposes it: the timeouts and
            // ResetOnIdle are set to 0, and missing-packet requests are turned on.
            if (_device.isPvDeviceGEV)
            {
                var pa = _stream.Parameters;
                var param = pa.GetIntegerParameter("RequestTimeout");
                if (param != null)
                {
                    param.Value = 0;
                }
                param = pa.GetIntegerParameter("ResendRequestTimeout");
                if (param != null)
                {
                    param.Value = 0;
                }
                param = pa.GetIntegerParameter("ResetOnIdle");
                if (param != null)
                {
                    param.Value = 0;
                }
                var requestMissingPackets = pa.GetBooleanParameter("RequestMissingPackets");
                if (requestMissingPackets != null)
                {
                    requestMissingPackets.Value = true;
                }
                param = pa.GetIntegerParameter("FirstPacketTimeout");
                if (param != null)
                {
                    param.Value = 0;
                }
                param = pa.GetIntegerParameter("InterPacketTimeout");
                if (param != null)
                {
                    param.Value = 0;
                }
            }

            _device.StreamEnable();
            // For example, a stream maximum of 8 throws and reports that 8 in the message.
            if (_stream.QueuedBufferMaximum < 10)
            {
                throw new InvalidOperationException("Max buffers available via the api is " + _stream.QueuedBufferMaximum);
            }

            var res = this.UseCommandParameter("AcquisitionStart", p => p.Execute());
            _running = res.OK;
            _started = _running;

            // The base time and timer are set even when AcquisitionStart failed.
            _baseTime = DateTime.Now;
            _hiPerfTimer.Start();
        }

        /// <summary>
        /// _stopping is set before any check, so a concurrent Read returns false at its first test,
        /// and it stays set until the next Start. When nothing is running, the call returns right
        /// away. During recovery it only forgets the queued IDs and sends no device commands.
        /// </summary>
        public virtual void Stop()
        {
            _stopping = true;
            if (!_connected || !_running)
            {
                return;
            }

            _running = false;
            _started = false;
            if (_inRecovery)
            {
                _queuedBufID.Clear();
                return;
            }

            var res = this.UseCommandParameter("AcquisitionStop", p => p.Execute());

            // A failed stop is tolerated once the camera is offline, since there is no device to
            // answer.
            if (!res.OK && _isOnline)
            {
                throw new InvalidOperationException("Pleora data source failed to stop");
            }

            _device.StreamDisable();
            if (!_stream.AbortQueuedBuffers().OK)
            {
                throw new InvalidOperationException("Pleora data source failed to abort queued buffers");
            }

            if (!_stream.Close().OK)
            {
                throw new InvalidOperationException("Pleora stream failed to close");
            }

            IPleoraBuffer buffer = null;
            // Buffers still held by the stream are pulled back until either this class's list or
            // the stream's count runs out.
            while (_queuedBufID.Count > 0 && _stream.QueuedBufferCount > 0)
            {
                IPleoraResult retrieveResult;
                if (!_stream.RetrieveBuffer(ref buffer, out retrieveResult).OK)
                {
                    throw new InvalidOperationException("Buffer retrieve failed while attempting to dequeue");
                }

                _queuedBufID.Remove(buffer.ID);
            }

            _hiPerfTimer.Stop();
            // Clears whatever IDs the drain loop did not account for, so the next Start begins
            // with an empty queue list.
            _queuedBufID.Clear();
        }

        /// <summary>
        /// Returns silently unless running, so in this class buffers can only be queued after a
        /// successful Start. The buffer that Read recorded for the slot is preferred; otherwise the
        /// buffer first attached to that frame is used. Unlocking a slot whose buffer is already
        /// queued throws.
        /// </summary>
        public void UnlockBuffer(uint bufferIndex)
        {
            if (!_running)
            {
                return;
            }

            // An index beyond the shared array throws here.
            var rf = _sharedBuffers[bufferIndex];
            var bufID = _frameKeyToBufID[rf.UniqueKey];
            if (_readIndexToBufID.ContainsKey(bufferIndex))
            {
                bufID = _readIndexToBufID[bufferIndex];
            }

            if (_queuedBufID.Contains(bufID))
            {
                throw new InvalidOperationException("Buffer already unlocked: " + bufID);
            }

            // PENDING is the code this class treats as a successful queue.
            if (_stream.QueueBuffer(_buffers[bufID]).Code != (uint)PleoraResultCodes.PENDING)
            {
                throw new InvalidOperationException("Enqueue buffer failure");
            }

            // Dropping the read mapping makes the next unlock of this slot use the frame's
            // original buffer, unless another Read records one first.
            _readIndexToBufID.Remove(bufferIndex);
            _queuedBufID.Add(bufID);
        }
        #endregion

        #region Properties, Parameters
        /// <summary>
        /// When not connected the action is never called, so callers see their captured values
        /// unchanged.
        /// </summary>
        public void UseParameters(Action<IPleoraParameterArray> parameterAction)
        {

            if (!_connected)
            {
                return;
            }

            _device.UseParameters(parameterAction);
        }

        /// <summary>
        /// Prefers the DeviceVersion string. Otherwise it builds "major.minor" from the integer
        /// parameters, so 2 and 7 give "2.7", and it gives "unavailable" when either is missing.
        /// </summary>
        public virtual string FirmwareVersion
        {
            get
            {
                if (!_connected)
                {
                    return "Not Connected";
                }

                string value = null;
                UseParameters(pa =>
                {
                    value = pa.GetStringParameter("DeviceVersion")?.Value;
                    if (value != null)
                    {
                        return;
                    }

                    long? maj = pa.GetIntegerParameter("FirmwareVersionMajor")?.Value;
                    long? min = pa.GetIntegerParameter("FirmwareVersionMinor")?.Value;
                    if (maj.HasValue && min.HasValue)
                    {
                        value = string.Format("{0}.{1}", maj, min);
                    }
                    else
                    {
                        value = "unavailable";
                    }
                });

                return value;
            }
        }

        /// <summary>
        /// Stamped into each frame as SubtractionOffset; subclasses override it.
        /// </summary>
        public virtual int CalibrateAverage
        {
            get { return 0; }
        }

        public bool IsConnected
        {
            get { return _connected; }
        }

        /// <summary>
        /// Only the address is given; mask and gateway are passed as null.
        /// </summary>
        public string StaticIPAddress
        {
            set
            {
                SetIPConfiguration(value, null, null);
            }
        }

        /// <summary>
        /// Returns at once when not connected or when the address fails ValidIP; a null address
        /// throws at Split. The device's configuration mode is changed, then it disconnects, the
        /// configurator assigns the address by serial, and it reconnects. If the address the device
        /// reports afterwards matches, current address, mask and gateway are copied into the
        /// persistent parameters and the mode is changed again. Failures are logged and end the
        /// method without throwing.
        /// </summary>
        public void SetIPConfiguration(string address, string subnetMask, string defaultGateway)
        {
            if (!_connected || !ValidIP(address.Split('.')))
            {
                return;
            }

            try
            {
                UseParameters(pa =>
                {
                    // Errors here are logged, and the method goes on to the readdressing step
                    // anyway.
                    pa.GetIntegerParameter("GevCurrentIPConfiguration").Value = 6;
                });
            }
            catch (Exception e)
            {
                _logger?.Error(e.Message);
            }

            try
            {
                Disconnect();
                var ipconfig = _dsTrunk.GetInterfaceX("IP_CONFIGURATOR") as IIPConfigurator;
                ipconfig.SetIP(_currentDSInfo.SerialNumber, address, subnetMask, defaultGateway);
                // Once a valid dotted address is stored, DataSourceInfo returns the info even
                // while disconnected, so the reconnect below has an info to use.
                _currentDSInfo.MachineName = address;
                if (!Connect(DataSourceInfo))
                {
                    return;
                }
            }
            catch (Exception e)
            {
                _logger?.Error(e.Message);
                return;
            }

            UInt32 ipAddress = 0;
            UseParameters(pa =>
            {
                ipAddress = (UInt32)pa.GetIntegerParameter("GevCurrentIPAddress").Value;
            });

            string ipAddressString = ((ipAddress >> 24) & 0xFF).ToString() + "." + ((ipAddress >> 16) & 0xFF).ToString() + "." + ((ipAddress >> 8) & 0xFF).ToString() + "." + (ipAddress & 0xFF).ToString();
            if (ipAddressString != address)
            {
                return;
            }

            try
            {
                UseParameters(pa =>
                {
                    // Each copy runs in its own call; a throw in any of them skips the remaining
                    // copies and the final mode change.
                    pa.GetIntegerParameter("GevPersistentIPAddress").Value = pa.GetIntegerParameter("GevCurrentIPAddress").Value;
                });
                UseParameters(pa =>
                {
                    pa.GetIntegerParameter("GevPersistentSubnetMask").Value = pa.GetIntegerParameter("GevCurrentSubnetMask").Value;
                });
                UseParameters(pa =>
                {
                    pa.GetIntegerParameter("GevPersistentDefaultGateway").Value = pa.GetIntegerParameter("GevCurrentDefaultGateway").Value;
                });
            }
            catch (Exception e)
            {
                _logger?.Error(e.Message);
                return;
            }

            try
            {
                UseParameters(pa =>
                {
                    pa.GetIntegerParameter("GevCurrentIPConfiguration").Value = 0x5;
                });
            }
            catch (Exception e)
            {
                _logger?.Error("StaticIPAddress(GevCurrentIPConfiguration = 0x5) => " + e.Message);
            }
        }

        private bool ValidIP(string[] ipSegments)
        {
            if (ipSegments.Length != 4)
            {
                return false;
            }

            foreach (string seg in ipSegments)
            {
                int test;
                if (!int.TryParse(seg, out test))
                {
                    return false;
                }

                if (test > 255 || test < 0)
                {
                    return false;
                }
            }

            return true;
        }


        public string InterfaceIPAddress
        {
            get
            {
                IPleoraSystem sys = _dsTrunk.GetInterfaceX("SYSTEM") as IPleoraSystem;
                if (sys == null)
                {
                    throw new InvalidOperationException("No PleoraSystem found in the trunk");
                }

                if (!sys.Find().OK)
                {
                    return "0.0.0.0";
                }

                var count = sys.GetInterfaceCount();
                for (uint i = 0; i < count; ++i)
                {
                    var iface = sys.GetInterface(i);
                    var devCount = iface.DeviceCount;
                    for (uint j = 0; j < devCount; ++j)
                    {
                        if (iface.GetDeviceInfo(j).IPAddress == DataSourceInfo.MachineName)
                        {
                            return iface.IPAddress;
                        }
                    }
                }

                return "0.0.0.0";
            }
        }

        private IEGB EGB
        {
            get
            {
                // The ?? caches only a non-null lookup, so a missing EGB entry is looked up again
                // on every access.
                return _egb ?? (_egb = _dsTrunk.GetInterfaceX("EGB") as IEGB);
            }
        }

        private IFrameRate FrameRate
        {
            // Same lazy caching as EGB: a missing entry is looked up again each time.
            get { return _frameRate ?? (_frameRate = _dsTrunk.GetInterfaceX("FRAMERATE") as IFrameRate); }
        }
        /// <summary>
        /// Maps the five device pixel format codes listed to DataEncoding values; any other code
        /// throws.
        /// </summary>
        protected DataEncoding TranslateBitEncoding(int val)
        {
            switch (val)
            {
                case 0x1080001: return DataEncoding.L8;
                case 0x1100003: return DataEncoding.L16_12;
                case 0x1100005: return DataEncoding.L12;
                case 0x1100025: return DataEncoding.L16;
                case 0x1100007: return DataEncoding.BayerRG16;
                default:
                    throw new InvalidOperationException("Unrecognized pixel format");
            }
        }

        #endregion

        #region IConfig
        /// <summary>
        /// The callback is offered to the format collection, the gamma collection and the base; the
        /// cast passes null where it lacks an interface. The non-short-circuit | runs all three
        /// calls, and the result is true if any of them accepted it.
        /// </summary>
        public override bool AddCallback(IServerChange callback)
        {
            if (callback == null)
            {
                throw new ArgumentException("Null callback was passed in to ElrenoRawDataSource.AddCallback()");
            }

            bool result = _frameFormatCallbackImp.AddCallback(callback as IRawDataSourceChange);

            result |= _gammaCallbacks.AddCallback(callback as IGammaChange);

            return result | base.AddCallback(callback);
        }

        /// <summary>
        /// Mirrors AddCallback: all three removals run, and the result is true if any of them
        /// succeeded.
        /// </summary>
        public override bool RemoveCallback(IServerChange callback)
        {
            if (callback == null)
            {
                throw new ArgumentException("Null callback was passed in to ElrenoRawDataSource.RemoveCallback()");
            }

            bool result = _frameFormatCallbackImp.RemoveCallback(callback as IRawDataSourceChange);

            result |= _gammaCallbacks.RemoveCallback(callback as IGammaChange);

            return result | base.RemoveCallback(callback);
        }

        /// <summary>
        /// Only IRawDataSourceChange callbacks are refreshed. They get the current format first,
        /// then the device's refresh and the base refresh; other callbacks get none of the three.
        /// </summary>
        public override void EventRefresh(IServerChange callback)
        {
            var cb = callback as IRawDataSourceChange;
            if (cb == null)
            {
                return;
            }

            cb.FrameFormatChanged(this);
            (_device as ISupportServerChange)?.EventRefresh(callback);
            base.EventRefresh(callback);
        }

        #endregion

        #region IPersistent

        /// <summary>
        /// Applies only the keys present, in the order lens, gamma, format, trigger level. The
        /// format goes through SetFrameFormatByName, so its notices fire. A value of the wrong type
        /// throws at its cast.
        /// </summary>
        public void SetState(IPersistentStateDictionary nodes)
        {
            if (nodes == null)
            {
                return;
            }

            if (nodes.ContainsKey("LENS"))
            {
                Lens = (bool)nodes["LENS"];
            }

            if (nodes.ContainsKey("GAMMA"))
            {
                // Goes through the Gamma setter, so the value is clamped and gamma subscribers are
                // notified.
                Gamma = (double)nodes["GAMMA"];
            }

            if (nodes.ContainsKey("FORMAT"))
            {
                SetFrameFormatByName((string)nodes["FORMAT"]);
            }

            if (nodes.ContainsKey("VIDEOTRIGGERLEVEL"))
            {
                VideoTriggerLevel = (int)nodes["VIDEOTRIGGERLEVEL"];
            }
        }

        public IPersistentStateDictionary GetState()
        {
            var dict = new PersistentStateDictionary();
            dict["LENS"] = _lens;
            dict["GAMMA"] = _gamma;
            var name = FrameFormatToString(_currentFormat);
            // Replace removes every ",0,0" in the name, not only a trailing one.
            dict["FORMAT"] = name.Replace(",0,0", "");
            dict["VIDEOTRIGGERLEVEL"] = _videoTriggerLevel;

            return dict;
        }
        #endregion

        #region Licensing
        /// <summary>
        /// Defaults to eight '?' characters whenever there is no connection, the stored value
        /// cannot be read or parsed, or the check fails. The first eight characters of DeviceUserID
        /// are uppercased. If they contain the license computed for one tag, only character 2
        /// becomes 'W'. Otherwise they are read as hex and XORed with a key computed for another
        /// tag. A result with 0x64 in its top byte yields 'D' and three byte characters; any other
        /// result is decoded nibble by nibble.
        /// </summary>
        protected override char[] LicenseChars
        {
            get
            {
                _licenses = new char[] { '?', '?', '?', '?', '?', '?', '?', '?' };
                if (!_connected)
                {
                    return _licenses;
                }

                string devString;
                try
                {
                    devString = this.UseStringParameter("DeviceUserID", p => p.Value);
                    // A DeviceUserID shorter than eight characters throws here, and the catch
                    // returns the defaults.
                    devString = devString.Substring(0, 8).ToUpper();
                }
                catch
                {
                    return _licenses;
                }

                if (devString.Contains(Cryptography.ComputeLicense(_currentDSInfo.ModelNumber + _currentDSInfo.SerialNumber + "BEAMWATCH")))
                {
                    _licenses[2] = 'W';
                    return _licenses;
                }

                uint enc;
                try
                {
                    //camera
                    uint cam = Convert.ToUInt32(devString, 16);

                    //convert based on camera serial
                    string key = Cryptography.ComputeLicense(_currentDSInfo.ModelNumber + _currentDSInfo.SerialNumber + "Fenreria");
                    uint encKey = Convert.ToUInt32(key, 16);

                    // For example, 0x12345678 XOR 0x0000FFFF gives 0x1234A987.
                    enc = cam ^ encKey;
                }
                catch
                {
                    return _licenses;
                }

                if ((enc & 0xFF000000) == 0x64000000)
                {
                    _licenses[0] = 'D';
                    // For example, enc 0x64010203 sets characters 1 to 3 to the codes 1, 2 and 3.
                    _licenses[1] = (char)((enc >> 16) & 0xFF);
                    _licenses[2] = (char)((enc >> 8) & 0xFF);
                    _licenses[3] = (char)(enc & 0xFF);
                }
                else
                {
                    char[] temp = new char[8];
                    for (int i = 0; i < 8; ++i)
                    {
                        // i = 0 takes bits 28 to 31 and i = 7 takes bits 0 to 3, so enc 0x1000000F
                        // gives temp[0] = _xcode[1] and temp[7] = _xcode[15].
                        int indx = (int)(enc >> (7 - i) * 4) & 0xF;
                        temp[i] = _xcode[indx];
                    }

                    // The first and last characters must match; the setter ensures this by copying
                    // slot 0 into slot 7.
                    if (temp[0] != temp[7])
                    {
                        return _licenses;
                    }
                    _licenses = temp;
                }

                return _licenses;
            }
            // Needs a connection, otherwise it only sets the message. It packs the characters into
            // 32 bits: the 'D' form puts 0x64 in the top byte and characters 1 to 3 below it,
            // while any other form stores one nibble per character. The result is XORed with the
            // camera's key and written as eight hex digits at the front of DeviceUserID.
            set
            {
                if (!_connected)
                {
                    _licensingMsg = "No camera is connected";
                    return;
                }

                _licenses = value;
                // value is the caller's array, so the caller sees slot 7 overwritten.
                _licenses[7] = _licenses[0];
                uint license = 0;
                if (_licenses[0] == 'D')
                {
                    // << binds tighter than |, so each character is shifted into its byte before
                    // the parts are combined.
                    license = (uint)0x64000000 | (uint)_licenses[1] << 16 | (uint)_licenses[2] << 8 | (uint)(_licenses[3]);
                }
                else
                {
                    uint mask = 0xF0000000;
                    for (int i = 0; i < 8; ++i)
                    {
                        // A character not in the table gives -1, which as a uint is all ones, so
                        // the mask leaves F in that nibble.
                        int indx = _xcode.IndexOf(_licenses[i]);
                        license |= ((uint)indx << (7 - i) * 4) & mask;
                        mask >>= 4;
                    }
                }

                string key = Cryptography.ComputeLicense(_currentDSInfo.ModelNumber + _currentDSInfo.SerialNumber + "Fenreria");
                uint encKey = Convert.ToUInt32(key, 16);

                uint enc = license ^ encKey;
                // X8 gives eight uppercase digits, the form the getter reads back with
                // Substring(0, 8) and ToUpper.
                string encryptedKey = enc.ToString("X8");

                try
                {
                    this.UseStringParameter("DeviceUserID", p =>
                    {
                        string trail = "";
                        try
                        {
                            // Everything after the first eight characters is kept; a value shorter
                            // than eight throws in Substring, and then the trail stays empty.
                            trail = p.Value.Substring(8, p.Value.Length - 8);
                        }
                        catch { }
                        p.Value = encryptedKey + trail;
                    });
                }
                catch
                {
                    // Write failures are reported through _licensingMsg instead of being thrown.
                    _licensingMsg = "Unexpected error occurred while writing license to camera.";
                }
            }
        }

        /// <summary>
        /// Reads the license through LicenseChars and builds a period from characters 1 to 3 only
        /// for the 'D' form. Any exception, or any other form, leaves the default period.
        /// </summary>
        protected override IDemoPeriod DemoLicensePeriod
        {
            get
            {
                DemoPeriod period = new DemoPeriod();
                try
                {
                    _licenses = LicenseChars;
                    if (_licenses[0] == 'D')
                    {
                        period = new DemoPeriod(_licenses[1], _licenses[2], _licenses[3]);
                    }
                }
                catch
                {
                }

                return period;
            }
        }

        protected override string LicensingResultString
        {
            get { return _licensingMsg; }
        }
        #endregion

        public override double Gamma
        {
            set
            {
                if (_gamma == value)
                {
                    return;
                }
                // Clamped to the range 1 to 10: 12 is stored as 10 and 0.5 as 1, and gamma
                // subscribers are notified after the store.
                _gamma = Math.Min(value, 10.0d);
                _gamma = Math.Max(_gamma, 1.0d);
                _gammaCallbacks.CallAll(cb => cb.GammaChanged(this));
            }
        }
        #endregion
    }
}
