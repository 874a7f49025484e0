/*
 * Forwards each power meter measurement notice to subscribers through MeasureArrivedEvent, passing
 * the argument object through unchanged.
 */
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System;

namespace Fenreria.Shared
{
    public class MeasureArrivedRouter : SingletonRefObject, IMeasureArrived, IServerChange, IUniqueKey
    {
        private readonly string _callbackKey;

        public MeasureArrivedRouter()
        {
            _callbackKey = Guid.NewGuid().ToString();
        }
        
        public event Void_Object MeasureArrivedEvent;

        /// <summary>
        /// The parameter is named args but is passed where other routers pass a sender. With no
        /// subscriber the measurement is dropped.
        /// </summary>
        public void MeasureArrived(object args)
        {
            MeasureArrivedEvent?.Invoke(args);
        }

        public string UniqueKey => _callbackKey;
    }
}
