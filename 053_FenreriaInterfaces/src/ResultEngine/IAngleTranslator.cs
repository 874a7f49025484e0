namespace Fenreria.Interfaces.ResultEngine
{
  public interface IAngleTranslator : ITranslateResults
  {
    AngleUnits AngleUnit         { get; }
    /// <summary>
    /// A null override leaves AngleUnit to the translator's own choice.
    /// </summary>
    AngleUnits? AngleUnitOverride { get; set; }
    AngleUnits DefaultUnit       { get; }
  }
}
