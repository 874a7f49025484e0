using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.ResultEngine
{
  /// <summary>
  /// This class defines a boolean value for a programmable setting.
  /// </summary>
  public class ProgrammableSettingBooleanValueDefinition : IProgrammableSettingValueDefinition
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ProgrammableSettingBooleanValueDefinition"/> class.
    /// </summary>
    /// <param name="defaultValue">The default value.</param>
    public ProgrammableSettingBooleanValueDefinition(bool defaultValue)
    {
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
    /// Coerces the specified value.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>
    /// The coerced value.
    /// </returns>
    public object CoerceValue(object value)
    {
      // A boxed bool unboxes here; null or any other type gives null.
      var x = value as bool?;
      
      // Null and non-bool input both come out as false, never as the default value.
      return x != null && (bool) x;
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
      // Static Equals compares the boxed values, so two nulls are equal and true never equals a
      // non-bool.
      return Equals(value1, value2);
    }
  }
}
