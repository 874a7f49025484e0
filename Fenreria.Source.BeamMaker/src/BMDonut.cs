/*
 * Holds one Thin setting, kept between 2 and 20 with a default of 2, and tells IDonutChange
 * listeners when it changes. The setter clamps out-of-range input instead of rejecting it.
 * GetThinRange reports the bounds and the default, and EventRefresh resends the current value to
 * one listener.
 */
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System;

namespace Fenreria.Source.BeamMaker
{
    internal class BMDonut : SingletonRefObject, IDonut, ISupportServerChange
    {
        protected ICoreLogicTrunk _bmTrunk = null;

        /// <summary>
        /// Only _value changes; _min, _max and _default are readonly and fix the range that the
        /// setter and GetThinRange use.
        /// </summary>
        private DonutStruct _value = new DonutStruct(2);
        private readonly DonutStruct _max = new DonutStruct(20);
        private readonly DonutStruct _min = new DonutStruct(2);
        private readonly DonutStruct _default = new DonutStruct(2);

        protected ServerChangeCollection<IDonutChange> _callbackImp = null;

        public BMDonut(ICoreLogicTrunk trunk)
        {
            // A null trunk throws ArgumentException before the callback collection is created.
            _bmTrunk = trunk ?? throw new ArgumentException("Valid trunk object required to create BMDonut");
            _callbackImp = new ServerChangeCollection<IDonutChange>("C:\\agent-2\\_work\\426\\s\\Common\\Source\\Fenreria.Source.BeamMaker\\BMDonut.cs");
        }

        public double Thin
        {
            get { return _value.Thin; }
            set
            {
                // The comparison is made before clamping. With Thin at 20, setting 25 passes this
                // check, is clamped back to 20 and still notifies listeners. A NaN input fails
                // both range tests and the greater-than test, so it becomes the minimum, 2.
                if (value != _value.Thin)
                {
                    if (value >= _min.Thin && value <= _max.Thin)
                    {
                        _value.Thin = value;
                    }
                    else
                    {
                        _value.Thin = (value > _max.Thin) ? _max.Thin : _min.Thin;
                    }

                    // The value is written outside the lock; only the notification round is
                    // serialized with AddCallback and RemoveCallback.
                    lock (_callbackImp)
                    {
                        _callbackImp.CallAll(cb => cb.ThinChanged(this));
                    }
                }
            }
        }

        public void GetThinRange(out double tMin, out double tMax, out double tDefault)
        {
            tMin = _min.Thin;
            tMax = _max.Thin;
            tDefault = _default.Thin;
        }

        // ISupportServerChange
        public bool AddCallback(IServerChange callback)
        {
            lock (_callbackImp)
            {
                // A callback that is not IDonutChange is passed on as null, so the result depends
                // on how the collection handles null.
                return _callbackImp.AddCallback(callback as IDonutChange);
            }
        }

        public bool RemoveCallback(IServerChange callback)
        {
            lock (_callbackImp)
            {
                return _callbackImp.RemoveCallback(callback as IDonutChange);
            }
        }

        public void EventRefresh(IServerChange yourRouter)
        {
            // Listeners of other types are skipped; a matching one receives a single ThinChanged
            // with the current value.
            var notifyMe = yourRouter as IDonutChange;
            if (notifyMe == null)
            {
                return;
            }
            notifyMe.ThinChanged(this);
        }
    }
}
