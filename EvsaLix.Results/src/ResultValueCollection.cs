/*
 * Stores result values keyed by identifier for one frame. One lock guards the dictionary and three
 * lookup sets holding the apertures, results and statistics seen in its keys. The sets are built
 * lazily from the existing keys on the first query or add; after that each add extends them, and
 * nothing removes from them. Reads hand out copies taken under the lock, so callers can iterate
 * while other threads keep adding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EvsaLix.Results.Apertures;

namespace EvsaLix.Results
{
	/// <summary>
	/// Thread safe result value collection per frame
	/// </summary>
	public sealed class ResultValueCollection : IResultValueCollection
	{
		/// <summary>
		/// Reads and writes of this dictionary, and the cached sets, take the lock.
		/// </summary>
		private readonly IDictionary<ResultValueIdentifier, IResultValue> _values;
		private readonly object _valuesLock = new object();

		/// <summary>
		/// _apertures also marks whether the sets exist. Every reader tests it, and both
		/// CacheValues and AddInLock create all three sets together, so a non-null value means all
		/// three are ready.
		/// </summary>
		private HashSet<ApertureName> _apertures;
		private HashSet<ResultIdentifier> _results;
		private HashSet<StatisticIdentifier> _statistics;


		/// <summary>
		/// Keeps the passed dictionary itself rather than a copy; its existing keys are folded into
		/// the sets on first use.
		/// </summary>
		public ResultValueCollection(IDictionary<ResultValueIdentifier, IResultValue> values)
		{
			_values = values; 
		}

		public ResultValueCollection()
		{
			_values = new Dictionary<ResultValueIdentifier, IResultValue>(); 
		}

		public int Count => _values.Count;

		public IReadOnlyList<ApertureName> Apertures => GetApertures();

		public IReadOnlyList<ResultIdentifier> Results => GetResults();

		public IReadOnlyList<StatisticIdentifier> Statistics => GetStatistics();

		/// <summary>
		/// Being an iterator, this takes its snapshot on the first MoveNext rather than when
		/// GetEnumerator is called, and later adds never appear in it.
		/// </summary>
		public IEnumerator<IResultValue> GetEnumerator()
		{
			List<IResultValue> valueSet;
			lock (_valuesLock)
				valueSet = _values.Values.ToList();
			foreach (var value in valueSet)
			{
				yield return value;
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}


		/// <summary>
		/// Returns false both when the key is absent and when the stored value is not a T. For
		/// example, a stored value of another IResultValue type gives false with value set to
		/// default.
		/// </summary>
		public bool TryGetValue<T>(ResultValueIdentifier key, out T value)
			where T: IResultValue
		{
			IResultValue result;
			lock (_valuesLock)
				_values.TryGetValue(key, out result);
			if (result is T typedResult)
			{
				value = typedResult;
				return true;
			}

			value = default;
			return false;
		}

		public void Add(IResultValue resultValue)
		{
			AddInLock(resultValue);
		}

		/// <summary>
		/// Each value takes the lock separately, so adds from other threads may interleave within
		/// one batch.
		/// </summary>
		public void AddRange(IEnumerable<IResultValue> resultValues)
		{
			resultValues.ForEach(AddInLock);
		}

		public void AddRange(params IResultValue[] resultValues)
		{
			resultValues.ForEach(AddInLock);
		}

		public void AddRange(ResultValueCollection resultValueCollection)
		{
			// Copies the other collection's values under its lock, then adds them under this lock.
			List<IResultValue> otherValues;
			lock (resultValueCollection._valuesLock)
				otherValues = resultValueCollection._values.Values.ToList();
			// Only the other collection's values are copied; this collection's own sets are
			// extended through AddInLock rather than copied from the other's.
			otherValues.ForEach(AddInLock);
		}

		public bool ContainsKey(ResultValueIdentifier key)
		{
			lock (_valuesLock)
				return _values.ContainsKey(key);
		}

		private void AddInLock(IResultValue resultValue)
		{
			var valueIdentifier = resultValue.ResultValueIdentifier;
			var resultIdentifier = valueIdentifier.ResultIdentifier;
			// Identifier parts are read before locking; only StatisticValueIdentifier keys
			// contribute to the statistics set.
			var statisticIdentifier = valueIdentifier is StatisticValueIdentifier statValue ? statValue.StatisticIdentifier : null;
			var apertureName = valueIdentifier.ApertureName;

			lock (_valuesLock)
			{
				// Sets are first filled from the existing keys, so values given to the constructor
				// are counted before this one.
				if (_apertures == null)
					CacheValues();

				if (_apertures == null)
					_apertures = new HashSet<ApertureName>();

				if (_statistics == null)
					_statistics = new HashSet<StatisticIdentifier>();

				if (_results == null)
					_results = new HashSet<ResultIdentifier>();

				if (!_apertures.Contains(apertureName))
					_apertures.Add(apertureName);

				if (!_results.Contains(resultIdentifier))
					_results.Add(resultIdentifier);

				if (statisticIdentifier != null)
					if (!_statistics.Contains(statisticIdentifier))
						_statistics.Add(statisticIdentifier);

				// will override an existing value so client must take care
				// to know when they are overriding or to add with a different aperture name key
				_values[valueIdentifier] = resultValue;
			}
		}

		private IReadOnlyList<ApertureName> GetApertures()
		{
			lock (_valuesLock)
			{
				if (_apertures == null)
					CacheValues();

				return _apertures.ToList();
			}
		}

		private IReadOnlyList<StatisticIdentifier> GetStatistics()
		{
			lock (_valuesLock)
			{
				if (_apertures == null)
					CacheValues();

				return _statistics.ToList();
			}
		}

		private IReadOnlyList<ResultIdentifier> GetResults()
		{
			lock (_valuesLock)
			{
				if (_apertures == null)
					CacheValues();

				return _results.ToList();
			}
		}

		private void CacheValues()
		{
			if (_apertures == null)
				_apertures = new HashSet<ApertureName>();

			if (_statistics == null)
				_statistics = new HashSet<StatisticIdentifier>();

			if (_results == null)
				_results = new HashSet<ResultIdentifier>();

			foreach (var key in _values.Keys)
			{
				var resultIdentifier = key.ResultIdentifier;
				var statisticIdentifier = key is StatisticValueIdentifier statValue ? statValue.StatisticIdentifier : null;
				var apertureName = key.ApertureName;

				if (!_apertures.Contains(apertureName))
					_apertures.Add(apertureName);

				if (!_results.Contains(resultIdentifier))
					_results.Add(resultIdentifier);

				if (statisticIdentifier != null)
					if (!_statistics.Contains(statisticIdentifier))
						_statistics.Add(statisticIdentifier);
			}
		}
	}
}
