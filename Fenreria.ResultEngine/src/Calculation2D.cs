using System;
using Fenreria.Interfaces.Events;
using Fenreria.Shared;

namespace Fenreria.ResultEngine
{
    /// <summary>
    /// Base class for analytics that operate on two dimensional data and produce a result.
    /// </summary>
    public abstract class Calculation2D : Calculation
    {
        #region Methods

        /// <summary>
        /// Called each time that data arrives.
        /// Sub classes should override Calculate()
        /// </summary>
        public override void SafeCalculate()
        {
            try
            {
                if (_isDead == false)
                {
                    // Nothing runs without frame data; missing data or inputs blank the results.
                    if (_lines?.Data != null && ValidDependentResults())
                    {
                        // The lines are locked so their read position cannot be reset by another
                        // thread mid-calculation.
                        lock (_lines)
                        {
                            _lines.Reset();
                            Calculate();
                            EndCalculation();
                            // Return inside the lock skips the else branch; the lock is released
                            // on exit.
                            return;
                        }
                    }
                    else
                    {
                        ClearResultValues();
                    }
                }
            }
            catch (Exception e)
            {
                HandleCalculateException(e);
                if (_lines != null)
                {
                    // The read position is restored even after a failure so the next frame starts
                    // from the first line.
                    lock (_lines)
                    {
                        _lines.Reset();
                    }
                }
            }
        }

        protected override void EndCalculation()
        {
            base.EndCalculation();
            // _lines is assumed non-null here; SafeCalculate only reaches this when it is.
            _lines.Reset();
        }

        #endregion
    }
}
