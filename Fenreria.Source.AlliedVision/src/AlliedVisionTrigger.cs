/*
 * Exposes the camera's trigger input as an ITrigger by reading and writing the TriggerSource and
 * TriggerDelay parameters of the raw data source taken from the trunk. Turning trigger-in on
 * selects Line2, and turning it off selects FixedRate. Registered ITriggerChange callbacks hear
 * about source changes and, while trigger-in is on, about delay changes. Trigger out is
 * unsupported, polarity is fixed, and GetState and SetState save and restore the two trigger-in
 * values.
 */
using System;
using EvsaLix.Configuration;
using Fenreria.Interfaces.Pleora;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.AlliedVision
{
    public class AlliedVisionTrigger : SingletonRefObject, ITrigger, ISupportServerChange, IPersistent
    {
        private readonly IPleoraRawDataSource _pleoraRawDataSource;
        private TriggerSource _triggerSource;
        private const TriggerSource TRIGGER_SOURCE = TriggerSource.Line2;
        private readonly PropertyFloatStruct _triggerInDelay = new PropertyFloatStruct();
        private readonly ServerChangeCollection<ITriggerChange> _triggerCallbackList = new ServerChangeCollection<ITriggerChange>();

        public AlliedVisionTrigger(ICoreLogicTrunk alliedVisionCoreLogicTrunk)
        {
            // Throws ArgumentNullException both when the trunk is null and when its
            // RAW_DATA_SOURCE entry is missing or isn't an IPleoraRawDataSource.
            _pleoraRawDataSource = alliedVisionCoreLogicTrunk?.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as IPleoraRawDataSource
                                    ?? throw new ArgumentNullException("alliedVisionCoreLogicTrunk missing RAW_DATA_SOURCE");
            InitTriggerIn();
        }

        private void InitTriggerIn()
        {
            WithTriggerSource(p => { _triggerSource = (TriggerSource) p.Value; });
            // Writing back through the setter normalises the device: a source of Freerun or Line1
            // reads as off and is rewritten as FixedRate.
            TriggerIn = _triggerSource == TRIGGER_SOURCE;

            // The minimum comes from the device, while the maximum and units are fixed here; the
            // stored value is taken as read, without clamping.
            WithTriggerInDelay(p => { _triggerInDelay.min = p.Min; });
            _triggerInDelay.max = 100000;
            _triggerInDelay.units = "µs";
            WithTriggerInDelay(p => { _triggerInDelay.value = p.Value; });
        }

        public bool TriggerIn
        {
            get { return _triggerSource == TriggerSource.Line2; }
            set
            {
                TriggerSource previousTriggerSource = _triggerSource;
                // A false value always maps to FixedRate, never to Freerun or Line1.
                _triggerSource = value ? TriggerSource.Line2 : TriggerSource.FixedRate;
                WithTriggerSource(p => { p.Value = (int)_triggerSource; });
                // Callbacks fire only when the source actually changes, whether trigger-in is
                // turned on or off.
                if (_triggerSource != previousTriggerSource)
                {
                    _triggerCallbackList.CallAll(cb => cb.TriggerInChanged(this));
                }
            }
        }

        private void WithTriggerSource(Action<IPleoraEnumParameter> action)
        {
            _pleoraRawDataSource.UseEnumParameter("TriggerSource", action);
        }

        public double TriggerInDelay
        {
            get { return _triggerInDelay.value; }
            set
            {
                double previousTriggerInDelay = _triggerInDelay.value;
                // Clamped into [min, 100000] and narrowed to float: 250000 is stored as 100000,
                // and a value below the device minimum becomes that minimum.
                _triggerInDelay.value = (float) Math.Max(Math.Min(value, _triggerInDelay.max), _triggerInDelay.min);
                WithTriggerInDelay(p => { p.Value = _triggerInDelay.value; });
                // Delay changes under 0.000001, or made while trigger-in is off, notify no one.
                if (TriggerIn && Math.Abs(_triggerInDelay.value - previousTriggerInDelay) > 0.000001)
                {
                    _triggerCallbackList.CallAll(cb => cb.TriggerInChanged(this));
                }
            }
        }

        private void WithTriggerInDelay(Action<IPleoraFloatParameter> action)
        {
            _pleoraRawDataSource.UseFloatParameter("TriggerDelay", action);
        }

        public void GetTriggerInDelayRange(out double min, out double max, out string units)
        {
            min = _triggerInDelay.min;
            max = _triggerInDelay.max;
            units = _triggerInDelay.units;
        }

        public TriggerPolarity TriggerInPolarity
        {
            // Always reports positive; the setter ignores its value.
            get { return TriggerPolarity.Positive; }
            set { return; }
        }

        /// <summary>
        /// Reported as false, and each trigger-out member below throws NotSupportedException.
        /// </summary>
        public bool SupportsTriggerOut
        {
            get { return false; }
        }

        public bool TriggerOut
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public double TriggerOutDelay
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public void GetTriggerOutDelayRange(out double min, out double max, out string units)
        {
            throw new NotSupportedException();
        }

        public bool AddCallback(IServerChange callback)
        {
            // A callback that isn't an ITriggerChange is passed on as null.
            return _triggerCallbackList.AddCallback(callback as ITriggerChange);
        }

        /// <summary>
        /// Notifies only the given callback, at once, and does nothing for one that isn't an
        /// ITriggerChange.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            (callback as ITriggerChange)?.TriggerInChanged(this);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _triggerCallbackList.RemoveCallback(callback as ITriggerChange);
        }

        /// <summary>
        /// TriggerIn is applied before the delay so that the delay setter sees the restored
        /// trigger-in state when it decides whether to notify; missing keys leave current values,
        /// and a null dictionary is ignored.
        /// </summary>
        public void SetState(IPersistentStateDictionary nodes)
        {
            if (nodes == null)
            {
                return;
            }
            if (nodes.ContainsKey(TriggerState.TRIGGER_IN.ToString()))
            {
                TriggerIn = (bool)nodes[TriggerState.TRIGGER_IN.ToString()];
            }

            if (nodes.ContainsKey(TriggerState.TRIGGER_IN_DELAY.ToString()))
            {
                TriggerInDelay = (double)nodes[TriggerState.TRIGGER_IN_DELAY.ToString()];
            }
        }

        /// <summary>
        /// Writes both keys that SetState reads, so the returned dictionary restores the same
        /// trigger-in flag and delay.
        /// </summary>
        public IPersistentStateDictionary GetState()
        {
            IPersistentStateDictionary node = new PersistentStateDictionary();
            node[TriggerState.TRIGGER_IN.ToString()] = TriggerIn;
            node[TriggerState.TRIGGER_IN_DELAY.ToString()] = TriggerInDelay;
            return node;
        }
    }
}
