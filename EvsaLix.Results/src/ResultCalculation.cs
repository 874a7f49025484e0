/*
 * Runs one calculation over scan-line data and skips the work when nothing has changed.
 * ReceiveData swaps in new data and clears the up-to-date flag. Calculate then either replays the
 * values saved on the last real run into the caller's collection, or attaches that collection to a
 * private cache. In the second case the subclass writes into it through the abstract Calculate
 * overload, and the result is then marked up to date. The cache keeps a copy of every value
 * written, so a replay needs no subclass call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using EvsaLix.Extensions;
using EvsaLix.Profiling;
using EvsaLix.Results.Apertures;
using JetBrains.Annotations;

namespace EvsaLix.Results
{
    /// <summary>
    /// Represent a single unit of result calculation.
    /// </summary>
    public abstract class ResultCalculation : IResultCalculation
    {
        /// <summary>
        /// Wraps the caller's collection during a recalculation and keeps what was written for
        /// later replays.
        /// </summary>
        private readonly ResultValueCollectionCache _resultValueCache;
        private readonly string _calculationName;

        /// <summary>
        /// Borrowed from the collection given to ReceiveData and disposed when replaced or when
        /// this object is disposed.
        /// </summary>
        private IScanLineCollection _data;
        /// <summary>
        /// Volatile so IsUpToDate and Invalidate see the latest value from any thread without a
        /// lock.
        /// </summary>
        private volatile bool _upToDate;
        private CalculationEventSource _calculationEventSource;
        /// <summary>
        /// Set to 1 by the first Dispose; Interlocked.Exchange lets only that call do the disposal.
        /// </summary>
        private int _disposed;

        protected ResultCalculation()
        {
            _resultValueCache = new ResultValueCollectionCache();
            _calculationName = GetType().FullName;
        }

        /// <inheritdoc />
        public bool IsUpToDate => _upToDate;

        /// <inheritdoc />
        public void Invalidate() => _upToDate = false;

        /// <inheritdoc />
        public void Calculate(ApertureName apertureName, IResultValueCollection resultValues, IReadOnlyCalculationSettings calculationSettings)
        {
            // The event source is made on the first Calculate with that call's aperture name and
            // reused afterwards, even if later calls pass another aperture.
            if (_calculationEventSource == null)
            {
                _calculationEventSource = ResultEngineEventSource.Log.NewCalculationSource(this, apertureName);
            }

            try
            {
                _calculationEventSource.Begin();
            
                // When nothing changed since the last run, the earlier values are copied
                // into the new collection and no recalculation is done.
                if (_upToDate)
                {
                    // Example: a run that wrote values A and B, followed by a call with no
                    // ReceiveData or Invalidate in between, adds A and B to the new collection and
                    // never reaches the subclass.
                    _resultValueCache.AddCached(resultValues);
                    return;
                }

                _resultValueCache.Reset(); //We do not clear the full collection as we would loose the previous results.
                // From here until the detach, every Add made by the subclass reaches both the
                // caller's collection and the cache's saved list.
                _resultValueCache.AttachFullCollection(resultValues);


                BeforeCalculate();

                // Reached when ReceiveData was never called or was given null.
                if (_data is null)
                {
                    throw new CalculationException("No data available for calculation");
                }

                Calculate(apertureName, _data, _resultValueCache, calculationSettings);
             
                AfterCalculate();
                // Set only after the subclass and AfterCalculate finish; if either throws, the
                // flag stays false and the next call recalculates.
                _upToDate = true;
                _resultValueCache.DetachFullCollection();

            }
            finally
            {
                // End runs even on the early replay return or an exception, pairing with Begin.
                _calculationEventSource?.End();
            }
        }

        /// <inheritdoc />
        public void ReceiveData(IScanLineCollection data)
        {
            BeforeReceiveData(data);

            // The previous data is disposed before the new data is borrowed, so this instance
            // holds at most one borrowed collection.
            _data?.Dispose();
            _data = data?.Borrow();
            Invalidate();

            AfterReceiveData(data);
        }

        protected abstract void Calculate(ApertureName apertureName, IScanLineCollection data, IResultValueCollection resultValues, IReadOnlyCalculationSettings calculationSettings);

        protected virtual void BeforeCalculate()
        {
            //Empty Virtual Method
        }
        protected virtual void AfterCalculate()
        {
            //Empty Virtual Method
        }

        protected virtual void BeforeReceiveData(IScanLineCollection data)
        {
            //Empty Virtual Method
        }

        protected virtual void AfterReceiveData(IScanLineCollection data)
        {
            //Empty Virtual Method
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose managed state
                _calculationEventSource?.Dispose();
                _calculationEventSource = null;
                _data?.Dispose();
                _data = null;
            }
        }

        public void Dispose()
        {
            // Concurrent or repeated calls return here; only the first runs Dispose(true).
            if (Interlocked.Exchange(ref _disposed,1) != 0)
            {
                return;
            }
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        [PublicAPI]
        private sealed class ResultValueCollectionCache : IResultValueCollection
        {
            /// <summary>
            /// Values written during the last recalculation, cleared by Reset at the start of the
            /// next one.
            /// </summary>
            private readonly List<IResultValue> _cachedValues = new();
            private IResultValueCollection _fullResultValueCollection;

            #region Enumerator
            /// <inheritdoc />
            /// <summary>
            /// Return a generic enumerator to control the flow of this collection.
            /// </summary>
            /// <returns>A generic enumerator.</returns>
            public IEnumerator<IResultValue> GetEnumerator()
            {
                return _fullResultValueCollection.GetEnumerator();
            }

            /// <inheritdoc />
            /// <summary>
            /// Return an enumerator to control the flow of this collection.
            /// </summary>
            /// <returns>A generic enumerator.</returns>
            IEnumerator IEnumerable.GetEnumerator()
            {
                return ((IEnumerable)_fullResultValueCollection).GetEnumerator();
            }
            #endregion

            /// <inheritdoc/>
            public int Count => _fullResultValueCollection.Count;

            /// <inheritdoc/>
            public IReadOnlyList<ApertureName> Apertures => Array.Empty<ApertureName>();

            /// <inheritdoc/>
            public IReadOnlyList<ResultIdentifier> Results => Array.Empty<ResultIdentifier>();

            /// <inheritdoc/>
            public IReadOnlyList<StatisticIdentifier> Statistics => Array.Empty<StatisticIdentifier>();

            #region Get Values

            public bool TryGetValue<T>(ResultValueIdentifier key, out T value)
                where T : IResultValue
            {
                // Outside a recalculation no collection is attached, so lookups report not found
                // instead of dereferencing null.
                if (_fullResultValueCollection == null)
                {
                    value = default;
                    return false;
                }

                return _fullResultValueCollection.TryGetValue(key, out value);
            }
            #endregion

            #region ICollection<IResultValue> Overrides

            public void Add(IResultValue resultValue)
            {
                // Each write goes to the saved list and to the attached collection, keeping the
                // two in step for replay.
                _cachedValues.Add(resultValue);
                _fullResultValueCollection.Add(resultValue);
            }

            public void AddRange(ResultValueCollection resultValueCollection)
            {
                _cachedValues.AddRange(resultValueCollection);
                _fullResultValueCollection.AddRange(resultValueCollection);
            }

            public void AddRange(IEnumerable<IResultValue> resultValues)
            {
                _cachedValues.AddRange(resultValues);
                _fullResultValueCollection.AddRange(resultValues);
            }

            public void AddRange(params IResultValue[] resultValues)
            {
                _cachedValues.AddRange(resultValues);
                _fullResultValueCollection.AddRange(resultValues);
            }

            internal void AddCached(IResultValueCollection fullResultValueCollection)
            {
                // Copies the saved values into another collection without attaching it.
                fullResultValueCollection.AddRange(_cachedValues);
            }

            internal void Reset()
            {
                _cachedValues.Clear();
            }

            internal void AttachFullCollection([CanBeNull] IResultValueCollection fullResultValueCollection)
            {
                _fullResultValueCollection = fullResultValueCollection;
            }

            internal void DetachFullCollection()
            {
                _fullResultValueCollection = null;
            }
            
            #endregion
        }
    }
}
