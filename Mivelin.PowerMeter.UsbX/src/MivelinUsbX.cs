/*
 * Wraps an ActiveX power-meter control so that every call into it runs on one dedicated STA thread
 * with its own Windows Forms message loop. The constructor starts that thread, waits for it to
 * build the hosting form, and then opens USB once. Dispose stops streaming, closes USB, closes the
 * form and ends the loop. Each public method writes its arguments into private fields and marshals
 * one STAThreadTasks value through the form's Invoke to MivelinUsbXLibContainerTask. It then
 * copies the fields that task filled back into its ref parameters and return value. Readings reach
 * registered IMeasureArrived callbacks either from the control's streaming event or from GetData,
 * which polls energy or power.
 */
using Fenreria.Interfaces.PowerMeter;
using Fenreria.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Globalization;

using System.Text.RegularExpressions;

namespace Mivelin.PowerMeter.UsbX
{
    //
    // Driver for Mivelin power meters
    //

    public class MivelinUsbX : IMivelinUsbX
    {
        private enum HeadTypes
        {
            Thermopile,
            Pyro,
            PhotoDiode,
            Silicon
        }
        
        /// <summary>
        /// Each value selects one case in MivelinUsbXLibContainerTask. The underscore-prefixed
        /// ones make the real OCX call and are run only by the constructor and Dispose. Their
        /// plain-named partners only report the stored result.
        /// </summary>
        private enum STAThreadTasks
        {
            _OpenUSB,
            OpenUSB,
            RefreshAllDevices,
            _CloseUSB,
            CloseUSB,
            GetNumberOfDevices,
            GetDeviceHandle,
            GetDeviceInfo,
            GetChannelInfo,
            StopAllCS,
            StopCS,
            StartCS,
            EnableDisableChannelForCS,
            GetRanges,
            GetMeasurementMode,
            GetEnergyFlag,
            GetEnergy,
            GetPower
        };

        /// <summary>
        /// The thread that owns the hosting form and runs its message loop; every call into the
        /// control is marshalled onto it through Invoke.
        /// </summary>
        private Thread _staThread;
        private ManualResetEvent _staThreadTaskEvent;
        /// <summary>
        /// STAThread sets this once the form exists or once the thread fails, which releases the
        /// constructor's wait.
        /// </summary>
        private ManualResetEvent _staThreadResponseEvent;

        /// <summary>
        /// Carries the result code of the latest task from the STA thread back to the public method
        /// that asked for it. It is read right after that method's Invoke returns, and it is -1
        /// when the container was never built.
        /// </summary>
        private System.Int32 _returnValue;

        /// <summary>
        /// Filled once by the _OpenUSB task in the constructor. OpenUSB reports these stored values
        /// later.
        /// </summary>
        private System.Int32 _openUSBReturnValue;
        private System.Int32 _warning;

        /// <summary>
        /// This field and the ones below act as in/out parameters between the public methods and
        /// the STA task. The caller's values are copied in before Invoke, so a task that cannot
        /// parse a reply leaves the caller's own value in place.
        /// </summary>
        private System.Int16 _numberOfDevices;

        private System.Int16 _deviceIndex;
        private System.Int16 _deviceHandle;

        private System.Int32 _serialNumber;
        private System.Object _nameString;

        private System.Int16 _channel;
        private System.Object _idString;

        private System.Int16 _rangeIndex;
        private System.Object _rangeStrings;

        /// <summary>
        /// Starts at 0. Mode 0 makes MeasureArrived drop streamed data and makes GetData poll
        /// energy; GetMeasurementMode sets it.
        /// </summary>
        private System.Int16 _measurementMode;
        private System.Int16 _energyFlag;

        private System.Double _energy;
        private System.Double _power;

        /// <summary>
        /// Listeners notified by MeasureArrived and GetData; AddCallback and RemoveCallback lock on
        /// this object.
        /// </summary>
        private ServerChangeCollection<IMeasureArrived> _callbacks = new ServerChangeCollection<IMeasureArrived>();

