namespace Fenreria.Source.Pyrocam.IV
{
    using System;
    using System.Runtime.InteropServices;

    using TreePattern;
    using Shared;

    using EvsaLix.Configuration;
    using TreePattern.Interfaces;

    using Interfaces.RawDataSource;
    using Interfaces.Pleora;
    using Interfaces.Pyrocam.IV;

    /// <summary>
    /// Turns gain correction on and off, reads the camera's gain table and checks it is
    /// non-trivial, and writes new tables back over the serial channel.
    /// </summary>
    public class PyrocamIVGainCorrection : SingletonRefObject, IPyrocamIVGainCorrection
    {


        public PyrocamIVGainCorrection(ICoreLogicTrunk trunk) : base()
        {
            _rawDSTrunk = trunk ?? throw new ArgumentException("PyrocamIVGainCorrection received a null trunk");

            _callbacks = new ServerChangeCollection<IGainCorrectionChange>();
            _gainTableCheckCallbacks = new ServerChangeCollection<IGainTableReadWrite>();
        }

    #region IGainCorrection implementation

        public bool GainCorrection
        {
            get
            {
                if (DS.IsConnected)
                {
                    return DS.UseBooleanParameter("GainCorrection", (p) => p.Value);
                }

                return false;
            }
            set
            {
                if (DS.IsConnected)
                {
                    DS.UseBooleanParameter("GainCorrection", (p) => (p.Value = value));

                    //inform all
                    _callbacks.CallAll((cb) => cb.OnOffChanged(this));
                }
            }
        }

        public bool AddCallback(IServerChange callback)
        {

            // Table read/write subscribers are kept in their own collection and only one is held
            // at a time; each registration replaces the one before.
            if (callback is IGainTableReadWrite gainCb)
            {
                lock (_gainTableCheckCallbacks)
                {
                    // Accomodate the Cancel in the FrameRate measurement capturing dialog.
                    // Under these conditions, there may me more than one IGainReadWrite object registered.
                    // Remove the old object and leave the new.
                    _gainTableCheckCallbacks.Clear();

                    return _gainTableCheckCallbacks.AddCallback(gainCb);
                }
            }
                
            // Anything that is not an IGainTableReadWrite goes to the on/off collection; removal
            // only ever affects that collection.
            return _callbacks.AddCallback(callback as IGainCorrectionChange);
        }

        public void EventRefresh(IServerChange callback)
        {
            // check if the callback object is subscribed to our callback interface
            if (callback is IGainCorrectionChange cb)
            {
                // do one or more callback methods...?
                cb.OnOffChanged(this);
            }
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IGainCorrectionChange);
        }
    #endregion

    #region IPersistent implementation

        public void SetState(IPersistentStateDictionary nodes)
        {
            if (nodes is null)
                return;

            if (nodes.ContainsKey(PyrocamIVGainCorrectionState.GAIN_CORRECTION_ON.ToString()))
            {
                GainCorrection = (bool)nodes[PyrocamIVGainCorrectionState.GAIN_CORRECTION_ON.ToString()];
            }
        }

        public IPersistentStateDictionary GetState()
        {
            var res = new PersistentStateDictionary();

            res[PyrocamIVGainCorrectionState.GAIN_CORRECTION_ON.ToString()] = GainCorrection;

            return res;
        }

    #endregion

        /// <summary>
        /// Each read fetches the whole table from the camera, so this is expensive and also
        /// replaces the cached Table.
        /// </summary>
        public bool GainCorrectionAvailable
        {
            get
            {
                return IsTableAvailable;
            }
        }

