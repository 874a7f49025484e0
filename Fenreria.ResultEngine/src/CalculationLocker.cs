/*
 * Runs each action inside one private per-instance lock, so threads take turns; same-thread
 * reentry is allowed.
 */
using Fenreria.Interfaces.ResultEngine;

using System;

namespace Fenreria.ResultEngine;

public sealed class CalculationLocker : ICalculationLocker
{
    public void LockCalculation(Action action)
    {
        lock (_lock)
        {
            action();
        }
    }

    readonly object _lock = new();
}
