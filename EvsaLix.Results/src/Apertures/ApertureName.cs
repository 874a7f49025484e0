using System;

namespace EvsaLix.Results.Apertures
{
    /// <summary>
    /// Names an aperture (a region of the frame that results are computed in).
    /// </summary>
    public sealed class ApertureName : IEquatable<ApertureName>
    {
        /// <summary>
        /// The whole frame.
        /// </summary>
        public static readonly ApertureName Full = new ApertureName("Full");

        /// <summary>
        /// No aperture: a dependency on the result itself rather than on one partition of it.
        /// </summary>
        public static readonly ApertureName Empty = new ApertureName(string.Empty);

        public ApertureName(string value)
        {
            Value = value ?? throw new ArgumentNullException(nameof(value));
        }

        public string Value { get; }

        public static ApertureName FromString(string value) => new ApertureName(value);

        public bool Equals(ApertureName other) => other != null && string.Equals(Value, other.Value, StringComparison.Ordinal);

        public override bool Equals(object obj) => Equals(obj as ApertureName);

        public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(Value);

        public override string ToString() => Value;
    }
}