        /// <summary>
        /// For a reply such as "* AB 123 Meter", code is "AB", serial is "123" and name is "Meter".
        /// The greedy code group backs off until a space, digits, a space and a run of word
        /// characters remain.
        /// </summary>
        private Regex _regexDeviceInfo = new Regex(@"\*\s(?<code>.+)\s(?<serial>\d+)\s(?<name>\w+)", RegexOptions.Compiled);
        /// <summary>
        /// Same shape as the device pattern, with an id group in place of code; the trailing \s*
        /// only widens the match and changes no group.
        /// </summary>
        private Regex _regexChannelInfo = new Regex(@"\*\s(?<id>.+)\s(?<serial>\d+)\s(?<name>\w+)\s*", RegexOptions.Compiled);
        private Regex _regexMeasurement = new Regex(@"\*(?<measure>.+)\\n", RegexOptions.Compiled);

        private System.Int16 _enable;

        private MivelinUsbXLibContainer _mivelinUsbXLibContainer;
        /// <summary>
        /// Tells the info queries, RefreshAllDevices and Dispose whether streaming has to be
        /// stopped around their work; StopAllCS and StopCS clear it.
        /// </summary>
        private bool _startCS = false;
        private bool _disposed = false;
        /// <summary>
        /// Holds the exception that ended STAThread. The constructor reads it after the response
        /// event fires.
        /// </summary>
        private Exception _staError;

        public MivelinUsbX()
        {
            _staThread = new Thread(new ThreadStart(STAThread));
            // The ActiveX control needs a single-threaded apartment, and the apartment state has
            // to be set before Start.
            _staThread.SetApartmentState(ApartmentState.STA);
            _staThread.Priority = ThreadPriority.Highest;
            // The round-trip timestamp in the name tells one instance's thread from another's.
            _staThread.Name = "MivelinUsbX::STAThread " + DateTime.Now.ToString("o");
            _staThreadTaskEvent = new ManualResetEvent(false);
            _staThreadResponseEvent = new ManualResetEvent(false);

            // The wait below is released only by a Set inside STAThread.
            _staThreadResponseEvent.Reset();
            _staThread.Start();

            // Wait until the created thread has initialized before using the
            // MivelinUsbXLibContainer. If the initialization was not successful
            // an exception will be raised. The thread will join in this function if
            // an exception occurs.

            _staThreadResponseEvent.WaitOne();
            // STAThread sets the response event once the container is built, or in its finally. A
            // non-null error means it left through the catch, and Join waits for it to end before rethrowing.
            if (_staError != null)
            {
                _staThread.Join();
                throw _staError; // The driver interface must throw an exception if initialization failed.
            }

            // Invoke blocks until the task has run on the STA thread, so the open result and
            // warning are stored before the constructor returns.
            _mivelinUsbXLibContainer.Invoke(new InvokeMivelinUsbXLibContainer(MivelinUsbXLibContainerTask), STAThreadTasks._OpenUSB);
        }

        /// <summary>
        /// Builds the form that hosts the control on this STA thread and signals the constructor.
        /// It then pumps messages so that Invoke calls from other threads execute here.
        /// Application.Run returns when Dispose calls Application.Exit.
        /// </summary>
        private void STAThread()
        {
            try
            {
                _mivelinUsbXLibContainer = new MivelinUsbXLibContainer();
                _staThreadResponseEvent.Set();

                System.Windows.Forms.Application.Run();
            }
            catch (Exception e)
            {
                _staError = e;
            }
            finally
            {
                // Also runs after a failure, so the waiting constructor is released either way;
                // after a normal run this second Set happens when the loop ends.
                _staThreadResponseEvent.Set();
            }
        }

        /// <summary>
        /// The order matters. Streaming is stopped and USB closed while the form and its loop still
        /// exist, then the form is closed on its own thread, and the loop is ended last. Each
        /// Invoke needs that loop still running.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                // Set first, so a repeated call skips everything below.
                _disposed = true;

                if (_startCS)
                {
                    _mivelinUsbXLibContainer.Invoke(new InvokeMivelinUsbXLibContainer(MivelinUsbXLibContainerTask), STAThreadTasks.StopAllCS);
                }
                _startCS = false;

                // _CloseUSB detaches the MeasureArrived handler before the control closes USB.
                _mivelinUsbXLibContainer.Invoke(new InvokeMivelinUsbXLibContainer(MivelinUsbXLibContainerTask), STAThreadTasks._CloseUSB);

                // Form.Close has to run on the thread that owns the form, hence the Invoke.
                _mivelinUsbXLibContainer.Invoke(new ThreadStart(() =>
                {
                    _mivelinUsbXLibContainer.Close();
                }));

