/*
 * Holds a low clip as a percentage from 0 to 100 and also exposes it as a fraction from 0 to 1.
 * Equality and hashing use only Percent.
 */
using System;

namespace Fenreria.UI.Client.Controllers
{
    public struct PercentClip : IEquatable<PercentClip>
    {
        public PercentClip(double lowClipPercentage)
        {
            // Both bounds are inclusive, so 0 and 100 are accepted and 100.5 throws.
            if (lowClipPercentage < 0 || lowClipPercentage > 100)
            {
                throw new ArgumentException("The clip must be between 0 and 100 inclusive.", nameof(lowClipPercentage));
            }

            Percent = lowClipPercentage;
            // For example, 25 gives a Threshold of 0.25.
            Threshold = (lowClipPercentage / 100);
        }

        public double Percent { get; }

        public double Threshold { get; }

        public bool Equals(PercentClip other)
        {
            // Threshold is derived from Percent, so comparing Percent alone is enough;
            // default(PercentClip) equals new PercentClip(0).
            return Percent.Equals(other.Percent);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            return obj is PercentClip && Equals((PercentClip) obj);
        }

        public override int GetHashCode()
        {
            return Percent.GetHashCode();
        }

        public static bool operator ==(PercentClip left, PercentClip right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(PercentClip left, PercentClip right)
        {
            return !left.Equals(right);
        }
    }
}
