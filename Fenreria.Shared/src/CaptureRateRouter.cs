/*
 * Forwards capture-rate changes through the single RateChange event, passing a plain int frame
 * count rather than a sender object.
 */
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Events;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System;

namespace Fenreria.Shared
{
    public class CaptureRateRouter : SingletonRefObject, ICaptureRateChange, IServerChange, IUniqueKey
    {
        public void RateChanged(int frames)
        {
            RateChange?.Invoke(frames);
        }

        public event Void_Int RateChange;

        public string UniqueKey => _uniqueKey;
        /// <summary>
        /// Initialized when the instance is created. The UniqueKey property above reads it,
        /// whatever the declaration order.
        /// </summary>
        private readonly string _uniqueKey = Guid.NewGuid().ToString();
    }
}
