using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.ResultEngine
{
  /// <summary>
  /// Text setting whose default may be null even though coercion never yields null.
  /// </summary>
  public class ProgrammableSettingsStringValueDefinition : IProgrammableSettingValueDefinition
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ProgrammableSettingsStringValueDefinition"/> class.
    /// </summary>
    /// <param name="defaultValue">The default value.</param>
    public ProgrammableSettingsStringValueDefinition(string defaultValue = null)
    {
      // Null is allowed here, so DefaultValue can differ from the empty string CoerceValue gives
      // for null.
      DefaultValue = defaultValue;
    }

    /// <summary>
    /// Gets the default value for the programmable setting.
    /// </summary>
    /// <returns>
    /// The default value.
    /// </returns>
    public object DefaultValue { get; }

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
      // String equality is ordinal and case-sensitive; null equals only null.
      return Equals(value1, value2);
    }

    /// <summary>
    /// Coerces the specified value.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>
    /// The coerced value.
    /// </returns>
    public object CoerceValue(object value)
    {
      // Null and non-string input become an empty string, not the default value.
      return value is string ? value : string.Empty;
    }
  }
}
