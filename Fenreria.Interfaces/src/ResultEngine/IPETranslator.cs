/*
 * Exposes the energy unit quantifier, its nullable override and a switch for the energy
 * multiplier.
 */
using EvsaLix.Results.Translation;

namespace Fenreria.Interfaces.ResultEngine
{
  public interface IPETranslator : ITranslateResults
  {
    EnergyUnitQuantifier Quantifier { get; }
    EnergyUnitQuantifier? QuantifierOverride { get; set; }
    bool ApplyEnergyMultiplier { get; set; }
  }
}
