/*
 * Turns the length translation of LengthTranslator into an area translation by squaring its factor
 * for one unit, and passes pixel areas through unchanged. A private override replaces the base
 * length unit. BeamWidthUnitsChange maps each beam width unit to an area unit, updates the cached
 * unit text and notifies callbacks. The constructor falls back to mm2 only when no event has set
 * the override.
 */
namespace Fenreria.Result.Translator.Translators
{
    using System;
    using EvsaLix.Results;
    using EvsaLix.Results.Translation;
    using Fenreria.Interfaces;
    using Fenreria.Interfaces.ResultEngine;
    using Fenreria.TreePattern.Interfaces;

    /// <summary>
    /// Squares the length scale for areas. The unit follows the beam width unit setting in area
    /// form, from the setting at construction on.
    /// </summary>
    public class FixedAreaTranslator : Fenreria.Result.Translator.LengthTranslator
    {
        /// <summary>
        /// Null until BeamWidthUnitsChange or the constructor sets it; while it is set, LengthUnits
        /// returns it instead of the base unit.
        /// </summary>
        private LengthUnits? LengthUnitOverride { get; set; }
        public override LengthUnits LengthUnits => LengthUnitOverride ?? base.LengthUnits;

        public FixedAreaTranslator(ISupportInterfaceX resultEngine, ISupportInterfaceX translatorTrunk)
            : base(resultEngine, translatorTrunk)
        {
            // The base constructor's refresh has already set the override from the beam width
            // units; mm2 stands only if it did not.
            LengthUnitOverride = LengthUnitOverride ?? LengthUnits.mm2;
            // Cached again here because the override has only just become final.
            _unitsStr = LengthUnits.GetLengthUnitString();
        }

		public override double Translate(double value)
        {
            return this.Translate(value, this.LengthUnits);
        }

        public override double Translate(double value, LengthUnits lengthUnits, double? pixelPitch = null,
			double? opticalScaleMultiplier = null)
		{
            // Pixel areas are returned unscaled. TranslateToBase does the same, so the round trip
            // keeps pixel counts.
            if (lengthUnits == LengthUnits.Pixels)
                return value;

			// The base result for 1.0 serves as the length factor and is squared. For example,
			// with a factor of 0.5, the value 100 becomes 100 × 0.25 = 25.
			var scale = base.Translate(1.0, lengthUnits, pixelPitch, opticalScaleMultiplier);
			return value * scale * scale;
        }

        public override double TranslateToBase(double value)
        {
            return this.TranslateToBase(value, this.LengthUnits);
        }

        public override double TranslateToBase(double value, double opticalScaleMultiplier)
        {
            // Passes PixelPitch explicitly along with the given multiplier.
            return this.TranslateToBase(value, this.LengthUnits, this.PixelPitch, opticalScaleMultiplier);
        }

        public override double TranslateToBase(double value, LengthUnits lengthUnits, double? pixelPitch = null, double? opticalScaleMultiplier = null)
        {
            if (lengthUnits == LengthUnits.Pixels)
                return value;
			var scale = base.Translate(1.0, lengthUnits, pixelPitch, opticalScaleMultiplier);
			// The exact inverse of Translate. With a factor of 0.5, the value 25 becomes 25 / 0.25
			// = 100.
			return value / (scale * scale);
        }

		public override double Translate(double value, double opticalScaleMultiplier)
        {
            return this.Translate(value, this.LengthUnits, this.PixelPitch, opticalScaleMultiplier);
        }

        protected override void BeamWidthUnitsChange(object sender)
        {
            if (!(sender is ITranslatorState translatorState))
            {
                throw new InvalidOperationException(
                    "Expecting an ITranslatorState here");
            }

            LengthUnits newValue;
            // Pixels stays Pixels, and Microns or um2 become um2. Every other unit, including
            // millimeters, becomes mm2.
            switch (translatorState.BeamWidthUnits)
            {
                case LengthUnits.Pixels:
                    newValue = LengthUnits.Pixels;
                    break;

                case LengthUnits.um2:
                case LengthUnits.Microns:
                    newValue = LengthUnits.um2;
                    break;

                default:
                    newValue = LengthUnits.mm2;
                    break;
            }

            // Returning here skips notifying callbacks when the mapped unit is unchanged.
            if (LengthUnitOverride == newValue) return;

            LengthUnitOverride = newValue;
            // The unit text is updated before callbacks run, so subscribers see the new unit
            // string.
            this._unitsStr = (LengthUnitOverride ?? this.DefaultUnits).GetLengthUnitString();
            this._callbacks.CallAll(cb => cb.StateChanged(this));
        }
    }
}
