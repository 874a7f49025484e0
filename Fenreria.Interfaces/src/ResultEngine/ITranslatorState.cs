/*
 * Persistent unit choices: a power/energy quantifier, LengthUnits for both beam width and
 * distance, divergence angle units and power units.
 */
using EvsaLix.Configuration;
using EvsaLix.Results.Translation;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface ITranslatorState : IPersistent, ISupportServerChange
    {
        EnergyUnitQuantifier PowerEnergyQuantifier { get; set; }
        LengthUnits BeamWidthUnits { get; set; }
        AngleUnits DivergenceAngleUnits { get; set; }
        LengthUnits DistanceUnits { get; set; }
        PowerUnits PowerUnits { get; set; }
    }
}
