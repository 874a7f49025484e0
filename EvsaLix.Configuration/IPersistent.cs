using System.Collections.Generic;

namespace EvsaLix.Configuration
{
    /// <summary>
    /// An object whose state is saved with a setup or data file: GetState and SetState pair up, so
    /// the state a type returns is accepted back by its own SetState.
    /// </summary>
    public interface IPersistent
    {
        IPersistentStateDictionary GetState();

        void SetState(IPersistentStateDictionary nodes);
    }

    /// <summary>
    /// Named values of a persisted state. A value that is itself an IPersistentStateDictionary is a
    /// child node, so a state is a tree that a serializer walks through Keys and the indexer.
    /// Reading a key that is not there throws KeyNotFoundException; the extension methods in
    /// PersistentStateDictionaryExtensions read with defaults instead.
    /// </summary>
    public interface IPersistentStateDictionary
    {
        ICollection<string> Keys { get; }

        object this[string key] { get; set; }

        /// <summary>
        /// Throws ArgumentException when the key is already there; the indexer replaces instead.
        /// </summary>
        void Add(string key, object value);

        bool ContainsKey(string key);

        bool TryGetValue(string key, out object value);

        bool Remove(string key);
    }
}
