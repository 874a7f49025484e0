/*
 * Fixed string keys for positional stability results, one constant per quantity, each value
 * starting with "PositionalStability". Raw keys come first, then keys ending in "Displayed". The
 * displayed set covers mean X and Y, orientation, the three D4 sigma values and sample count, but
 * not centroid X and Y, frame or peak.
 */
namespace Fenreria.Interfaces.ResultEngine
{
    public static class PositionalStabilityResultNames
    {
        /// <summary>
        /// These are const, so their text is copied into every assembly that uses them. Changing a
        /// value means rebuilding each consumer, and a lookup by the old text no longer matches.
        /// </summary>
        public const string POSITIONAL_STABILITY_CENTROID_X = "PositionalStabilityCentroidX";
        public const string POSITIONAL_STABILITY_CENTROID_Y = "PositionalStabilityCentroidY";
        public const string POSITIONAL_STABILITY_CENTROID_MEAN_X = "PositionalStabilityCentroidMeanX";
        public const string POSITIONAL_STABILITY_CENTROID_MEAN_Y = "PositionalStabilityCentroidMeanY";
        public const string POSITIONAL_STABILITY_ORIENTATION = "PositionalStabilityOrientation";
        public const string POSITIONAL_STABILITY_D4_SIGMA_X = "PositionalStabilityD4SigmaX";
        public const string POSITIONAL_STABILITY_D4_SIGMA_Y = "PositionalStabilityD4SigmaY";
        public const string POSITIONAL_STABILITY_D4_SIGMA = "PositionalStabilityD4Sigma";
        public const string POSITIONAL_STABILITY_FRAME = "PositionalStabilityFrame";
        public const string POSITIONAL_STABILITY_SAMPLE_COUNT = "PositionalStabilitySampleCount";

        /// <summary>
        /// The key text ends in "PixelCount" though the constant's name does not, so refer to it
        /// through the constant rather than by its name.
        /// </summary>
        public const string POSITIONAL_STABILITY_PEAK = "PositionalStabilityPeakPixelCount";

        // These have been properly converted for display.
        public const string POSITIONAL_STABILITY_CENTROID_MEAN_X_DISPLAYED = "PositionalStabilityCentroidMeanXDisplayed";
        public const string POSITIONAL_STABILITY_CENTROID_MEAN_Y_DISPLAYED = "PositionalStabilityCentroidMeanYDisplayed";
        public const string POSITIONAL_STABILITY_ORIENTATION_DISPLAYED = "PositionalStabilityOrientationDisplayed";
        public const string POSITIONAL_STABILITY_D4_SIGMA_X_DISPLAYED = "PositionalStabilityD4SigmaXDisplayed";
        public const string POSITIONAL_STABILITY_D4_SIGMA_Y_DISPLAYED = "PositionalStabilityD4SigmaYDisplayed";
        public const string POSITIONAL_STABILITY_D4_SIGMA_DISPLAYED = "PositionalStabilityD4SigmaDisplayed";
        public const string POSITIONAL_STABILITY_SAMPLE_COUNT_DISPLAYED = "PositionalStabilitySampleCountDisplayed";
    }
}
