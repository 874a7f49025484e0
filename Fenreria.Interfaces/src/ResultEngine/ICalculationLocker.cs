using System;

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// Provides a way for an ICalculate to run a procedure under a special set of locks with some sort of consistency guarantee.
    /// Must be very careful not to call BeamWindow APIs (the ones ending in X) in the callback,
    /// as they too will need the lock and this will deadlock
    /// See also: WindowLock.md
    /// </summary>
    public interface ICalculationLocker
    {
        /// <summary>
        /// Runs the action while the calculation locks are held; calling X-suffixed window APIs
        /// inside the action deadlocks.
        /// </summary>
        void LockCalculation(Action action);
    }
}