        private bool IsModeAvailableForGainCorrection
        {
            get
            {
                if (!DS.IsConnected)
                {
                    return false;
                }

                var trig = (IPyrocamTrigger)_rawDSTrunk.GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString());

                if (trig is null)
                {
                    return false;
                }

                switch (trig.TriggerMode)
                {
                    case PyrocamTriggerModes.PULSED:

                        // Internal trigger uses the pulse gain frame bit (16384) of the status
                        // register.
                        return ((((long)DS.UseIntegerParameter("CameraStatus", (p) => p.Value)) &  // pulse mode gain frame available if the pskip bit is set in the status register
                                GAIN_FRAME_PULSE) != 0);

                    case PyrocamTriggerModes.CHOPPED:

                        // Pulse-chop trigger uses the chop bit (32768); any other trigger mode has
                        // no gain frame.
                        return ((((long)DS.UseIntegerParameter("CameraStatus", (p) => p.Value)) &  // chopped mode available when the cskip bit is set in the status register
                                GAIN_FRAME_CHOP) != 0);
                }

                return false;
            }
        }

        private bool IsTableAvailable
        {
            get
            {
                float[] table = ReadGainTableFromCamera();

                _table = table;

                // Null or empty means no table; a table is usable only if some entry differs from
                // 1.0 after rounding to two places, so 1.004 counts as unity and 1.006 does not.
                if (table is null
                    || table.Length == 0)
                {
                    return false;
                }

                for (var index = 0; index < table.Length; index++)
                {
                    if (Math.Round(table[index], 2) != 1.0)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        private float[] ReadGainTableFromCamera()
        {
            // Cleared first so listeners and callers see a check in progress; every return path
            // sets it true again.
            GainTableChecked = false;

            if (!IsModeAvailableForGainCorrection)
            {
                GainTableChecked = true;

                return null;
            }

            // Listeners hear the start here while GainTableChecked is false, and the end through
            // NotifyGainTableChecked.
            _gainTableCheckCallbacks.CallAll((cb) => cb.GainTableChecked(this));

            // since it is okay to return a null gain frame, we need to determine that there was a failure
            // so the message popup can be written to the user

            var trigSource = (IPyrocamTrigger)_rawDSTrunk.GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString());
            var com = _rawDSTrunk.GetInterfaceX(PleoraInterfaces.SERIAL_PORT.ToString()) as IPleoraSerialPortIPEngine;

            if (com is null)
            {
                NotifyGainTableChecked();
                return null;
            }

            // we're not using concrete stream API for our gain channel reads, 
            // need to just allocate a buffer from somewhere
            var size = (int)(DS.UseIntegerParameter("Width", (p) => p.Value) * DS.UseIntegerParameter("Height", (p) => p.Value));
            // Sized as one 16-bit value per pixel, for example 160×160 gives 25,600 values and
            // 51,200 bytes.
            IntPtr dataBufferL = Marshal.AllocHGlobal(size * sizeof(Int16));
            // Trigger rate measurement is held off during the serial transfer and released on both
            // the failure and success paths.
            trigSource.SuspendTriggerRate = true;

            if (!com.Read((uint)(trigSource.TriggerMode == PyrocamTriggerModes.CHOPPED ?
                                                            Flash.FLASH_GAINCHOP :
                                                            Flash.FLASH_GAINPULSE),
                          dataBufferL,
                          size * sizeof(Int16)))
            {
                trigSource.SuspendTriggerRate = false;
                Marshal.FreeHGlobal(dataBufferL);
                NotifyGainTableChecked();
                return null;
            }

            trigSource.SuspendTriggerRate = false;

            Int16[] tableBufferL = new Int16[size];
            Marshal.Copy(dataBufferL, tableBufferL, 0, size);
            float[] tableL = new float[size];

            for (Int32 i = 0; i < size; ++i)
            {
                // Values are 8.8 fixed point: 256 reads as 1.0 and 384 as 1.5.
                tableL[i] = tableBufferL[i] / 256.0f;
            }

            Marshal.FreeHGlobal(dataBufferL);

            NotifyGainTableChecked();

            return tableL;
        }

        public float[] Table
        {
            get
            {
                return _table;
            }
            set
            {
                // it's the only other thing that's changing outside of the UI controls...
                // need to account for 'preset' changes

                GainTableWritten = false;

                // A null, wrong-sized or disconnected write is ignored without caching and without
                // the matching Written notification, though GainTableWritten stays false.
                if (value is null
                    || !DS.IsConnected
                    || value.Length != (DS.UseIntegerParameter("Width", (p) => p.Value) *
                                        DS.UseIntegerParameter("Height", (p) => p.Value)))
                {
                    return;
                }

                _gainTableCheckCallbacks.CallAll((cb) => cb.GainTableWritten(this));

                // Cached before the write is tried, so Table returns the new values even if the
                // hardware write fails.
                _table = value;

                var trigSource = (IPyrocamTrigger)_rawDSTrunk.GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString());

                if (trigSource is null)
                {
                    NotifyGainTableWritten();

                    throw new InvalidOperationException("Need to have a trigger in the raw data source trunk");
                }

                var com = _rawDSTrunk.GetInterfaceX(PleoraInterfaces.SERIAL_PORT.ToString()) as IPleoraSerialPortIPEngine;

                if (com is null)
                {
                    NotifyGainTableWritten();

                    throw new InvalidOperationException("Need to have a serial port in the raw data source trunk");
                }

                var size = value.Length;

                var conv = new short[size];

                for (var i = 0; i < size; ++i)
                {
                    // Back to 8.8 fixed point with rounding: 1.5 gives 384.5 and then 384; values
                    // over 127.99 overflow the short.
                    conv[i] = (short)((value[i] * 256) + 0.5);
                } // till done

                var convPtr = Marshal.AllocHGlobal(size * sizeof(Int16));
                Marshal.Copy(conv, 0, convPtr, size);

                // The buffer is picked by trigger mode the opposite way from the read: here
                // anything other than internal trigger goes to the chop buffer.
                if (com.Write((uint)(trigSource.TriggerMode == PyrocamTriggerModes.PULSED ?
                                                            Flash.FLASH_GAINPULSE :
                                                            Flash.FLASH_GAINCHOP),
                              convPtr,
                              size * sizeof(Int16)))
                {
                    // Hardware switches correction on after a write, so on/off listeners are told
                    // as well.
                    _callbacks.CallAll((cb) => cb.GainFrameWritten(this));

                    // need to send OnOffChanged calls since the hardware forces gain on mode when a write is made
                    _callbacks.CallAll((cb) => cb.OnOffChanged(this));
                }

                NotifyGainTableWritten();

                Marshal.FreeHGlobal(convPtr);
            }
        }

        private IPleoraRawDataSource DS
        {
            get
            {
                // Cached once found; a null lookup is retried and throws each time.
                _ds ??= (IPleoraRawDataSource)_rawDSTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString());

                return _ds ?? throw new InvalidOperationException("Unable to find the PleaoraRawDataSource");
            }
        }

        /// <summary>
        /// Calls the GainTableChecked function in the callback collection: this is to inform the UI that the capture routine
        /// has completed and the gain buttons can be reenabled.
        /// </summary>
        private void NotifyGainTableChecked()
        {
            GainTableChecked = true;

            lock (_gainTableCheckCallbacks)
            {
                _gainTableCheckCallbacks.CallAll(cb => cb.GainTableChecked(this));
            }
        }

        /// <summary>
        /// Calls the GainTableWritten function in the callback collection: this is to inform the UI that a gain table write is
        /// in process and the gain buttons should currently be grayed out.
        /// </summary>
        private void NotifyGainTableWritten()
        {
            GainTableWritten = true;

            lock (_gainTableCheckCallbacks)
            {
                _gainTableCheckCallbacks.CallAll(cb => cb.GainTableWritten(this));
            }
        }

        public bool GainTableChecked { get; private set; }

        public bool GainTableWritten { get; private set; }

        private IPleoraRawDataSource _ds;

        private readonly ICoreLogicTrunk _rawDSTrunk;
        private readonly ServerChangeCollection<IGainCorrectionChange> _callbacks;
        private readonly ServerChangeCollection<IGainTableReadWrite> _gainTableCheckCallbacks;

        public const int GAIN_FRAME_PULSE = 16384;  // this value is the bit that is high when using gain in pulsed mode
        public const int GAIN_FRAME_CHOP = 32768;   // this value is the bit that is high when using gain in continuous mode

        private float[] _table;

        private const float DEFAULT_GAIN_VALUE = 1.0f;
    }
}
