using System;
using System.Linq;

namespace EvsaLix.Configuration
{
    /// <summary>
    /// Where a node sits in a tree of settings or state: the names of the child nodes from the root
    /// down. Root is the empty path. Paths are immutable and compare by their names.
    /// </summary>
    public sealed class SettingPath : IEquatable<SettingPath>
    {
        private const char Separator = '/';

        public static readonly SettingPath Root = new SettingPath(new string[0]);

        private SettingPath(string[] segments)
        {
            Segments = segments;
        }

        internal string[] Segments { get; }

        /// <summary>
        /// The names joined from the root, as "/BG_SETUP/Cameras"; Root is "/".
        /// </summary>
        public string AbsolutePath => Separator + string.Join(Separator.ToString(), Segments);

        public static SettingPath Create(params string[] segments)
        {
            return Root.Combine(segments);
        }

        /// <summary>
        /// A path one or more levels below this one. A name must be non-empty and hold no '/'.
        /// </summary>
        public SettingPath Combine(params string[] segments)
        {
            if (segments == null)
            {
                throw new ArgumentNullException(nameof(segments));
            }
            foreach (var segment in segments)
            {
                if (string.IsNullOrEmpty(segment) || segment.IndexOf(Separator) >= 0)
                {
                    throw new ArgumentException($"'{segment}' is not a valid setting name.", nameof(segments));
                }
            }
            return new SettingPath(Segments.Concat(segments).ToArray());
        }

        public bool Equals(SettingPath other)
        {
            return other != null && Segments.SequenceEqual(other.Segments, StringComparer.Ordinal);
        }

        public override bool Equals(object obj) => Equals(obj as SettingPath);

        public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(AbsolutePath);

        public override string ToString() => AbsolutePath;
    }
}
