/*
 * Sets the pace of frames: a System.Timers.Timer fires every 1000 / FrameRate milliseconds, and
 * each tick signals every IFrameRateChange listener through CurrentRateEventDue. FrameRate accepts
 * only whole rates from 1 to 100. It updates the timer interval and reports the new rate to
 * listeners. An AutoResetEvent lets one tick's callbacks run at a time and drops ticks that arrive
 * in the meantime. The timer ticks only between StartTimer and StopTimer, and SetState restores a
 * saved rate and resends it to every listener.
 */
using EvsaLix.Configuration;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Timers;

namespace Fenreria.Source.BeamMaker
{
    internal class BMFrameRate : SingletonRefObject, IFrameRate, ISupportServerChange, IPersistent
    {
        protected ICoreLogicTrunk _bmTrunk = null;
        protected ServerChangeCollection<IFrameRateChange> _callbacks = null;
        // What we normally do - call the updates at the desired frame rate
        private readonly System.Timers.Timer _frameRateTimer = new System.Timers.Timer();
        /// <summary>
        /// Starts signaled so that the first tick can run its callbacks.
        /// </summary>
        private readonly AutoResetEvent _timerEvent = new AutoResetEvent(true);
        // Frame rate has a specific min and max - 1 to 100 FPS, no more, no less.
        private double _minRate = 1.0;
        private double _maxRate = 100.0;
        /// <summary>
        /// The starting rate is 10 FPS. The constructor does not set the timer interval, and the
        /// System.Timers.Timer default of 100 ms gives the same pace until FrameRate or SetState
        /// sets it.
        /// </summary>
        private double _valueRate = 10.0;
        private double _defaultRate = 10.0;

        public BMFrameRate(ICoreLogicTrunk trunk)
        {
            _bmTrunk = trunk ?? throw new ArgumentException("Valid trunk object required to create BMFrameRate");
            _callbacks = new ServerChangeCollection<IFrameRateChange>("C:\\agent-2\\_work\\426\\s\\Common\\Source\\Fenreria.Source.BeamMaker\\BMFrameRate.cs");

            // Only the handler is attached here, so no ticks happen until StartTimer is called.
            _frameRateTimer.Elapsed += Timer_Elapsed;
        }

        /// <summary>
        /// Elapsed is raised on thread-pool threads, so ticks can overlap when listeners are slow.
        /// WaitOne(0) takes the signal without waiting, and a tick that finds the signal already
        /// taken returns at once, skipping that frame. Set gives the signal back after every
        /// listener has run.
        /// </summary>
        private void Timer_Elapsed(Object sender, ElapsedEventArgs e)
        {
            if (_timerEvent.WaitOne(0, false))
            {
                _callbacks.CallAll(cb => { cb.CurrentRateEventDue(this); });
                _timerEvent.Set();
            }
        }

        private double MsPeriod
        {
            // Milliseconds between ticks: 10 FPS gives 100 ms, 30 FPS about 33.3 ms and 1 FPS 1000
            // ms.
            get { return 1000 / _valueRate; }
        }

        public void StartTimer()
        {
            _frameRateTimer.Start();
        }

        public void StopTimer()
        {
            _frameRateTimer.Stop();
        }

        public double FrameRate
        {
            get { return _valueRate; }
            set
            {
                // Math.Round rounds midpoints to even by default, so 2.5 becomes 2 and 3.5 becomes
                // 4. An input of 0.4 becomes 0, which is below the minimum and is then ignored.
                value = Math.Round(value);  // to avoid fractional rounding errors
                if (value != _valueRate)
                {
                    // Out-of-range rates are dropped rather than clamped. Setting 150 leaves the
                    // rate, the timer interval and the listeners untouched.
                    if (value >= _minRate)
                    {
                        if (value <= _maxRate)
                        {
                            lock (_callbacks)
                            {
                                _valueRate = value;
                                // The interval is changed inside the lock and before notifying, so
                                // listeners see the new period together with the new rate.
                                _frameRateTimer.Interval = MsPeriod;
                                _callbacks.CallAll(cb => cb.FrameRateChanged(this));
                            }
                        }
                    }
                }
            }
        }

        public List<double> GetSupportedFrameRates()
        {
            var ret = new List<double>();
            // Lists the whole numbers 1 through 100, which are the values the setter accepts after
            // rounding.
            for (int v = 1; v <= 100; v++) ret.Add(v);
            return ret;
        }

        public void GetFrameRateRange(out double iMin, out double iMax, out double iDefault)
        {
            iMin = _minRate;
            iMax = _maxRate;
            iDefault = _defaultRate;
        }

        // ISupportServerChange interface implementation
        public bool AddCallback(IServerChange callback)
        {
            lock (_callbacks)
            {
                return _callbacks.AddCallback(callback as IFrameRateChange);
            }
        }

        public bool RemoveCallback(IServerChange callback)
        {
            lock (_callbacks)
            {
                return _callbacks.RemoveCallback(callback as IFrameRateChange);
            }
        }

        public void EventRefresh(IServerChange callback)
        {
            (callback as IFrameRateChange)?.FrameRateChanged(this);
        }

        // IPersistent implementation
        public IPersistentStateDictionary GetState()
        {
            IPersistentStateDictionary vState = new PersistentStateDictionary();
            //If there are any other variables, you need to save information to the XML file, add this to the dictionary.
            vState[FrameRateState.FRAME_RATE.ToString()] = _valueRate;
            return vState;
        }

        public void SetState(IPersistentStateDictionary nodes)
        {
            // A missing key keeps the current rate and interval, but the refresh below still runs.
            // The stored value must unbox as a double.
            if (nodes.ContainsKey(FrameRateState.FRAME_RATE.ToString()))
            {
                // The value is rounded as in the setter, then written directly together with the
                // timer interval, without going through the setter's range check.
                _valueRate = Math.Round((double)nodes[FrameRateState.FRAME_RATE.ToString()]);   // In case a factory setting has digits!
                _frameRateTimer.Interval = MsPeriod;
            }
            //syncronize controls and data base - update GUI for new state
            _callbacks.CallAll(EventRefresh);
        }
    }
}
