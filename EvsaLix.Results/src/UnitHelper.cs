/*
 * Maps unit enums to their localized resource strings and back, and supplies the factors used to
 * convert lengths through microns or millimetres. Parsing compares text against the resource
 * strings with exact, case-sensitive equality and falls back to a default when nothing matches.
 * For values they do not recognise, the formatting methods differ: the angle method throws, the
 * prefix method returns empty text, and the length method returns the enum name. LengthTranslator
 * uses the micron factors, and the power/energy string builder follows the same unit rules as
 * PowerEnergyTranslator.
 */
using System;
using EvsaLix.Results.Properties;
using EvsaLix.Results.Translation;

// ReSharper disable once CheckNamespace
namespace EvsaLix.Results
{
    public static class UnitHelper
    {
        /// <summary>
        /// Anything other than the exact degrees abbreviation, including null or empty text, parses
        /// as milliradians.
        /// </summary>
        public static AngleUnits GetAngleUnitFromString(string value) =>
            value == Resources.DegreesAbbreviation ? AngleUnits.Degrees : AngleUnits.Milliradians;

        /// <summary>
        /// Unlike the other formatters here, an unlisted angle unit throws rather than returning a
        /// fallback.
        /// </summary>
        public static string GetAngleUnitString(AngleUnits angleUnits)
        {
            switch (angleUnits)
            {
                case AngleUnits.Milliradians:
                    return Resources.MilliradiansAbbreviation;

                case AngleUnits.Degrees:
                    return Resources.DegreesAbbreviation;

                default:
                    throw new ArgumentOutOfRangeException(nameof(angleUnits));
            }
        }

        /// <summary>
        /// Each prefix symbol is checked with exact ordinal equality; no match, including null,
        /// gives None.
        /// </summary>
        public static EnergyUnitQuantifier GetEnergyUnitQuantifierFromString(string value)
        {
            if (value == Resources.MegaSymbol) return EnergyUnitQuantifier.Mega;
            if (value == Resources.KiloSymbol) return EnergyUnitQuantifier.Kilo;
            if (value == Resources.MicroSymbol) return EnergyUnitQuantifier.Micro;
            if (value == Resources.MilliSymbol) return EnergyUnitQuantifier.Milli;
            if (value == Resources.NanoSymbol) return EnergyUnitQuantifier.Nano;
            if (value == Resources.PicoSymbol) return EnergyUnitQuantifier.Pico;
            return EnergyUnitQuantifier.None;
        }

