/*
 * Wraps an ActiveX power-meter control so that every call to it runs on one dedicated STA thread,
 * which hosts the control in a form that is never shown and pumps its messages. Each public method
 * stores its arguments in private fields and marshals a task code to that thread with a
 * synchronous Invoke. It then copies results and the status code back out of the same fields. The
 * device is really opened in the constructor and closed in Dispose, while the public OpenUSB and
 * CloseUSB only report. Measurements the control raises are split into records and forwarded to
 * registered IMeasureArrived callbacks.
 */
using System;
using System.Threading;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.Shared;

namespace Mivelin.PowerMeter.Pulsar
{
    public class MivelinFastX : IMivelinFastX
    {
        #region Private members
        private System.Threading.Thread _staThread;
        private ManualResetEvent _staThreadTaskEvent;
        private ManualResetEvent _staThreadResponseEvent;
        /// <summary>
        /// Status of the last task. It is written on the STA thread and read by the caller once
        /// Invoke has returned.
        /// </summary>
        private int _returnValue = 0;
        /// <summary>
        /// Result of the real open done in the constructor, kept so that OpenUSB can report it at
        /// any later time.
        /// </summary>
        private int _openUSBReturnValue = 0;
        /// <summary>
        /// Warning from the constructor's open. OpenUSB hands it out, and a nonzero value keeps the
        /// measurement handler from being attached.
        /// </summary>
        private int _warning = 0;
        /// <summary>
        /// These scratch fields carry arguments into each task and results out of it. Every method
        /// shares them, so each call writes its inputs just before its Invoke and reads them back
        /// just after.
        /// </summary>
        private short _numberOfDevices = 0;
        private short _deviceIndex = 0;
        private short _deviceHandle = 0;
        /// <summary>
        /// Handle last given to StartCS. It is kept apart from _deviceHandle, which other calls
        /// overwrite, so that RefreshAllDevices restarts streaming on that handle.
        /// </summary>
        private short _csDeviceHandle = 0;
        private int _serialNumber = 0;
        private object _nameString = null;
        private short _channel = 0;
        private object _idString = null;
        private short _rangeIndex = 0;
        private object _rangeStrings = null;
        private short _measurementMode = 0;
        private short _extTrigOnOff = 0;
        private short _enable = 0;
        private MivelinFastXLibContainer _mivelinFastXLibContainer = null;
        /// <summary>
        /// True from StartCS until StopCS or StopAllCS; RefreshAllDevices reads it.
        /// </summary>
        private bool _startCS = false;
        private bool _disposed = false;
        /// <summary>
        /// Exception thrown while creating the container on the STA thread; the constructor
        /// rethrows it.
        /// </summary>
        private Exception _staError = null;
        private ServerChangeCollection<IMeasureArrived> _callbacks = new ServerChangeCollection<IMeasureArrived>();
        #endregion Private members

        #region Constructors
        public MivelinFastX()
        {
            // The control is created and used only on this thread, which is set to STA before it
            // starts, as hosting an ActiveX control requires.
            _staThread = new Thread(new ThreadStart(STAThread));
            _staThread.SetApartmentState(ApartmentState.STA);
            _staThread.Priority = ThreadPriority.Highest;
            // The timestamp gives each instance's thread a distinct name.
            _staThread.Name = "MivelinFastX::STAThread " + DateTime.Now.ToString("o");
            _staThreadTaskEvent = new ManualResetEvent(false);
            _staThreadResponseEvent = new ManualResetEvent(false);
            _staThreadResponseEvent.Reset();
            _staThread.Start();
            // Returns only once the STA thread sets this event, which it does once the container
            // exists or its creation has failed.
            _staThreadResponseEvent.WaitOne();
            // On failure STAThread has already left its try block, so Join returns once the thread
            // ends and the original exception is rethrown.
            if ( _staError != null )
            {
                _staThread.Join();
                throw _staError;
            }

            // Opens the device on the STA thread. Status and warning are stored in fields for
            // OpenUSB rather than thrown, so construction succeeds even when the open fails.
            _mivelinFastXLibContainer.Invoke(
                new InvokeMivelinFastXLibContainer(MivelinFastXLibContainerTask),
                new object[] { STAThreadTasks._OpenUSB });
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Body of the STA thread. It creates the container, signals the constructor, then pumps
        /// messages until Application.Exit in Dispose ends the loop. The Set in finally releases
        /// the waiting constructor when creating the container throws.
        /// </summary>
        private void STAThread()
        {
            try
            {
                _mivelinFastXLibContainer = new MivelinFastXLibContainer();
                _staThreadResponseEvent.Set();
                // Runs the message loop that every Invoke from other threads relies on; it returns
                // only after Application.Exit.
                System.Windows.Forms.Application.Run();
            }
            catch (Exception error)
            {
                _staError = error;
            }
            finally
            {
                _staThreadResponseEvent.Set();
            }
        }

        /// <summary>
        /// Stops streaming, detaches the handler and closes the device, then closes the form on its
        /// own thread and ends the message loop. The tasks need the form, so Close and Exit come
        /// last. The _disposed flag makes repeat calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if ( _disposed == false )
            {
                _disposed = true;

                _mivelinFastXLibContainer.Invoke(new InvokeMivelinFastXLibContainer(MivelinFastXLibContainerTask), new object[] { STAThreadTasks.StopAllCS });
                _mivelinFastXLibContainer.Invoke(new InvokeMivelinFastXLibContainer(MivelinFastXLibContainerTask), new object[] { STAThreadTasks._CloseUSB });
                _mivelinFastXLibContainer.Invoke(new ThreadStart(()=> { _mivelinFastXLibContainer.Close(); }));
                // Application.Exit tells message loops to end, which lets Application.Run in
                // STAThread return and the thread finish.
                System.Windows.Forms.Application.Exit();
             }

        }

