/*
 * Holds seven on/off flags, publishes each change to registered ISPAccessChange callbacks, and
 * saves or restores the flags as a persistent state dictionary. Each setter ignores a value equal
 * to the current one. Otherwise it stores the value and notifies every callback while holding the
 * lock on the callback collection, the same lock AddCallback and RemoveCallback take. SetState
 * writes the fields directly, so no per-flag notifications fire, and then replays the full set of
 * flags to every callback through EventRefresh.
 */
using System;
using System.Linq;
using EvsaLix.Configuration;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

using Fenreria.Interfaces.SP;

namespace Fenreria.Source.SPCamera
{
    public class SPAccess : SingletonRefObject, ISPAccess, IPersistent, ISupportServerChange
    {
        /// <summary>
        /// The constructor rejects a null trunk, so this is set before any other member runs.
        /// </summary>
        protected ICoreLogicTrunk _spTrunk;
        /// <summary>
        /// Holds the registered listeners and also serves as the lock object, so flag changes and
        /// callback registration never overlap.
        /// </summary>
        protected ServerChangeCollection<ISPAccessChange> _callbackImp;


        public SPAccess(ICoreLogicTrunk trunk)
        {
            if (trunk == null)
            {
                throw new ArgumentException("Valid trunk object required to create " + "SPAccess");
            }
            _spTrunk = trunk;
            _callbackImp = new ServerChangeCollection<ISPAccessChange>(Get__SourceFileName());
        }

        /// <summary>
        /// The five frame and capture flags start enabled, while the two info flags below default
        /// to false.
        /// </summary>
        private bool _frameFormatOn = true;
        private bool _frameRateOn = true;
        private bool _EGBOn = true;
        private bool _triggerOn = true;
        private bool _captureOn = true;

        public bool FrameFormatOn
        {
            get { return _frameFormatOn; }
            set
            {
                // Assigning the current value returns here, so listeners hear only real changes;
                // every setter below follows the same pattern.
                if (value == _frameFormatOn) return;
                // Callbacks run inside the lock, so a thread adding or removing a callback waits
                // until every listener has been told of this change.
                lock (_callbackImp)
                {
                    _frameFormatOn = value;
                    _callbackImp.CallAll(cb => cb.FrameFormatOnChanged(this));
                }
            }
        }

        public bool FrameRateOn
        {
            get { return _frameRateOn; }
            set
            {
                if (value == _frameRateOn) return;

                lock (_callbackImp)
                {
                    _frameRateOn = value;
                    _callbackImp.CallAll(cb => cb.FrameRateOnChanged(this));
                }
            }
        }

        public bool EGBOn
        {
            get { return _EGBOn; }
            set
            {
                if (value == _EGBOn) return;

                lock (_callbackImp)
                {
                    _EGBOn = value;
                    _callbackImp.CallAll(cb => cb.EGBOnChanged(this));
                }
            }
        }

        public bool TriggerOn
        {
            get { return _triggerOn; }
            set
            {
                if (value == _triggerOn) return;

                lock (_callbackImp)
                {
                    _triggerOn = value;
                    _callbackImp.CallAll(cb => cb.TriggerOnChanged(this));
                }
            }
        }

        public bool CaptureOn
        {
            get { return _captureOn; }
            set
            {
                if (value == _captureOn) return;

                lock (_callbackImp)
                {
                    _captureOn = value;
                    _callbackImp.CallAll(cb => cb.CaptureOnChanged(this));
                }
            }
        }

        private bool _spInfoOn;
        private bool _spFWInfoOn;

        public bool SPInfoOn
        {
            get { return _spInfoOn; }
            set
            {
                if (value == _spInfoOn) return;

                lock (_callbackImp)
                {
                    _spInfoOn = value;
                    _callbackImp.CallAll(cb => cb.SPInfoOnChanged(this));
                }
            }
        }

        public bool SPFWInfoOn
        {
            get { return _spFWInfoOn; }
            set
            {
                if (value == _spFWInfoOn) return;

                lock (_callbackImp)
                {
                    _spFWInfoOn = value;
                    _callbackImp.CallAll(cb => cb.SPFWInfoOnChanged(this));
                }
            }
        }
        #region ISupportServerChange

