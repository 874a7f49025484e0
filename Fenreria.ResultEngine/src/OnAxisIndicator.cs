/*
 * Tracks whether any off-axis results exist by counting creations and removals, and tells
 * listeners when that flips between none and at least one. Both updates run inside the calculation
 * locker's LockCalculation. Each flip raises OnAxisChanged followed by OnAxisChangedDistributed.
 */
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.ResultEngine
{
    public class OnAxisIndicator : IIndicateOnAxis, ISupportServerChange
    {
        public OnAxisIndicator(ICalculationLocker calculationLocker)
        {
            _calculationLocker = calculationLocker;
            // Starts with no off-axis results, so the indicator reads true.
            OnAxis = true;
        }

        public bool OnAxis { get; private set; }

        public void OffAxisResultCreated()
        {
            _calculationLocker.LockCalculation(
                delegate ()
                {
                    // Only the first creation, going from zero to one, notifies; later creations
                    // just raise the count.
                    bool notify = OnAxis;
                    _onAxisResultsEnabled++;
                    if (notify)
                    {
                        OnAxis = false;
                        _callbacks.CallAll(cb => cb.OnAxisChanged(this));

                        //Two change notices for [0} offax to 1+offaxis behavior smae as legacy
                        _callbacks.CallAll(cb => cb.OnAxisChangedDistributed(this));
                    }
                }
            );
        }

        public void OffAxisResultRemoved()
        {
            _calculationLocker.LockCalculation(
                delegate ()
                {
                    // OnAxis is true only while the count is zero, so this early return keeps an
                    // unmatched removal from pushing the count below zero.
                    if (OnAxis) return ; //already showing true
                    _onAxisResultsEnabled--;
                    // For example, with a count of 2, one removal leaves 1 and stays off-axis with
                    // no notice; the next leaves 0, sets OnAxis and notifies.
                    OnAxis = _onAxisResultsEnabled == 0;
                    if (OnAxis)
                    {
                        _callbacks.CallAll(cb => cb.OnAxisChanged(this));
                        //New callback, to allow distributed indicator count operation of [0} offax to 1+offaxis behavior
                        _callbacks.CallAll(cb => cb.OnAxisChangedDistributed(this));
                    }
                }
            );
        }

        public bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as IOnAxisChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IOnAxisChange);
        }

        /// <summary>
        /// Sends both notices with the current value to one listener; other callback types are
        /// ignored.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            var cb = callback as IOnAxisChange;
            if (cb == null) return;
            cb.OnAxisChanged(this);
            cb.OnAxisChangedDistributed(this);
        }

        private long _onAxisResultsEnabled;
        private readonly ICalculationLocker _calculationLocker;
        readonly ServerChangeCollection<IOnAxisChange> _callbacks = new ServerChangeCollection<IOnAxisChange>();
    }
}
