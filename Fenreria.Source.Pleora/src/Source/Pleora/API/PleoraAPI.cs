/*
 * Wraps the PvDotNet SDK behind the IPleora* interfaces. PleoraSystem runs device discovery and
 * returns a PleoraInterface for each interface it found; each interface gives PleoraDeviceInfo
 * objects, and PleoraDevice opens a connection from a connection ID and owns that connection's
 * parameter arrays and stream control. SDK failures come back as PleoraResult values, either by
 * catching PvException directly or through PleoraErrorHelper.ExecuteAndWrap, and callers test OK.
 * Callers such as the enumerator call Find before they read interface and device counts. Most
 * members serialize SDK access by locking the wrapper instance or the device lock.
 */
using System;
using System.Net;
using System.Threading;
using EvsaLix.Diagnostics;
using PvDotNet;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Pleora;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.Pleora.API {
    /// <summary>
    /// A process-wide gate that one caller holds at a time: the semaphore starts with one slot and
    /// allows at most one, so Wait blocks while another caller holds it. Each Wait needs one
    /// matching Release, and a Release with no earlier Wait throws SemaphoreFullException.
    /// </summary>
    public static class SerialMutex {
        public static void Release() => Semaphore.Release();
        public static void Wait() => Semaphore.Wait();

        private static readonly SemaphoreSlim Semaphore = new SemaphoreSlim(1, 1);
    }

    public sealed class PleoraSystem : IPleoraSystem, IDisposable {

        /// <summary>
        /// The static constructor runs once, before the first instance is created or any static
        /// member is used, so NativeAssemblyResolver.Resolve for PvDotNet always comes before any
        /// use of _sys.
        /// </summary>
        static PleoraSystem() {
            NativeAssemblyResolver.Resolve("PvDotNet");
        }

        #region IPleoraSystem

        public uint GetInterfaceCount() {
            lock (this) {
                return _sys.InterfaceCount;
            }
        }

        /// <summary>
        /// A PvException from discovery is caught and its result is returned, so a failed search
        /// gives a PleoraResult with OK false and does not throw.
        /// </summary>
        public IPleoraResult Find() {
            lock (this) {
                PvResult result = new PvResult();
                try {
                    _sys.Find();
                    result.Code = PvResultCode.OK;
                }
                catch (PvException e) {
                    result = e.Result;
                }
                return new PleoraResult(result);
            }
        }

        /// <summary>
        /// Returns null when the SDK gives no device info for the identifier; otherwise returns the
        /// connection ID the device can be opened with.
        /// </summary>
        public string FindDevice(string deviceIdentifier) {
            lock (this) {
                PvDeviceInfo info = _sys.FindDevice(deviceIdentifier);
                return info?.ConnectionID;
            }
        }

        /// <summary>
        /// Each call builds a new wrapper around whatever the SDK returns for that index.
        /// </summary>
        public IPleoraInterface GetInterface(uint index) {
            lock (this) {
                return new PleoraInterface(_sys.GetInterface(index));
            }
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Nulling the field after disposal makes a second Dispose do nothing.
        /// </summary>
        public void Dispose() {
            _sys?.Dispose();
            _sys = null;
        }

        #endregion

        #region PRIVATE

        private PvSystem _sys = new PvSystem();

        #endregion
    }

    /// <summary>
    /// Read-only view of one PvResult: OK, Code and Desc read straight from the held result, and
    /// Code casts the SDK code enum to uint.
    /// </summary>
    public class PleoraResult : IPleoraResult {

        #region PvResult

        private PvResult _result;

        public PleoraResult(PvResult result) {
            _result = result;
        }

        public PvResult Result {
            get {
                return _result;
            }
        }

        #endregion

        #region IPleoraResult

        public bool OK {
            get {
                lock (this) {
                    return _result.IsOK;
                }
            }
        }

        public uint Code {
            get {
                lock (this) {
                    return (uint)_result.Code;
                }
            }
        }

        public string Desc {
            get {
                lock (this) {
                    return _result.Description;
                }
            }
        }
        #endregion
    }

    public class PleoraInterface : IPleoraInterface {

        #region PRIVATE

        private readonly PvInterface _interface;
        #endregion
        public PleoraInterface(PvInterface i) {
            _interface = i;
        }

        #region IPleoraInterface

        public uint DeviceCount {
            get {
                lock (this) {
                    return _interface.DeviceCount;
                }
            }
        }

        /// <summary>
        /// Calls the SDK twice, once for the null test and once to build the wrapper. The owning
        /// interface is passed along so the device info can read the adapter's IP settings.
        /// </summary>
        public IPleoraDeviceInfo GetDeviceInfo(uint index) {
            lock (this) {
                return _interface.GetDeviceInfo(index) != null ? new PleoraDeviceInfo(_interface.GetDeviceInfo(index), _interface) : null;
            }
        }
        /// <summary>
        /// Casts the interface to PvNetworkAdapter and reads its first IP configuration, so this
        /// property and SubnetMask give a value only for network adapters.
        /// </summary>
        public string IPAddress {
            get {
                lock (this) {
                    return (_interface as PvNetworkAdapter).IPConfigurations[0].IPAddress;
                }
            }
        }
        public string SubnetMask {
            get {
                lock (this) {
                    return (_interface as PvNetworkAdapter).IPConfigurations[0].SubnetMask;
                }
            }
        }

        public string DisplayName {
            get {
                lock (this) {
                    return _interface.DisplayID;
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Describes one discovered device. The constructor classifies it once as GEV or U3V by exact
    /// runtime type, so a subclass of either type counts as neither. Network-related properties
    /// return SDK values for GEV devices and fixed strings for all others.
    /// </summary>
    public class PleoraDeviceInfo : IPleoraDeviceInfo {

        #region PUBLIC
        public PleoraDeviceInfo(PvDeviceInfo deviceInfo, PvInterface adapter) {
            _deviceInfo = deviceInfo;
            // _adapter is null when the owning interface is not a network adapter;
            // InterfaceIPAddress and ConnectionSubnetMask use ?. to return null in that case.
            _adapter    = adapter as PvNetworkAdapter;
            isPvDeviceInfoGEV = _deviceInfo.GetType() == typeof(PvDeviceInfoGEV);
            isPvDeviceInfoU3V = _deviceInfo.GetType() == typeof(PvDeviceInfoU3V);
            if (isPvDeviceInfoU3V) {
                PvDeviceInfoU3V u3 = (PvDeviceInfoU3V)_deviceInfo;
                // isSuperSpeed is set only for U3V devices and stays false for all others.
                isSuperSpeed = u3.Speed == PvUSBSpeed.Super;
            }
        }

        public PvNetworkAdapter Adapter {
            get {
                lock (this) {
                    return _adapter;
                }
            }
        }
        public PvDeviceInfo DeviceInfo {
            get {
                lock (this) {
                    return _deviceInfo;
                }
            }
        }
        #endregion

        #region IPleoraDeviceInfo

        public string VendorName {
            get {
                lock (this) {
                    return _deviceInfo.VendorName;
                }
            }
        }

        public string ConnectionID {
            get {
                lock (this) {
                    return _deviceInfo.ConnectionID;
                }
            }
        }

        public string ModelName {
            get {
                lock (this) {
                    string model = _deviceInfo.ModelName;
                    // Any model string that contains GS3-U3-28S4M is reported as SP300, and Model
                    // and the enumerator see only this mapped name.
                    if (model.Contains("GS3-U3-28S4M")) model = "SP300";
                    return model;
                }
            }
        }

        public string SerialNumber {
            get {
                lock (this) {
                    // Non-GEV serials are parsed as hexadecimal and returned in decimal, so "1A"
                    // becomes "26". A string that is not valid hex throws FormatException, more
                    // than eight hex digits throw OverflowException, and eight digits with the top
                    // bit set give a negative number. GEV serials are returned unchanged.
                    return !isPvDeviceInfoGEV ? Convert.ToInt32(_deviceInfo.SerialNumber, 16).ToString() : _deviceInfo.SerialNumber;
                }
            }
        }

        public string Model {
            get {
                lock (this) {
                    return ModelName;
                }
            }
        }

        /// <summary>
        /// A GEV device reports the adapter's driver state; any other device reports the value from
        /// its U3V info.
        /// </summary>
        public bool IsPleoraDriverInstalled {
            get {
                lock (this) {
                    return _deviceInfo.GetType() == typeof(PvDeviceInfoGEV) ? _adapter.IsPleoraDriverInstalled : (_deviceInfo as PvDeviceInfoU3V).IsPleoraDriverInstalled;
                }
            }
        }

        public bool ValidConfiguration {
            get {
                lock (this) {
                    return _deviceInfo.IsConfigurationValid;
                }
            }
        }
        public bool isPvDeviceInfoU3V { get; }
        public bool isSuperSpeed { get; }
        public bool isPvDeviceInfoGEV { get; }


        public string IPAddress {
            get {
                lock (this) {
                    // For non-GEV devices this returns the host machine name, not an address, and
                    // the enumerator uses that value as the connection ID.
                    return isPvDeviceInfoGEV ? (_deviceInfo as PvDeviceInfoGEV).IPAddress : Environment.MachineName;
                }
            }
        }
        public string InterfaceIPAddress {
            get {
                lock (this) {
                    // Reads the adapter's first IP configuration, or gives null when the device
                    // came from an interface that is not a network adapter.
                    return _adapter?.IPConfigurations[0].IPAddress;
                }
            }
        }
        public string GetMACAddress {
            get {
                lock (this) {
                    // Non-GEV devices get the fixed string "xx:xx:xx:xx", and so do the subnet
                    // mask and gateway getters below.
                    return isPvDeviceInfoGEV ? (_deviceInfo as PvDeviceInfoGEV).MACAddress : "xx:xx:xx:xx";
                }
            }
        }
        public string GetSubnetMask {
            get {
                lock (this) {
                    return isPvDeviceInfoGEV ? (_deviceInfo as PvDeviceInfoGEV).SubnetMask : "xx:xx:xx:xx";
                }
            }
        }
        public string GetDefaultGateway {
            get {
                lock (this) {
                    return isPvDeviceInfoGEV ? (_deviceInfo as PvDeviceInfoGEV).DefaultGateway : "xx:xx:xx:xx";
                }
            }
        }
        public string ConnectionSubnetMask {
            get {
                lock (this) {
                    // Unlike InterfaceIPAddress, this property returns the adapter mask only when
                    // the device is GEV.
                    return isPvDeviceInfoGEV ? _adapter?.IPConfigurations[0].SubnetMask : "xx:xx:xx:xx";
                }
            }
        }
        #endregion

        #region PRIVATE

        protected PvDeviceInfo  _deviceInfo;
        protected PvNetworkAdapter _adapter;

        #endregion
    }

    /// <summary>
    /// Holds at most one open PvDevice, and Connect replaces any existing connection. _connected
    /// records the outcome of the last Connect or Disconnect, while _onLine tracks the link state
    /// reported to IRawDataSourceChange subscribers.
    /// </summary>
    public sealed class PleoraDevice : SingletonRefObject, IPleoraDevice, ISupportServerChange, IDisposable {

        static PleoraDevice() {
            NativeAssemblyResolver.Resolve("PvDotNet");
        }

        #region PUBLIC

        /// <summary>
        /// The logger is taken from the trunk and may be null, which is why every logging call uses
        /// ?.
        /// </summary>
        public PleoraDevice(ICoreLogicTrunk trunk) {
            _logger = trunk.GetInterfaceX("IAppLogger") as IAppLogger;
        }

        public PvDevice Device {
            get {
                return _device;
            }
        }
        #endregion
        #region IPleoraDevice
        /// <summary>
        /// Handles SDK link loss: it marks the device disconnected and notifies subscribers once
        /// per change from online to offline, and further events while offline send nothing.
        /// Connect sets _onLine back to true without sending a notification.
        /// </summary>
        private void OnLinkDisconnected(PvDevice aDevice) {
            _connected = false;
            if (!_onLine) return;
            _onLine = false;
            _onOffChangeCallbacks.CallAll(cb => cb.CameraOnlineChanged(this));
        }
        public bool Connect(string connectionID) {
            _logger?.Information("PleoraDevice::Connect(" + connectionID + ")");
            // An open connection is closed first, which also disables streaming, disposes the
            // parameter arrays and removes this object's handler from the old device.
            if (_device != null && _device.IsConnected) Disconnect();
            IPleoraResult result = PleoraErrorHelper.ExecuteAndWrap(() => {
                lock (_deviceLock) {
                    _device   = PvDevice.CreateAndConnect(connectionID);
                    // The type flags come from the concrete class the SDK created, so GEV-only
                    // calls later can skip USB devices.
                    isPvDeviceGEV = _device is PvDeviceGEV;
                    isPvDeviceU3V = _device is PvDeviceU3V;
                    return new PleoraResult(new PvResult(PvResultCode.OK));
                }
            });
            _connected = result.OK;
            if (_connected) {
                lock (_deviceLock) {
                    _onLine                    =  true;
                    // This subscription pairs with the unsubscribe in Disconnect. Any earlier
                    // parameter arrays are disposed before they are replaced, so a reconnect does
                    // not hold on to the old ones.
                    _device.OnLinkDisconnected += OnLinkDisconnected;
                    _parameters?.Dispose();
                    _communicationParameters?.Dispose();
                    _parameters              = new PleoraParameterArray(_device.Parameters);
                    _communicationParameters = new PleoraParameterArray(_device.CommunicationParameters);
                }
            }
            return _connected;
        }

        public bool Connect(IPleoraDeviceInfo deviceInfo) {
            return Connect(deviceInfo.ConnectionID);
        }

        public bool Connected {
            get {
                return _connected;
            }
        }

        /// <summary>
        /// Disconnect always returns true unless ExecuteAndWrap reports a failure; it also
        /// resets _connected.
        /// </summary>
        public bool Disconnect() {
            //Just to be safe when closing from gui
            StreamDisable();
            // StreamDisable above runs outside the device lock, and the teardown here holds it so
            // UseParameters cannot see arrays while they are being disposed. The finally removes
            // the link handler and clears _parameters even if disposal or the SDK Disconnect
            // throws, so UseParameters then reports the disconnected state.
            return PleoraErrorHelper.ExecuteAndWrap(() => {
                lock (_deviceLock) {
                    if (_device != null && _device.IsConnected)
                        try {
                            _parameters.Dispose();
                            _communicationParameters.Dispose();
                            _device.Disconnect();
                        }
                        finally {
                            _device.OnLinkDisconnected -= OnLinkDisconnected;
                            _parameters                = null;
                        }
                    // _connected is cleared even when no device was open, but _onLine is left
                    // unchanged.
                    _connected = false;
                }
                return new PleoraResult(new PvResult(PvResultCode.OK));
            }).OK;
        }

        /// <summary>
        /// Runs the action under the device lock so Disconnect cannot dispose the parameters while
        /// the action uses them. Before the first successful Connect, or after Disconnect, it
        /// throws InvalidOperationException.
        /// </summary>
        public void UseParameters(Action<IPleoraParameterArray> parameterAction) {
            lock (_deviceLock) {
                if (_parameters == null) {
                    throw new InvalidOperationException("Parameters are unavailable when disconnected.");
                }
                parameterAction.Invoke(_parameters);
            }
        }

        public bool OnLine => _onLine;

        /// <summary>
        /// A missing or disconnected device raises InvalidOperationException inside the wrapped
        /// action, and the result of the wrapper decides what is returned.
        /// </summary>
        public bool StreamEnable() {
            return PleoraErrorHelper.ExecuteAndWrap(() => {
                lock (_deviceLock) {
                    if (!(_device?.IsConnected ?? false)) {
                        throw new InvalidOperationException("The device is not connected");
                    }
                    _device?.StreamEnable();
                }
                return new PleoraResult(new PvResult(PvResultCode.OK));
            }).OK;
        }

        /// <summary>
        /// Unlike StreamEnable, this does not check the connection: with no device it does nothing
        /// and returns the OK result.
        /// </summary>
        public bool StreamDisable() {
            return PleoraErrorHelper.ExecuteAndWrap(() => {
                lock (_deviceLock) {
                    _device?.StreamDisable();
                }
                return new PleoraResult(new PvResult(PvResultCode.OK));
            }).OK;
        }

        public bool isPvDeviceGEV { get; private set; }
        public bool isPvDeviceU3V { get; private set; }

        /// <summary>
        /// Only GEV devices negotiate; for USB devices or no device the call is skipped and OK is
        /// returned.
        /// </summary>
        public IPleoraResult NegotiatePacketSize() {
            return PleoraErrorHelper.ExecuteAndWrap(() => {
                lock (_deviceLock) {
                    (_device as PvDeviceGEV)?.NegotiatePacketSize();
                }
                return new PleoraResult(new PvResult(PvResultCode.OK));
            });
        }

        /// <summary>
        /// Points a GEV device at the local IP and port of the given stream. If the device is not
        /// GEV, or the stream is not a PleoraStream holding a PvStreamGEV, nothing is set and OK is
        /// still returned.
        /// </summary>
        public IPleoraResult SetStreamDestination(IPleoraStream stream) {
            return PleoraErrorHelper.ExecuteAndWrap(() => {
                PleoraStream pStream = stream as PleoraStream;
                lock (_deviceLock) {
                    PvDeviceGEV gevDevice = _device as PvDeviceGEV;
                    if (gevDevice != null) {
                        PvStreamGEV gevStream = pStream?.Stream as PvStreamGEV;
                        if (gevStream != null) {
                            gevDevice.SetStreamDestination(gevStream.LocalIPAddress, gevStream.LocalPort);
                        }
                    }
                }
                return new PleoraResult(new PvResult(PvResultCode.OK));
            });
        }

        public IPleoraResult ResetStreamDestination() {
            return PleoraErrorHelper.ExecuteAndWrap(() => {
                lock (_deviceLock) {
                    (_device as PvDeviceGEV)?.ResetStreamDestination();
                }
                return new PleoraResult(new PvResult(PvResultCode.OK));
            });
        }

        /// <summary>
        /// Only IRawDataSourceChange subscribers can receive online changes; any other
        /// IServerChange reaches the collection as null through the as cast.
        /// </summary>
        public bool AddCallback(IServerChange callback) {
            return _onOffChangeCallbacks.AddCallback(callback as IRawDataSourceChange);
        }

        public bool RemoveCallback(IServerChange callback) {
            return _onOffChangeCallbacks.RemoveCallback(callback as IRawDataSourceChange);
        }

        /// <summary>
        /// Sends the current online state to one subscriber on request, whether or not it is
        /// registered.
        /// </summary>
        public void EventRefresh(IServerChange callback) {
            if (callback is IRawDataSourceChange ddc) {
                ddc.CameraOnlineChanged(this);
            }
        }

        #endregion
        #region IDisposable

        /// <summary>
        /// Disconnect runs first so the handler and parameter arrays are released before the SDK
        /// device itself is disposed.
        /// </summary>
        public void Dispose() {
            Disconnect();
            _device?.Dispose();
            _device = null;
        }

        #endregion

        #region PRIVATE

        private readonly ServerChangeCollection<IRawDataSourceChange> _onOffChangeCallbacks = new ServerChangeCollection<IRawDataSourceChange>();
        private          PvDevice                                     _device;
        private          bool                                         _connected;
        private          bool                                         _onLine;
        private          PleoraParameterArray                         _parameters;
        private          PleoraParameterArray                         _communicationParameters;

        /// <summary>
        /// Guards _device and the parameter arrays; _connected and _onLine are read without taking
        /// it.
        /// </summary>
        private readonly object _deviceLock = new object();
        private readonly IAppLogger _logger;
        #endregion
    }
}
