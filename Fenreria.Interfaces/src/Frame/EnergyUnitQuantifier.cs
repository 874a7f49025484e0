/*
 * Unit prefixes: NONE is 0, then MEGA at 1 down to PICO at 6, in decreasing size.
 */
namespace Fenreria.Interfaces.Frame
{
  public enum EnergyUnitQuantifier
  {
    NONE,
    MEGA,
    KILO,
    MILLI,
    MICRO,
    NANO,
    PICO
  }
}
