/*
 * Rules for a setting's untyped values: a default, an equality test and coercion.
 */
namespace Fenreria.Interfaces.ResultEngine
{
  public interface IProgrammableSettingValueDefinition
  {
    object DefaultValue { get; }

    bool AreEqual(object value1, object value2);

    object CoerceValue(object value);
  }
}
