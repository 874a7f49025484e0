/// <summary>
/// Base class for power meters
/// </summary>

using System;
using System.Collections.Generic;
using Fenreria.TreePattern;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Results.Translation;

namespace Fenreria.PowerMeter
{
    /// <summary>
    /// Base class, to Shortcut so programs can be started without a device connected, useful for demoing
    /// </summary>
    public class PowerMeterBase : SingletonRefObject, IPowerMeter, ISupportServerChange
    {

        /// <summary>
        /// This is for instances where a powermeter returs data asynchronously via an event (callback)
        /// We will add any new readings to a queue and then select the one with the closest time.
        /// A better solution might be to have a timer fire every 20ms whether the callback is invoked
        /// or not, but for now that is low priority.
        /// </summary>
        List<_MeasureArrivedStruct> _readingsList = new List<_MeasureArrivedStruct>();

        protected IPMInfo           _pmInfo;
        protected double            _scale    = 1.0;
        protected short             _channel;
        protected bool              _trigger;
        /// <summary>
        /// Latest reading; it is kept after the list is emptied so a reading can still be returned
        /// when nothing new has arrived.
        /// </summary>
        protected _MeasureArrivedStruct _reading;
        public _MeasureArrivedStruct Reading
        {
            get { return (_MeasureArrivedStruct)_reading; }
            // Every assignment also queues the value, so PowerMeterReading can pick the one
            // nearest a requested time.
            set
            {
                _reading = value;
                lock(_readingsList)
                    _readingsList.Add(value);
            }
        }


        /// <summary>
        /// Clears the latest reading to zero with the given units and drops all queued readings;
        /// "W" makes the unit base WATT with no quantifier.
        /// </summary>
        protected void ResetReadings(string units = "W")
        {
            _reading.Value = 0.0;
            _reading.Units = units;
            _reading.Time  = 0.0;
            lock(_readingsList)
                _readingsList.Clear();

        }        

        public IPMInfo PowerMeterInfo
        {
            get
            {
                return _pmInfo;
            }
        }

        public virtual short Channel
        {
            get
            {
                return _channel;
            }
            set
            {
                throw new NotImplementedException("PowerMeterBase:Channel.set() should always be overriden by a derived class");
            }
        }

        public virtual bool Trigger
        {
            get
            {
                return _trigger;
            }
            set
            {
            }
        }
        /// <summary>
        /// Get scale for a given power meter
        /// The scaling is used for the pulse-train case when we need the sum of the pulse energies
        /// for a series of individual QED/DLP-2 readings. I.e. we take the values from each
        /// individual measurement and multiply them by the scaling factor and then add them to
        /// arrive at the pulse train total. To get the data from the measurement, we call PowerMeterReading()
        /// </summary>
        /// <note>
        /// We use the scaling here because the single-shot case requires either the "train" mode for the DLP-2 or the
        /// "data logging" mode for QED.  The latter involves downloading a bunch of data and is bulkier, so for now
        /// we simply collect QED/DLP-2 readings individually for the pulse-train case. So for now, we use the scaling
        /// feature to approximate the DLP-2 "train mode" by adding a series of single-shot QED or DLP-2 readings in order
        /// to calculate the measurment for the combined pulse-train.
        /// </note>
        public virtual double PowerMeterReading(DateTime time)
        {
            // The list is locked because readings may be added from a device callback while it is
            // searched here.
            lock(_readingsList)
            {
                // With nothing queued, the last reading is returned again, scaled.
                if(_readingsList.Count == 0)
                    return _reading.Value * _scale;

                // A single queued reading is used whatever its time, and consumed.
                if(_readingsList.Count == 1)
                {
                    double v = ((_MeasureArrivedStruct)_readingsList[0]).Value * _scale;
                    _readingsList.Clear();
                    return v;
                }

                // Find the closest match:
                double requestedTime = time.ToFileTime();
                // Search runs from the newest entry backwards and assumes readings were added in
                // time order. Ties keep the newer entry; the loop stops at the first entry that is
                // farther away.
                int index = _readingsList.Count - 1;
                double delta = Math.Abs(((_MeasureArrivedStruct)_readingsList[index]).Time - requestedTime);
                for(int i = index - 1; i >= 0; i--)
                {
                    double d = Math.Abs(((_MeasureArrivedStruct)_readingsList[i]).Time - requestedTime);

                    // Example: requested time 100, entry times 40, 90, 120. The deltas from newest
                    // are 20, 10, 60, so index 1 (time 90) is chosen and the walk stops at 60.
                    if(d < delta)
                    {
                        index = i;
                        delta = d;
                    }
                    else
                    if(d > delta) // We're moving away from the selected measure
                        break;
                }

                double res = ((_MeasureArrivedStruct)_readingsList[index]).Value * _scale;
                // Drops every entry older than the chosen one. The chosen reading stays at
                // position 0 and is removed only if more entries follow it. This leaves one queued
                // reading to be picked again when no newer one arrives.
                _readingsList.RemoveRange(0, index);
                if(_readingsList.Count > 1)
                    _readingsList.RemoveAt(0); // Remove previous one
                return res;
            }
        }

