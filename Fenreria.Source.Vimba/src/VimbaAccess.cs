/*
 * Holds seven on/off switches for Vimba-related features and reports them to registered
 * IVimbaAccessChange listeners. Five switches start on and the two info switches start off. Every
 * property set and every SetState ends in a refresh that sends all seven change notifications to
 * each listener, so listeners re-read the whole set rather than one changed value. Callbacks are
 * added and removed under a lock on the callback collection. GetState and SetState save and
 * restore the flags through a dictionary keyed by VimbaAccessState names.
 */
using EvsaLix.Configuration;
using Fenreria.Interfaces.Vimba;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.Vimba
{
    public class VimbaAccess : SingletonRefObject, IVimbaAccess, ISupportServerChange, IPersistent
    {
        protected ICoreLogicTrunk _vimbaTrunk;
        /// <summary>
        /// Listeners that receive the refresh; AddCallback accepts only IVimbaAccessChange
        /// instances and refuses the rest.
        /// </summary>
        protected ServerChangeCollection<IVimbaAccessChange> _accessCallbacks;
        private bool _vimbaInfoOn;
        private bool _vimbaFWInfoOn;
        /// <summary>
        /// These five switches default to on; the two info switches above default to off until they
        /// are set or restored.
        /// </summary>
        private bool _frameFormatOn = true, _frameRateOn = true, _EGBOn = true, _triggerOn = true, _captureOn = true;

        public VimbaAccess(ICoreLogicTrunk trunk)
        {
            _vimbaTrunk = trunk;

            _accessCallbacks = new ServerChangeCollection<IVimbaAccessChange>();

        }

        /// <summary>
        /// Each setter notifies even when the new value equals the old one, and the refresh reports
        /// all seven flags, not only the one written.
        /// </summary>
        public bool FrameFormatOn { get { return _frameFormatOn; } set { _frameFormatOn = value; _accessCallbacks.CallAll(EventRefresh); } }
        public bool FrameRateOn { get { return _frameRateOn; } set { _frameRateOn = value; _accessCallbacks.CallAll(EventRefresh); } }
        public bool EGBOn { get { return _EGBOn; } set { _EGBOn = value; _accessCallbacks.CallAll(EventRefresh); } }
        public bool TriggerOn { get { return _triggerOn; } set { _triggerOn = value; _accessCallbacks.CallAll(EventRefresh); } }
        public bool CaptureOn { get { return _captureOn; } set { _captureOn = value; _accessCallbacks.CallAll(EventRefresh); } }
        public bool VimbaCamInfoOn { get { return _vimbaInfoOn; } set { _vimbaInfoOn = value; _accessCallbacks.CallAll(EventRefresh); } }
        public bool VimbaFWInfoOn { get { return _vimbaFWInfoOn; } set { _vimbaFWInfoOn = value; _accessCallbacks.CallAll(EventRefresh); } }

        /// <summary>
        /// A callback of any other type returns false instead of throwing; a null callback also
        /// fails the type test and yields false.
        /// </summary>
        public bool AddCallback(IServerChange callback)
        {
            lock (_accessCallbacks)
            {
                if (callback is IVimbaAccessChange)
                    return _accessCallbacks.AddCallback(callback as IVimbaAccessChange);

                return false;
            }
        }

        /// <summary>
        /// Uses the same lock as AddCallback; for a listener of the right type, the result comes
        /// from the collection's own removal.
        /// </summary>
        public bool RemoveCallback(IServerChange callback)
        {
            lock (_accessCallbacks)
            {
                if (callback is IVimbaAccessChange)
                    return _accessCallbacks.RemoveCallback(callback as IVimbaAccessChange);

                return false;
            }
        }

        /// <summary>
        /// Serves both a single listener and, through CallAll, every listener; it fires all seven
        /// notifications in a fixed order and passes this object so the listener can read current
        /// values.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            if (callback is IVimbaAccessChange)
            {
                var cb = callback as IVimbaAccessChange;
                cb.FrameFormatOnChanged(this);
                cb.FrameRateOnChanged(this);
                cb.EGBOnChanged(this);
                cb.TriggerOnChanged(this);
                cb.CaptureOnChanged(this);
                cb.VimbaCamInfoOnChanged(this);
                cb.VimbaFWInfoOnChanged(this);
            }
        }

        /// <summary>
        /// Writes every flag under its VimbaAccessState name, so a saved dictionary always holds
        /// all seven keys.
        /// </summary>
        public IPersistentStateDictionary GetState()
        {
            var nodes = new PersistentStateDictionary();
            nodes[VimbaAccessState.FRAMEFORMAT_ON.ToString()] = _frameFormatOn;
            nodes[VimbaAccessState.FRAMERATE_ON.ToString()] = _frameRateOn;
            nodes[VimbaAccessState.EGB_ON.ToString()] = _EGBOn;
            nodes[VimbaAccessState.TRIGGER_ON.ToString()] = _triggerOn;
            nodes[VimbaAccessState.CAPTURE_ON.ToString()] = _captureOn;
            nodes[VimbaAccessState.VIMBAINFO_ON.ToString()] = _vimbaInfoOn;
            nodes[VimbaAccessState.VIMBAFWINFO_ON.ToString()] = _vimbaFWInfoOn;
            return nodes;
        }

        /// <summary>
        /// Each key is read in its own try block, so a missing key leaves that flag unchanged and a
        /// value that fails the bool cast is skipped without stopping the others.
        /// </summary>
        public void SetState(IPersistentStateDictionary nodes)
        {
            try
            {
                if (nodes.ContainsKey(VimbaAccessState.FRAMEFORMAT_ON.ToString()))
                {
                    _frameFormatOn = (bool)(nodes[VimbaAccessState.FRAMEFORMAT_ON.ToString()]);
                }
            }
            catch { }
            try
            {
                if (nodes.ContainsKey(VimbaAccessState.FRAMERATE_ON.ToString()))
                {
                    _frameRateOn = (bool)(nodes[VimbaAccessState.FRAMERATE_ON.ToString()]);
                }
            }
            catch { }
            try
            {
                if (nodes.ContainsKey(VimbaAccessState.EGB_ON.ToString()))
                {
                    _EGBOn = (bool)(nodes[VimbaAccessState.EGB_ON.ToString()]);
                }
            }
            catch { }
            try
            {
                if (nodes.ContainsKey(VimbaAccessState.TRIGGER_ON.ToString()))
                {
                    _triggerOn = (bool)(nodes[VimbaAccessState.TRIGGER_ON.ToString()]);
                }
            }
            catch { }
            try
            {
                if (nodes.ContainsKey(VimbaAccessState.CAPTURE_ON.ToString()))
                {
                    _captureOn = (bool)(nodes[VimbaAccessState.CAPTURE_ON.ToString()]);
                }
            }
            catch { }
            try
            {
                if (nodes.ContainsKey(VimbaAccessState.VIMBAINFO_ON.ToString()))
                {
                    _vimbaInfoOn = (bool)(nodes[VimbaAccessState.VIMBAINFO_ON.ToString()]);
                }
            }
            catch { }
            try
            {
                if (nodes.ContainsKey(VimbaAccessState.VIMBAFWINFO_ON.ToString()))
                {
                    _vimbaFWInfoOn = (bool)(nodes[VimbaAccessState.VIMBAFWINFO_ON.ToString()]);
                }
            }
            catch { }
            // The fields are written directly rather than through the property setters, so
            // listeners get a single refresh here instead of one per restored flag.
            _accessCallbacks.CallAll(EventRefresh);
        }
    }
}
