/*
 * Stores result values by their identifier and, as each value is added, records the distinct
 * aperture names, result identifiers and statistic identifiers it carries; the list properties
 * return these as fresh copies. Add keeps the value map and the three sets in step, AddRange sends
 * each item through Add, and Clear empties all four together. Enumeration runs over a snapshot of
 * the values, so adding during a loop does not disturb it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EvsaLix.Results.Apertures;

namespace EvsaLix.Results
{
    /// <inheritdoc />
    /// <summary>
    /// Contains the results values that have been calculated for an apertures and its statistics.
    /// </summary>
    public sealed class LocalResultValueCache : IResultValueCollection
    {
        /// <summary>
        /// Holds one value per identifier; adding a second value with the same identifier replaces
        /// the first, so Count does not grow.
        /// </summary>
        private readonly Dictionary<ResultValueIdentifier, IResultValue> _values;
        /// <summary>
        /// The identifier sets grow only through Add and shrink only through Clear.
        /// </summary>
        private readonly HashSet<ApertureName> _apertures = new();
        private readonly HashSet<ResultIdentifier> _results = new();
        private readonly HashSet<StatisticIdentifier> _statistics = new();

        public LocalResultValueCache()
        {
            _values = new Dictionary<ResultValueIdentifier, IResultValue>();
        }

        /// <inheritdoc />
        public int Count => _values.Count;

        /// <inheritdoc />
        public IReadOnlyList<ApertureName> Apertures => _apertures.ToList();

        /// <inheritdoc />
        public IReadOnlyList<ResultIdentifier> Results => _results.ToList();

        /// <inheritdoc />
        public IReadOnlyList<StatisticIdentifier> Statistics => _statistics.ToList();

        #region Enumerator
        /// <inheritdoc />
        public IEnumerator<IResultValue> GetEnumerator()
        {
            //Iterator is generated from the copy we made. Thus no resource conflict with our current write methods.
            // ReSharper disable once LoopCanBeConvertedToQuery
            foreach (var resultValue in _values.Values.ToList())
            {
                // The copy is taken on the first MoveNext, not when GetEnumerator is called, so
                // values added between those two moments are included.
                yield return resultValue;
            }
        }

        /// <inheritdoc />
        /// <summary>
        /// Return an enumerator to control the flow of this collection.
        /// </summary>
        /// <returns>A generic enumerator.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion

        #region Get Result Values

        /// <inheritdoc />
        public bool TryGetValue<T>(ResultValueIdentifier key, out T value)
            where T : IResultValue
        {
            // A value stored under the key but of a type other than T counts as not found and
            // yields false with a default out value.
            if (_values.TryGetValue(key, out var result) && result is T typedResult)
            {
                value = typedResult;
                return true;
            }

            value = default;
            return false;
        }
        #endregion

        #region ICollection<ResultValueIdentifier,IResultValue> Overrides

        public void Add(IResultValue resultValue)
        {
            var resultValueId = resultValue.ResultValueIdentifier;
            var resultId = resultValueId.ResultIdentifier;
            // Only statistic value identifiers carry a statistic identifier; for any other
            // identifier this is null and the statistics set is left alone.
            var statisticId = (resultValueId as StatisticValueIdentifier)?.StatisticIdentifier;
            var apertureId = resultValueId.ApertureName;

            if (!_apertures.Contains(apertureId))
            {
                _apertures.Add(apertureId);
            }

            if (!_results.Contains(resultId))
            {
                _results.Add(resultId);
            }

            if (statisticId != null && !_statistics.Contains(statisticId))
            {
                _statistics.Add(statisticId);
            }

            _values[resultValueId] = resultValue;
        }

        public void AddRange(IEnumerable<IResultValue> resultValues)
        {
            resultValues.ForEach(Add);
        }

        public void AddRange(params IResultValue[] resultValues)
        {
            resultValues.ForEach(Add);
        }

        /// <inheritdoc/>
        public void Clear()
        {
            _values.Clear();
            _apertures.Clear();
            _results.Clear();
            _statistics.Clear();
        }

        #endregion
    }
}
