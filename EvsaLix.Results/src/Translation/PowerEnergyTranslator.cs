/*
 * Converts raw power or energy readings for display and converts them back. When no energy monitor
 * type is set, it scales counts by two to the power Shift. With a joule or watt monitor, it
 * divides by the SI factor of the quantifier, which is read live from the shared settings, so
 * 0.002 with Milli becomes 2. When ApplyEnergyMultiplier is set, Multiplier is applied first on
 * the way out and removed first on the way back. Shift, multiplier and monitor type are changed
 * only through the Change methods.
 */
using System;
using EvsaLix.Results.Properties;

namespace EvsaLix.Results.Translation
{
    public class PowerEnergyTranslator : IPETranslator
    {
        private readonly TranslationSettings _translationSettings;

        public PowerEnergyTranslator(TranslationSettings translationSettings)
        {
            // Shift starts at 1, so raw counts are halved until another shift is supplied.
            Shift = 1;

            Multiplier = 1;

            EnergyMonitorType = EnergyMonitorType.None;

            // The settings are required because Quantifier reads them on every call.
            _translationSettings = translationSettings ?? throw new ArgumentNullException(nameof(translationSettings));
        }

        public EnergyMonitorType EnergyMonitorType { get; private set; }

        public int Shift { get; private set; }

        public double Multiplier { get; private set; }

        /// <summary>
        /// Counts display as whole numbers, and a monitor type switches to exponent notation with
        /// three decimals.
        /// </summary>
        public string DefaultFormat =>  EnergyMonitorType == EnergyMonitorType.None ? "F0" : "0.000e+00";

        public string Units => GetUnitString(EnergyMonitorType, Quantifier);

        public double Translate(double value)
        {
            // Example: with no monitor, Multiplier 2, Shift 1 and the flag set, 10 becomes 20,
            // then 20 / 2 = 10.
            if (ApplyEnergyMultiplier) value *= Multiplier;

            return EnergyMonitorType == EnergyMonitorType.None
                ? value / (1 << Shift)
                : value / GetEnergyUnitDivisor(Quantifier);
        }

        /// <summary>
        /// Uses the quantifier currently in the settings, matching what Translate used.
        /// </summary>
        public double TranslateToBase(double value) => TranslateToBase(value, Quantifier);

        public EnergyUnitQuantifier Quantifier => _translationSettings.PowerEnergyQuantifier;

        /// <summary>
        /// The flag defaults to false, so Multiplier has no effect until a caller sets it.
        /// </summary>
        public bool ApplyEnergyMultiplier { get; set; }

        /// <summary>
        /// Reverses Translate step by step. Example: with a monitor, Milli and no multiplier, 2 *
        /// 1e-3 = 0.002.
        /// </summary>
        public double TranslateToBase(double value, EnergyUnitQuantifier energyUnitQuantifier)
        {
            if (ApplyEnergyMultiplier) value /= Multiplier;

            return EnergyMonitorType == EnergyMonitorType.None
                ? value*(1 << Shift)
                : value*GetEnergyUnitDivisor(energyUnitQuantifier);
        }

        public void ChangeEnergyType(EnergyMonitorType energyMonitorType) => EnergyMonitorType = energyMonitorType;

        public void ChangeMultiplier(double multiplier) => Multiplier = multiplier;

        /// <summary>
        /// The shift is used as 1 &lt;&lt; shift on an int, where C# takes only the low five bits
        /// of the count, so 32 acts like 0 and 31 gives a negative divisor.
        /// </summary>
        public void ChangeShift(int shift) => Shift = shift;

        /// <summary>
        /// As in GetPowerEnergyString, a missing prefix gives the bare unit rather than an empty
        /// string.
        /// </summary>
        protected static string GetUnitString(EnergyMonitorType monitorType, EnergyUnitQuantifier quantifier)
        {
            string unit;
            // Any monitor type other than joules or watts returns the counts symbol at once and
            // ignores the quantifier.
            switch (monitorType)
            {
                case EnergyMonitorType.Joules:
                    unit = Resources.JoulesSymbol;
                    break;

                case EnergyMonitorType.Watts:
                    unit = Resources.WattsSymbol;
                    break;

                default:
                    return Resources.CountsSymbol;
            }

            // The prefix symbol goes in front of the unit; for example, Watts with Kilo gives the
            // kilo symbol followed by the watt symbol.
            switch(quantifier)
            {
                case EnergyUnitQuantifier.Mega:
                    return Resources.MegaSymbol + unit;

                case EnergyUnitQuantifier.Kilo:
                    return Resources.KiloSymbol + unit;

                case EnergyUnitQuantifier.Micro:
                    return Resources.MicroSymbol + unit;

                case EnergyUnitQuantifier.Milli:
                    return Resources.MilliSymbol + unit;

                case EnergyUnitQuantifier.Nano:
                    return Resources.NanoSymbol + unit;

                case EnergyUnitQuantifier.Pico:
                    return Resources.PicoSymbol + unit;

                case EnergyUnitQuantifier.None:
                    return unit;
            }

            // Reached only by a quantifier value outside the named members.
            return String.Empty;
        }

        private static double GetEnergyUnitDivisor(EnergyUnitQuantifier quantifier)
        {
            // Returns the SI value of each prefix, so a base-unit value divided by it is in the
            // prefixed unit. None and any unlisted value fall through to 1.
            switch(quantifier)
            {
                case EnergyUnitQuantifier.Mega:
                    return 1e6;

                case EnergyUnitQuantifier.Kilo:
                    return 1e3;

                case EnergyUnitQuantifier.Micro:
                    return 1e-6;

                case EnergyUnitQuantifier.Milli:
                    return 1e-3;

                case EnergyUnitQuantifier.Nano:
                    return 1e-9;

                case EnergyUnitQuantifier.Pico:
                    return 1e-12;
            }

            return 1.0;
        }
    }
}
