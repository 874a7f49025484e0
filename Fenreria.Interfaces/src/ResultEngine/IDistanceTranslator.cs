/*
 * Gives the current and default distance units, with a nullable, settable override.
 */
namespace Fenreria.Interfaces.ResultEngine
{
  public interface IDistanceTranslator : ITranslateResults
  {
    LengthUnits DistanceUnit { get; }
    LengthUnits DefaultUnit { get; }
    LengthUnits? DistanceUnitOverride { get; set; }
  }
}
