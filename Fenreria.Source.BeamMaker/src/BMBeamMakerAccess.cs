/*
 * Keeps the on/off switches of a beam maker's features and a rule that zeroes beam intensity
 * automatically, and reports each change to registered IBeamMakerAccessChange listeners. Each flag
 * setter first compares the new value with the old one. Only when it differs does it store the
 * value and call every listener, under a lock on the callback collection. UltracalStatusChange
 * gets the IBeamMaker from the trunk, sets its intensity scale to zero while ultracal runs and
 * puts the saved scale back afterwards. GetState and SetState store the flags under enum-name
 * keys, and SetState ends by replaying every flag to each listener through EventRefresh.
 */
using EvsaLix.Configuration;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System;
using IUltracalNotification = Fenreria.Interfaces.RawDataSource.Config.IUltracalNotification;

namespace Fenreria.Source.BeamMaker
{
    /// <summary>
    /// Must be built with a non-null trunk, because UltracalStatusChange asks the trunk for the
    /// IBeamMaker whose intensity scale this class zeroes and restores.
    /// </summary>
    public class BMBeamMakerAccess : SingletonRefObject, IBeamMakerAccess, ISupportServerChange, IPersistent
    {
        protected ICoreLogicTrunk _bmTrunk = null;
        /// <summary>
        /// Also serves as the lock object for every flag write, AddCallback and RemoveCallback, so
        /// a listener cannot be added or removed while a setter's notification round is running.
        /// </summary>
        protected ServerChangeCollection<IBeamMakerAccessChange> _callbackImp = null;

        /// <summary>
        /// Starting values: every feature is on except BeamArrayOn, and a fresh instance reports
        /// these until a setter or SetState changes them.
        /// </summary>
        private bool _modeGeneratorOn = true;
        private bool _beamSizeOn = true;
        private bool _frameSizeOn = true;
        private bool _frameRateOn = true;
        private bool _noiseOn = true;
        private bool _beamLocationOn = true;
        private bool _beamArrayOn = false;
        private bool _autoZeroIntensity = true;

        /// <summary>
        /// The intensity scale captured at the first in-process ultracal notice. It is meaningful
        /// only while _intensityWasRestored is false.
        /// </summary>
        private double _beamIntensity;
        /// <summary>
        /// Starts true so that the first in-process notice saves the current scale. It becomes
        /// false after zeroing and true again once the saved scale is written back.
        /// </summary>
        private bool _intensityWasRestored = true;

        public BMBeamMakerAccess(ICoreLogicTrunk trunk)
        {
            // A null trunk is rejected with ArgumentException, not ArgumentNullException.
            if (trunk == null)
            {
                throw new ArgumentException("Valid trunk object required to create BMBeamMakerAccess");
            }
            _bmTrunk = trunk;
            _callbackImp = new ServerChangeCollection<IBeamMakerAccessChange>("C:\\agent-2\\_work\\426\\s\\Common\\Source\\Fenreria.Source.BeamMaker\\BMBeamMakerAccess.cs");
        }

        public bool ModeGeneratorOn
        {
            get { return _modeGeneratorOn; }
            set
            {
                // Writing the value the flag already has sends no notification; the same rule
                // holds for every flag setter below.
                if (value != _modeGeneratorOn)
                {
                    // The field is written and the listeners are called inside one lock, so two
                    // threads setting flags notify one after the other, and a listener that reads
                    // the flag back through this sees the new value.
                    lock (_callbackImp)
                    {
                        _modeGeneratorOn = value;
                        _callbackImp.CallAll(cb => cb.ModeGeneratorOnChanged(this));
                    }
                }
            }
        }

        public bool BeamSizeOn
        {
            get { return _beamSizeOn; }
            set
            {
                if (value != _beamSizeOn)
                {
                    lock (_callbackImp)
                    {
                        _beamSizeOn = value;
                        _callbackImp.CallAll(cb => cb.BeamSizeOnChanged(this));
                    }
                }
            }
        }

        public bool FrameSizeOn
        {
            get { return _frameSizeOn; }
            set
            {
                if (value != _frameSizeOn)
                {
                    lock (_callbackImp)
                    {
                        _frameSizeOn = value;
                        _callbackImp.CallAll(cb => cb.FrameSizeOnChanged(this));
                    }
                }
            }
        }

        public bool FrameRateOn
        {
            get { return _frameRateOn; }
            set
            {
                if (value != _frameRateOn)
                {
                    lock (_callbackImp)
                    {
                        _frameRateOn = value;
                        _callbackImp.CallAll(cb => cb.FrameRateOnChanged(this));
                    }
                }
            }
        }