        public bool AddCallback(IServerChange callback)
        {
            lock (_callbackImp)
            {
                // An object that does not implement ISPAccessChange is not stored, and the call
                // returns false.
                if (callback is ISPAccessChange)
                {
                    return _callbackImp.AddCallback(callback as ISPAccessChange);
                }
            }

            return false;
        }

        public bool RemoveCallback(IServerChange callback)
        {
            lock (_callbackImp)
            {
                if (callback is ISPAccessChange)
                {
                    return _callbackImp.RemoveCallback(callback as ISPAccessChange);
                }
            }

            return false;
        }

        /// <summary>
        /// Sends the current value of every flag to the given callback.
        /// </summary>
        /// <param name="callback">The callback object that should receive the refresh call</param>
        
        public void EventRefresh(IServerChange callback)
        {
            // Other callback types get nothing. Unlike the setters, this takes no lock and
            // notifies even when nothing changed. SPFWInfoOn is reported before SPInfoOn.
            if (callback is ISPAccessChange)
            {
                ISPAccessChange cb = callback as ISPAccessChange;
                cb.FrameFormatOnChanged(this);
                cb.FrameRateOnChanged(this);
                cb.EGBOnChanged(this);
                cb.TriggerOnChanged(this);
                cb.CaptureOnChanged(this);
                cb.SPFWInfoOnChanged(this);
                cb.SPInfoOnChanged(this);
            }
        }
        #endregion
        #region ISupportPersistence
        public IPersistentStateDictionary GetState()
        {
            // Keys are the SPAccessState member names as text, so SetState must read back the same
            // names. Values are stored as boxed bools.
            PersistentStateDictionary retVal = new PersistentStateDictionary();

            retVal[SPAccessState.FRAMEFORMAT_ON.ToString()] = _frameFormatOn;
            retVal[SPAccessState.FRAMERATE_ON.ToString()] = _frameRateOn;
            retVal[SPAccessState.EGB_ON.ToString()] = _EGBOn;
            retVal[SPAccessState.TRIGGER_ON.ToString()] = _triggerOn;
            retVal[SPAccessState.CAPTURE_ON.ToString()] = _captureOn;
            retVal[SPAccessState.SPINFO_ON.ToString()] = _spInfoOn;
            retVal[SPAccessState.SPFWINFO_ON.ToString()] = _spFWInfoOn;
        
            return retVal;
        }
                        
        public void SetState(IPersistentStateDictionary nodes)
        {
            // Each flag is restored on its own: if the lookup or the unboxing cast throws (a null
            // or a non-bool value, for example), only that field keeps its current value and the
            // remaining flags are still read.
            try { _frameFormatOn = (bool)nodes[SPAccessState.FRAMEFORMAT_ON.ToString()]; }
            catch { /* Unable to assign from the dictionary, keep using our current value! */ }

            try { _frameRateOn = (bool)nodes[SPAccessState.FRAMERATE_ON.ToString()]; }
            catch { /* Unable to assign from the dictionary, keep using our current value! */ }

            try { _EGBOn = (bool)nodes[SPAccessState.EGB_ON.ToString()]; }
            catch { /* Unable to assign from the dictionary, keep using our current value! */ }

            try { _triggerOn = (bool)nodes[SPAccessState.TRIGGER_ON.ToString()]; }
            catch { /* Unable to assign from the dictionary, keep using our current value! */ }

            try { _captureOn = (bool)nodes[SPAccessState.CAPTURE_ON.ToString()]; }
            catch { /* Unable to assign from the dictionary, keep using our current value! */ }

            try { _spInfoOn = (bool)nodes[SPAccessState.SPINFO_ON.ToString()]; }
            catch { /* Unable to assign from the dictionary, keep using our current value! */ }

            try { _spFWInfoOn = (bool)nodes[SPAccessState.SPFWINFO_ON.ToString()]; }
            catch { /* Unable to assign from the dictionary, keep using our current value! */ }


            // The fields were assigned without going through the setters, so this single pass
            // pushes all seven flags to every listener, including flags whose value did not
            // change.
            _callbackImp.CallAll(EventRefresh);
        }
        #endregion
    }
}
