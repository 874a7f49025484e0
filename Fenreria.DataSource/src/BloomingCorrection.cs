/*
 * Tracks whether blooming correction is available and enabled for a wavelength. Each Wavelength
 * write recomputes availability from the inclusive WavelengthLimits, and losing availability
 * forces Enabled off. Wavelength and CorrectionIsAvailable notify callbacks only when their stored
 * value changes, and Enabled only when the request differs from it. A state restored as enabled
 * before the limits allow it is kept pending and retried when WavelengthLimits is next set.
 */
using EvsaLix.Configuration;
using Fenreria.Interfaces.DataSource;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.DataSource;

public class BloomingCorrection : IBloomingCorrection, IPersistent, ISupportServerChange
{
    private int _wavelength;
    private bool _enabled;
    private bool _correctionIsAvailable;
    private bool _enabledTemp;
    private int _maxWL;
    private int _minWL;
    private readonly ServerChangeCollection<IBloomingCorrectionChange> _callbacks = new ServerChangeCollection<IBloomingCorrectionChange>();

    public BloomingCorrection()
    {
        // Limits of (1, 0) put min above max, so no wavelength is available until real limits are
        // set.
        WavelengthLimits = (1, 0);
        Wavelength = WavelengthLimits.min;
    }
    public (int min, int max) WavelengthLimits
    {
        get
        {
            return (minValue: _minWL, maxValue: _maxWL);
        }
        // Re-applies the current wavelength to recompute availability under the new limits, then
        // applies a pending enable; _enabledTemp is cleared even if Enabled stays false.
        set
        {
            (_minWL, _maxWL) = value;
            Wavelength = _wavelength;
            if (_enabledTemp)
            {
                Enabled = true;
                _enabledTemp = false;
            }
        }
    }
    public virtual int Wavelength
    {
        get
        {
            return _wavelength;
        }
        set
        {
            // Example: with limits (400, 1000), a value of 1100 makes correction unavailable and
            // forces Enabled to false before the wavelength change is announced.
            CorrectionIsAvailable = value >= WavelengthLimits.min && value <= WavelengthLimits.max;
            if (Enabled && !CorrectionIsAvailable)
            {
                Enabled = false;
            }
            if (_wavelength != value)
            {
                _wavelength = value;
                _callbacks.CallAll(delegate (IBloomingCorrectionChange cb)
                {
                    cb.WaveLengthChanged(this);
                });
            }
        }
    }
    public bool Enabled
    {
        get
        {
            return _enabled;
        }
        set
        {
            // The request is compared with the stored value, but what is stored is value &&
            // CorrectionIsAvailable, so asking to enable while unavailable keeps false yet still
            // notifies.
            if (_enabled != value)
            {
                _enabled = value && CorrectionIsAvailable;
                _callbacks.CallAll(delegate (IBloomingCorrectionChange cb)
                {
                    cb.EnableChanged(this);
                });
            }
        }
    }
    public bool CorrectionIsAvailable
    {
        get
        {
            return _correctionIsAvailable;
        }
        private set
        {
            if (_correctionIsAvailable != value)
            {
                _correctionIsAvailable = value;
                _callbacks.CallAll(delegate (IBloomingCorrectionChange cb)
                {
                    cb.IsAvailableChanged(this);
                });
            }
        }
    }
    public bool AddCallback(IServerChange callback)
    {
        return _callbacks.AddCallback(callback as IBloomingCorrectionChange);
    }
    public bool RemoveCallback(IServerChange callback)
    {
        return _callbacks.RemoveCallback(callback as IBloomingCorrectionChange);
    }
    /// <summary>
    /// Sends wavelength, availability and enable state, in that order, to IBloomingCorrectionChange
    /// callbacks only.
    /// </summary>
    public void EventRefresh(IServerChange callback)
    {
        if (callback is not IBloomingCorrectionChange)
        {
            return;
        }
        (callback as IBloomingCorrectionChange).WaveLengthChanged(this);
        (callback as IBloomingCorrectionChange).IsAvailableChanged(this);
        (callback as IBloomingCorrectionChange).EnableChanged(this);
    }
    public IPersistentStateDictionary GetState()
    {
        return new PersistentStateDictionary
        {
            ["WAVELENGTH"] = Wavelength,
            ["ENABLED"] = Enabled
        };
    }
    public void SetState(IPersistentStateDictionary state)
    {
        if (state == null)
        {
            return;
        }
        // Wavelength is restored before Enabled so availability reflects the saved wavelength when
        // the enable is applied.
        if (state.ContainsKey("WAVELENGTH"))
        {
            Wavelength = (int)state["WAVELENGTH"];
        }
        if (state.ContainsKey("ENABLED"))
        {
            Enabled = (bool)state["ENABLED"];
            // True when the saved state was enabled but the current limits refused it; the
            // WavelengthLimits setter retries it.
            _enabledTemp = (bool)state["ENABLED"] && !Enabled;
        }
    }
}
