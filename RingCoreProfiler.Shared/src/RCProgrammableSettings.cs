/*
 * Declares shared typed keys for the simulator's calculation settings, each tying a value type to
 * a fixed string name.
 */
using EvsaLix.Results;

namespace RingCoreProfiler.Shared
{
    public static class RCProgrammableSettings
    {
        // RC simulator settings
        public static readonly CalculationSettingKey<bool> HeatDiffusionSimEnabled = new CalculationSettingKey<bool>("heatDiffusionSimEnabled");
        public static readonly CalculationSettingKey<double> ThermalDiffusivity = new CalculationSettingKey<double>("thermalDiffusivity");
        /// <summary>
        /// The string key differs from the field name, so anything that looks the setting up by
        /// text must use "polarSpeed".
        /// </summary>
        public static readonly CalculationSettingKey<double> TravelSpeed = new CalculationSettingKey<double>("polarSpeed");
        public static readonly CalculationSettingKey<double> ApertureGamma = new CalculationSettingKey<double>("apertureGamma");
    }
}