        /// <summary>
        /// The last character of a two-character unit string is the base ("mJ" gives J); otherwise
        /// the first character is used. Throws for any base other than J or W.
        /// </summary>
        public virtual EnergyUnitBase PowerMeterUnitBase
        {
            get
            {
                // Units is null before any reading or reset.
                if (_reading.Units == null)
                    return EnergyUnitBase.None;
                // An empty Units string throws IndexOutOfRangeException here.
                char evsaLixPowerMeterUnitB = _reading.Units[0];
                if (_reading.Units.Length == 2)
                    evsaLixPowerMeterUnitB = _reading.Units[1];
                switch (evsaLixPowerMeterUnitB)
                {
                    case 'J':
                        return EnergyUnitBase.Energy;
                    case 'W':
                        return EnergyUnitBase.Power;
                }
                throw new InvalidOperationException("Unknown Power Base Unit: " + evsaLixPowerMeterUnitB);
            }
        }
        public virtual EnergyUnitQuantifier PowerMeterUnitQuantifier
        {
            get
            {
                // A unit of one character, such as "W", has no quantifier.
                if (_reading.Units == null || _reading.Units.Length <= 1)
                    return EnergyUnitQuantifier.None;
                char evsaLixPowerMeterUnitQ = _reading.Units[0];
                // The case matters: 'M' is mega and 'm' is milli.
                switch (evsaLixPowerMeterUnitQ)
                {
                    case 'M':
                        return EnergyUnitQuantifier.Mega;
                    case 'k':
                        return EnergyUnitQuantifier.Kilo;
                    case 'm':
                        return EnergyUnitQuantifier.Milli;
                    case 'u':
                        return EnergyUnitQuantifier.Micro;
                    case 'n':
                        return EnergyUnitQuantifier.Nano;
                    case 'p':
                        return EnergyUnitQuantifier.Pico;
                }
                throw new InvalidOperationException("Unknown Power Quantifier Unit: " + _reading.Units[0]);
            }
        }


        public double Scale
        {
            get
            {
                return _scale;
            }
            set
            {
                // Setting the current value does nothing, and listeners are not notified.
                if(value == _scale)
                    return;

                // Clamped to 1..1000 and rounded to 3 decimals, matching GetScaleRange. Example:
                // 0.5 becomes 1, and 2.34567 becomes 2.346.
                value = Math.Max(value,1);      // 1..1000
                value = Math.Min(value,1000);
                value = Math.Round(value,3);    // 3 digits after point
                _scale = value;
                // Listeners are notified with the clamped value, which may differ from the one
                // requested.
                _powerMeterScaleChangeCallbacks.CallAll(delegate (IPowerMeterScaleChange cb) { cb.PowerMeterScaleChanged(this); });
            }
        }
        public virtual string[] AvailableWaveLengths
        {
            get
            {
                return new string[] {};
            }
        }

