/*
 * Combines several result calculations into one, passing data, invalidation, calculation and
 * disposal to each child in list order. The composite is up to date only when every child is, and
 * Calculate re-runs just the stale children, so up-to-date children keep their earlier results in
 * the shared result collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvsaLix.Profiling;
using EvsaLix.Results.Apertures;

namespace EvsaLix.Results;

public sealed class CompositeResultCalculation : IResultCalculation, IDisposable
{
    public CompositeResultCalculation(IEnumerable<IResultCalculation> resultCalculations)
    {
        ResultCalculations = resultCalculations.ToList();
    }
    
    public CompositeResultCalculation(params IResultCalculation[] resultCalculations)
    {
        ResultCalculations = resultCalculations;
    }
    
    public IReadOnlyList<IResultCalculation> ResultCalculations { get; }
    
    /// <summary>
    /// Non-short-circuit &amp; reads every child's IsUpToDate, and an empty list yields true.
    /// </summary>
    public bool IsUpToDate =>
        ResultCalculations.Aggregate(true, (upToDate, calculator) => upToDate & calculator.IsUpToDate);

    public void ReceiveData(IScanLineCollection data)
    {
        ResultCalculations.ForEach(c => c.ReceiveData(data));
    }

    public void Calculate(ApertureName apertureName, IResultValueCollection resultValues, IReadOnlyCalculationSettings calculationSettings)
    {
        if (IsUpToDate)
        {
            return;
        }
        
        ResultCalculations.ForEach(
            c =>
            {
                // Only stale children recompute, all writing into the same resultValues.
                if (c.IsUpToDate)
                {
                    return;
                }
                c.Calculate(apertureName, resultValues, calculationSettings);
            }
        );
    }

    public void Invalidate()
    {
        ResultCalculations.ForEach(c => c.Invalidate());
    }
    
    public void Dispose()
    {
        ResultCalculations.ForEach(c => c.Dispose());
    }
}
