// Stand-in for an EA-1 network power meter, a device that this machine lacks: one meter on
// loopback that answers what the EA-1 driver (066) sends, found from its code. It answers the
// driver's discovery on UDP port 11000 of 127.0.0.1 (the EA1_DISCOVERY_ADDRESS that the driver is
// pointed at) with the address the request came from, one of this machine's, and there takes the
// driver's commands on TCP port 23. Its power readings are made up: a ramp of 1 mW steps.
// Usage: EA1.exe [serial] [head]; it answers until end of input or Ctrl+C.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace EA1
{
    public static class Program
    {
        private const int DiscoveryPort = 11000;
        private const int CommandPort = 23;
        private const string DiscoveryRequest = "Search Mivelin's devices2";
        private static readonly string[] Wavelengths = { "532", "1064" };
        private static readonly string[] Ranges = { "AUTO", "3W", "300mW", "30mW" };

        private static string _serial;
        private static string _head;
        private static readonly Dictionary<IPAddress, TcpListener> Listeners = new Dictionary<IPAddress, TcpListener>();
        private static int _wavelengthNumber = 1;   // 1 based, as the meter counts its presets
        private static int _rangeNumber = -1;       // -1 is AUTO, 0 the first range after it
        private static int _keepAlive;
        private static int _readings;

        public static void Main(string[] args)
        {
            _serial = args.Length > 0 ? args[0] : "100001";
            _head = args.Length > 1 ? args[1] : "HEAD";

            var discovery = new UdpClient();
            discovery.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            discovery.Client.Bind(new IPEndPoint(IPAddress.Loopback, DiscoveryPort));
            new Thread(() => AnswerDiscovery(discovery)) { IsBackground = true }.Start();

            Console.WriteLine("EA-1 " + _serial + " answering on " + IPAddress.Loopback + ":" + DiscoveryPort);
            Console.In.ReadToEnd();
        }

        /// <summary>
        /// A discovery request gets the meter's description: model line (its head), head serial,
        /// its address, its name with the serial, its MAC. The address is where the request came
        /// from, where the commands are then taken.
        /// </summary>
        private static void AnswerDiscovery(UdpClient discovery)
        {
            while (true)
            {
                var sender = new IPEndPoint(IPAddress.Any, 0);
                var request = Encoding.ASCII.GetString(discovery.Receive(ref sender));
                if (!request.StartsWith(DiscoveryRequest))
                    continue;
                if (!Listeners.ContainsKey(sender.Address))
                {
                    var listener = new TcpListener(sender.Address, CommandPort);
                    listener.Start();
                    Listeners[sender.Address] = listener;
                    new Thread(() => TakeCommands(listener)) { IsBackground = true }.Start();
                }
                var reply = "Mivelin's Sensor\n" + _head + "\n" + _serial + "\n" + sender.Address + "\nEA-1 (S/N:" + _serial + ")\n02-00-00-00-00-01";
                var bytes = Encoding.ASCII.GetBytes(reply);
                discovery.Send(bytes, bytes.Length, new IPEndPoint(sender.Address, DiscoveryPort));
            }
        }

        /// <summary>
        /// One client at a time on each address. Each command line is echoed, then answered with '*' and the data,
        /// or '?' and the error, and the prompt.
        /// </summary>
        private static void TakeCommands(TcpListener listener)
        {
            while (true)
            {
                using (var client = listener.AcceptTcpClient())
                using (var stream = client.GetStream())
                {
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    string line;
                    try
                    {
                        while ((line = reader.ReadLine()) != null)
                        {
                            var answer = line + "\n" + Answer(line.Trim()) + "\r\n>";
                            var bytes = Encoding.ASCII.GetBytes(answer);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                    catch (IOException)
                    {
                        // The driver closed the connection.
                    }
                }
            }
        }

        private static string Answer(string command)
        {
            var parts = command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var argument = parts.Length > 1 ? parts[1] : null;
            switch (parts.Length > 0 ? parts[0] : "")
            {
                case "$EE":     // echo
                case "$FP":     // indicators
                case "$DP":     // a reading every cycle
                    return "*";
                case "$VE":
                    return "*EA1.18";
                case "$II":
                    return "*EA1 " + _serial + " EA-1";
                case "$MC":
                    return "*MAC: 02:00:00:00:00:01";
                case "$NP":
                    return argument == "2" ? "*Mask: 255.255.255.0" : "*Gateway: 0.0.0.0";
                case "$ND":
                    return "*0";
                case "$HI":
                    return "*" + _head + " " + _serial;
                case "$AW":
                    return "*DISCRETE " + _wavelengthNumber + " " + string.Join(" ", Wavelengths);
                case "$WI":
                    return Set(argument, 1, Wavelengths.Length, ref _wavelengthNumber);
                case "$AR":
                    return "*" + _rangeNumber + " " + string.Join(" ", Ranges);
                case "$WN":
                    return Set(argument, -1, Ranges.Length - 2, ref _rangeNumber);
                case "$KT":
                    return argument == null ? "*" + _keepAlive : Set(argument, 0, int.MaxValue, ref _keepAlive);
                case "$SP":
                    _readings = _readings % 1000 + 1;
                    return "*" + (_readings * 0.001).ToString("E3", CultureInfo.InvariantCulture);
                default:
                    return "?COMMAND NOT DEFINED";
            }
        }

        private static string Set(string argument, int min, int max, ref int setting)
        {
            int value;
            if (!int.TryParse(argument, out value) || value < min || value > max)
                return "?PARAMETER OUT OF RANGE";
            setting = value;
            return "*" + value;
        }
    }
}
