/*
 * Reports the frame rate as the trigger rate from the trunk's trigger interface, or 0 when that
 * interface is absent. The getter also raises FrameRateChanged to subscribers, but only when the
 * reading differs by more than 2 from the last notified rate. Changes are therefore announced only
 * when something reads FrameRate.
 */
namespace Fenreria.Source.Pyrocam.IV
{
    using System;
    using System.Collections.Generic;

    using TreePattern;
    using Shared;

    using TreePattern.Interfaces;

    using Interfaces.RawDataSource.Config;
    using Interfaces.Pyrocam.IV;

    public class PyrocamIVFrameRate : SingletonRefObject, IFrameRate
    {
        public PyrocamIVFrameRate(ICoreLogicTrunk trunk) : base()
        {
            _dsTrunk = trunk ?? throw new ArgumentNullException("trunk");
        }

    #region IFrameRate implementation

        public double FrameRate
        {
            get
            {
                var trigger = (IPyrocamTrigger)_dsTrunk.GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.TRIGGER.ToString());

                var newRate = trigger != null ? trigger.TriggerRate : 0;

                var delta = newRate - _oldRate;

                // The comparison is against the last notified rate, not the last read. Starting
                // from -1, a first reading of 25 gives a delta of 26 and notifies. A later 26.5
                // gives 1.5 and does not notify, so slow drift adds up until it passes 2.
                if (Math.Abs(delta) > 2)
                {
                    // The baseline is updated before callbacks run, so a callback that reads
                    // FrameRate sees a delta of 0 and does not trigger another notification.
                    _oldRate = newRate;
                    _callbacks.CallAll(cb => cb.FrameRateChanged(this));
                }

                return newRate;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public void GetFrameRateRange(out double iMin, out double iMax, out double iDefault)
        {
            throw new NotImplementedException("PyrocamIVFrameRate:GetFrameRateRange(out double iMin, out double iMax, out double iDefault)");
        }

        public List<double> GetSupportedFrameRates()
        {
            throw new NotImplementedException("PyrocamIVFrameRate:GetSupportedFrameRates()");
        }

        public bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as IFrameRateChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IFrameRateChange);
        }

        public void EventRefresh(IServerChange callback)
        {
            // check if the callback object is subscribed to our callback interface
            if (callback is IFrameRateChange cb)
            {
                // do one or more callback methods...?
                cb.FrameRateChanged(this);
            }
        }
    #endregion

        private readonly ICoreLogicTrunk _dsTrunk;
        private readonly ServerChangeCollection<IFrameRateChange> _callbacks = new ServerChangeCollection<IFrameRateChange>();

        /// <summary>
        /// With this -1 start, a first reading of 0 gives a delta of 1 and no notification.
        /// </summary>
        private double _oldRate = -1;
    }
}
