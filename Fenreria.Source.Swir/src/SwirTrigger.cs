/*
 * Maps the trigger interface onto the camera's TriggerMode enum and TriggerDelay integer
 * parameters, reached through the raw data source found in the trunk. Trigger-in can be switched
 * on and off and given a delay in whole milliseconds, converted to and from the device's
 * microseconds. Trigger-out is reported as unsupported, and its members do nothing. The delay
 * range is read once at construction, and changes to either trigger-in setting are pushed to
 * registered callbacks. GetState and SetState save and restore both trigger-in values.
 */
using System;
using EvsaLix.Configuration;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.Pleora;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces.Swir;

namespace Fenreria.Source.Swir
{
    /// <summary>
    /// Member names serve as trunk lookup keys through nameof, as SwirRawDataSource does with
    /// BITSPERPIXEL.
    /// </summary>
    public enum SwirCoreLogicTrunkState
    {
        RAW_DATA_SOURCE,
        EGB,
        BITSPERPIXEL,
        TRIGGER,
    }
    public sealed class SwirTrigger:SingletonRefObject, ITrigger
    {
        readonly ICoreLogicTrunk _trunk;
        IPleoraRawDataSource _rds;
        bool _triggerIn;
        /// <summary>
        /// Holds the delay and its range in milliseconds; InitTrigger fills in min and max, and
        /// value is refreshed from the device.
        /// </summary>
        readonly PropertyUintStruct _triggerInDelay= new PropertyUintStruct();
        readonly ServerChangeCollection<ITriggerChange> _callbacks;

        public SwirTrigger(ICoreLogicTrunk trunk)
        {
            _trunk = trunk ?? throw new ArgumentNullException((nameof(trunk)));
            _callbacks =new ServerChangeCollection<ITriggerChange>();
            InitTrigger(); 
        }

        /// <summary>
        /// Runs only from the constructor, so if the data source is offline then, the range and
        /// value are never read and TriggerMode is left untouched. Otherwise the minimum is the
        /// device Min divided by 1000, the maximum is fixed, and the value is truncated, so 2500 µs
        /// becomes 2 ms. TriggerMode is then set to the option at index 3, the same one that
        /// TriggerIn = false writes.
        /// </summary>
        void InitTrigger()
        {
            // if the DS isn't online, don't do anything
            if (!RawDataSource.IsOnline)
            {
                return;
            }
            UseTriggerDelay(p =>   //microsec - millisec
                {
                    _triggerInDelay.min = (uint)(p.Min / 1000);
                }
            );
    
            _triggerInDelay.max = 10000; //10000 milliseconds, 10 seconds
            _triggerInDelay.units = "ms";
            
            UseTriggerDelay(p =>  //microsec - millisec
                {
                    _triggerInDelay.value = (uint)(p.Value) / 1000;
                }
            );
            
            UseTriggerMode(p => p.Value = p.PossibleValues[3].ValueInt);


        }

        #region Public Members
      
        /// <summary>
        /// Ignores the write when offline or unchanged. After the option at index 1 (on) or 3 (off)
        /// is written, the mode is read back, and _triggerIn becomes true only if it now equals
        /// External, so a mode the device did not take is not reported as on. Callbacks run after
        /// every attempted change, even when the read-back leaves the value as it was.
        /// </summary>
        public bool TriggerIn
        {
            get { return _triggerIn; }
            set
            {
                if (!RawDataSource.IsOnline||value==_triggerIn)
                {
                    return;
                }
                if (value)
                {
                    UseTriggerMode(p => p.Value = p.PossibleValues[1].ValueInt);
                }
                else
                {
                    UseTriggerMode(p => p.Value = p.PossibleValues[3].ValueInt);
                }

                //check if put into trigger mode
                SwirTriggerMode swirTriggerMode = SwirTriggerMode.Freerun;

                UseTriggerMode(p => swirTriggerMode = (SwirTriggerMode)p.Value);

                _triggerIn = swirTriggerMode == SwirTriggerMode.External;
                // Reloads the delay from the device whenever trigger-in ends up on.
                if (_triggerIn)
                {
                    UseTriggerDelay(p =>
                        {
                            _triggerInDelay.value = (uint)(p.Value)/1000;
                        }
                    );
                }
                _callbacks.CallAll(cb => cb.TriggerInChanged(this));
            }
        }

        /// <summary>
        /// The getter returns the cached millisecond value, not a fresh device read.
        /// </summary>
        public double TriggerInDelay
        {
            get { return _triggerInDelay.value; }
            // RawCapture is evaluated only when the first two checks pass, and it throws if the
            // trunk has no RAW_CAPTURE entry.
            set
            {
                // the following conditions take priority
                // value can only be changed if TRIGGER is ON
                // you can't change this while we are capturing too!
                if (TriggerIn==false || !RawDataSource.IsOnline || RawCapture.Running)
                {
                    return;
                }
                // The request is clamped to [min, max] and then cast to uint, which drops any
                // fraction: 12000 becomes 10000, and 2.7 with min 0 becomes 2, written as 2000 µs.
                // The device is written every time, but callbacks run only when the stored value
                // changed.
                var originalTriggerInDelayValue = _triggerInDelay.value;
                _triggerInDelay.value = (uint)Math.Max(Math.Min(value, _triggerInDelay.max), _triggerInDelay.min);
                UseTriggerDelay(p => p.Value = (_triggerInDelay.value)*1000);//milisec - microsec
                if (originalTriggerInDelayValue != _triggerInDelay.value)
                {
                    _callbacks.CallAll(cb => cb.TriggerInChanged(this));
                }
            }
        }

