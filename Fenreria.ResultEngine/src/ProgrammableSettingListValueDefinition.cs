using System.Collections.Generic;
using System.Linq;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.ResultEngine
{
  /// <summary>
  /// This programmable setting definition is meant to accept an list of values
  /// </summary>
  /// <typeparam name="T">The type of the values in the list</typeparam>
  public class ProgrammableSettingListValueDefinition<T> : IProgrammableSettingValueDefinition
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ProgrammableSettingListValueDefinition{T}"/> class.
    /// </summary>
    public ProgrammableSettingListValueDefinition()
    {
      // Each instance owns a new empty list as its default.
      DefaultValue = new List<T>();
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
      // Any IList of this element type is kept, arrays of T included; null and anything else
      // become a new empty List.
      return value is IList<T> ? value : new List<T>();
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
      // Null or wrongly typed input on either side is never equal, even when both are null.
      if (!(value1 is IList<T> v1) || !(value2 is IList<T> v2)) { return false; }
      // Order matters: the same items in another order are not equal.
      return v1.SequenceEqual(v2);
    }
  }
}
