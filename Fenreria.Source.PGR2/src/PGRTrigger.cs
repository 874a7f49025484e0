/*
 * Exposes the camera API's trigger-input settings (enable, delay, polarity) through the trigger
 * interfaces. Each value is cached from what the API reports back after a write, and every
 * registered ITriggerChange callback is notified afterwards. The constructor hooks a TriggerRouter
 * into the API, so trigger-in changes coming from the API also refresh the cache and reach the
 * callbacks. Trigger-out, pre-trigger and photodiode features report false, ignore writes, or
 * throw NotSupportedException. GetState and SetState save and restore the three trigger-in values
 * under keys named after PGRTriggerState members.
 */
using System;
using EvsaLix.Configuration;
using Fenreria.Interfaces.PGRCamera;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.Source.PGR2.API;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.PGR2
{
    /// <summary>
    /// Member names, through ToString, are the keys of the persisted state dictionary; GetState
    /// writes no TRIGGEROUT entry.
    /// </summary>
    public enum PGRTriggerState
    {
        TRIGGERIN,
        TRIGGERINDELAY,
        TRIGGERINPOLARITY,
        TRIGGEROUT,
    }

    public class PGRTrigger : SingletonRefObject, IPGRTrigger, ITrigger, ISupportServerChange, IPersistent
    {
        readonly IPGR2API _pgr2API;
        /// <summary>
        /// Add and remove take a lock on this collection.
        /// </summary>
        readonly ServerChangeCollection<ITriggerChange> _callbacks = new ServerChangeCollection<ITriggerChange>("C:\\agent\\_work\\85\\s\\Common\\Source\\Fenreria.Source.PGR2\\PGRTrigger.cs");

        /// <summary>
        /// These caches are always reread from the API after a write, so they hold what the API
        /// accepted rather than what was requested.
        /// </summary>
        bool _triggerIn;
        double _triggerInDelay;
        TriggerPolarity _triggerPolarity;

        public PGRTrigger(ICoreLogicTrunk trunk)
        {
            // The API is looked up by the enum name; a missing entry, or one that is not an
            // IPGR2API, makes the cast give null and the constructor throws.
            _pgr2API = trunk.GetInterfaceX(PGRInterfaces.PGR_CAMERA_API.ToString()) as IPGR2API;
            if (_pgr2API == null)
                throw new ArgumentNullException("IPGR2API");

            var triggerRouter = new TriggerRouter("PGRTrigger");
            triggerRouter.TriggerInChange += OnPGR2ApiTriggerInChanged;
            _pgr2API.AddCallback(triggerRouter);
            _pgr2API.EventRefresh(triggerRouter);

            // Delay and polarity go through their setters, which write the API's current values
            // back to it and notify callbacks, but none are registered yet.
            _triggerIn = _pgr2API.TriggerIn;
            TriggerInDelay = _pgr2API.TriggerInDelay;
            TriggerInPolarity = _pgr2API.TriggerInPolarity;
        }

        /// <summary>
        /// Runs when the router reports a trigger-in change from the API.
        /// </summary>
        void OnPGR2ApiTriggerInChanged(object sender)
        {
            _triggerIn = _pgr2API.TriggerIn;
            _callbacks.CallAll(cb => cb.TriggerInChanged(this));
        }

        public bool IsFX
        {
            get { return false; }
        }

        public bool PreTrigger
        {
            get { return false; }
            set { }
        }

        public bool PhotodiodeAccessory
        {
            get { return false; }
            set { }
        }

        public bool SupportsTriggerOut
        {
            get { return false; }
        }

        public bool TriggerIn
        {
            get { return _triggerIn; }
            set
            {
                // Compares against the API rather than the cache, so the write is skipped only
                // when the API already holds the value.
                if (value == _pgr2API.TriggerIn)
                    return;

                _pgr2API.TriggerIn = value;
                _triggerIn = _pgr2API.TriggerIn;
                _callbacks.CallAll(cb => cb.TriggerInChanged(this));

                if (!value)
                    return;

                _triggerInDelay = TriggerInDelay;
                _triggerPolarity = TriggerInPolarity;
            }
        }

        public double TriggerInDelay
        {
            get { return _triggerInDelay; }
            set
            {
                double min, max;
                string units;
                GetTriggerInDelayRange(out min, out max, out units);

                _pgr2API.TriggerInDelay = value;
                _triggerInDelay = _pgr2API.TriggerInDelay;
                _callbacks.CallAll(cb => cb.TriggerInChanged(this));
            }
        }

        public TriggerPolarity TriggerInPolarity
        {
            get { return _triggerPolarity; }
            set
            {
                _pgr2API.TriggerInPolarity = value;
                _triggerPolarity = _pgr2API.TriggerInPolarity;
                _callbacks.CallAll(cb => cb.TriggerInChanged(this));
            }
        }

        /// <summary>
        /// Trigger out is not supported: reads give false and writes are dropped.
        /// </summary>
        public bool TriggerOut
        {
            get { return false; }
            set
            {
            }
        }

        public double TriggerOutDelay
        {
            get { throw new NotSupportedException(); }
            set
            {
            }
        }

        public void GetTriggerInDelayRange(out double min, out double max, out string units)
        {
            _pgr2API.GetTriggerInDelayRange(out min, out max, out units);
        }

        public void GetTriggerOutDelayRange(out double min, out double max, out string units)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// A callback that is not an ITriggerChange is passed on as null.
        /// </summary>
        public bool AddCallback(IServerChange callback)
        {
            lock (_callbacks)
            {
                return _callbacks.AddCallback(callback as ITriggerChange);
            }
        }

        public bool RemoveCallback(IServerChange callback)
        {
            lock (_callbacks)
            {
                return _callbacks.RemoveCallback(callback as ITriggerChange);
            }
        }

        /// <summary>
        /// Sends both notifications to this one router only, so a new subscriber can read the
        /// current state. Routers of other types are ignored.
        /// </summary>
        public void EventRefresh(IServerChange yourRouter)
        {
            var callback = yourRouter as ITriggerChange;
            if (callback == null)
                return;

            callback.TriggerInChanged(this);
            callback.TriggerOutChanged(this);
        }

        #region Implementation of IPersistent

        /// <summary>
        /// TriggerIn and polarity are stored as strings, such as "True" and the enum member name,
        /// while the delay is stored as a double.
        /// </summary>
        public IPersistentStateDictionary GetState()
        {
            var nodes = new PersistentStateDictionary();

            var key = PGRTriggerState.TRIGGERIN.ToString();
            nodes[key] = TriggerIn.ToString();
            var delayKey = PGRTriggerState.TRIGGERINDELAY.ToString();
            nodes[delayKey] = TriggerInDelay;
            var polarityKey = PGRTriggerState.TRIGGERINPOLARITY.ToString();
            nodes[polarityKey] = TriggerInPolarity.ToString();

            return nodes;
        }

        public void SetState(IPersistentStateDictionary nodes)
        {

            // Missing keys leave the current value, and an unparsable bool is skipped.
            if (nodes.ContainsKey(PGRTriggerState.TRIGGERIN.ToString()))
            {
                bool result;
                if (bool.TryParse(nodes[PGRTriggerState.TRIGGERIN.ToString()] as string, out result))
                    TriggerIn = result;
            }

            if (nodes.ContainsKey(PGRTriggerState.TRIGGERINDELAY.ToString()))
            {
                TriggerInDelay = Convert.ToDouble(nodes[PGRTriggerState.TRIGGERINDELAY.ToString()]);
            }

            if (nodes.ContainsKey(PGRTriggerState.TRIGGERINPOLARITY.ToString()))
            {
                var triggerInPolarity = nodes[PGRTriggerState.TRIGGERINPOLARITY.ToString()] as string;
                // Parsing ignores case, and an unknown name makes Enum.Parse throw.
                if (triggerInPolarity != null) TriggerInPolarity = (TriggerPolarity)Enum.Parse(typeof(TriggerPolarity), triggerInPolarity, true);
            }

            // The getter returns the cache, but the setter compares with the API, so if the two
            // differ, the cached value is written to the API and callbacks are notified.
            TriggerIn = TriggerIn;

        }
        #endregion
    }
}
