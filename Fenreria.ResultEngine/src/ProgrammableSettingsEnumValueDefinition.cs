using System;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.ResultEngine
{
  /// <summary>
  /// This class defines an enum value for a programmable setting
  /// </summary>
  /// <typeparam name="T">The enum type of the value.</typeparam>
  public class ProgrammableSettingsEnumValueDefinition<T> : IProgrammableSettingValueDefinition
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ProgrammableSettingsEnumValueDefinition{T}"/> class.
    /// </summary>
    /// <param name="defaultValue">The default value.</param>
    /// <exception cref="System.ArgumentException">Thrown if T is not an Enum.</exception>
    public ProgrammableSettingsEnumValueDefinition(T defaultValue = default(T))
    {
      // The check runs when the object is constructed, not at compile time, so a non-enum T fails
      // only when one is built.
      if (!typeof(T).IsEnum) { throw new ArgumentException("T must be an enum."); }

      // With no argument the default is default(T), the member with underlying value zero, whether
      // or not the enum declares one.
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
      // Boxed enums are equal only when both type and value match; a raw integer never equals an
      // enum member.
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
      // Only a boxed T is kept; integers, strings, other enums and null all fall back to the
      // default.
      return value is T ? value : DefaultValue;
    }
  }
}
