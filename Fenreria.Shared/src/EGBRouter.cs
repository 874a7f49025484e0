/*
 * Relays exposure, gain and black level notices to subscribers, with one event each, plus notices
 * for the exposure enabled state and the exposure range. ClientName comes from the constructor and
 * UniqueKey from its initializer, so both are set by the time the constructor finishes.
 */
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System;

namespace Fenreria.Shared
{
    public class EGBRouter : SingletonRefObject, IEGBChange, IServerChange, IUniqueKey, IRouterChange
    {
        public void GainChanged(object sender)
        {
            GainChange?.Invoke(sender);
        }
        public void ExposureChanged(object sender)
        {
            ExposureChange?.Invoke(sender);
        }
        public void ExposureEnabledChanged(object sender)
        {
            ExposureEnabledChange?.Invoke(sender);
        }
        public void ExposureRangeChanged(object sender)
        {
            // A range change has its own event, separate from ExposureChange, so a handler
            // watching the value is not called when only the limits move.
            ExposureRangeChange?.Invoke(sender);
        }
        public void BlacklevelChanged(object sender)
        {
            BlacklevelChange?.Invoke(sender);
        }

        public event Void_Object GainChange;
        public event Void_Object ExposureChange;
        public event Void_Object ExposureRangeChange;
        public event Void_Object BlacklevelChange;
        public event Void_Object ExposureEnabledChange;
        public string UniqueKey { get; } = Guid.NewGuid().ToString();
        public string ClientName { get; }

        /// <summary>
        /// The key initializer runs before this body, so every instance has a key even though only
        /// the name is assigned here.
        /// </summary>
        public EGBRouter(string name)
        {
            ClientName = name;
        }
    }
}
