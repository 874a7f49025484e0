/*
 * Names every ring-core result twice: once as a string constant and once as a ResultIdentifier
 * built from that constant. Each constant has exactly one identifier, and each identifier takes
 * its value from the matching constant, so the text and the identifier cannot drift apart. Use the
 * constants where a compile-time value is needed, such as switch cases or attribute arguments. Use
 * the identifiers where a ResultIdentifier object is expected. The identifiers are static
 * readonly, so each one is created once for the class and shared by every caller.
 */
using EvsaLix.Results;

namespace RingCoreProfiler.Interfaces.ResultEngine
{
    public static class RingCoreResultNames
    {
        /// <summary>
        /// A constant's text does not always echo its field name. For example, RING_DIAMETER is
        /// "RingMeanDiameter", CORE_PERCENT_POWER is "CorePowerPercentage" and RING_POWER_2R2_SIGMA
        /// is "RingPowerTwoRootTwoSigma". Search by the string value when you trace a result by its
        /// text. The string, not the field name, is what a ResultIdentifier carries.
        /// </summary>
        public const string RING_DIAMETER = "RingMeanDiameter";
        public const string RING_CENTROID_X = "RingCentroidX";
        public const string RING_CENTROID_Y = "RingCentroidY";
        public const string RING_4SIGMA_WIDTH = "RingFourSigmaWidth";
        public const string RING_INNER_DIAMETER = "RingInnerDiameter";
        public const string RING_OUTER_DIAMETER = "RingOuterDiameter";
        public const string RING_TOTAL = "RingTotal";
        public const string RING_PEAK_INTENSITY = "RingPeakIntensity";
        public const string RING_POWER_DENSITY = "RingPowerDensity";
        public const string RING_CORE_CENTROID_X = "RingCoreCentroidX";
        public const string RING_CORE_CENTROID_Y = "RingCoreCentroidY";
        public const string RING_CORE_OFFSET = "RingCoreOffset";
        public const string FITTED_RING_CORE_OFFSET = "FittedRingCoreOffset";
        public const string RING_CORE_TOTAL_POWER = "RingCoreTotalPower";
        public const string RING_POWER_TOLERANCE = "RingPowerTolerance";
        public const string RING_POWER_2R2_SIGMA = "RingPowerTwoRootTwoSigma";
        public const string CORE_PERCENT_POWER = "CorePowerPercentage";
        public const string CORE_SHAPE = "CoreShape";
        public const string CORE_TOTAL_POWER = "CoreTotalPower";
        public const string RING_PERCENT_POWER = "RingPowerPercentage";
        public const string SEPARATION_CENTER_X = "SeparationCenterX";
        public const string SEPARATION_CENTER_Y = "SeparationCenterY";
        public const string SEPARATION_RADIUS = "SeparationRadius";
        public const string RING_FITTED_CENTER_X = "RingFittedCenterX";
        public const string RING_FITTED_CENTER_Y = "RingFittedCenterY";
        public const string RING_RADIUS_ESTIMATE = "RingRadiusEstimate";
        public const string RING_FOURIER_POWER_POINTS = "RingPowerFourierSeries";
        public const string RING_FOURIER_MEAN_POINTS = "RingMeanFourierSeries";
        public const string RING_FOURIER_STD_DEV_POINTS = "RingStdDevFourierSeries";

        /// <summary>
        /// These names have no X or Y suffix and sit beside the per-axis names above, for example
        /// RingCentroid next to RingCentroidX and RingCentroidY. Every value in this class is a
        /// different string, so each identifier wraps a different text. A new name must not reuse
        /// an existing value.
        /// </summary>
        public const string RING_CENTROID = "RingCentroid";
        public const string CORE_CENTROID = "CoreCentroid";
        public const string RING_FITTED_CENTER = "RingFittedCenter";

        /// <summary>
        /// These three values end in "_PE_", with a trailing underscore. No other value in this
        /// class does, so keep that exact form when you edit them.
        /// </summary>
        public const string RING_TOTAL_PE = "RingTotal_PE_";
        public const string RING_PEAK_INTENSITY_PE = "RingPeakIntensity_PE_";
        public const string RING_POWER_DENSITY_PE = "RingPowerDensity_PE_";

