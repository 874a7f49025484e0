/*
 * A named setting with display name, calculation text and accessibility; its ValueDefinition
 * supplies the default, equality and coercion.
 */
namespace Fenreria.Interfaces.ResultEngine
{
  public interface IProgrammableSetting
  {
    string Name { get; }
    string DisplayName { get; }
    string Calculation { get; }
    ProgrammableSettingAccessibility Accessibility { get; }
    IProgrammableSettingValueDefinition ValueDefinition { get; }
  }
}