        /// <summary>
        /// The underscored members do the real device work and are used only by the constructor and
        /// Dispose. Plain OpenUSB and CloseUSB only report a status.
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
            SetExtTrigOnOff,
            GetData
        }

        /// <summary>
        /// Invoke needs a delegate of this signature so that the task code in the object array is
        /// passed as the argument.
        /// </summary>
        private delegate void InvokeMivelinFastXLibContainer(STAThreadTasks staThreadTask);
        /// <summary>
        /// Runs on the STA thread. Each case calls the control with the current field values and
        /// stores its status in _returnValue, except _OpenUSB, which stores into
        /// _openUSBReturnValue and _warning. If no container exists the result is -1.
        /// </summary>
        private void MivelinFastXLibContainerTask(STAThreadTasks staThreadTask)
        {
            if (_mivelinFastXLibContainer == null)
            {
                _returnValue = -1;
                return;
            }
            switch (staThreadTask)
            {
                case STAThreadTasks._OpenUSB:
                    _openUSBReturnValue = _mivelinFastXLibContainer.axMivelinFastX.OpenUSB(ref _warning);
                    // The measurement handler is attached only when the open reports both status 0
                    // and warning 0.
                    if (_openUSBReturnValue == 0 && _warning == 0)
                    {
                        _mivelinFastXLibContainer.axMivelinFastX.MeasureArrived += new AxBeamGageFastXLib._DMivelinFastXEvents_MeasureArrivedEventHandler(MeasureArrived);
                    }
                    break;
                case STAThreadTasks.OpenUSB:
                        // Reports the cached result of the constructor's open without reopening
                        // the device.
                        _returnValue = _openUSBReturnValue;
                    break;
                case STAThreadTasks.RefreshAllDevices:
                    // Streaming is stopped around the refresh and afterwards restarted only on the
                    // handle last passed to StartCS. _returnValue holds the refresh status
                    // alone.
                    if (_startCS == true)
                    {
                        _mivelinFastXLibContainer.axMivelinFastX.StopAllCS();
                    }
                    _returnValue = _mivelinFastXLibContainer.axMivelinFastX.RefreshAllDevices();
                    if (_startCS == true)
                    {
                        _mivelinFastXLibContainer.axMivelinFastX.StartCS(_csDeviceHandle);
                    }
                    break;
                case STAThreadTasks._CloseUSB:
                    _mivelinFastXLibContainer.axMivelinFastX.MeasureArrived -= new AxBeamGageFastXLib._DMivelinFastXEvents_MeasureArrivedEventHandler(MeasureArrived);
                    _returnValue = _mivelinFastXLibContainer.axMivelinFastX.CloseUSB();
                    break;
                case STAThreadTasks.CloseUSB:
                    // Leaves the device open; it is closed only through _CloseUSB in Dispose.
                    _returnValue = 0;
                    break;
                case STAThreadTasks.GetNumberOfDevices:
                    _returnValue = _mivelinFastXLibContainer.axMivelinFastX.GetNumberOfDevices(ref _numberOfDevices);
                    break;
                case STAThreadTasks.GetDeviceHandle:
                    _returnValue = _mivelinFastXLibContainer.axMivelinFastX.GetDeviceHandle(_deviceIndex, ref _deviceHandle);
                    break;
                case STAThreadTasks.GetDeviceInfo:
                    _returnValue = _mivelinFastXLibContainer.axMivelinFastX.GetDeviceInfo(_deviceHandle, ref _serialNumber, ref _nameString);
                    break;
                case STAThreadTasks.GetChannelInfo:
                    _returnValue = _mivelinFastXLibContainer.axMivelinFastX.GetChannelInfo(_deviceHandle, _channel, ref _serialNumber, ref _idString, ref _nameString);
                    break;
                case STAThreadTasks.StopAllCS:
                    _returnValue = _mivelinFastXLibContainer.axMivelinFastX.StopAllCS();
                    break;
                case STAThreadTasks.StopCS:
                    _returnValue = _mivelinFastXLibContainer.axMivelinFastX.StopCS(_deviceHandle);
                    break;
                case STAThreadTasks.StartCS:
                    _returnValue = _mivelinFastXLibContainer.axMivelinFastX.StartCS(_deviceHandle);
                    break;
                case STAThreadTasks.EnableDisableChannelForCS:
                    _returnValue = _mivelinFastXLibContainer.axMivelinFastX.EnableDisableChannelForCS(_deviceHandle, _channel, _enable);
                    break;
                case STAThreadTasks.GetRanges:
                    _returnValue = _mivelinFastXLibContainer.axMivelinFastX.GetRanges(_deviceHandle, _channel, ref _rangeIndex, ref _rangeStrings);
                    break;
                case STAThreadTasks.GetMeasurementMode:
                    _returnValue = _mivelinFastXLibContainer.axMivelinFastX.GetMeasurementMode(_deviceHandle, _channel, ref _measurementMode);
                    break;
                case STAThreadTasks.SetExtTrigOnOff:
                    _returnValue = _mivelinFastXLibContainer.axMivelinFastX.SetExtTrigOnOff(_deviceHandle, _channel, _extTrigOnOff);
                    break;
                case STAThreadTasks.GetData:
                    // GetData maps to the control's FireTimer, and its status is returned
                    // unchanged.
                    _returnValue = _mivelinFastXLibContainer.axMivelinFastX.FireTimer();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns the constructor's open status and warning; calling it again never touches the
        /// device.
        /// </summary>
        public int OpenUSB(ref int warning)
        {
            _mivelinFastXLibContainer.Invoke(
                new InvokeMivelinFastXLibContainer(MivelinFastXLibContainerTask),
                new object[] { STAThreadTasks.OpenUSB });
            warning = _warning;
            return _returnValue;
        }

        public int RefreshAllDevices()
        {
            _mivelinFastXLibContainer.Invoke(
                new InvokeMivelinFastXLibContainer(MivelinFastXLibContainerTask), 
                new object[] { STAThreadTasks.RefreshAllDevices });
            return _returnValue;
        }

        public int CloseUSB()
        {
            _mivelinFastXLibContainer.Invoke(
                new InvokeMivelinFastXLibContainer(MivelinFastXLibContainerTask), 
                new object[] { STAThreadTasks.CloseUSB });
            return _returnValue;
        }

        public int GetNumberOfDevices(ref short numberOfDevices)
        {
            // The caller's value is copied in because the control takes it by ref, and the updated
            // field is copied back after the task.
            _numberOfDevices = numberOfDevices;
            _mivelinFastXLibContainer.Invoke(
                new InvokeMivelinFastXLibContainer(MivelinFastXLibContainerTask),
                new object[] { STAThreadTasks.GetNumberOfDevices });
            numberOfDevices = _numberOfDevices;
            return _returnValue;
        }

        public int GetDeviceHandle(short deviceIndex, ref short deviceHandle)
        {
            _deviceIndex = deviceIndex;
            _mivelinFastXLibContainer.Invoke(
                new InvokeMivelinFastXLibContainer(MivelinFastXLibContainerTask),
                new object[] { STAThreadTasks.GetDeviceHandle });
            deviceHandle = _deviceHandle;
            return _returnValue;
        }
        
        public int GetDeviceInfo(short deviceHandle, ref int serialNumber, ref object nameString)
        {
            _deviceHandle = deviceHandle;
            // Inbound values are copied into the fields the control receives by ref, then read
            // back as the results.
            _serialNumber = serialNumber;
            _nameString = nameString;
            _mivelinFastXLibContainer.Invoke(
                new InvokeMivelinFastXLibContainer(MivelinFastXLibContainerTask),
                new object[] { STAThreadTasks.GetDeviceInfo });
            serialNumber = _serialNumber;
            nameString = _nameString;
            return _returnValue;
        }

        public int GetChannelInfo(short deviceHandle, short channel, ref int serialNumber, ref object idString, ref object nameString)
        {
            _deviceHandle = deviceHandle;
            _channel = channel;
            _serialNumber = serialNumber;
            _idString = idString;
            _nameString = nameString;
            _mivelinFastXLibContainer.Invoke(
                new InvokeMivelinFastXLibContainer(MivelinFastXLibContainerTask),
                new object[] { STAThreadTasks.GetChannelInfo });
            serialNumber = _serialNumber;
            idString = _idString;
            nameString = _nameString;
            return _returnValue;
        }

        public int StopAllCS()
        {
            _mivelinFastXLibContainer.Invoke(
                new InvokeMivelinFastXLibContainer(MivelinFastXLibContainerTask),
                new object[] { STAThreadTasks.StopAllCS });
            // Cleared whatever StopAllCS returns, so a later RefreshAllDevices will not restart
            // streaming.
            _startCS = false;
            return _returnValue;
        }

        public int StopCS(short deviceHandle)
        {
            _deviceHandle = deviceHandle;
            _mivelinFastXLibContainer.Invoke(
                new InvokeMivelinFastXLibContainer(MivelinFastXLibContainerTask),
                new object[] { STAThreadTasks.StopCS });
            // Cleared for any handle, not only the handle StartCS used.
            _startCS = false;
            return _returnValue;
        }
        
        public int StartCS(short deviceHandle)
        {
            _deviceHandle = deviceHandle;
            _csDeviceHandle = deviceHandle;
            _mivelinFastXLibContainer.Invoke(
                new InvokeMivelinFastXLibContainer(MivelinFastXLibContainerTask),
                new object[] { STAThreadTasks.StartCS });
            // Set whatever StartCS returned; RefreshAllDevices relies on this flag to restart
            // streaming on the handle passed here.
            _startCS = true;
            return _returnValue;
        }

        public int EnableDisableChannelForCS(short deviceHandle, short channel, short enable)
        {
            _deviceHandle = deviceHandle;
            _channel = channel;
            _enable = enable;
            _mivelinFastXLibContainer.Invoke(
                new InvokeMivelinFastXLibContainer(MivelinFastXLibContainerTask),
                new object[] { STAThreadTasks.EnableDisableChannelForCS });
            return _returnValue;
        }

        public int GetMeasurementMode(short deviceHandle, short channel, ref short measurementMode)
        {
            _deviceHandle = deviceHandle;
            _channel = channel;
            _measurementMode = measurementMode;
            _mivelinFastXLibContainer.Invoke(
                new InvokeMivelinFastXLibContainer(MivelinFastXLibContainerTask),
                new object[] { STAThreadTasks.GetMeasurementMode });
            measurementMode = _measurementMode;
            return _returnValue;
        }

        public int SetExtTrigOnOff(short deviceHandle, short channel, short extTrigOnOff)
        {
            _deviceHandle = deviceHandle;
            _channel = channel;
            _extTrigOnOff = extTrigOnOff;
            _mivelinFastXLibContainer.Invoke(
                new InvokeMivelinFastXLibContainer(MivelinFastXLibContainerTask),
                new object[] { STAThreadTasks.SetExtTrigOnOff });
            return _returnValue;
        }

        public int GetRanges(short deviceHandle, short channel, ref short rangeIndex, ref object rangeStrings)
        {
            _deviceHandle = deviceHandle;
            _channel = channel;
            _rangeIndex = rangeIndex;
            _rangeStrings = rangeStrings;
            _mivelinFastXLibContainer.Invoke(
                new InvokeMivelinFastXLibContainer(MivelinFastXLibContainerTask),
                new object[] { STAThreadTasks.GetRanges });
            rangeIndex = _rangeIndex;
            rangeStrings = _rangeStrings;
            return _returnValue;
        }
        #endregion Methods
        /// <summary>
        /// Splits the flat double array into records of five values: index 1 is the channel, 2 the
        /// time and 3 the value, and indexes 0 and 4 are not read. For example, 10 values give two
        /// records starting at 0 and 5. Each record gets its own MeasureArrivedEventArgs and is
        /// sent to every callback.
        /// </summary>
        private void MeasureArrived(object sender, AxBeamGageFastXLib._DMivelinFastXEvents_MeasureArrivedEvent e)
        {
            double[] values = e.parrMeasurement as double[];
            for (int i = 0; i < values.Length; i += 5)
            {
                var args = new MeasureArrivedEventArgs();
                // The channel arrives as a double and is truncated to short.
                args.Measurement.Channel = (short)values[i + 1];
                args.Measurement.Time = values[i + 2];
                args.Measurement.Value = values[i + 3];
                _callbacks.CallAll(cb => cb.MeasureArrived(args));
            }
        }

        public int GetData()
        {
            _mivelinFastXLibContainer.Invoke(
                new InvokeMivelinFastXLibContainer(MivelinFastXLibContainerTask),
                new object[] { STAThreadTasks.GetData });
            return _returnValue;
        }
        #region ISupportServerChange Members

        /// <summary>
        /// A callback that does not implement IMeasureArrived is passed on as null.
        /// </summary>
        public bool AddCallback(Fenreria.TreePattern.Interfaces.IServerChange callback)
        {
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

        /// <summary>
        /// Does nothing; no state is pushed to a newly added callback.
        /// </summary>
        public void EventRefresh(Fenreria.TreePattern.Interfaces.IServerChange callback)
        {
        }
        #endregion
    }
}
