using EvsaLix.Configuration;

namespace EvsaLix.Results.Translation
{
    /// <summary>
    /// The units the user chose, shared by all translators.
    /// </summary>
    public abstract class TranslationSettings : IPersistent
    {
        public EnergyUnitQuantifier PowerEnergyQuantifier { get; set; } = EnergyUnitQuantifier.None;

        public EnergyUnitBase PowerEnergyBase { get; set; } = EnergyUnitBase.None;

        /// <summary>
        /// PowerEnergyQuantifier under the power units' names: the same prefixes in the same order.
        /// </summary>
        public PowerUnits PowerUnits
        {
            get => (PowerUnits)PowerEnergyQuantifier;
            set => PowerEnergyQuantifier = (EnergyUnitQuantifier)value;
        }

        public LengthUnits BeamWidthUnits { get; set; } = LengthUnits.Pixels;

        public LengthUnits DistanceUnits { get; set; } = LengthUnits.Millimeters;

        public AngleUnits DivergenceAngleUnits { get; set; } = AngleUnits.Milliradians;

        /// <summary>
        /// Magnification of the optics in front of the camera; 1 without optics.
        /// </summary>
        public double OpticalScaleMultiplier { get; set; } = 1;

        public abstract IPersistentStateDictionary GetState();

        public abstract void SetState(IPersistentStateDictionary nodes);
    }
}
