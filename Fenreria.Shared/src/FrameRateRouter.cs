/*
 * Relays frame-rate notices to subscribers: the configured rate, the supported set, a measured
 * live rate and a due signal. Only the live rate carries a value, as a double, and the other
 * notices pass the sender.
 */
using System;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Shared
{
    public class FrameRateRouter : SingletonRefObject, IFrameRateChange, IServerChange, IUniqueKey, IRouterChange
    {
        public void FrameRateChanged(object sender)
        {
            FrameRateChange?.Invoke(sender);
        }
        public void SupportedFrameRatesChanged(object sender)
        {
            SupportedFrameRatesChange?.Invoke(sender);
        }
        public void LiveFrameRateChanged(double rate)
        {
            // The measured rate goes straight through unchecked, so handlers must cope with any
            // double it holds, including zero.
            LiveFrameRateChange?.Invoke(rate);
        }
        public void CurrentRateEventDue(object sender)
        {
            CurrentRateEventDueChange?.Invoke(sender);
        }

        public event Void_Object FrameRateChange;
        public event Void_Object SupportedFrameRatesChange;
        public event Void_Double LiveFrameRateChange;
        public event Void_Object CurrentRateEventDueChange;
        public string UniqueKey { get; } = Guid.NewGuid().ToString();
        public string ClientName { get; }

        public FrameRateRouter(string name)
        {
            // UniqueKey is already set by its initializer before this line runs.
            ClientName = name;
        }
    }
}
