using EvsaLix.Results.Translation;

namespace Fenreria.Interfaces.ResultEngine
{
  public interface IAngleTranslator : ITranslateResults
  {
    AngleUnits AngleUnits        { get; }
    /// <summary>
    /// A null override leaves AngleUnits to the translator's own choice.
    /// </summary>
    AngleUnits? AngleUnitOverride { get; set; }
    AngleUnits DefaultUnits      { get; }
  }
}
