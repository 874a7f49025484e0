/*
 * Declares a length translator carrying a nullable X origin-center override beside a read-only X
 * origin center.
 */
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.Result.Translator
{
  public interface IXCoordTranslator : ILengthTranslator
  {
    double? OriginCenterXOverride { get; set; }
    double OriginCenterX { get; }
  }
}
