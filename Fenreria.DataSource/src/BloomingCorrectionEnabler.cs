/*
 * Keeps a correction wavelength, an allowed wavelength range and an enable flag, and notifies
 * registered IBloomingCorrectionChange callbacks when any of them changes. Writing the wavelength
 * recomputes availability, and the range setter rewrites the current wavelength to force that
 * check. Enabling only sticks while the wavelength lies inside the range, and leaving the range
 * switches correction off. State restored before the range is known keeps its enable request until
 * limits are set.
 */
using EvsaLix.Configuration;
using Fenreria.Interfaces.DataSource;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.DataSource
{
    // we give each SW a range (min/max)
    // and a wavelength
    // this allows them to 'not available' if out of range, or if wavelength not settable on the device
    public class BloomingCorrectionEnabler : IBloomingCorrectionEnabler
    {
        private readonly ServerChangeCollection<IBloomingCorrectionChange> _callbacks =
            new ServerChangeCollection<IBloomingCorrectionChange>();

        private int _wavelength;
        private bool _enabled;

        private bool _correctionIsAvailable;

        /// <summary>
        /// Enable request saved by SetState; the WavelengthLimits setter applies it once and then
        /// clears it.
        /// </summary>
        private bool _enabledTemp;

        /// <summary>
        /// With min greater than max no wavelength passes the range test, which is how the
        /// constructor makes correction unavailable.
        /// </summary>
        private int _maxWL;
        private int _minWL;
        
        public BloomingCorrectionEnabler()
        {
            // Defaults to no correction available
            // when range of correction is available, we will set the wavelength limits to something sane to 
            // make correction available
            WavelengthLimits = (1, 0);

            // Min 1 and max 0: 1 >= 1 holds but 1 <= 0 fails, so availability stays false while
            // the wavelength becomes 1.
            WaveLength = WavelengthLimits.min;
        }

        //  Properties
        public (int min, int max) WavelengthLimits
        {
            get => (_minWL, _maxWL);
            set
            {
                (_minWL, _maxWL) = (value.min, value.max);

                // Rewriting the same value skips the wavelength notification but still re-runs the
                // range test and the forced disable.
                WaveLength = _wavelength; // force a check for availability

                if (_enabledTemp)
                {
                    Enabled = true;
                    _enabledTemp = false;
                }
            }
        }

        public int WaveLength
        {
            get => _wavelength;
            set
            {
                // switch on available status
                CorrectionIsAvailable = value >= WavelengthLimits.min && value <= WavelengthLimits.max;

                // if it is enabled and our new value is out of range then we need to
                // disable it
                if (Enabled && !CorrectionIsAvailable)
                    Enabled = false;

                if(_wavelength == value)
                    return;

                _wavelength = value;

                _callbacks.CallAll(callback => callback.WaveLengthChanged(this));
            }
        }

        public bool Enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value)
                    return;

                // The early return compares the request, not the stored result, and a request to
                // enable while unavailable stores false.
                _enabled = value && CorrectionIsAvailable;

                _callbacks.CallAll(callback => callback.EnableChanged(this));
            }
        }

        public bool CorrectionIsAvailable
        {
            get => _correctionIsAvailable;
            private set
            {
                if(_correctionIsAvailable == value)
                    return;

                _correctionIsAvailable = value;

                _callbacks.CallAll(callback => callback.IsAvailableChanged(this));
            }
        }

        //  Methods

        public bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as IBloomingCorrectionChange);
        }

        /// <summary>
        /// Sends the current wavelength, availability and enable state to one listener without
        /// registering it; other listener types are ignored.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            if (!(callback is IBloomingCorrectionChange cb))
                return;
            cb.WaveLengthChanged(this);
            cb.IsAvailableChanged(this);
            cb.EnableChanged(this);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IBloomingCorrectionChange);
        }

        public IPersistentStateDictionary GetState()
        {
            var state = new PersistentStateDictionary();

            var waveLengthKey = BloomingCorrectionEnablerStateNames.WAVELENGTH.ToString();

            state[waveLengthKey] = WaveLength;

            var enabledKey = BloomingCorrectionEnablerStateNames.ENABLED.ToString();

            state[enabledKey] = Enabled;

            return state;
        }

        /// <summary>
        /// Wavelength is restored before Enabled so the enable request is tested against it; a
        /// missing key leaves that setting unchanged.
        /// </summary>
        public void SetState(IPersistentStateDictionary state)
        {
            if (state == null)
                return;

            var waveLengthKey = BloomingCorrectionEnablerStateNames.WAVELENGTH.ToString();

            if (state.ContainsKey(waveLengthKey))
                WaveLength = (int)state[waveLengthKey];

            var enabledKey = BloomingCorrectionEnablerStateNames.ENABLED.ToString();

            if (state.ContainsKey(enabledKey))
            {
                Enabled = (bool)state[enabledKey];

                // If limits are not known yet the write above stores false, so the request is kept
                // for the WavelengthLimits setter.
                _enabledTemp = (bool)state[enabledKey];
            }
        }
    }
}