                // Application.Exit asks every message loop to stop, which lets Application.Run in
                // STAThread return and the thread end.
                System.Windows.Forms.Application.Exit();
            }
        }

        /// <summary>
        /// Signature that Invoke uses to pass one task value to MivelinUsbXLibContainerTask.
        /// </summary>
        private delegate void InvokeMivelinUsbXLibContainer(STAThreadTasks staThreadTask);

        /// <summary>
        /// Runs only on the STA thread, reached through Invoke. Each case talks to the control and
        /// leaves its results in fields for the method that queued it. Without a container it sets
        /// _returnValue to -1 and does nothing else.
        /// </summary>
        private void MivelinUsbXLibContainerTask(STAThreadTasks staThreadTask)
        {
            if (_mivelinUsbXLibContainer != null)
            {
                switch (staThreadTask)
                {
                    case STAThreadTasks._OpenUSB:
                        // The control writes the warning through ref into _warning, which OpenUSB
                        // later hands back to callers.
                        _openUSBReturnValue = _mivelinUsbXLibContainer.axMivelinUsbX.OpenUSB(ref _warning);
                        if (_openUSBReturnValue == 0 && _warning == 0)
                        { // Avoid warning "NOT_DETACHED_WARNING" is equal "NO_USB_ERROR"
                            // The Driver must do _mivelinUsbXLibContainer.axMivelinUsbX.add_... in order for an event to not crash the x86 version of mivelinUsbXLib. 
                            _mivelinUsbXLibContainer.axMivelinUsbX.MeasureArrived += new AxMivelinUsbXLib._DUsbXEvents_MeasureArrivedEventHandler(MeasureArrived);
                        }
                        break;
                    case STAThreadTasks.OpenUSB:
                        _returnValue = _openUSBReturnValue;
                        break;
                    case STAThreadTasks.RefreshAllDevices:
                        // Streaming is paused around the refresh and restarted on the last handle
                        // used. The restart's error text is ignored, and _returnValue keeps the
                        // refresh result.
                        if (_startCS)
                        {
                            _mivelinUsbXLibContainer.axMivelinUsbX.StopAllCS();
                        }

                        _returnValue = _mivelinUsbXLibContainer.axMivelinUsbX.RefreshAllDevices();

                        if (_startCS)
                        {
                            object pErrDescription = null;
                            _mivelinUsbXLibContainer.axMivelinUsbX.StartCS(_deviceHandle, ref pErrDescription);
                        }
                        break;
                    case STAThreadTasks._CloseUSB:
                        // A new delegate over the same instance method compares equal to the one
                        // added in _OpenUSB, so -= removes that handler.
                        _mivelinUsbXLibContainer.axMivelinUsbX.MeasureArrived -= new AxMivelinUsbXLib._DUsbXEvents_MeasureArrivedEventHandler(MeasureArrived);
                        _returnValue = _mivelinUsbXLibContainer.axMivelinUsbX.CloseUSB();
                        break;
                    case STAThreadTasks.CloseUSB:
                        // The control is closed only by _CloseUSB from Dispose, so this reports
                        // success without touching the control.
                        _returnValue = 0;
                        break;
                    case STAThreadTasks.GetNumberOfDevices:
                        _returnValue = _mivelinUsbXLibContainer.axMivelinUsbX.GetNumberOfDevices(ref _numberOfDevices);
                        break;
                    case STAThreadTasks.GetDeviceHandle:
                        // Reads _deviceIndex from GetDeviceHandle and writes the handle into
                        // _deviceHandle, which later tasks use as their target.
                        _returnValue = _mivelinUsbXLibContainer.axMivelinUsbX.GetDeviceHandle(_deviceIndex, ref _deviceHandle);
                        break;
                    case STAThreadTasks.GetDeviceInfo:
                        {
                            // When _startCS is set, streaming on this handle is stopped around the
                            // query and restarted at the end.
                            if (_startCS)
                            {
                                _mivelinUsbXLibContainer.axMivelinUsbX.StopCS(_deviceHandle);
                            }
                            // Sends the query text and reads one reply. The Write result is not
                            // checked, and a failing Read is swallowed, leaving ilvalue null.
                            object Buffer = "II";
                            int ret = _mivelinUsbXLibContainer.axMivelinUsbX.Write(_deviceHandle, Buffer);

                            object ilvalue = null;
                            try
                            {
                                _mivelinUsbXLibContainer.axMivelinUsbX.Read(_deviceHandle, ref ilvalue);
                            }
                            catch
                            {
                            }
                            // A null or non-string reply makes str null, so Match throws. The
                            // catch blocks below then leave the caller's serial and name in place.
                            String str = ilvalue as String;
                            String sn;
                            try
                            {
                                // Int32.Parse throws on a serial too large for Int32, which also
                                // leaves _serialNumber unchanged.
                                sn = _regexDeviceInfo.Match(str).Result("${serial}");
                                _serialNumber = Int32.Parse(sn);
                            }
                            catch { }

                            try
                            {
                                _nameString = _regexDeviceInfo.Match(str).Result("${name}");
                            }
                            catch { }
                            // The task reports 0 whatever the write, read or parse outcome.
                            _returnValue = 0;

                            if (_startCS)
                            {
                                object pErrDescription = null;
                                _mivelinUsbXLibContainer.axMivelinUsbX.StartCS(_deviceHandle, ref pErrDescription);
                            }
                        }
                        break;
                    case STAThreadTasks.GetChannelInfo:
                        {
                            if (_startCS)
                            {
                                _mivelinUsbXLibContainer.axMivelinUsbX.StopCS(_deviceHandle);
                            }
                            // Same flow as GetDeviceInfo, using the "HI" query and the channel
                            // pattern. Each group is read in its own try, so a serial that fails
                            // Int32.Parse still lets the id and name be read.
                            object Buffer = "HI";
                            int ret = _mivelinUsbXLibContainer.axMivelinUsbX.Write(_deviceHandle, Buffer);

                            object ilvalue = null;
                            try
                            {
                                _mivelinUsbXLibContainer.axMivelinUsbX.Read(_deviceHandle, ref ilvalue);
                            }
                            catch
                            {
                            }
                            String str = ilvalue as String;
                            try
                            {
                                _idString = _regexChannelInfo.Match(str).Result("${id}");
                            }
                            catch { }

                            String sn;
                            try
                            {
                                sn = _regexChannelInfo.Match(str).Result("${serial}");
                                _serialNumber = Int32.Parse(sn);
                            }
                            catch { }

                            try
                            {
                                _nameString = _regexChannelInfo.Match(str).Result("${name}");
                            }
                            catch { }

                            _returnValue = 0;

                            if (_startCS)
                            {
                                object pErrDescription = null;
                                _mivelinUsbXLibContainer.axMivelinUsbX.StartCS(_deviceHandle, ref pErrDescription);
                            }
                        }
                        break;

                    case STAThreadTasks.StopAllCS:
                        // These codes come straight from the control.
                        _returnValue = _mivelinUsbXLibContainer.axMivelinUsbX.StopAllCS();
                        break;
                    case STAThreadTasks.StopCS:
                        _returnValue = _mivelinUsbXLibContainer.axMivelinUsbX.StopCS(_deviceHandle);
                        break;
                    case STAThreadTasks.StartCS:
                        {
                            object pErrDescription = null;
                            _returnValue = _mivelinUsbXLibContainer.axMivelinUsbX.StartCS(_deviceHandle, ref pErrDescription);
                        }
                        break;
                    case STAThreadTasks.GetMeasurementMode:
                        {
                            object Buffer = "SI";
                            int ret = _mivelinUsbXLibContainer.axMivelinUsbX.Write(_deviceHandle, Buffer);
                            object ilvalue = null;
                            try
                            {
                                _mivelinUsbXLibContainer.axMivelinUsbX.Read(_deviceHandle, ref ilvalue);
                            }
                            catch
                            {
                            }
                            String str = ilvalue as String;
                            // _returnValue is the Write result, not the outcome of the Read.
                            _returnValue = ret;
                            if (str == null)
                            {
                                // Without a reply the mode keeps the value the caller passed in.
                            }
                            else if (str.Contains("J"))
                            {
                                _measurementMode = 0; // Stream to Java applet mode.
                            }
                            else
                            {
                                _measurementMode = 1; // Streaming mode.
                            }
                        }
                        break;
                    case STAThreadTasks.GetEnergyFlag:
                        {
                            object Buffer = "EF";
                            int ret = _mivelinUsbXLibContainer.axMivelinUsbX.Write(_deviceHandle, Buffer);
                            // A failed write sets the flag to 0, which ends GetData's polling
                            // loop.
                            if (ret != 0)
                            {
                                _energyFlag = 0;
                            }
                            else
                            {
                                object ilvalue = null;
                                try
                                {
                                    _mivelinUsbXLibContainer.axMivelinUsbX.Read(_deviceHandle, ref ilvalue);
                                }
                                catch
                                {
                                }
                                String str = ilvalue as String;
                                try
                                {
                                    // Skips the first character of the reply: "x1" gives 1. An
                                    // empty or non-numeric reply throws, and the catch leaves
                                    // _energyFlag at its previous value.
                                    _energyFlag = Int16.Parse(str.Substring(1));
                                }
                                catch { }
                            }
                        }
                        break;
                    case STAThreadTasks.GetEnergy:
                        {
                            object Buffer = "SE";
                            // The reply is parsed like the power reply below; if parsing fails,
                            // _energy keeps its last value.
                            int ret = _mivelinUsbXLibContainer.axMivelinUsbX.Write(_deviceHandle, Buffer);
                            object ilvalue = null;
                            try
                            {
                                _mivelinUsbXLibContainer.axMivelinUsbX.Read(_deviceHandle, ref ilvalue);
                            }
                            catch
                            {
                            }
                            String str = ilvalue as String;
                            try
                            {
                                // The reply is parsed with the invariant culture, so the decimal
                                // separator does not follow the machine's regional settings.
                                _energy = Double.Parse(str.Substring(1), CultureInfo.InvariantCulture);
                            }
                            catch { }
                        }
                        break;
                    case STAThreadTasks.GetPower:
                        {
                            object Buffer = "SP";
                            int ret = _mivelinUsbXLibContainer.axMivelinUsbX.Write(_deviceHandle, Buffer);
                            object ilvalue = null;
                            try
                            {
                                _mivelinUsbXLibContainer.axMivelinUsbX.Read(_deviceHandle, ref ilvalue);
                            }
                            catch
                            {
                            }
                            String str = ilvalue as String;
                            try
                            {
                                // For a reply "x0.25", Substring(1) gives "0.25" and _power
                                // becomes 0.25.
                                _power = Double.Parse(str.Substring(1), CultureInfo.InvariantCulture);
                            }
                            catch { }
                        }
                        break;
                    default:
                        break;
                }
            }
            else
            {
                _returnValue = -1;
            }
        }

        // Open the USB interface.
        public System.Int32 OpenUSB(ref System.Int32 warning)
        {
            // Makes no control call; it returns the result and warning that the constructor's
            // _OpenUSB task recorded.
            _mivelinUsbXLibContainer.Invoke(new InvokeMivelinUsbXLibContainer(MivelinUsbXLibContainerTask), STAThreadTasks.OpenUSB);
            warning = _warning;
            return _returnValue;
        }

        // Update the device list.
        public int RefreshAllDevices()
        {
            // When _startCS is set, streaming is stopped and restarted around the refresh.
            _mivelinUsbXLibContainer.Invoke(new InvokeMivelinUsbXLibContainer(MivelinUsbXLibContainerTask), STAThreadTasks.RefreshAllDevices);
            return _returnValue;
        }

        // Close the USB interface.
        public int CloseUSB()
        {
            _mivelinUsbXLibContainer.Invoke(new InvokeMivelinUsbXLibContainer(MivelinUsbXLibContainerTask), STAThreadTasks.CloseUSB);
            return _returnValue;
        }

        // Returns the number of devices connected.
        public System.Int32 GetNumberOfDevices(ref System.Int16 numberOfDevices)
        {
            // The caller's value goes in first, so it comes back unchanged if the control does not
            // write it.
            _numberOfDevices = numberOfDevices;
            _mivelinUsbXLibContainer.Invoke(new InvokeMivelinUsbXLibContainer(MivelinUsbXLibContainerTask), STAThreadTasks.GetNumberOfDevices);
            numberOfDevices = _numberOfDevices;
            return _returnValue;
        }

        // Returns the handle of a device according to his index.
        public System.Int32 GetDeviceHandle(System.Int16 deviceIndex, ref System.Int16 deviceHandle)
        {
            _deviceIndex = deviceIndex;
            _mivelinUsbXLibContainer.Invoke(new InvokeMivelinUsbXLibContainer(MivelinUsbXLibContainerTask), STAThreadTasks.GetDeviceHandle);
            // The handle also stays in _deviceHandle, where the later tasks read it.
            deviceHandle = _deviceHandle;
            return _returnValue;
        }

        // Returns the device serial number and name.
        public System.Int32 GetDeviceInfo(System.Int16 deviceHandle, ref System.Int32 serialNumber, ref System.Object nameString)
        {
            // Copying the inputs first means any field the reply cannot fill returns the caller's
            // own value; a serial of 0 passed in stays 0.
            _deviceHandle = deviceHandle;
            _serialNumber = serialNumber;
            _nameString = nameString;
            _mivelinUsbXLibContainer.Invoke(new InvokeMivelinUsbXLibContainer(MivelinUsbXLibContainerTask), STAThreadTasks.GetDeviceInfo);
            serialNumber = _serialNumber;
            nameString = _nameString;

            return _returnValue;
        }

        // Returns the sensor head serial number, id and name.
        public System.Int32 GetChannelInfo(System.Int16 deviceHandle,
                                           System.Int16 channel,
                                           ref System.Int32 serialNumber,
                                           ref System.Object idString,
                                           ref System.Object nameString)
        {
            _deviceHandle = deviceHandle;
            _channel = channel;
            _serialNumber = serialNumber;
            _idString = idString;
            _nameString = nameString;
            _mivelinUsbXLibContainer.Invoke(new InvokeMivelinUsbXLibContainer(MivelinUsbXLibContainerTask), STAThreadTasks.GetChannelInfo);
            serialNumber = _serialNumber;
            idString = _idString;
            nameString = _nameString;

            return _returnValue;
        }

        // Stop the streaming of data from all connected non-scientific devices to the host.
        public int StopAllCS()
        {
            _mivelinUsbXLibContainer.Invoke(new InvokeMivelinUsbXLibContainer(MivelinUsbXLibContainerTask), STAThreadTasks.StopAllCS);
            // Cleared after the call so that later info queries and Dispose no longer stop and
            // restart streaming.
            _startCS = false;
            return _returnValue;
        }

        // Stops the streaming of data from a connected non-scientific device to the host.
        public int StopCS(System.Int16 deviceHandle)
        {
            _deviceHandle = deviceHandle;
            _mivelinUsbXLibContainer.Invoke(new InvokeMivelinUsbXLibContainer(MivelinUsbXLibContainerTask), STAThreadTasks.StopCS);
            _startCS = false;
            return _returnValue;
        }

        // Initiates the streaming of data from a connected non-scientific device to host.
        public int StartCS(System.Int16 deviceHandle)
        {
            _deviceHandle = deviceHandle;
            return _returnValue;
        }

        // Enable or disable a channel of a hub for activation.
        public System.Int32 EnableDisableChannelForCS(System.Int16 deviceHandle, System.Int16 channel, System.Int16 enable)
        {
            _deviceHandle = deviceHandle;
            _channel = channel;
            _enable = enable;
            _mivelinUsbXLibContainer.Invoke(new InvokeMivelinUsbXLibContainer(MivelinUsbXLibContainerTask), STAThreadTasks.EnableDisableChannelForCS);
            return _returnValue;
        }

        // Returns the measurement mode of a channel.
        // There are two possible modes: Scanning and Streaming.
        public int GetMeasurementMode(System.Int16 deviceHandle, System.Int16 channel, ref System.Int16 measurementMode)
        {
            _deviceHandle = deviceHandle;
            _channel = channel;
            _measurementMode = measurementMode;
            _mivelinUsbXLibContainer.Invoke(new InvokeMivelinUsbXLibContainer(MivelinUsbXLibContainerTask), STAThreadTasks.GetMeasurementMode);
            measurementMode = _measurementMode;
            return _returnValue;
        }

        // Returns the ranges of a channel.
        public int GetRanges(System.Int16 deviceHandle, System.Int16 channel, ref System.Int16 rangeIndex, ref System.Object rangeStrings)
        {
            _deviceHandle = deviceHandle;
            _channel = channel;
            _rangeIndex = rangeIndex;
            _rangeStrings = rangeStrings;
            _mivelinUsbXLibContainer.Invoke(new InvokeMivelinUsbXLibContainer(MivelinUsbXLibContainerTask), STAThreadTasks.GetRanges);
            rangeIndex = _rangeIndex;
            rangeStrings = _rangeStrings;
            return _returnValue;
        }

        // Event handler for receiving stream.
        private void MeasureArrived(object sender, AxMivelinUsbXLib._DUsbXEvents_MeasureArrivedEvent e)
        {
            // _measurementMode starts at 0, so streamed data is dropped until GetMeasurementMode
            // sets mode 1.
            if (_measurementMode == 0)
            return;

            // One event can carry several lines. Each line is parsed and sent on its own, and a
            // line that fails, such as the empty piece after a final newline, is skipped by the
            // catch.
            string[] stringSeparators = new string[] { "\n" };
            string[] strArray = (e.measurement as String).Split(stringSeparators, StringSplitOptions.None);
            foreach (String str in strArray)
            {
                try
                {
                    string measure = str.Substring(1);

                    // Example: the line "x0.5 abc" becomes "0.5 abc", which is cut to "0.5" and
                    // parsed.
                    if (measure.Contains(" "))
                        measure = measure.Remove(measure.IndexOf(" "));

                    var args = new MeasureArrivedEventArgs();
                    // The channel is set to 0. Time is a Windows file time, in 100-nanosecond
                    // ticks since 1601 UTC, taken as the line is parsed.
                    args.Measurement.Channel = 0;
                    args.Measurement.Time = DateTime.Now.ToFileTime();
                    args.Measurement.Value = Double.Parse(measure, CultureInfo.InvariantCulture);
                    _callbacks.CallAll((cb) => { cb.MeasureArrived(args); });
                }
                catch { }
            }
        }

        /// <summary>
        /// Polls in mode 0, or when the id from the last GetChannelInfo contains "PY". While the
        /// energy flag reads 1, it fetches and sends one energy value per pass, and it returns as
        /// soon as the flag is anything else. Otherwise it fetches and sends one power value.
        /// </summary>
        public int GetData()
        {
            while ((_measurementMode == 0) || _idString.ToString().Contains("PY"))
            {
                _mivelinUsbXLibContainer.Invoke(new InvokeMivelinUsbXLibContainer(MivelinUsbXLibContainerTask), STAThreadTasks.GetEnergyFlag);
                if (_energyFlag != 1)
                {
                    // This return is the only way out of the loop; _returnValue then holds
                    // whatever the last task that set it left there.
                    return _returnValue;
                }

                _mivelinUsbXLibContainer.Invoke(new InvokeMivelinUsbXLibContainer(MivelinUsbXLibContainerTask), STAThreadTasks.GetEnergy);

                var args = new MeasureArrivedEventArgs();
                args.Measurement.Channel = 0;
                args.Measurement.Time = DateTime.Now.ToFileTime();
                args.Measurement.Value = _energy;
                _callbacks.CallAll((cb) => { cb.MeasureArrived(args); });
            }

            {
                // Reached only when the loop condition is false on entry, since the loop exits
                // only by returning.
                _mivelinUsbXLibContainer.Invoke(new InvokeMivelinUsbXLibContainer(MivelinUsbXLibContainerTask), STAThreadTasks.GetPower);

                var args = new MeasureArrivedEventArgs();
                args.Measurement.Channel = 0;
                args.Measurement.Time = DateTime.Now.ToFileTime();
                args.Measurement.Value = _power;
                _callbacks.CallAll((cb) => { cb.MeasureArrived(args); });
            }
            return _returnValue;
        }

        #region ServerChange
        public bool AddCallback(Fenreria.TreePattern.Interfaces.IServerChange callback)
        {
            // The lock keeps additions and removals on the callback list from running at the same
            // time.
            lock (_callbacks)
            {
                return _callbacks.AddCallback(callback as IMeasureArrived);
            }

        }

        public bool RemoveCallback(Fenreria.TreePattern.Interfaces.IServerChange callback)
        {
            lock (_callbacks)
            {
                return _callbacks.RemoveCallback(callback as IMeasureArrived);
            }
        }

        public void EventRefresh(Fenreria.TreePattern.Interfaces.IServerChange callback)
        {
        }

        #endregion
    }
}
