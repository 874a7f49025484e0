/*
 * Exposes the length unit and the pixel pitch, each with a nullable, settable override, plus a
 * default unit.
 */
namespace Fenreria.Interfaces.ResultEngine
{
  public interface ILengthTranslator : ITranslateResults, IScaleTranslator
  {
    LengthUnits DefaultUnit          { get; }
    double?     PixelPitchOverride    { get; set; }
    double      PixelPitch           { get; }
    LengthUnits? LengthUnitOverride   { get; set; }
    LengthUnits LengthUnit           { get; }
  }
}