        public bool NoiseOn
        {
            get { return _noiseOn; }
            set
            {
                if (value != _noiseOn)
                {
                    lock (_callbackImp)
                    {
                        _noiseOn = value;
                        _callbackImp.CallAll(cb => cb.NoiseOnChanged(this));
                    }
                }
            }
        }

        public bool BeamLocationOn
        {
            get { return _beamLocationOn; }
            set
            {
                if (value != _beamLocationOn)
                {
                    lock (_callbackImp)
                    {
                        _beamLocationOn = value;
                        _callbackImp.CallAll(cb => cb.BeamLocationOnChanged(this));
                    }
                }
            }
        }

        public bool BeamArrayOn
        {
            get { return _beamArrayOn; }
            set
            {
                if (value != _beamArrayOn)
                {
                    lock (_callbackImp)
                    {
                        _beamArrayOn = value;
                        _callbackImp.CallAll(cb => cb.BeamArrayOnChanged(this));
                    }
                }
            }
        }

        /// <summary>
        /// This flag only gates UltracalStatusChange. While it is false, neither branch there runs,
        /// so a scale that is already zeroed and the saved value stay as they are until the flag is
        /// true again and a not-in-process notice arrives.
        /// </summary>
        public bool AutoZeroIntensity
        {
            get { return _autoZeroIntensity; }
            set
            {
                if (value != _autoZeroIntensity)
                {
                    lock (_callbackImp)
                    {
                        _autoZeroIntensity = value;
                        _callbackImp.CallAll(cb => cb.AutoZeroIntensityChanged(this));
                    }
                }
            }
        }

        /// <summary>
        /// Senders that are not IUltracalNotification are ignored. Otherwise the in-process state
        /// of the notice decides whether the scale is saved and zeroed or restored.
        /// </summary>
        public void UltracalStatusChange(object sender)
        {
            // The camera updates the ICoreLogicTrunk object to tell us it is in ultracal
            if (sender is IUltracalNotification)
            {
                var ultracalInfo = sender as IUltracalNotification;

                // The IBeamMaker is looked up by the enum name BEAMMAKER on every call, and the
                // as-cast gives null if the trunk returns another type.
                var beamMaker =
                    _bmTrunk.GetInterfaceX(
                        Fenreria.Interfaces.BeamMaker.BeamMakerInterfaces.BEAMMAKER.ToString()) as
                            IBeamMaker;
                // Example: the scale is 0.8. An in-process notice saves 0.8 and sets the scale to
                // 0. A second in-process notice keeps 0.8 saved and sets 0 again. A not-in-process
                // notice writes 0.8 back, and a further not-in-process notice changes nothing.
                if (_autoZeroIntensity)
                {
                    // The first "in process" notice saves the current scale before zeroing it.
                    // Further such notices in a row keep the earlier saved value.
                    if (ultracalInfo.UltracalInProcess)
                    {
                        // Saves the intensity scale value before setting it to 0
                        if (_intensityWasRestored)
                        {
                            this._beamIntensity = beamMaker.BeamIntensityScale;
                        }
                        beamMaker.BeamIntensityScale = 0;
                        _intensityWasRestored = false;
                    }
                    else if (!_intensityWasRestored)
                    {
                        beamMaker.BeamIntensityScale = this._beamIntensity;
                        _intensityWasRestored = true;
                    }
                }
            }
            return;
        }

        // ISupportServerChange
        public bool AddCallback(IServerChange callback)
        {
            lock (_callbackImp)
            {
                // Only IBeamMakerAccessChange callbacks are registered. Any other IServerChange
                // returns false without reaching the collection.
                if (callback is IBeamMakerAccessChange)
                {
                    return _callbackImp.AddCallback(callback as IBeamMakerAccessChange);
                }
                return false;
            }
        }

        public bool RemoveCallback(IServerChange callback)
        {
            lock (_callbackImp)
            {
                // Mirrors AddCallback: a callback of another type returns false and the collection
                // is not touched.
                return ((callback is IBeamMakerAccessChange))
                           ? _callbackImp.RemoveCallback(callback as IBeamMakerAccessChange)
                           : false;
            }
        }

