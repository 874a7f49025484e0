/*
 * Holds a symmetric clip setting: a low clip percent, the matching high clip percent and a
 * multiplier, with both thresholds also given as fractions.
 */
using System;
using System.Reactive.Linq;
using EvsaLix.Extensions;

namespace Fenreria.UI.Client.Controllers {
    public struct KnifeEdgeConfiguration : IEquatable<KnifeEdgeConfiguration> {
        public double LowClipPercent { get; }
        public double HighClipPercent { get; }
        public double Multiplier { get; }
        public double LowClipThreshold => LowClipPercent / 100d;
        public double HighClipThreshold => HighClipPercent / 100d;

        public bool Equals(KnifeEdgeConfiguration other) {
            // Compares LowClipPercent and Multiplier only; for values built by the constructor,
            // HighClipPercent follows from LowClipPercent and adds nothing.
            return LowClipPercent.Equals(other.LowClipPercent) && Multiplier.Equals(other.Multiplier);
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) return false;
            return obj is KnifeEdgeConfiguration && Equals((KnifeEdgeConfiguration) obj);
        }

        public override int GetHashCode() {
            // Hashes the same two fields that Equals compares, so equal values hash alike.
            return (LowClipPercent.GetHashCode() * 397) ^ Multiplier.GetHashCode();
        }

        public static bool operator ==(KnifeEdgeConfiguration left, KnifeEdgeConfiguration right) {
            return left.Equals(right);
        }

        public static bool operator !=(KnifeEdgeConfiguration left, KnifeEdgeConfiguration right) {
            return !left.Equals(right);
        }

        /// <summary>
        /// A clipPercent of 2 gives LowClipPercent 2 and HighClipPercent 98, so the thresholds are
        /// 0.02 and 0.98.
        /// </summary>
        public KnifeEdgeConfiguration(double clipPercent, double multiplier) {
            LowClipPercent = clipPercent;
            HighClipPercent = 100 - clipPercent;
            Multiplier = multiplier;
        }
    }
}
