using System;
using Fenreria.Shared;
using Fenreria.Interfaces.Frame;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Result.Translator.Properties;

namespace Fenreria.Result.Translator
{
  /// <summary>
  /// Maps between localized unit labels and unit enums. It also supplies length scale factors
  /// relative to microns and millimeters.
  /// </summary>
  public class UnitsConvert
  {
    /// <summary>
    /// Convert a string into the AngleUnits enum value.
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static AngleUnits GetAngleUnitsFromString(string value)
    {
      if (value == Resources.MilliradiansAbbreviation) return AngleUnits.Milliradian;
      if (value == Resources.DegreesAbbreviation) return AngleUnits.Degrees;
      // An unmatched, empty or null label yields Milliradian rather than an error.
      return AngleUnits.Milliradian;
    }

    /// <summary>
    /// Convert the angle unit enum into a string.
    /// </summary>
    /// <param name="angleUnits"></param>
    /// <returns></returns>
    public static string GetAngleUnitsString(AngleUnits angleUnits)
    {
      switch (angleUnits)
      {
        case AngleUnits.Milliradian:
          return Resources.MilliradiansAbbreviation;
        case AngleUnits.Degrees:
          return Resources.DegreesAbbreviation;
      }
      // Only the two listed angle units have a label; any other value throws.
      throw new ArgumentOutOfRangeException(nameof(angleUnits));
    }

    /// <summary>
    /// Convert a string into the EnergyUnitQuantifier enum value.
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static EnergyUnitQuantifier GetPowerUnitsFromString(string value)
    {
      if (value == Resources.MegaWatts) return EnergyUnitQuantifier.Megawatt;
      if (value == Resources.KiloWatts) return EnergyUnitQuantifier.Kilowatt;
      if (value == Resources.MicroWatts) return EnergyUnitQuantifier.Microwatt;
      if (value == Resources.MilliWatts) return EnergyUnitQuantifier.Milliwatt;
      if (value == Resources.NanoWatts) return EnergyUnitQuantifier.Nanowatt;
      if (value == Resources.PicoWatts) return EnergyUnitQuantifier.Picowatt;
      // The Watts label and any unmatched, empty or null label all map to Watt.
      return EnergyUnitQuantifier.Watt;
    }

    /// <summary>
    /// Convert the power unit enum into a string.
    /// </summary>
    /// <param name="quantifier"></param>
    /// <returns></returns>
    public static string GetPowerUnitsString(PowerUnits quantifier)
    {
      switch (quantifier)
      {
        case PowerUnits.Megawatt:
          return Resources.MegaWatts;
        case PowerUnits.Kilowatt:
          return Resources.KiloWatts;
        case PowerUnits.Microwatt:
          return Resources.MicroWatts;
        case PowerUnits.Milliwatt:
          return Resources.MilliWatts;
        case PowerUnits.Nanowatt:
          return Resources.NanoWatts;
        case PowerUnits.Picowatt:
          return Resources.PicoWatts;
        default:
          // Watt and any value not listed above get the Watts label.
          return Resources.Watts;
      }
    }

    /// <summary>
    /// Convert a string into the LengthUnits enum value
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static LengthUnits GetLengthUnitsFromString(string value)
    {
      if (value == Resources.InchAbbreviation) return LengthUnits.Inches;
      if (value == Resources.pixels) return LengthUnits.Pixel;
      if (value == Resources.CentimeterAbbreviation) return LengthUnits.Centimeter;
      if (value == Resources.MeterAbbriviation) return LengthUnits.Meter;
      if (value == Resources.MilsAbbreviation) return LengthUnits.Mils;
      if (value == Resources.MillimeterAbbreviation) return LengthUnits.Millimeter;
      if (value == Resources.MicrometerAbbreviation) return LengthUnits.Micron;
      if (value == Resources.NanometerAbbreviation) return LengthUnits.Nanometer;

      // An unmatched, empty or null label yields Micron rather than an error.
      return LengthUnits.Micron;

    }

