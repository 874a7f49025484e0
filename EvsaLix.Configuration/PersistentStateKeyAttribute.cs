using System;

namespace EvsaLix.Configuration
{
    /// <summary>
    /// Names the node under which a class's persisted state is kept.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class PersistentStateKeyAttribute : Attribute
    {
        public PersistentStateKeyAttribute(string key)
        {
            Key = key;
        }

        public string Key { get; }
    }
}
