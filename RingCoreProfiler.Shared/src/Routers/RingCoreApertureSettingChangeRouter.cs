/*
 * Relays aperture setting notifications: AutoEnabledChanged and ModeChanged each pass their sender
 * on to the matching event, and do nothing when no handler is attached.
 */
using RingCoreProfiler.Interfaces.ResultEngine;
using Fenreria.Interfaces.Events;
using Fenreria.TreePattern.Interfaces;
using System;

namespace RingCoreProfiler.Shared.Routers
{
    public class RingCoreApertureSettingChangeRouter : IRingCoreApertureSettingChange
    {
        public event Void_Object AutoEnabledChange;
        public event Void_Object ModeChange;

        /// <summary>
        /// Created once per instance, which gives each router its own UniqueKey.
        /// </summary>
        private readonly string _callbackKey = Guid.NewGuid().ToString();
        public void AutoEnabledChanged(object sender)
        {
            AutoEnabledChange?.Invoke(sender);
        }

        public void ModeChanged(object sender)
        {
            ModeChange?.Invoke(sender);
        }
        public string UniqueKey => _callbackKey;
    }
}