    /// <summary>
    /// Convert the length unit enum into a string.
    /// </summary>
    /// <param name="lengthUnits"></param>
    /// <returns></returns>
    public static string GetLengthUnitsString(LengthUnits lengthUnits)
    {
      // The culture is set before any lookup, so the returned label is in the current
      // globalization culture. The FromString methods compare against whatever culture Resources
      // holds at the time of the call.
      Resources.Culture = SPGlobalization.GetGlobalization().GetCulture;
      switch (lengthUnits)
      {
        case LengthUnits.Inches:
          return Resources.InchAbbreviation;
        case LengthUnits.Pixel:
          return Resources.pixels;
        case LengthUnits.Micron:
          return Resources.MicrometerAbbreviation;
        case LengthUnits.Meter:
          return Resources.MeterAbbriviation;
        case LengthUnits.Centimeter:
          return Resources.CentimeterAbbreviation;
        case LengthUnits.Millimeter:
          return Resources.MillimeterAbbreviation;
        case LengthUnits.Mils:
          return Resources.MilsAbbreviation;
        case LengthUnits.Nanometer:
          return Resources.NanometerAbbreviation;
        default:
          // A unit with no localized label falls back to its enum name.
          return lengthUnits.ToString();
      }

    }

    /// <summary>
    /// Returns the multiplier for the length unit required to convert length units into micron
    /// </summary>
    /// <param name="lengthUnits"></param>
    /// <returns></returns>
    public static double GetLengthUnitsToMicronMultiplier(LengthUnits lengthUnits)
    {
      // Taking the reciprocal means this never needs a separate table and always stays consistent
      // with GetMicronToLengthUnitsMultiplier. Every case there is non-zero, so the division never
      // gives infinity. For example, Millimeter gives 1 / .001 = 1000 microns per millimeter.
      return 1 / GetMicronToLengthUnitsMultiplier(lengthUnits);
    }

    /// <summary>
    /// Returns the multiplier for the length unit required to convert micron into the length units
    /// </summary>
    /// <param name="lengthUnits"></param>
    /// <returns></returns>
    public static double GetMicronToLengthUnitsMultiplier(LengthUnits lengthUnits)
    {
      switch (lengthUnits)
      {
        case LengthUnits.Nanometer:
          return 1000;
        case LengthUnits.Millimeter:
          return .001;
        case LengthUnits.Centimeter:
          return .0001;
        case LengthUnits.Meter:
          return .000001;
        case LengthUnits.Inches:
          // One micron is .0393700787 mils, and an inch is 1000 mils, so this is .0000393700787
          // inches per micron. A 25400 micron length times this gives about 1 inch.
          return .0393700787 / 1000;
        case LengthUnits.Mils:
          // A mil is a thousandth of an inch, so this is the inch figure above scaled up by 1000.
          return .0393700787;
        default:
          // Micron, Pixel and any other value fall here, so the value is passed through unchanged.
          return 1;
      }
    }

    /// <summary>
    /// Returns the multiplier for the length unit required to convert length units into milimeters
    /// </summary>
    /// <param name="lengthUnits"></param>
    /// <returns></returns>
    public static double GetLengthUnitsToMMMultiplier(LengthUnits lengthUnits)
    {
      // This is the reciprocal of the table below, so Inch gives about 25.4 mm per inch. Pixel
      // falls to the default of 1 and so is treated like millimeters.
      return 1 / GetMMToLengthUnitsMultiplier(lengthUnits);
    }

    /// <summary>
    /// Returns the multiplier for the length unit required to convert milimeters into the length units
    /// </summary>
    /// <param name="lengthUnits"></param>
    /// <returns></returns>
    public static double GetMMToLengthUnitsMultiplier(LengthUnits lengthUnits)
    {
      switch (lengthUnits)
      {
        case LengthUnits.Nanometer:
          return 1000000;
        case LengthUnits.Micron:
          return 1000;
        case LengthUnits.Centimeter:
          return .1;
        case LengthUnits.Meter:
          return .001;
        case LengthUnits.Inches:
          return .0393700787;
        case LengthUnits.Mils:
          // This is the millimeter-to-inch factor times 1000 mils per inch. For example, 1 mm
          // gives about 39.37 mils.
          return 39.3700787;
        default:
          return 1;
      }
    }
  }
}