        /// <summary>
        /// Polarity is fixed at Positive, and writes are ignored.
        /// </summary>
        public TriggerPolarity TriggerInPolarity
        {
            get
            {
                return TriggerPolarity.Positive;
            }
            set
            {
            }
        }


        /// <summary>
        /// Trigger-out is not supported; these members report false or zero and discard writes.
        /// </summary>
        public bool SupportsTriggerOut { get { return false; } }

        public bool TriggerOut
        {
            get { return false; }
            set { }
        }

        public double TriggerOutDelay
        {
            get { return 0; }
            set { }
        }

        /// <summary>
        /// Reports the millisecond range captured by InitTrigger; the device is not read again.
        /// </summary>
        public void GetTriggerInDelayRange(out double min, out double max, out string units)
        {
            min = _triggerInDelay.min;
            max = _triggerInDelay.max;
            units = _triggerInDelay.units;
        }
        public void GetTriggerOutDelayRange(out double min, out double max, out string units)
        {
            min = 0;
            max = 0;
            units = "";
        }


        /// <summary>
        /// TriggerInDelay is stored as a double, which matches the (double) cast in SetState.
        /// </summary>
        public IPersistentStateDictionary GetState()
        {
            IPersistentStateDictionary state = new PersistentStateDictionary();
            state["TRIGGER_IN"] = TriggerIn;
            state["TRIGGER_IN_DELAY"] = TriggerInDelay;
            return state;
        }

        /// <summary>
        /// A null callback throws ArgumentException instead of returning false.
        /// </summary>
        public bool AddCallback(IServerChange callback)
        {
            if (callback != null)
            {
                return _callbacks.AddCallback(callback as ITriggerChange);
            }
            throw new ArgumentException("Null callback passed into SwirTrigger add callback");
        }

        public bool RemoveCallback(IServerChange callback)
        {
            if (callback != null)
            {
                return _callbacks.RemoveCallback(callback as ITriggerChange);
            }
            throw new ArgumentException("Null callback passed into SwirTrigger remove callback");
        }

        /// <summary>
        /// Sends the current trigger-in state to this one callback only; callbacks that are not
        /// ITriggerChange are ignored.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            if (callback == null)
            {
                throw new ArgumentException("Null callback was passed to SwirTrigger event refresh");
            }
            var cb = callback as ITriggerChange;
            cb?.TriggerInChanged(this);
        }

        /// <summary>
        /// TriggerIn is restored before the delay because the TriggerInDelay setter ignores writes
        /// while trigger-in is off, so a saved delay is applied only when the saved trigger-in was
        /// on and took effect.
        /// </summary>
        public void SetState(IPersistentStateDictionary state)
        {
            if (state == null)
            {
                return;
            }
            if (state.ContainsKey("TRIGGER_IN"))
            {
                TriggerIn = (bool)state["TRIGGER_IN"];
            }
            if (state.ContainsKey("TRIGGER_IN_DELAY"))
            {
                TriggerInDelay = (double)state["TRIGGER_IN_DELAY"];
            }
        }

        #endregion

        #region Private Members

        private void UseTriggerDelay(Action<IPleoraIntegerParameter> action)
        {
            RawDataSource.UseIntegerParameter("TriggerDelay", action);
        }

        private void UseTriggerMode(Action<IPleoraEnumParameter> action)
        {
            RawDataSource.UseEnumParameter("TriggerMode", action);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Looked up from the trunk on first use and cached; a null result is not cached, so the
        /// lookup repeats until it succeeds.
        /// </summary>
        private IPleoraRawDataSource RawDataSource
        {
            get
            {
                if (_rds == null)
                {
                    _rds = _trunk.GetInterfaceX("RAW_DATA_SOURCE") as IPleoraRawDataSource;
                }
                return _rds;
            }
        }

        /// <summary>
        /// Unlike RawDataSource, this is looked up on every access and never cached; a missing
        /// entry throws InvalidOperationException.
        /// </summary>
        private ISwirRawCapture RawCapture
        {
            get
            {
                var rawCapture = _trunk.GetInterfaceX("RAW_CAPTURE") as ISwirRawCapture;
                if (rawCapture != null)
                {
                    return rawCapture;
                }
                const string errorMessage = "SwirTrigger could not get the ISwirRawCapture interface from the trunk";
                throw new InvalidOperationException(errorMessage);
            }
        }

        #endregion
    }
}