        /// <summary>
        /// To add a result, add both a const and a ResultIdentifier field here, and pass the const
        /// rather than a repeated literal so the two stay identical.
        /// </summary>
        public static readonly ResultIdentifier RingDiameter = new ResultIdentifier(RING_DIAMETER);
        public static readonly ResultIdentifier RingCentroidX = new ResultIdentifier(RING_CENTROID_X);
        public static readonly ResultIdentifier RingCentroidY = new ResultIdentifier(RING_CENTROID_Y);
        public static readonly ResultIdentifier Ring4sigmaWidth = new ResultIdentifier(RING_4SIGMA_WIDTH);
        public static readonly ResultIdentifier RingInnerDiameter = new ResultIdentifier(RING_INNER_DIAMETER);
        public static readonly ResultIdentifier RingOuterDiameter = new ResultIdentifier(RING_OUTER_DIAMETER);
        public static readonly ResultIdentifier RingTotal = new ResultIdentifier(RING_TOTAL);
        public static readonly ResultIdentifier RingPeakIntensity = new ResultIdentifier(RING_PEAK_INTENSITY);
        public static readonly ResultIdentifier RingPowerDensity = new ResultIdentifier(RING_POWER_DENSITY);
        public static readonly ResultIdentifier RingCoreCentroidX = new ResultIdentifier(RING_CORE_CENTROID_X);
        public static readonly ResultIdentifier RingCoreCentroidY = new ResultIdentifier(RING_CORE_CENTROID_Y);
        public static readonly ResultIdentifier RingCoreOffset = new ResultIdentifier(RING_CORE_OFFSET);
        public static readonly ResultIdentifier FittedRingCoreOffset = new ResultIdentifier(FITTED_RING_CORE_OFFSET);
        public static readonly ResultIdentifier RingCoreTotalPower = new ResultIdentifier(RING_CORE_TOTAL_POWER);
        public static readonly ResultIdentifier RingPowerTolerance = new ResultIdentifier(RING_POWER_TOLERANCE);
        public static readonly ResultIdentifier RingPower2r2Sigma = new ResultIdentifier(RING_POWER_2R2_SIGMA);
        public static readonly ResultIdentifier CorePercentPower = new ResultIdentifier(CORE_PERCENT_POWER);
        public static readonly ResultIdentifier CoreShape = new ResultIdentifier(CORE_SHAPE);
        public static readonly ResultIdentifier CoreTotalPower = new ResultIdentifier(CORE_TOTAL_POWER);
        public static readonly ResultIdentifier RingPercentPower = new ResultIdentifier(RING_PERCENT_POWER);
        public static readonly ResultIdentifier SeparationCenterX = new ResultIdentifier(SEPARATION_CENTER_X);
        public static readonly ResultIdentifier SeparationCenterY = new ResultIdentifier(SEPARATION_CENTER_Y);
        public static readonly ResultIdentifier SeparationRadius = new ResultIdentifier(SEPARATION_RADIUS);
        public static readonly ResultIdentifier RingFittedCenterX = new ResultIdentifier(RING_FITTED_CENTER_X);
        public static readonly ResultIdentifier RingFittedCenterY = new ResultIdentifier(RING_FITTED_CENTER_Y);
        public static readonly ResultIdentifier RingRadiusEstimate = new ResultIdentifier(RING_RADIUS_ESTIMATE);
        public static readonly ResultIdentifier RingFourierPowerPoints = new ResultIdentifier(RING_FOURIER_POWER_POINTS);
        public static readonly ResultIdentifier RingFourierMeanPoints = new ResultIdentifier(RING_FOURIER_MEAN_POINTS);
        public static readonly ResultIdentifier RingFourierStdDevPoints = new ResultIdentifier(RING_FOURIER_STD_DEV_POINTS);

        /// <summary>
        /// Identifiers for the three suffix-free names declared above.
        /// </summary>
        public static readonly ResultIdentifier RingCentroid = new ResultIdentifier(RING_CENTROID);
        public static readonly ResultIdentifier CoreCentroid = new ResultIdentifier(CORE_CENTROID);
        public static readonly ResultIdentifier RingFittedCenter = new ResultIdentifier(RING_FITTED_CENTER);

        /// <summary>
        /// These are built from the "_PE_" constants unchanged, so their text keeps the trailing
        /// underscore too.
        /// </summary>
        public static readonly ResultIdentifier RingTotalPe = new ResultIdentifier(RING_TOTAL_PE);
        public static readonly ResultIdentifier RingPeakIntensityPe = new ResultIdentifier(RING_PEAK_INTENSITY_PE);
        public static readonly ResultIdentifier RingPowerDensityPe = new ResultIdentifier(RING_POWER_DENSITY_PE);
    }
}
