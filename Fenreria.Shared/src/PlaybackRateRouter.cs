/*
 * Relays playback and frame-rate notifications. A caller invokes one of the notify methods, and
 * the matching event fires synchronously on that caller's thread, reaching each subscribed handler
 * in subscription order. The class holds no state beyond the events and a key, so calls may come
 * in any order and may repeat. With no subscribers, a notify method does nothing.
 */
using System;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.FileConsole;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using IServerChange = Fenreria.TreePattern.Interfaces.IServerChange;

namespace Fenreria.Shared
{
    public class PlaybackRateRouter :
         SingletonRefObject,
        IPlaybackRateChange,
        IFrameRateChange,
        IServerChange
    {
        /// <summary>
        /// A fresh GUID is made for each instance, so two router instances never report the same
        /// UniqueKey, and it stays fixed for the instance's lifetime.
        /// </summary>
        private readonly string _uniqueKey = Guid.NewGuid().ToString();
        public string UniqueKey => _uniqueKey;

        public event Void_Object UseRealTimeRateChange;
        public void UseRealTimeRateChanged(object sender)
        {
            if (UseRealTimeRateChange != null)
            {
                UseRealTimeRateChange(sender);
            }
        }

        public event Void_Object LoopContinuouslyChange;
        public void LoopContinuouslyChanged(object sender)
        {
            if (LoopContinuouslyChange != null)
            {
                LoopContinuouslyChange(sender);
            }
        }

        public event Void_Object FrameRateChange;
        public void FrameRateChanged(object sender)
        {
            if (FrameRateChange != null)
            {
                FrameRateChange(sender);
            }
        }

        public event Void_Object SupportedFrameRatesChange;
        public void SupportedFrameRatesChanged(object sender)
        {
            if (SupportedFrameRatesChange != null)
            {
                SupportedFrameRatesChange(sender);
            }
        }

        public event Void_Double LiveFrameRateChange;
        /// <summary>
        /// Unlike the other notifications here, this one carries the rate itself as a double rather
        /// than a sender object.
        /// </summary>
        public void LiveFrameRateChanged(double rate)
        {
            if (LiveFrameRateChange != null)
            {
                LiveFrameRateChange(rate);
            }
        }

        public event Void_Object CurrentRateEventDueChange;
        public void CurrentRateEventDue(object sender)
        {
            if (CurrentRateEventDueChange != null)
            {
                CurrentRateEventDueChange(sender);
            }
        }
    }
}
