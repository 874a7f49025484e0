/*
 * Chooses energy or power monitoring, or none; NONE is 0 and the default.
 */
namespace Fenreria.Interfaces.ResultEngine
{
  public enum EnergyMonitorType
  {
    NONE,
    ENERGY,
    POWER
  }
}
