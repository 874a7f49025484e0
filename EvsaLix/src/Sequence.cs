using System;

namespace EvsaLix
{
    /// <summary>
    /// A place in an order of processing: lower places go first, and handlers with the same place
    /// go together. Places are made from First and Last with + and -.
    /// </summary>
    [Serializable]
    public readonly struct Sequence : IEquatable<Sequence>, IComparable<Sequence>
    {
        public static readonly Sequence First = new Sequence(0);

        public static readonly Sequence Last = new Sequence(int.MaxValue / 2);

        private readonly int _place;

        private Sequence(int place)
        {
            _place = place;
        }

        public static Sequence operator +(Sequence sequence, int places) => new Sequence(sequence._place + places);

        public static Sequence operator -(Sequence sequence, int places) => new Sequence(sequence._place - places);

        public static bool operator ==(Sequence left, Sequence right) => left.Equals(right);

        public static bool operator !=(Sequence left, Sequence right) => !left.Equals(right);

        public int CompareTo(Sequence other) => _place.CompareTo(other._place);

        public bool Equals(Sequence other) => _place == other._place;

        public override bool Equals(object obj) => obj is Sequence other && Equals(other);

        public override int GetHashCode() => _place;

        public override string ToString() => _place.ToString();
    }

    /// <summary>
    /// Something that takes a place in an order of processing; what is not sequenceable goes last.
    /// </summary>
    public interface ISequenceable
    {
        Sequence Sequence { get; }
    }
}
