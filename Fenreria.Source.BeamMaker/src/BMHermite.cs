/*
 * Holds two Hermite term counts, NTerms and MTerms, each clamped to the range 0 to 100 with a
 * default of 1, and notifies IHermiteChange listeners when either one changes. Setters clamp
 * out-of-range input. The range methods report the bounds and default, EventRefresh resends both
 * values to one listener, and ToString shows the current pair.
 */
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System;

namespace Fenreria.Source.BeamMaker
{
    internal class BMHermite : SingletonRefObject, IHermite, ISupportServerChange
    {
        protected ICoreLogicTrunk _bmTrunk = null;

        /// <summary>
        /// Only _value changes; the readonly structs give each term its own bounds of 0 to 100 and
        /// a default of 1.
        /// </summary>
        private HermiteStruct _value = new HermiteStruct(1, 1);
        private readonly HermiteStruct _max = new HermiteStruct(100, 100);
        private readonly HermiteStruct _min = new HermiteStruct(0, 0);
        private readonly HermiteStruct _default = new HermiteStruct(1, 1);

        protected ServerChangeCollection<IHermiteChange> _callbackImp = null;

        public BMHermite(ICoreLogicTrunk trunk)
        {
            _bmTrunk = trunk ?? throw new ArgumentException("Valid trunk object required to create BMHermite");
            _callbackImp = new ServerChangeCollection<IHermiteChange>("C:\\agent-2\\_work\\426\\s\\Common\\Source\\Fenreria.Source.BeamMaker\\BMHermite.cs");
        }

        public override string ToString()
        {
            // Delegates to the stored struct, so the text follows whatever that type prints for
            // the current pair.
            return _value.ToString();
        }

        public int NTerms
        {
            get { return _value.NTerms; }
            set
            {
                // The comparison is made before clamping. With NTerms at 100, setting 150 passes,
                // is clamped to 100 and still notifies; setting -5 becomes 0.
                if (value != _value.NTerms)
                {
                    if (value >= _min.NTerms && value <= _max.NTerms)
                    {
                        _value.NTerms = value;
                    }
                    else
                    {
                        _value.NTerms = value > _max.NTerms ? _max.NTerms : _min.NTerms;
                    }

                    // The value is written outside the lock; only the notification round is
                    // serialized with AddCallback and RemoveCallback.
                    lock (_callbackImp)
                    {
                        _callbackImp.CallAll(cb => cb.NTermsChanged(this));
                    }
                }
            }
        }

        public int MTerms
        {
            get { return _value.MTerms; }
            set
            {
                // Follows the same compare, clamp and notify rules as NTerms, independently of it.
                if (value != _value.MTerms)
                {
                    if (value >= _min.MTerms && value <= _max.MTerms)
                    {
                        _value.MTerms = value;
                    }
                    else
                    {
                        _value.MTerms = value > _max.MTerms ? _max.MTerms : _min.MTerms;
                    }

                    lock (_callbackImp)
                    {
                        _callbackImp.CallAll(cb => cb.MTermsChanged(this));
                    }
                }
            }
        }

        /// <summary>
        /// Reports the bounds the NTerms setter clamps to, so a UI can offer exactly the accepted
        /// range.
        /// </summary>
        public void GetNTermsRange(out int iMin, out int iMax, out int iDefault)
        {
            iMin = _min.NTerms;
            iMax = _max.NTerms;
            iDefault = _default.NTerms;
        }

        public void GetMTermsRange(out int iMin, out int iMax, out int iDefault)
        {
            iMin = _min.MTerms;
            iMax = _max.MTerms;
            iDefault = _default.MTerms;
        }

        // ISupportServerChange
        public bool AddCallback(IServerChange callback)
        {
            lock (_callbackImp)
            {
                // A callback that is not IHermiteChange is passed on as null, so the result
                // depends on how the collection handles null.
                return _callbackImp.AddCallback(callback as IHermiteChange);
            }
        }

        public bool RemoveCallback(IServerChange callback)
        {
            lock (_callbackImp)
            {
                return _callbackImp.RemoveCallback(callback as IHermiteChange);
            }
        }

        /// <summary>
        /// Listeners of other types are skipped; a matching one receives NTermsChanged first and
        /// then MTermsChanged.
        /// </summary>
        public void EventRefresh(IServerChange yourRouter)
        {
            var notifyMe = yourRouter as IHermiteChange;
            if (notifyMe == null)
            {
                return;
            }
            notifyMe.NTermsChanged(this);
            notifyMe.MTermsChanged(this);
        }
    }
}
