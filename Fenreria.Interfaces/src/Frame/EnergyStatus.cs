/*
 * How a frame's energy value was obtained; NOT_CALIBRATED is 0 and the default.
 */
namespace Fenreria.Interfaces.Frame
{
  public enum EnergyStatus
  {
    NOT_CALIBRATED,
    USER_ENTERED,
    INTERPOLATED,
    POWER_METER_READING,
    POWER_METER_READING_CALIBRATED
  }
}
