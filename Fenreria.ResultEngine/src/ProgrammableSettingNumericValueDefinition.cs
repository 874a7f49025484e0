using System;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.ResultEngine
{
  /// <summary>
  /// This class defines a numeric value for a programmable setting.
  /// </summary>
  public class ProgrammableSettingNumericValueDefinition : IProgrammableSettingValueDefinition
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ProgrammableSettingNumericValueDefinition" /> class.
    /// </summary>
    /// <param name="defaultValue">The default value.</param>
    /// <param name="min">The minimum.</param>
    /// <param name="max">The maximum.</param>
    /// <param name="isFloat">if set to <c>true</c> [is float].</param>
    /// <param name="displayFormat">The display format.</param>
    /// <param name="mask">The mask.</param>
    /// <param name="useMaskAsDisplayFormat">if set to <c>true</c> [use mask as display format].</param>
    private ProgrammableSettingNumericValueDefinition(object defaultValue, double min, double max, bool isFloat, string displayFormat, string mask, bool useMaskAsDisplayFormat)
    {
      // No check that min is below max; if it is not, every value ends up at Min or Max.
      Min = min;
      Max = max;
      IsFloat = isFloat;
      DisplayFormat = displayFormat;
      Mask = mask;
      UseMaskAsDisplayFormat = useMaskAsDisplayFormat;
      DefaultValue = defaultValue;
    }

    /// <summary>
    /// Gets the minimum value in the range.
    /// </summary>
    /// <value>
    /// The minimum value.
    /// </value>
    public double Min { get; }

    /// <summary>
    /// Gets the maximum value in the range.
    /// </summary>
    /// <value>
    /// The maximum value.
    /// </value>
    public double Max { get; }

    /// <summary>
    /// Gets a value indication whether this instance should be treated as a floating point number.
    /// </summary>
    /// <value>
    /// <c>True</c> if this instance is float; otherwise, <c>false</c>.
    /// </value>
    public bool IsFloat { get; }

    /// <summary>
    /// Gets the display format string to use when formatting the value.
    /// </summary>
    /// <value>
    /// The display format.
    /// </value>
    public string DisplayFormat { get; }

    /// <summary>
    /// Gets the mask string to use when formatting or parsing the value.
    /// </summary>
    /// <value>
    /// The mask.
    /// </value>
    public string Mask { get; }

    /// <summary>
    /// Gets a value indication whether to use <seealso cref="Mask"/> as display format.
    /// </summary>
    public bool UseMaskAsDisplayFormat { get; }

    /// <summary>
    /// Gets the default value for the programmable setting.
    /// </summary>
    /// <returns>
    /// The default value.
    /// </returns>
    public object DefaultValue { get; }



    /// <summary>
    /// Coerces the specified value.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>
    /// The coerced value.
    /// </returns>
    public object CoerceValue(object value)
    {
      if (IsFloat)
      {
        double x = Convert.ToDouble(value);
        // NaN and negative infinity fall to Min, since NaN fails every comparison and would
        // otherwise pass through.
        if (Double.IsNaN(x) || Double.IsNegativeInfinity(x) || x < Min)
        {
          // Min comes back as a double, the same type as an in-range value.
          return Min;
        }
        // A Min above Max makes Min win, because it is checked first.
        if (Double.IsPositiveInfinity(x) || x > Max)
        {
          return Max;
        }
        return x;
      }
      else
      {
        // Rounds to even and throws on values outside the int range, before any clamping happens.
        int i = Convert.ToInt32(value);
        if (i < Min)
        {
          // Cast so an int setting always returns an int; a fractional Min is truncated toward
          // zero.
          return (int)Min;
        }
        if (i > Max)
        {
          return (int)Max;
        }
        return i;
      }
    }

    /// <summary>
    /// Determines whether the specified values are equal.
    /// </summary>
    /// <param name="value1">The value1.</param>
    /// <param name="value2">The value2.</param>
    /// <returns>
    /// True of the vaslues are equal.
    /// </returns>
    public bool AreEqual(object value1, object value2)
    {
      if (IsFloat)
      {
        var v1 = Convert.ToDouble(value1);
        var v2 = Convert.ToDouble(value2);
        // Double.Epsilon is the smallest positive double, so only identical values pass; values
        // that differ only by float rounding do not.
        return Math.Abs(v1 - v2) <= Double.Epsilon;
      }
      else
      {
        // Rounding to even means 2.5 and 2 count as equal here.
        var v1 = Convert.ToInt32(value1);
        var v2 = Convert.ToInt32(value2);
        return Equals(v1, v2);
      }
    }

    /// <summary>
    /// Fors the specified value.
    /// </summary>
    /// <param name="defaultValue">The default value.</param>
    /// <param name="min">The minimum.</param>
    /// <param name="max">The maximum.</param>
    /// <returns>A <see cref="ProgrammableSettingNumericValueDefinition"/> which defines a numeric value.</returns>
    public static ProgrammableSettingNumericValueDefinition ForFloat(double defaultValue, double min, double max)
    {
      // Float settings keep a double default and return doubles from coercion.
      return new ProgrammableSettingNumericValueDefinition(defaultValue, min, max, true, string.Empty, string.Empty, false);
    }

    /// <summary>
    /// Fors the specified value.
    /// </summary>
    /// <param name="defaultValue">The default value.</param>
    /// <param name="min">The minimum.</param>
    /// <param name="max">The maximum.</param>
    /// <param name="displayFormat">The display format.</param>
    /// <returns>A <see cref="ProgrammableSettingNumericValueDefinition"/> which defines a numeric value.</returns>
    public static ProgrammableSettingNumericValueDefinition ForFloat(double defaultValue, double min, double max, string displayFormat)
    {
      return new ProgrammableSettingNumericValueDefinition(defaultValue, min, max, true, displayFormat, string.Empty, false);
    }

    /// <summary>
    /// Fors the specified value.
    /// </summary>
    /// <param name="defaultValue">The default value.</param>
    /// <param name="min">The minimum.</param>
    /// <param name="max">The maximum.</param>
    /// <param name="mask">The mask.</param>
    /// <returns>A <see cref="ProgrammableSettingNumericValueDefinition"/> which defines a numeric value.</returns>
    public static ProgrammableSettingNumericValueDefinition ForFloatWithMask(double defaultValue, double min, double max, string mask)
    {
      return new ProgrammableSettingNumericValueDefinition(defaultValue, min, max, true, string.Empty, mask, true);
    }

    /// <summary>
    /// Fors the specified value.
    /// </summary>
    /// <param name="defaultValue">The default value.</param>
    /// <param name="min">The minimum.</param>
    /// <param name="max">The maximum.</param>
    /// <returns>A <see cref="ProgrammableSettingNumericValueDefinition"/> which defines a numeric value.</returns>
    public static ProgrammableSettingNumericValueDefinition ForInt(int defaultValue, int min, int max)
    {
      // The int bounds widen to double; coercion casts them back.
      return new ProgrammableSettingNumericValueDefinition(defaultValue, min, max, false, string.Empty, string.Empty, false);
    }

    /// <summary>
    /// Fors the specified value.
    /// </summary>
    /// <param name="defaultValue">The default value.</param>
    /// <param name="min">The minimum.</param>
    /// <param name="max">The maximum.</param>
    /// <param name="displayFormat">The display format.</param>
    /// <returns>A <see cref="ProgrammableSettingNumericValueDefinition"/> which defines a numeric value.</returns>
    public static ProgrammableSettingNumericValueDefinition ForInt(int defaultValue, int min, int max, string displayFormat)
    {
      return new ProgrammableSettingNumericValueDefinition(defaultValue, min, max, false, displayFormat, string.Empty, false);
    }

    /// <summary>
    /// Fors the specified value.
    /// </summary>
    /// <param name="defaultValue">The default value.</param>
    /// <param name="min">The minimum.</param>
    /// <param name="max">The maximum.</param>
    /// <param name="mask">The mask.</param>
    /// <returns>A <see cref="ProgrammableSettingNumericValueDefinition"/> which defines a numeric value.</returns>
    public static ProgrammableSettingNumericValueDefinition ForIntWithMask(int defaultValue, int min, int max, string mask)
    {
      return new ProgrammableSettingNumericValueDefinition(defaultValue, min, max, false, string.Empty, mask, true);
    }
  }
}
