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
    }
}