        /// <summary>
        /// None and unlisted values give empty text, so the result can be put in front of a unit
        /// symbol as it is.
        /// </summary>
        public static string GetEnergyUnitQuantifierString(EnergyUnitQuantifier quantifier)
        {
            switch (quantifier)
            {
                case EnergyUnitQuantifier.Mega:
                    return Resources.MegaSymbol;

                case EnergyUnitQuantifier.Kilo:
                    return Resources.KiloSymbol;

                case EnergyUnitQuantifier.Micro:
                    return Resources.MicroSymbol;

                case EnergyUnitQuantifier.Milli:
                    return Resources.MilliSymbol;

                case EnergyUnitQuantifier.Nano:
                    return Resources.NanoSymbol;

                case EnergyUnitQuantifier.Pico:
                    return Resources.PicoSymbol;

                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Returns full localized watt strings rather than a prefix; any value not listed gives
        /// plain watts.
        /// </summary>
        public static string GetPowerUnitString(PowerUnits quantifier)
        {
            switch (quantifier)
            {
                case PowerUnits.Mega:
                    return Resources.MegaWatts;

                case PowerUnits.Kilo:
                    return Resources.KiloWatts;

                case PowerUnits.Micro:
                    return Resources.MicroWatts;

                case PowerUnits.Milli:
                    return Resources.MilliWatts;

                case PowerUnits.Nano:
                    return Resources.NanoWatts;

                case PowerUnits.Pico:
                    return Resources.PicoWatts;

                default:
                    return Resources.Watts;
            }
        }

        /// <summary>
        /// Unmatched text, including null, falls back to microns, the same result as the micrometre
        /// abbreviation itself.
        /// </summary>
        public static LengthUnits GetLengthUnitFromString(string value)
        {
            if (value == Resources.InchAbbreviation) return LengthUnits.Inches;
            if (value == Resources.Pixels) return LengthUnits.Pixels;
            if (value == Resources.CentimeterAbbreviation) return LengthUnits.Centimeters;
            if (value == Resources.MeterAbbreviation) return LengthUnits.Meters;
            if (value == Resources.MilsAbbreviation) return LengthUnits.Mils;
            if (value == Resources.MillimeterAbbreviation) return LengthUnits.Millimeters;
            if (value == Resources.MicrometerAbbreviation) return LengthUnits.Microns;
            return value == Resources.NanometerAbbreviation ? LengthUnits.Nanometer : LengthUnits.Microns;
        }

        /// <summary>
        /// Extension method; units without a case, such as mm2, fall back to the enum member name.
        /// </summary>
        public static string GetLengthUnitString(this LengthUnits lengthUnits)
        {
            switch (lengthUnits)
            {
                case LengthUnits.Inches:
                    return Resources.InchAbbreviation;

                case LengthUnits.Pixels:
                    return Resources.Pixels;

                case LengthUnits.Microns:
                    return Resources.MicrometerAbbreviation;

                case LengthUnits.Meters:
                    return Resources.MeterAbbreviation;

                case LengthUnits.Centimeters:
                    return Resources.CentimeterAbbreviation;

                case LengthUnits.Millimeters:
                    return Resources.MillimeterAbbreviation;

                case LengthUnits.Mils:
                    return Resources.MilsAbbreviation;

                case LengthUnits.Nanometer:
                    return Resources.NanometerAbbreviation;

                default:
                    return lengthUnits.ToString();
            }
        }

        /// <summary>
        /// Inverse of the factor below, so microns and pixels give 1 and millimetres give 1 / 1e-3
        /// = 1000.
        /// </summary>
        public static double GetLengthUnitToMicronMultiplier(LengthUnits lengthUnits) =>
            1/GetMicronToLengthUnitMultiplier(lengthUnits);

        /// <summary>
        /// Factor that turns a micron value into the given unit; for example, 1500 microns * 1e-3 =
        /// 1.5 mm. mm2 shares the millimetre factor, and microns, pixels and any unlisted unit
        /// return 1.
        /// </summary>
        public static double GetMicronToLengthUnitMultiplier(LengthUnits lengthUnits)
        {
            switch (lengthUnits)
            {
                case LengthUnits.Nanometer:
                    return 1e3;

                case LengthUnits.Millimeters:
                case LengthUnits.mm2:
                    return 1e-3;

                case LengthUnits.Centimeters:
                    return 1e-4;

                case LengthUnits.Meters:
                    return 1e-6;

                // A mil is a thousandth of an inch, so the mil factor below is exactly 1000 times
                // this one.
                case LengthUnits.Inches:
                    return 0.0000393700787;

                case LengthUnits.Mils:
                    return 0.0393700787;

                default:
                    return 1;
            }
        }

        /// <summary>
        /// Inverse of the millimetre factor below; inches give 1 / 0.0393700787, about 25.4.
        /// </summary>
        public static double GetLengthUnitToMillimeterMultiplier(this LengthUnits lengthUnits) =>
            1/GetMillimeterToLengthUnitMultiplier(lengthUnits);

        /// <summary>
        /// Millimetres and any unit not listed, pixels included, return 1.
        /// </summary>
        public static double GetMillimeterToLengthUnitMultiplier(this LengthUnits lengthUnits)
        {
            switch (lengthUnits)
            {
                case LengthUnits.Nanometer:
                    return 1e6;

                case LengthUnits.Microns:
                    return 1e3;

                case LengthUnits.Centimeters:
                    return 0.1;

                case LengthUnits.Meters:
                    return 0.001;

                case LengthUnits.Inches:
                    return 0.0393700787;

                case LengthUnits.Mils:
                    return 39.3700787;

                default:
                    return 1;
            }
        }

        /// <summary>
        /// Builds the same unit text as PowerEnergyTranslator.GetUnitString, except that the
        /// quantifier is optional and a missing one gives the bare unit.
        /// </summary>
        public static string GetPowerEnergyString(
            EnergyMonitorType monitorType,
            EnergyUnitQuantifier? quantifier = null)
        {
            string unit;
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

            // With no quantifier a watt or joule monitor gets the bare unit.
            if (quantifier == null)
            {
                return unit;
            }

            // Each named prefix is joined to the unit through GetEnergyUnitQuantifierString; a
            // value outside the enum reaches the empty-string return below.
            switch(quantifier.Value)
            {
                case EnergyUnitQuantifier.None:
                    return unit;

                case EnergyUnitQuantifier.Pico:
                case EnergyUnitQuantifier.Nano:
                case EnergyUnitQuantifier.Milli:
                case EnergyUnitQuantifier.Micro:
                case EnergyUnitQuantifier.Kilo:
                case EnergyUnitQuantifier.Mega:
                    return GetEnergyUnitQuantifierString(quantifier.Value) + unit;
            }

            return String.Empty;
        }
    }
}
