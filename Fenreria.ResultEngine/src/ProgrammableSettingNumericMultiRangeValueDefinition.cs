using System;
using Fenreria.Abstractions.Interfaces;
using Fenreria.Abstractions.ValueTypes;
using Fenreria.Interfaces.ResultEngine;
using System.Collections.Generic;

namespace Fenreria.ResultEngine
{
  /// <summary>
  /// This class defines a numeric value for a programmable setting.
  /// </summary>
  public class ProgrammableSettingNumericMultiRangeValueDefinition : IProgrammableSettingValueDefinition
  {
    /// <summary>
    /// Ranges are walked in the order they were added; coercion relies on ascending order without
    /// overlaps, which nothing here checks.
    /// </summary>
    private readonly List<Range<double>> _ranges;

    private ProgrammableSettingNumericMultiRangeValueDefinition(object defaultValue, bool isFloat, string displayFormat, string mask, bool useMaskAsDisplayFormat)
    {
      IsFloat = isFloat;
      DisplayFormat = displayFormat;
      Mask = mask;
      UseMaskAsDisplayFormat = useMaskAsDisplayFormat;
      DefaultValue = defaultValue;
      _ranges = new List<Range<double>>();
    }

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
    /// Read-only view over the same list, so ranges added later show up here too.
    /// </summary>
    public IReadOnlyList<Range<double>> Ranges { get { return _ranges; } } 

    /// <summary>
    /// Coerces the specified value.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>
    /// The coerced value.
    /// </returns>
    public object CoerceValue(object value)
    {
      // Null converts to 0; a string that is not a number throws.
      double dValue = Convert.ToDouble(value);
      double coercedValue = dValue;
      if (Ranges.Count > 0)
      {
        // Max of the range before the current one, used to snap values that fall in the gap
        // between two ranges.
        double? prevMax = null;
        foreach (Range<double> range in Ranges)
        {
          double? min = range.Min;
          // Comparisons with a null prevMax are false, so this only fires from the second range
          // on. A value in the gap snaps to the nearer edge, ties going to min: with ranges 0..10
          // and 20..30, 14 gives 10 and 15 gives 20.
          if (dValue >= prevMax && dValue <= min)
          {
            double midPoint = ((min.Value + prevMax.Value) / 2.0);
            coercedValue = dValue < midPoint ? prevMax.Value : min.Value;
            // Cleared so the check after the loop does not clamp again.
            prevMax = null;
            break;
          }

          prevMax = range.Max;
          // Below the first range, or in a gap the check above missed, the value rises to this
          // range's min.
          if (dValue < range.Min)
          {
            coercedValue = range.Min;
            prevMax = null;
            break;
          }
          // Inside a range the value is kept unchanged.
          if (dValue >= range.Min && dValue <= range.Max)
          {
            prevMax = null;
            break;
          }
        }

        // This is to account for the scenario of checking the latest max range.
        if (coercedValue > prevMax) { coercedValue = prevMax.Value; }
      }
      // Whole-number settings round to even at .5, so 2.5 gives 2 and 3.5 gives 4; the cast throws
      // if out of int range.
      return IsFloat ? (object)coercedValue : (int)Math.Round(coercedValue);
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
      // The same checks apply to any value type, so a float setting compares doubles and an int
      // setting compares ints.
      if (IsFloat)
      {
        var v1 = Convert.ToDouble(value1);
        var v2 = Convert.ToDouble(value2);
        // Double.Epsilon is the smallest positive double, so this is in effect an exact
        // comparison; 0.1+0.2 does not equal 0.3.
        return Math.Abs(v1 - v2) <= Double.Epsilon;
      }
      else
      {
        // Convert.ToInt32 rounds to even, so 2.5 and 2 count as equal.
        var v1 = Convert.ToInt32(value1);
        var v2 = Convert.ToInt32(value2);
        return Equals(v1, v2);
      }
    }

    /// <summary>
    /// Duplicates are dropped according to Range equality; order of first addition is kept.
    /// </summary>
    public void AddRange(Range<double> range)
    {
      if (!_ranges.Contains(range))
      {
        _ranges.Add(range);
      }
    }

