using System;
using EvsaLix.Configuration;

namespace EvsaLix.Results.Translation
{
    /// <summary>
    /// The units the user chose, shared by all translators.
    /// </summary>
    public abstract class TranslationSettings : IPersistent
    {
        private EnergyUnitQuantifier _powerEnergyQuantifier = EnergyUnitQuantifier.None;
        private LengthUnits _beamWidthUnits = LengthUnits.Pixels;
        private LengthUnits _distanceUnits = LengthUnits.Millimeters;
        private AngleUnits _divergenceAngleUnits = AngleUnits.Milliradians;

        /// <summary>
        /// Raised when a unit changes to another, for the translators that follow it (011's translator state).
        /// </summary>
        public event EventHandler PowerEnergyQuantifierChanged;
        public event EventHandler BeamWidthsUnitsChanged;
        public event EventHandler DistanceUnitsChanged;
        public event EventHandler DivergenceAngleUnitsChanged;

        public EnergyUnitQuantifier PowerEnergyQuantifier
        {
            get => _powerEnergyQuantifier;
            set => Change(ref _powerEnergyQuantifier, value, PowerEnergyQuantifierChanged);
        }

        public EnergyUnitBase PowerEnergyBase { get; set; } = EnergyUnitBase.None;

        /// <summary>
        /// PowerEnergyQuantifier under the power units' names: the same prefixes in the same order.
        /// </summary>
        public PowerUnits PowerUnits
        {
            get => (PowerUnits)PowerEnergyQuantifier;
            set => PowerEnergyQuantifier = (EnergyUnitQuantifier)value;
        }

        public LengthUnits BeamWidthUnits
        {
            get => _beamWidthUnits;
            set => Change(ref _beamWidthUnits, value, BeamWidthsUnitsChanged);
        }

        public LengthUnits DistanceUnits
        {
            get => _distanceUnits;
            set => Change(ref _distanceUnits, value, DistanceUnitsChanged);
        }

        public AngleUnits DivergenceAngleUnits
        {
            get => _divergenceAngleUnits;
            set => Change(ref _divergenceAngleUnits, value, DivergenceAngleUnitsChanged);
        }

        /// <summary>
        /// Magnification of the optics in front of the camera; 1 without optics.
        /// </summary>
        public double OpticalScaleMultiplier { get; set; } = 1;

        private void Change<T>(ref T field, T value, EventHandler changed)
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            changed?.Invoke(this, EventArgs.Empty);
        }

        public abstract IPersistentStateDictionary GetState();

        public abstract void SetState(IPersistentStateDictionary nodes);
    }
}
