using System;

namespace EvsaLix.Configuration
{
    /// <summary>
    /// A setting that changed: the key at a path, or a null key when everything under the path may
    /// have changed (as after a reload). Two changes of the same key at the same path are equal.
    /// </summary>
    public sealed class SettingChange : IEquatable<SettingChange>
    {
        public SettingChange(SettingPath path, string key)
        {
            Path = path ?? throw new ArgumentNullException(nameof(path));
            Key = key;
        }

        public SettingPath Path { get; }

        public string Key { get; }

        public bool Equals(SettingChange other)
        {
            return other != null && Path.Equals(other.Path) && string.Equals(Key, other.Key, StringComparison.Ordinal);
        }

        public override bool Equals(object obj) => Equals(obj as SettingChange);

        public override int GetHashCode() => Path.GetHashCode() * 31 + (Key == null ? 0 : StringComparer.Ordinal.GetHashCode(Key));
    }
}
