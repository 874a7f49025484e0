/*
 * Base energy unit, joules or watts; NONE is 0 and the default.
 */
namespace Fenreria.Interfaces.Frame
{
  public enum EnergyUnitBase
  {
    NONE,
    JOULES,
    WATTS
  }
}
