using System;

namespace EvsaLix.Configuration
{
    /// <summary>
    /// Typed reads of a state dictionary, as the SetState methods use them. A value counts as
    /// readable as T when it is a T; a stored null is readable as any type that can be null. A key
    /// that is missing, or holds a value of another type, is not readable: the Try methods return
    /// false and leave the caller's default in place.
    /// </summary>
    public static class PersistentStateDictionaryExtensions
    {
        public static bool TryGetValue<T>(this IPersistentStateDictionary state, string key, out T value)
        {
            if (state.ContainsKey(key))
            {
                var stored = state[key];
                if (stored is T typed)
                {
                    value = typed;
                    return true;
                }
                if (stored == null && default(T) == null)
                {
                    value = default(T);
                    return true;
                }
            }
            value = default(T);
            return false;
        }

        /// <summary>
        /// The stored value, or defaultValue when the key is missing. A value of another type
        /// throws InvalidCastException.
        /// </summary>
        public static T GetValue<T>(this IPersistentStateDictionary state, string key, T defaultValue = default)
        {
            return state.ContainsKey(key) ? (T)state[key] : defaultValue;
        }

        /// <summary>
        /// Hands the value to apply when it is readable as T, and says whether it was.
        /// </summary>
        public static bool TryApplyValue<T>(this IPersistentStateDictionary state, string key, Action<T> apply)
        {
            if (!state.TryGetValue(key, out T value))
            {
                return false;
            }
            apply(value);
            return true;
        }

        /// <summary>
        /// Hands a child node to apply, as a parent's SetState hands each child its own state.
        /// </summary>
        public static bool TryApplyValue(this IPersistentStateDictionary state, string key, Action<IPersistentStateDictionary> apply)
        {
            return state.TryApplyValue<IPersistentStateDictionary>(key, apply);
        }

        /// <summary>
        /// Like TryApplyValue, but a value that is not readable applies defaultValue instead.
        /// </summary>
        public static bool TryApplyValue<T>(this IPersistentStateDictionary state, string key, Action<T> apply, T defaultValue)
        {
            return state.TryApplyValue(key, apply, () => defaultValue);
        }

        /// <summary>
        /// Like TryApplyValue, but a value that is not readable applies what getDefault gives; it is
        /// only called then.
        /// </summary>
        public static bool TryApplyValue<T>(this IPersistentStateDictionary state, string key, Action<T> apply, Func<T> getDefault)
        {
            if (state.TryApplyValue(key, apply))
            {
                return true;
            }
            apply(getDefault());
            return false;
        }

        /// <summary>
        /// The child node at the path below this one (this one for Root), or null when a name on
        /// the path is missing or holds a value that is no node.
        /// </summary>
        public static IPersistentStateDictionary GetStateAtPath(this IPersistentStateDictionary state, SettingPath path)
        {
            var node = state;
            foreach (var name in path.Segments)
            {
                if (node == null || !node.TryGetValue(name, out node))
                {
                    return null;
                }
            }
            return node;
        }

        /// <summary>
        /// Like GetStateAtPath, but a missing node gives a new empty state (not added to this one),
        /// so a SetState reached with it keeps its current values.
        /// </summary>
        public static IPersistentStateDictionary GetStateAtPathOrEmpty(this IPersistentStateDictionary state, SettingPath path)
        {
            return state.GetStateAtPath(path) ?? new PersistentStateDictionary();
        }

        /// <summary>
        /// Sets key to value in the node at the path, adding the missing nodes on the way. A name on
        /// the path that holds a value that is no node throws InvalidOperationException.
        /// </summary>
        public static void SetKeyAtPath(this IPersistentStateDictionary state, SettingPath path, string key, object value)
        {
            var node = state;
            foreach (var name in path.Segments)
            {
                if (!node.ContainsKey(name))
                {
                    node[name] = new PersistentStateDictionary();
                }
                node = node[name] as IPersistentStateDictionary
                    ?? throw new InvalidOperationException($"A node cannot be created at {path.AbsolutePath}: '{name}' holds a value.");
            }
            node[key] = value;
        }

        /// <summary>
        /// Removes, here and in every child node, the keys whose value is null, since a setup file
        /// can hold no null.
        /// </summary>
        public static void Prune(this IPersistentStateDictionary state)
        {
            foreach (var key in new System.Collections.Generic.List<string>(state.Keys))
            {
                var value = state[key];
                if (value == null)
                {
                    state.Remove(key);
                }
                else if (value is IPersistentStateDictionary child)
                {
                    child.Prune();
                }
            }
        }
    }
}
