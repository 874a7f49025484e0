using System.Linq;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.ResultEngine
{
  /// <summary>
  /// This programmable setting definition is meant to accept an array of values
  /// </summary>
  /// <typeparam name="T">The type of the values in the array</typeparam>
  public class ProgrammableSettingArrayValueDefinition<T> : IProgrammableSettingValueDefinition
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ProgrammableSettingArrayValueDefinition{T}"/> class.
    /// </summary>
    public ProgrammableSettingArrayValueDefinition()
    {
      // Every instance gets its own empty array as default, so nothing is shared through the
      // default.
      DefaultValue = new T[] {};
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
      // Anything that is not an array of exactly this element type, null included, becomes a fresh
      // empty array rather than failing.
      return value is T[] ? value : new T[] {};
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
      var v1 = value1 as T[];
      var v2 = value2 as T[];
      // A null or wrongly typed value never counts as equal, not even to another null.
      if (v1 is null || v2 is null) { return false; }
      // Elements are compared in order with their default equality, so the same items in another
      // order differ.
      return v1.SequenceEqual(v2);
    }
  }
}
