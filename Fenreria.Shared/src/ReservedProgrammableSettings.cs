using EvsaLix.Results;

namespace Fenreria.Shared
{
    /// <summary>
    /// Shared key names for calculation settings, so every reader and writer of a setting uses the
    /// same string and value type.
    /// </summary>
    public static class ReservedProgrammableSettings
    {
        /// <summary>
        /// Unlike the typed keys below, this is a bare string, so nothing ties it to a value type.
        /// </summary>
        public const string CAUSTICINCLUDE = "causticInclude"; // set true to use the actual causticpoints

        /// <summary>
        /// Each key pairs a setting name with the type its value is read and written as; changing a
        /// name string breaks the match with settings already stored under it.
        /// </summary>
        public static readonly CalculationSettingKey<string> LASERMODEL = new CalculationSettingKey<string>("laserModel");  // laser model for request to retrieve + or -z0

        public static readonly CalculationSettingKey<string> SERIALNUMBER = new CalculationSettingKey<string>("serialNumber");  // serial number for the corresponding calculation
        public static readonly CalculationSettingKey<string> COMMENT = new CalculationSettingKey<string>("comment");  // comment for the corresponding calculation

        /// <summary>
        /// These keys hold doubles, so their values carry no unit of their own; callers must agree
        /// on the unit used.
        /// </summary>
        public static readonly CalculationSettingKey<double> FOCALLENGTH = new CalculationSettingKey<double>("focallength");   // focal length of the optic used, to be send to database
        public static readonly CalculationSettingKey<double> LASERLOCATION = new CalculationSettingKey<double>("laserlocation");  // laser location which should be known.
        public static readonly CalculationSettingKey<double> STEPSIZE = new CalculationSettingKey<double>("stepsize"); // average stepsize used by different laser installations
        public static readonly CalculationSettingKey<double> FOCALSHIFT = new CalculationSettingKey<double>("focalshift");   // focalshift used for focusing laser
        public static readonly CalculationSettingKey<double> WAVELENGTH = new CalculationSettingKey<double>("wavelength");  // wavelength of the laser to be transported

        /// <summary>
        /// FOURCUTSZ0X and FOURCUTSZ0Y give the measurement positions used when this key is true.
        /// </summary>
        public static readonly CalculationSettingKey<bool> FOURCUTS = new CalculationSettingKey<bool>("fourCuts");   // if this option is specified and set to true, data is sent to the database on actual
                                                                                                                     // measurement location, doing so on a per-laser basis and selectable differently for x and y direction
        public static readonly CalculationSettingKey<double> FOURCUTSZ0X = new CalculationSettingKey<double>("fourCutsZ0x"); // z0x that translates directly to the databased. If a fourcuts call is initiated
                                                                                                                             // but FOURCUTSZ0X is not specified or has value null, then the second beamsize
                                                                                                                             // option is used as the measurement location for x-direction
        public static readonly CalculationSettingKey<double> FOURCUTSZ0Y = new CalculationSettingKey<double>("fourCutsZ0y");  // z0y that translates directly to the databased. If a fourcuts call is initiated
                                                                                                                             // but FOURCUTSZ0Y is not specified or has value null, then the second beamsize
                                                                                                                             // option is used as the measurement location for y-direction

        // BC2 / blooming correction
        public static readonly CalculationSettingKey<bool> BloomingCorrectionAvailableKey = new CalculationSettingKey<bool>("BloomingCorrectionAvailable");
        /// <summary>
        /// Key names here are capitalized, unlike the lower-case names above, so a lookup only
        /// matches when the case is exact.
        /// </summary>
        public static readonly CalculationSettingKey<bool> BloomingCorrectionEnabledKey = new CalculationSettingKey<bool>("BloomingCorrectionEnabled");
        /// <summary>
        /// A wavelength value kept under its own key, separate from WAVELENGTH.
        /// </summary>
        public static readonly CalculationSettingKey<double> BloomingCorrectionSourceWavelengthKey = new CalculationSettingKey<double>("BloomingCorrectionSourceWavelength");
    }
}