    /// <summary>
    /// Fors the specified value.
    /// </summary>
    /// <param name="defaultValue">The default value.</param>
    /// <param name="ranges">The ranges.</param>
    /// <returns>A <see cref="ProgrammableSettingNumericMultiRangeValueDefinition"/> which defines a numeric value.</returns>
    public static ProgrammableSettingNumericMultiRangeValueDefinition ForFloat(double defaultValue, params Range<double>[] ranges)
    {
      // Ranges are added in argument order, and coercion relies on that order being ascending.
      var d = new ProgrammableSettingNumericMultiRangeValueDefinition(defaultValue, true, string.Empty, string.Empty, false);
      foreach (var r in ranges)
      {
        d.AddRange(r);
      }
      return d;
    }

    /// <summary>
    /// Fors the specified value.
    /// </summary>
    /// <param name="defaultValue">The default value.</param>
    /// <param name="displayFormat">The display format.</param>
    /// <param name="ranges">The ranges.</param>
    /// <returns>A <see cref="ProgrammableSettingNumericMultiRangeValueDefinition"/> which defines a numeric value.</returns>
    public static ProgrammableSettingNumericMultiRangeValueDefinition ForFloat(double defaultValue, string displayFormat, params Range<double>[] ranges)
    {
      var d = new ProgrammableSettingNumericMultiRangeValueDefinition(defaultValue, true, displayFormat, string.Empty, false);
      foreach (var r in ranges)
      {
        d.AddRange(r);
      }
      return d;
    }

    /// <summary>
    /// Fors the specified value.
    /// </summary>
    /// <param name="defaultValue">The default value.</param>
    /// <param name="mask">The mask.</param>
    /// <param name="ranges">The ranges.</param>
    /// <returns>A <see cref="ProgrammableSettingNumericMultiRangeValueDefinition"/> which defines a numeric value.</returns>
    public static ProgrammableSettingNumericMultiRangeValueDefinition ForFloatWithMask(double defaultValue, string mask, params Range<double>[] ranges)
    {
      var d = new ProgrammableSettingNumericMultiRangeValueDefinition(defaultValue, true, String.Empty, mask, true);
      foreach (var r in ranges)
      {
        d.AddRange(r);
      }
      return d;
    }

    /// <summary>
    /// Fors the specified value.
    /// </summary>
    /// <param name="defaultValue">The default value.</param>
    /// <param name="ranges">The ranges.</param>
    /// <returns>A <see cref="ProgrammableSettingNumericMultiRangeValueDefinition"/> which defines a numeric value.</returns>
    public static ProgrammableSettingNumericMultiRangeValueDefinition ForInt(int defaultValue, params Range<double>[] ranges)
    {
      var d = new ProgrammableSettingNumericMultiRangeValueDefinition(defaultValue, false, string.Empty, string.Empty, false);
      foreach (var r in ranges)
      {
        d.AddRange(r);
      }
      return d;
    }

    /// <summary>
    /// Fors the specified value.
    /// </summary>
    /// <param name="defaultValue">The default value.</param>
    /// <param name="displayFormat">The display format.</param>
    /// <param name="ranges">The ranges.</param>
    /// <returns>A <see cref="ProgrammableSettingNumericMultiRangeValueDefinition"/> which defines a numeric value.</returns>
    public static ProgrammableSettingNumericMultiRangeValueDefinition ForInt(int defaultValue, string displayFormat, params Range<double>[] ranges)
    {
      var d = new ProgrammableSettingNumericMultiRangeValueDefinition(defaultValue, false, displayFormat, string.Empty, false);
      foreach (var r in ranges)
      {
        d.AddRange(r);
      }
      return d;
    }

    /// <summary>
    /// Fors the specified value.
    /// </summary>
    /// <param name="defaultValue">The default value.</param>
    /// <param name="mask">The mask.</param>
    /// <param name="ranges">The ranges.</param>
    /// <returns>A <see cref="ProgrammableSettingNumericMultiRangeValueDefinition"/> which defines a numeric value.</returns>
    public static ProgrammableSettingNumericMultiRangeValueDefinition ForIntWithMask(int defaultValue, string mask, params Range<double>[] ranges)
    {
      var d = new ProgrammableSettingNumericMultiRangeValueDefinition(defaultValue, false, String.Empty, mask, true);
      foreach (var r in ranges)
      {
        d.AddRange(r);
      }
      return d;
    }
  }
}
