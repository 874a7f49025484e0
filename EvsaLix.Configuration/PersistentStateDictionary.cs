using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace EvsaLix.Configuration
{
    /// <summary>
    /// The state dictionary that every IPersistent fills. Keys are case-sensitive. It is
    /// serializable, so a state passes by value between the program and its data server.
    /// </summary>
    [Serializable]
    public class PersistentStateDictionary : Dictionary<string, object>, IPersistentStateDictionary
    {
        public PersistentStateDictionary()
        {
        }

        protected PersistentStateDictionary(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        ICollection<string> IPersistentStateDictionary.Keys => Keys;

        /// <summary>
        /// A key that is not there reads as null, as the states' readers test it (a source selection
        /// saved while no source was connected, a child state that an older setup lacks).
        /// </summary>
        public new object this[string key]
        {
            get => TryGetValue(key, out var value) ? value : null;
            set => base[key] = value;
        }
    }
}
