/*
 * Keeps settings in an in-memory tree of string-keyed dictionaries, with typed reads, writes and
 * removals addressed by a path plus a key. Every read and write of the tree and of the list of
 * pending changes happens under one lock. Subclasses supply the stored form through
 * GetPersistedContainer and PersistContainer, which Refresh and Persist call. Set, Remove and
 * Refresh publish SettingChanged notifications after the lock is released. Persist brackets the
 * write with Persisting true and false.
 */
using EvsaLix.Extensions;
using EvsaLix.Configuration;
using Fenreria.Interfaces.Setup;
using IAppSettings = Fenreria.Interfaces.Setup.IAppSettings;
using Fenreria.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;

namespace Fenreria.Setup
{
	public abstract class AppSettings : DisposableBase, IAppSettings
	{
		/// <summary>
		/// Changes made through Set since the last Refresh, one entry per path and key as judged by
		/// SettingChange equality; Remove and Persist leave it as it is.
		/// </summary>
		private readonly List<SettingChange> _changes = new List<SettingChange>();
		/// <summary>
		/// Guards _container and _changes, so readers never see a tree that is halfway through a
		/// swap.
		/// </summary>
		private readonly object _gate = new object();
		private readonly Subject<SettingChange> _changedSubject;
		private readonly Subject<bool> _persistingSubject;
		private Dictionary<string, object> _container = new Dictionary<string, object>();

		protected AppSettings()
		{
			_changedSubject = new Subject<SettingChange>().DisposeWith(this);
			_persistingSubject = new Subject<bool>().DisposeWith(this);
			SettingChanged = _changedSubject;
			Persisting = _persistingSubject;
		}

		public IObservable<bool> Persisting { get; }

		public bool HasChanges { get { lock (_gate) { return _changes.Count > 0; } } }

		public IReadOnlyList<SettingChange> Changes { get { lock (_gate) { return _changes.ToList(); } } }

		public IObservable<SettingChange> SettingChanged { get; }


		public T Get<T>(SettingPath path, string key)
		{
			lock (_gate)
			{
				var node = _container.GetNodeOrEmpty(path);
				if (node == null)
				{
					throw new ArgumentException("No settings are available at the specified path.");
				}

				if (!node.TryGetValue(key, out object value))
				{
					throw new ArgumentException("A setting with the specified key does not exist.");
				}

				var type = typeof(T);
				// Enums may be stored as names or numbers: "red" parses case-insensitively to Red,
				// while a stored 2 goes through Convert.ToInt32 and Enum.ToObject.
				if (type.IsEnum)
				{
					if (value is string str)
					{
						return (T)Enum.Parse(type, str, true);
					}
					else
					{
						var ordValue = Convert.ToInt32(value);
						return (T)Enum.ToObject(type, ordValue);
					}
				}

				return (T)value;
			}
		}

		public bool HasSetting(SettingPath path, string key)
		{
			lock (_gate)
			{
				var node = _container.GetNodeOrEmpty(path);
				if (node == null)
				{
					return false;
				}

				return node.ContainsKey(key);
			}
		}

		public void Persist()
		{
			try
			{
				// Subscribers see true before the write and false afterwards, and the finally
				// block still sends false when PersistContainer throws.
				_persistingSubject.OnNext(true);
				lock (_gate)
				{
					PersistContainer(_container);
				}
			}
			finally
			{
				_persistingSubject.OnNext(false);
			}
		}

		public void Refresh()
		{
			lock (_gate)
			{
				// A null result from the subclass becomes an empty tree, and pending changes are
				// dropped because they described the old tree.
				var container = GetPersistedContainer() ?? new Dictionary<string, object>();
				_container.Clear();
				_container = null;
				_container = container;
				_changes.Clear();
			}
			// A change at Root with a null key tells subscribers that the whole tree was reloaded.
			_changedSubject.OnNext(new SettingChange(SettingPath.Root, null));
		}

		public bool Remove(SettingPath path, string key)
		{
			var removed = false;
			lock (_gate)
			{
				var node = _container.GetNodeOrEmpty(path);
				if (node == null)
				{
					return false;
				}

				if (node.ContainsKey(key))
				{
					node.Remove(key);
					removed = true;
				}
			}
			// The change is published outside the lock, and whether or not the key existed.
			_changedSubject.OnNext(new SettingChange(path, key));

			return removed;
		}

		public void Set<T>(SettingPath path, string key, T setting)
		{
			if (string.IsNullOrEmpty(key))
			{
				throw new ArgumentNullException(nameof(key));
			}
			if (path == null)
			{
				throw new ArgumentNullException(nameof(path));
			}
			SettingChange onNext = null;
			lock (_gate)
			{
				var node = _container.GetOrCreateNode(path);
				if (node == null)
				{
					throw new InvalidOperationException(String.Format("A node cannot be created at {0} due to key at same path.", path.AbsolutePath));
				}

				// The write is skipped only when the stored value is already a T equal to setting;
				// a stored Int64 5 followed by Set<int> of 5 still writes and records a change.
				if (!node.TryGetValue(key, out object hold) || !(hold is T hold2) || !EqualityComparer<T>.Default.Equals(hold2, setting))
				{
					node.SetOrAdd(key, setting);
					onNext = new SettingChange(path, key);
					if (!_changes.Contains(onNext))
					{
						_changes.Add(onNext);
					}
				}
			}
			if (onNext != null)
			{
				_changedSubject.OnNext(onNext);
			}
		}

		public bool TryGet<T>(SettingPath path, string key, out T value)
		{
			lock (_gate)
			{
				var node = _container.GetNodeOrEmpty(path);
				if (node == null)
				{
					value = default(T);
					return false;
				}
				if (!node.TryGetValue(key, out object o))
				{
					value = default(T);
					return false;
				}
				var type = typeof(T);
				// A parse or conversion that throws returns false with default(T) rather than
				// letting the exception reach the caller.
				try
				{
					if (type.IsEnum)
					{
						if (o is string str)
						{
							value = (T)Enum.Parse(type, str, true);
							return true;
						}

						var ordValue = Convert.ToInt32(o);
						value = (T)Enum.ToObject(type, ordValue);
						return true;
					}

					// JSON reads whole numbers back as Int64, so an int setting is converted.
					value = o is T t ? t : (T)Convert.ChangeType(o, type);
					return true;
				}
				catch (Exception)
				{
					value = default(T);
					return false;
				}
			}
		}

		protected abstract Dictionary<string, object> GetPersistedContainer();
		protected abstract void PersistContainer(Dictionary<string, object> container);
	}
}