        public virtual string WaveLength
        {
            get
            {
                return "";
            }
            set
            {
            }
        }

        public virtual string[] AvailableRanges
        {
            get
            {
                return new string[] {};
            }
        }
        
        public virtual string Range
        {
            get
            {
                return "";
            }
            set
            {
            }
        }

        /// <summary>
        /// These limits must stay in step with the clamping in the Scale setter.
        /// </summary>
        public void GetScaleRange(out double max, out double min, out double incr)
        {
                max  = 1000.0;
                min  = 1.0;
                incr = 0.001;
        }

        public virtual void GetData(){}


        protected ServerChangeCollection<IPowerMeterChannelChange> _powerMeterChannelChangeCallbacks
        = new ServerChangeCollection<IPowerMeterChannelChange>();
        protected ServerChangeCollection<IPowerMeterTriggerChange> _powerMeterTriggerChangeCallbacks
            = new ServerChangeCollection<IPowerMeterTriggerChange>();
        protected ServerChangeCollection<IPowerMeterScaleChange>   _powerMeterScaleChangeCallbacks
            = new ServerChangeCollection<IPowerMeterScaleChange>();
        protected ServerChangeCollection<IPowerMeterWavelengthChange>   _powerMeterWaveLengthChangeCallbacks
            = new ServerChangeCollection<IPowerMeterWavelengthChange>();

        public virtual bool AddCallback(IServerChange callback)
        {

            // A callback implementing several interfaces is registered only with the first one
            // matched, in this order. RemoveCallback uses the same order.
            if(callback is IPowerMeterChannelChange)
                return _powerMeterChannelChangeCallbacks.AddCallback(callback as IPowerMeterChannelChange);
            else if (callback is IPowerMeterTriggerChange)
                return _powerMeterTriggerChangeCallbacks.AddCallback(callback as IPowerMeterTriggerChange);
            else if (callback is IPowerMeterScaleChange)
                return _powerMeterScaleChangeCallbacks.AddCallback(callback as IPowerMeterScaleChange);
            else if (callback is IPowerMeterWavelengthChange)
                return _powerMeterWaveLengthChangeCallbacks.AddCallback(callback as IPowerMeterWavelengthChange);

            return false;
        }

        public virtual bool RemoveCallback(IServerChange callback)
        {
            if(callback is IPowerMeterChannelChange)
                return _powerMeterChannelChangeCallbacks.RemoveCallback(callback as IPowerMeterChannelChange);
            else if (callback is IPowerMeterTriggerChange)
                return _powerMeterTriggerChangeCallbacks.RemoveCallback(callback as IPowerMeterTriggerChange);
            else if (callback is IPowerMeterScaleChange)
                return _powerMeterScaleChangeCallbacks.RemoveCallback(callback as IPowerMeterScaleChange);
            else if (callback is IPowerMeterWavelengthChange)
                return _powerMeterWaveLengthChangeCallbacks.RemoveCallback(callback as IPowerMeterWavelengthChange);

            return false;
        }

        /// <summary>
        /// Unlike AddCallback, every interface the callback implements is notified.
        /// </summary>
        public virtual void EventRefresh(IServerChange callback)
        {
            var ccb = callback as IPowerMeterChannelChange;
            ccb?.PowerMeterChannelChanged(this);

            var tcb = callback as IPowerMeterTriggerChange;
            tcb?.PowerMeterTriggerChanged(this);

            var scb = callback as IPowerMeterScaleChange;
            scb?.PowerMeterScaleChanged(this);

            var wcb = callback as IPowerMeterWavelengthChange;
            wcb?.PowerMeterWavelengthChanged(this);
        }
    }

}
