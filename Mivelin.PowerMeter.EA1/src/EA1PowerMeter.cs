/*
 * Drives a networked power meter over a plain TCP text protocol. Each command is ASCII text ending
 * in a newline; SendCommand writes it and blocks in ReadResponse until the reply ends with '>' or
 * the timeout passes, and findData finds where the data starts after the echoed command. The
 * constructor connects at once, and InitializeEA1 then reads version, identity, network,
 * wavelength, range and keep-alive settings in a fixed order. StartPowerReadings runs a background
 * thread that polls the power and raises MeasurementArrived, while setters send commands from the
 * caller's thread. Both share one socket and one receive buffer, serialized by locking the
 * TcpClient, and a failed send or receive closes the connection and raises PowerMeterDisconnected.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Threading;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Globalization;

using Fenreria.Interfaces.PowerMeter;

namespace Mivelin.PowerMeter.EA1
{
    public class EA1PowerMeter : IEA1PowerMeter, IPowerMeterConfig
    {
        static private Encoding EA1_ENCODING = Encoding.ASCII;
        /// <summary>
        /// Public and static, so changing it affects every instance; ReadResponse throws a
        /// TimeoutException once a reply has taken longer than this many milliseconds.
        /// </summary>
        public static double ResponseTimeoutMS = 1000;
        /// <summary>
        /// Firmware from this version on answers the keep-alive command; with an older version
        /// ReadKeepAlive and SetKeepAlive do nothing.
        /// </summary>
        static private readonly Version V1_18 = new Version(1, 18);

        public PhysicalAddress MACAddress { get; private set; }
        public IPAddress Address { get; private set; }
        public IPAddress NetMask { get; private set; }
        public IPAddress Gateway { get; private set; }
        public bool UsingDHCP { get; private set; }
        /// <summary>
        /// The setter sends the new timeout to the device, and the stored value changes only if the
        /// reply confirms it; with no connection or older firmware the assignment is ignored.
        /// </summary>
        public int KeepAlive { get { return _keepAlive; } set { SetKeepAlive(value); } }

        private bool keepaliveSupported { get { return _ea1Version >= EA1PowerMeter.V1_18; } }

        public event EventHandler<MeasureArrivedEventArgs> MeasurementArrived;
        public event EventHandler<EventArgs> PowerMeterDisconnected;

        private const int TELNET_PORT = 0x17;
        private TcpClient _tcpClient;
        private Version _ea1Version;
        /// <summary>
        /// One receive buffer for every command, touched only inside the TcpClient lock, so replies
        /// read by the polling thread and by caller threads cannot interleave.
        /// </summary>
        readonly byte[] _buffer = new byte[2048];
        private const byte VALID_RESPONSE_CHAR = (byte)'*';
        private const byte ERROR_RESPONSE_CHAR = (byte)'?';
        public readonly EA1Info Info;
        private int _bufSize;
        private const int MAX_SEND_POWER_MS = 67;
        /// <summary>
        /// Doubles as the polling thread's run flag: -1 means stopped, 0 polls back to back, and a
        /// positive value is the target time in milliseconds from one read to the next.
        /// </summary>
        private int _readPeriod = -1;
        /// <summary>
        /// Zero-based position in AvailableWaveLengths; the device numbers wavelengths from 1, so
        /// conversions add or subtract one.
        /// </summary>
        private int _currentWavelengthIndex;
        /// <summary>
        /// Position in AvailableRanges, kept one above the range number the device reports; the
        /// setter subtracts one again when it sends.
        /// </summary>
        private int _currentRangeIndex;
        private int _keepAlive;

        private Exception lastError;

        /// <summary>
        /// Connects during construction, so a failed connection or initialization surfaces as an
        /// exception from new.
        /// </summary>
        public EA1PowerMeter(EA1Info info)
        {
            Info = info;
            Address = info.IPAddress;

            Connect();
        }

        public bool IsConnected
        {
            // Only tracks whether a client object exists; Disconnect and a failed Connect set it
            // to null, but a socket dropped by the device is not noticed here.
            get { return this._tcpClient != null; }
        }

        public void Connect()
        {
            if (IsConnected)
                return;

            // Port 0 lets the operating system pick a free local port on any interface.
            var local = new IPEndPoint(IPAddress.Any, 0);
            var remote = new IPEndPoint(this.Address, TELNET_PORT);
            _tcpClient = new TcpClient(local);
            try
            {
                _tcpClient.Connect(remote);
            }
            catch (Exception e)
            {
                // Clearing the client keeps IsConnected false, so a later Connect call can retry.
                _tcpClient = null;
                throw e;
            }

            // Runs only once the socket is open, because every initialization step goes through
            // SendCommand, which returns an empty string when not connected.
            InitializeEA1();
        }

        public string FirmwareVersion { get; private set; }

        public string SerialNumber { get; private set; }

        public string DeviceDescription { get; private set; }

        public string SensorInformation { get; private set; }

        private void InitializeEA1()
        {
            SendCommand("$EE 1"); // Turn Echo OFF
            this.FirmwareVersion = SendCommand("$VE");
            // Example: a reply "EA1.18" loses its first two characters and "1.18" parses as
            // version 1.18, which enables keep-alive; a reply not starting with "EA" gives version
            // 0.0. This must come before ReadKeepAlive, which checks the version.
            _ea1Version = this.FirmwareVersion.StartsWith("EA") ? Version.Parse(this.FirmwareVersion.Substring(2)) : new Version();

            ReadInstrumentInformation();
            ReadNetworkInformation();

            SensorInformation = SendCommand("$HI"); // Sensor head human readable info

            ReadWavelengthInfo();
            ReadRangeInfo();
            ReadKeepAlive();

            SendCommand("$FP");  // Turn indicators OFF

            // Depends on ReadRangeInfo having filled AvailableRanges, because the Range setter
            // looks "AUTO" up in that list; the switch is skipped while the meter is reconnecting
            // automatically.
            if (SendCommand("$AR").CaseInsensitiveContains("AUTO") && !this.Info.IsAutoReconnecting)  //If auto, switch to AUTO range on startup
            {
                Range = "AUTO";
            }
            SendCommand("$DP 0"); // Don't send power reading every cycle
        }

        public string[] AvailableWaveLengths
        {
            get;
            private set;
        }

        public string[] AvailableRanges
        {
            get;
            private set;
        }

        public bool WavelengthsAreDiscrete
        {
            get;
            private set;
        }

        public string WaveLength
        {
            get
            {
                return AvailableWaveLengths[_currentWavelengthIndex];
            }
            // Tries, in order: an exact match in the known list; then, on a continuous meter only,
            // a number clamped to MinWavelength..MaxWavelength, either matched against the list
            // again or sent as a custom value. Example with limits 400 and 1100: "1500" clamps to
            // 1100, and if "1100" is not listed the device gets "$WI 1" then "$WL 1100".
            // Non-numeric text on a continuous meter and unknown text on a discrete one are
            // ignored silently.
            set
            {

                //First check if its a known wavelength condidering the device is on
                if (SetToKnown(value))
                {
                    return;
                }

                // Set to continuous mode failed, it must be select one of the known
                if (WavelengthsAreDiscrete)
                {  //Since its discrete, only known valued can be set
                    return;
                }

                //attempt to set using a user defined numeric
                int userWL;
                if (!Int32.TryParse(value, out userWL))
                {
                    return;
                }

                int clampedWavelength = Math.Max(userWL, MinWavelength); //clamp it to min
                clampedWavelength = Math.Min(clampedWavelength, MaxWavelength);  //clamp it to max

          
                // Clamping can land on a listed value, which is then chosen by index instead of as
                // a custom wavelength.
                if (SetToKnown(clampedWavelength.ToString()))
                {
                    return;
                }

                //attempt to set the new value
                SendCommand(string.Format("$WI {0}", 1)); //Set to continuous
                SendCommand("$WL " + clampedWavelength.ToString());
                // The index is not set here; re-reading lets the device report which entry now
                // holds the custom wavelength.
                ReadWavelengthInfo(); // Refresh current wavelength status
            }
        }

        /// <summary>
        /// Needs an exact string match in the list and turns the list position into the device's
        /// 1-based index, so position 0 is sent as "$WI 1"; without a match nothing is sent and
        /// false is returned.
        /// </summary>
        private bool SetToKnown(string stringWL)
        {
            var newIndex = Array.IndexOf(this.AvailableWaveLengths, stringWL);
            if (newIndex == -1)
            {
                return false;
            }

            SendCommand(string.Format("$WI {0}", newIndex + 1)); // Set current wavelength
 
            _currentWavelengthIndex = newIndex; // Refresh current wavelength status
            return true;
        }

        public string Range
        {
            get
            {
                // A negative index is treated as having no known range, so an empty string is
                // returned instead.
                if (this.AvailableRanges == null || _currentRangeIndex < 0)
                {
                    return string.Empty;
                }

                return AvailableRanges[_currentRangeIndex];
            }
            set
            {
                var newIndex = Array.IndexOf(AvailableRanges, value);
                // Example: if the device reported range 0, ReadRangeInfo stored position 1, and
                // choosing AvailableRanges[1] here sends "$WN 0" again.
                SendCommand(string.Format("$WN {0}", newIndex - 1)); // Set current range
                _currentRangeIndex = newIndex; // Refresh current range Status
            }
        }

        public int MinWavelength { get; private set; }

        public int MaxWavelength { get; private set; }

        private void ReadInstrumentInformation()
        {
            // Only a reply with exactly three whitespace-separated fields fills SerialNumber and
            // DeviceDescription, from the second and third fields; any other shape leaves both
            // unset.
            var info = SendCommand("$II").Trim();
            var infoItems = info.Split();
            if (infoItems.Length == 3)
            {
                SerialNumber = infoItems[1];
                DeviceDescription = infoItems[2];
            }
        }

        /// <summary>
        /// Returns the trimmed text after the first colon, so "name: value" gives "value"; a reply
        /// with no colon, or one that starts with a colon, gives an empty string.
        /// </summary>
        private string GetValue(string response)
        {
            var colonIndex = response.IndexOf(':');
            if (colonIndex <= 0 || colonIndex >= response.Length)
                return string.Empty;

            return response.Substring(colonIndex + 1).Trim();
        }

        /// <summary>
        /// An empty value gives null, while non-empty text that is not an address makes
        /// IPAddress.Parse throw a FormatException.
        /// </summary>
        private IPAddress GetIPValue(string response)
        {
            var strValue = GetValue(response);
            if (strValue == string.Empty)
                return null;

            return IPAddress.Parse(strValue);
        }

        private PhysicalAddress GetMACValue(string response)
        {
            // Colons become dashes so that PhysicalAddress.Parse receives the dash-separated form.
            var strMAC = GetValue(response).Replace(":", "-");
            if (strMAC != string.Empty)
                return PhysicalAddress.Parse(strMAC);

            return null;
        }

        private void ReadNetworkInformation()
        {
            // Each query is its own round trip; an exception from any of them skips the rest and,
            // through SendCommand, disconnects.
            MACAddress = GetMACValue(SendCommand("$MC").Trim());
            NetMask = GetIPValue(SendCommand("$NP 2").Trim());
            Gateway = GetIPValue(SendCommand("$NP 3").Trim());
            UsingDHCP = SendCommand("$ND").Trim() == "1";
        }

        /// <summary>
        /// Sends only the settings that are non-null and updates the matching properties, then
        /// always ends with Reset, which disconnects; a later Connect uses the new Address.
        /// </summary>
        public void ConfigureNetwork(bool useDHCP, IPAddress newIPAddress = null, IPAddress netMask = null, IPAddress gateway = null)
        {
            SendCommand(string.Format("$ND {0}", useDHCP ? 1 : 0));

            if (newIPAddress != null)
            {
                SendCommand(string.Format("$NS 1 {0}", newIPAddress));
                this.Address = newIPAddress;
            }

            if (netMask != null)
            {
                SendCommand(string.Format("$NS 2 {0}", netMask));
                this.NetMask = netMask;
            }

            if (gateway != null)
            {
                SendCommand(string.Format("$NS 3 {0}", gateway));
                this.Gateway = gateway;
            }

            Reset();
        }

        private void ReadWavelengthInfo()
        {
            if (!IsConnected)
                return;

            // Two reply shapes are recognized, "DISCRETE current wl1 wl2 ..." and "CONTINUOUS min
            // max current wl1 ...", with a 1-based current index; any other reply leaves the
            // earlier wavelength state as it was.
            var wlInfo = SendCommand("$AW").Trim();
            // A null separator array splits on any whitespace, and RemoveEmptyEntries drops the
            // empty pieces that repeated spaces would leave.
            var wlItems = wlInfo.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);

            if ((wlItems.Length > 2) && wlItems[0].CaseInsensitiveEquals("DISCRETE"))
            {

                // in Discrete mode
                WavelengthsAreDiscrete = true;
                string currentWLIndex = wlItems[1];

                AvailableWaveLengths = wlItems.SubArray(2, wlItems.Length - 2);

                // parse current WL Index
                int ci;
                if (Int32.TryParse(currentWLIndex, out ci))
                {
                    // Example: a reported index of 3 becomes list position 2; text that is not a
                    // number keeps the old position.
                    _currentWavelengthIndex = ci - 1;
                }
                MinWavelength = 0;
                MaxWavelength = 2000;
            }
            else if ((wlItems.Length > 4) && wlItems[0].CaseInsensitiveEquals("CONTINUOUS"))
            {

                // in Continuous mode
                WavelengthsAreDiscrete = false;
                var currentWLIndex = wlItems[3];
                // Int32.Parse throws if the limits are not integers, unlike the lenient parse of
                // the current index.
                MinWavelength = Int32.Parse(wlItems[1]);
                MaxWavelength = Int32.Parse(wlItems[2]);
                AvailableWaveLengths = wlItems.SubArray(4, wlItems.Length - 4);

                // parse current WL Index
                int ci;
                if (Int32.TryParse(currentWLIndex, out ci))
                {
                    _currentWavelengthIndex = ci - 1;
                }
            }
        }

        private void ReadRangeInfo()
        {
            if (!IsConnected)
                return;

            var rgInfo = this.SendCommand("$AR").Trim();  //Range info
            // The first field is the device's current range number and the rest are range names;
            // Split() with no arguments keeps empty entries.
            var rgItems = rgInfo.Split();
            string currentRangeIndex = rgItems[0]; ;
            AvailableRanges = rgItems.SubArray(1, rgItems.Length - 1);

            // parse current range Index
            int ci;
            if (Int32.TryParse(currentRangeIndex, out ci))
            {
                _currentRangeIndex = ci + 1;
            }
        }

        private void ReadKeepAlive()
        {
            if (!IsConnected || !keepaliveSupported)
                return;

            var rgInfo = this.SendCommand("$KT").Trim();  //Keep alive timeout
            // Only the first whitespace-separated field is read; if it is not a number, _keepAlive
            // stays unchanged.
            var rgItems = rgInfo.Split()[0];

            int keepAlive;
            if (Int32.TryParse(rgItems, out keepAlive))
            {
                this._keepAlive = keepAlive;
            }
        }

        private void SetKeepAlive(int value)
        {
            if (!IsConnected || !keepaliveSupported)
                return;

            var response = this.SendCommand(string.Format("$KT {0}", value)).StartsWith(string.Format("*{0}", value));
            if (response)
                this._keepAlive = value;
        }

        /// <summary>
        /// Calling it while polling is already running only swaps in the new period, which the
        /// running loop picks up on its next pass; a negative period stops a running loop.
        /// </summary>
        public void StartPowerReadings(int readPeriod = EA1PowerMeter.MAX_SEND_POWER_MS)
        {
            // Interlocked.Exchange stores the new period and returns the old one in one atomic
            // step, so two concurrent calls cannot both start a thread.
            if (Interlocked.Exchange(ref _readPeriod, readPeriod) > -1)
            {
                return;
            }
            Thread readThread = new Thread(new ThreadStart(delegate
            {
                // Checked again on every pass, so Disconnect clearing the client or
                // StopPowerReadings storing -1 ends the thread after the current read.
                while ((this._tcpClient != null) && (this._readPeriod >= 0))
                {

                    DateTime preRead = DateTime.Now;
                    try
                    {
                        ReadPower();
                    }
                    catch (Exception)
                    {
                        //If read fails while in auto, the user is not aware of the failure.
                        //Fail gracefully by disconnecting.
                        this.StopPowerReadings();
                        // Returns at once if SendCommand already disconnected on the same failure.
                        this.Disconnect();
                    }

                    if (_readPeriod > 0)
                    {
                        // Subtracts the time the read took, so reads start about one period apart:
                        // with 67 ms and a 20 ms read the thread sleeps 47 ms, and a read longer
                        // than the period skips the sleep.
                        var sleep = _readPeriod - (int)DateTime.Now.Subtract(preRead).TotalMilliseconds;
                        if (sleep > 0)
                        {
                            Thread.Sleep(sleep);
                        }

                    }

                }
            }));

            readThread.Name = string.Format("EA-1 Polling {0}:{1}", Address, TELNET_PORT);
            // A background thread, so it does not keep the process alive.
            readThread.IsBackground = true;
            readThread.Start();
        }

        public void StopPowerReadings()
        {
            _readPeriod = -1;
        }
 
        public void Disconnect()
        {
            if (IsConnected)
            {
                // Same lock as SendCommand, so it waits for a command in progress; C# locks are
                // reentrant, so the call from SendCommand's catch block, which already holds this
                // lock, goes straight in.
                lock (_tcpClient)
                {
                    StopPowerReadings();
                    _tcpClient.Client.Shutdown(SocketShutdown.Both);
                    _tcpClient.Close();
                    _tcpClient = null;
                    var powerMeterDisconnectedHandler = this.PowerMeterDisconnected;
                    if (powerMeterDisconnectedHandler != null)
                    {
                        // Raised while the lock is held, and on the polling thread when a poll
                        // failed.
                        powerMeterDisconnectedHandler(this, new EventArgs());
                    }
                }
            }
        }

        private string SendCommand(string cmd)
        {
            if (!IsConnected)
                return string.Empty;

            // The newline ends the command and is also part of the bytes findData searches for in
            // the reply.
            if (!cmd.EndsWith("\n"))
                cmd += "\n";

            byte[] bytes = EA1_ENCODING.GetBytes(cmd);

            lock (_tcpClient)
            {
                try
                {
                    _tcpClient.GetStream().Write(bytes, 0, bytes.Length);
                    // The reply is read inside the same lock, so the bytes collected belong to
                    // this command.
                    return ReadResponse(bytes);
                }
                catch (Exception e)
                {
                    // The error is recorded, the connection closed and PowerMeterDisconnected
                    // raised, and the exception still reaches the caller.
                    this.lastError = e;
                    this.Disconnect();
                    throw e;
                }
            }
        }

        /// <summary>
        /// Collects bytes into _buffer until there are more of them than the command has and the
        /// last one is '&gt;', sleeping 10 ms whenever none are waiting; the text returned starts
        /// where findData points and leaves out the final three bytes, the last of which is the
        /// '&gt;'.
        /// </summary>
        private string ReadResponse(byte[] cmd)
        {
            _bufSize = 0;
            var tstart = DateTime.Now;
            var done = false;
            while (!done)
            {
                if (DateTime.Now.Subtract(tstart).TotalMilliseconds > ResponseTimeoutMS)
                    throw new TimeoutException("ReadResponse(" + Encoding.UTF8.GetString(cmd) + ") timed out. Closing EA-1 connection.");

                if (_tcpClient == null)
                    return string.Empty;

                if (_tcpClient.Available > 0)
                {
                    // Reads at most what is waiting and never past the end of the buffer.
                    var sz = _tcpClient.GetStream().Read(_buffer, _bufSize, Math.Min(_tcpClient.Available, _buffer.Length - _bufSize));
                    if (sz > 0)
                    {
                        _bufSize += sz;
                    }
                }
                else
                {
                    Thread.Sleep(10);
                }

                done = (_bufSize > cmd.Length) && (_buffer[_bufSize - 1] == (byte)'>');
            }

            var start = findData(cmd, _buffer, _bufSize);
            if (start < 0)
            {
                throw new ArgumentException("Response Error: Valid response not found.");
            }
            // Example: with data starting at byte 5 of a 12-byte reply, 12 - 5 - 3 = 4 bytes are
            // returned.
            var response = EA1_ENCODING.GetString(_buffer, start, _bufSize - start - 3);
            _bufSize = 0;
            Info.LastCommunication = DateTime.Now;
            return response;
        }

        /// <summary>
        /// Scans the reply for the exact command bytes and returns the position right after them,
        /// stepping over one '*' that follows. Example: "$VE\n" is 4 bytes; found at position 0 and
        /// followed by '*', the result is 5. A '?' where the data would start throws an
        /// ArgumentException with the error text, and no match returns -1.
        /// </summary>
        private int findData(byte[] cmd, byte[] response, int responseLength)
        {
            // The bound leaves at least one byte after a full match, so reading the byte after the
            // command stays within the received data.
            for (int i = 0; i < responseLength - cmd.Length; i++)
            {
                int j = 0;
                for (j = 0; j < cmd.Length; j++)
                {
                    if (response[i + j] != cmd[j])
                    {
                        break;
                    }
                }
                if (j == cmd.Length)
                {
                    if (response[i + cmd.Length] == VALID_RESPONSE_CHAR)
                    {
                        // Moving past the '*' shifts both the '?' check and the returned start by
                        // one.
                        i++;
                    }
                    if (response[i + cmd.Length] == ERROR_RESPONSE_CHAR)
                    {
                        i++;
                        int errorStart = i + cmd.Length;
                        // Math.Max keeps the length from going negative when fewer than three
                        // bytes follow the '?'.
                        throw new ArgumentException("Response Error: " + EA1_ENCODING.GetString(response, errorStart, Math.Max(0, responseLength - errorStart - 3)));
                    }
                    return i + cmd.Length;

                }
            }
            return -1;
        }

        /// <summary>
        /// An "OVER" reply or text that does not parse as a number returns NaN and raises no event;
        /// the invariant culture makes '.' the decimal point whatever the system locale.
        /// </summary>
        private double ReadPower()
        {
            var response = this.SendCommand("$SP");
            if (response == "OVER")
                return Double.NaN;

            double fPower;
            if (!Double.TryParse(response, NumberStyles.Float, CultureInfo.InvariantCulture, out fPower))
                return Double.NaN;

            var args = new MeasureArrivedEventArgs();
            args.Measurement.Channel = 0;
            // Stored as a Windows file time.
            args.Measurement.Time = DateTime.Now.ToFileTime();
            args.Measurement.Value = fPower;
            args.Measurement.Units = "W";

            if (MeasurementArrived != null)
            {
                // Handlers run on the polling thread.
                MeasurementArrived(this, args);
            }

            return fPower;
        }

        public void Reset()
        {
            // The reset command goes out while the connection is still open; Disconnect then
            // raises PowerMeterDisconnected, and Connect is needed before any further command.
            this.SendCommand("$RE");
            Disconnect();
        }
    }
}
