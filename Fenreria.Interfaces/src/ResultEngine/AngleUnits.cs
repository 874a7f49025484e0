/*
 * Numbering starts at 1, so default(AngleUnits), which is 0, is neither mrad nor deg.
 */
namespace Fenreria.Interfaces.ResultEngine
{
  public enum AngleUnits
  {
    mrad=1,
    deg=2 
  }
}
