/*
 * Where an energy value comes from; NONE is 0 and the default.
 */
namespace Fenreria.Interfaces.ResultEngine
{
  public enum EnergySource
  {
    NONE,
    POWER_METER,
    INTERPOLATED
  }
}
