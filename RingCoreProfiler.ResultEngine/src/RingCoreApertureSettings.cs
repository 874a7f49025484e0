/*
 * Holds the two ring-core aperture settings, automatic sizing on or off and the auto mode, and
 * notifies registered change routers when either one actually changes. The setters ignore
 * assigning the current value, so a no-op raises no callback. EventRefresh pushes both current
 * values to a single subscriber, which lets a new subscriber sync its state right after
 * registering.
 */
using RingCoreProfiler.Interfaces.ResultEngine;
using Fenreria.Interfaces.Events;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace RingCoreProfiler.ResultEngine
{
    public class RingCoreApertureSettings : IRingCoreApertureSettings
    {
        private bool _autoEnabled;
        private AutoApertureMode _mode;
        private readonly ServerChangeCollection<IRingCoreApertureSettingChange> _callbacks =
            new ServerChangeCollection<IRingCoreApertureSettingChange>();

        public RingCoreApertureSettings()
        {
            // Defaults: automatic sizing on, in Minima mode.
            _autoEnabled = true;
            _mode = AutoApertureMode.Minima;
        }

        public bool AutoEnabled
        {
            get { return _autoEnabled; }
            set
            {
                if (_autoEnabled == value)
                    return;
                _autoEnabled = value;
                _callbacks.CallAll(cb => cb.AutoEnabledChanged(this));
            }
        }

        public AutoApertureMode Mode
        {
            get { return _mode; }
            set
            {
                if (_mode == value)
                    return;
                _mode = value;
                _callbacks.CallAll(cb => cb.ModeChanged(this));
            }
        }

        public bool AddCallback(IServerChange callback)
        {
            // Only callbacks that implement IRingCoreApertureSettingChange can be notified; the as
            // cast turns any other type into null.
            return _callbacks.AddCallback(callback as IRingCoreApertureSettingChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IRingCoreApertureSettingChange);
        }

        public void EventRefresh(IServerChange callback)
        {
            // Unlike the setters, this fires both notifications without checking for change, and
            // only to the given callback.
            if (callback is IRingCoreApertureSettingChange cb)
            {
                cb.AutoEnabledChanged(this);
                cb.ModeChanged(this);
            }
        }
    }
}
