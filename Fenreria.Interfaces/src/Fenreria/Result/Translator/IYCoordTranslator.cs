/*
 * Declares a length translator carrying a nullable Y origin-center override beside a read-only Y
 * origin center.
 */
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.Result.Translator
{
  public interface IYCoordTranslator : ILengthTranslator
  {
    double? OriginCenterYOverride { get; set; }
    double OriginCenterY { get; }
  }
}
