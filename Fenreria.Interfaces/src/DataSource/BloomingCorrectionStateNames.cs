/*
 * Names two blooming correction state entries, WAVELENGTH as 0 and ENABLED as 1.
 */
namespace Fenreria.Interfaces.DataSource
{
  public enum BloomingCorrectionStateNames
  {
    WAVELENGTH,
    ENABLED
  }
}