        /// <summary>
        /// Sends all eight change notifications to this one listener only. A router that is not
        /// IBeamMakerAccessChange gets nothing. SetState uses this through CallAll to bring every
        /// listener back in step.
        /// </summary>
        public void EventRefresh(IServerChange YourRouter)
        {
            if (YourRouter is IBeamMakerAccessChange)
            {
                var callback = YourRouter as IBeamMakerAccessChange;
                callback.ModeGeneratorOnChanged(this);
                callback.BeamSizeOnChanged(this);
                callback.FrameSizeOnChanged(this);
                callback.FrameRateOnChanged(this);
                callback.NoiseOnChanged(this);
                callback.BeamArrayOnChanged(this);
                callback.BeamLocationOnChanged(this);
                callback.AutoZeroIntensityChanged(this);
            }
        }

        // IPersistent implementation
        public IPersistentStateDictionary GetState()
        {
            // Each flag is boxed as a bool under the ToString name of its BeamMakerAccessState
            // member. SetState reads these same keys back.
            IPersistentStateDictionary state = new PersistentStateDictionary();

            state[BeamMakerAccessState.MODE_GENERATOR_ON.ToString()] = _modeGeneratorOn;
            state[BeamMakerAccessState.BEAM_SIZE_ON.ToString()] = _beamSizeOn;
            state[BeamMakerAccessState.FRAME_SIZE_ON.ToString()] = _frameSizeOn;
            state[BeamMakerAccessState.FRAME_RATE_ON.ToString()] = _frameRateOn;
            state[BeamMakerAccessState.NOISE_ON.ToString()] = _noiseOn;
            state[BeamMakerAccessState.BEAMARRAY_ON.ToString()] = _beamArrayOn;
            state[BeamMakerAccessState.BEAM_LOCATION_ON.ToString()] = _beamLocationOn;
            state[BeamMakerAccessState.AUTO_ZERO_INTENSITY.ToString()] = _autoZeroIntensity;

            return state;
        }

        public void SetState(IPersistentStateDictionary nodes)
        {
            // Each key is read in its own try block. A missing key leaves that field unchanged,
            // and a value that is not a boxed bool throws InvalidCastException, which the empty
            // catch swallows. Only that flag is skipped and the rest are still restored.
            try
            {
                if (nodes.ContainsKey(BeamMakerAccessState.MODE_GENERATOR_ON.ToString()))
                {
                    // Fields are written directly rather than through the setters, so no per-flag
                    // notification is sent here and the callback lock is not taken.
                    _modeGeneratorOn = (bool) nodes[BeamMakerAccessState.MODE_GENERATOR_ON.ToString()];
                }
            }
            catch
            {
            }
            try
            {
                if (nodes.ContainsKey(BeamMakerAccessState.BEAM_SIZE_ON.ToString()))
                {
                    _beamSizeOn = (bool) nodes[BeamMakerAccessState.BEAM_SIZE_ON.ToString()];
                }
            }
            catch
            {
            }
            try
            {
                if (nodes.ContainsKey(BeamMakerAccessState.FRAME_SIZE_ON.ToString()))
                {
                    _frameSizeOn = (bool) nodes[BeamMakerAccessState.FRAME_SIZE_ON.ToString()];
                }
            }
            catch
            {
            }
            try
            {
                if (nodes.ContainsKey(BeamMakerAccessState.FRAME_RATE_ON.ToString()))
                {
                    _frameRateOn = (bool) nodes[BeamMakerAccessState.FRAME_RATE_ON.ToString()];
                }
            }
            catch
            {
            }
            try
            {
                if (nodes.ContainsKey(BeamMakerAccessState.NOISE_ON.ToString()))
                {
                    _noiseOn = (bool) nodes[BeamMakerAccessState.NOISE_ON.ToString()];
                }
            }
            catch
            {
            }
            try
            {
                if (nodes.ContainsKey(BeamMakerAccessState.BEAM_LOCATION_ON.ToString()))
                {
                    _beamLocationOn = (bool) nodes[BeamMakerAccessState.BEAM_LOCATION_ON.ToString()];
                }
            }
            catch
            {
            }
            try
            {
                if (nodes.ContainsKey(BeamMakerAccessState.BEAMARRAY_ON.ToString()))
                {
                    _beamArrayOn = (bool) nodes[BeamMakerAccessState.BEAMARRAY_ON.ToString()];
                }
            }
            catch
            {
            }
            try
            {
                if (nodes.ContainsKey(BeamMakerAccessState.AUTO_ZERO_INTENSITY.ToString()))
                {
                    _autoZeroIntensity = (bool) nodes[BeamMakerAccessState.AUTO_ZERO_INTENSITY.ToString()];
                }
            }
            catch
            {
            }

            // After all keys are processed, each listener receives the full set of eight
            // notifications once, whether or not any value changed.
            _callbackImp.CallAll(EventRefresh);
        }
    }
}
