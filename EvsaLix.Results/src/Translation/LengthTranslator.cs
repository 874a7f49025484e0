/*
 * Converts base length values into the beam width unit held in the shared settings, going through
 * microns. A value is multiplied by the micron-to-unit factor, then by the pixel pitch, and then
 * by the optical scale multiplier inherited from ScaleTranslator. TranslateToBase divides through
 * the same chain in reverse. When the unit is pixels, the unit and pitch steps are skipped and the
 * multiplier is forced to 1, so base values come back unchanged. Pixel pitch starts at 1 and is
 * changed only through ChangePixelPitch.
 */
using EvsaLix.Results.Properties;

namespace EvsaLix.Results.Translation
{
    public class LengthTranslator : ScaleTranslator, ILengthTranslator
    {
        private readonly TranslationSettings _translationSettings;

        public LengthTranslator(TranslationSettings translationSettings) : base(translationSettings)
        {
            _translationSettings = translationSettings;

            PixelPitch = 1;
        }

        public LengthUnits DefaultUnits => LengthUnits.Pixels;

        public override string Units => UnitHelper.GetLengthUnitString(_translationSettings.BeamWidthUnits);

        public double PixelPitch { get; private set; }

        public LengthUnits LengthUnits => _translationSettings.BeamWidthUnits;

        /// <summary>
        /// The explicit multiplier replaces the settings value, while the current unit and pitch
        /// are still used.
        /// </summary>
        public override double Translate(double value, double opticalScaleMultiplier) =>
            Translate(value, LengthUnits, PixelPitch, opticalScaleMultiplier);

        public override double TranslateToBase(double value, double opticalScaleMultiplier) =>
            TranslateToBase(value, LengthUnits, PixelPitch, opticalScaleMultiplier);

        public override double Translate(double value) => Translate(value, LengthUnits, PixelPitch, OpticalScaleMultiplier);

        public override double TranslateToBase(double value) => TranslateToBase(value, LengthUnits);

        public virtual double TranslateToBase(
            double value,
            LengthUnits lengthUnits,
            double? pixelPitch = default,
            double? opticalScaleMultiplier = default)
        {
            var translated = value * UnitHelper.GetLengthUnitToMicronMultiplier(lengthUnits);

            // Example: 10 mm with pitch 5 and multiplier 2 gives 10 * 1000 = 10000 microns, then /
            // 5 = 2000, then / 2 = 1000 base units. For pixels the unit factor is 1, so the value
            // passes through.
            return lengthUnits == LengthUnits.Pixels
                ? base.TranslateToBase(translated, 1)
                : base.TranslateToBase(translated / (pixelPitch ?? PixelPitch), opticalScaleMultiplier ?? OpticalScaleMultiplier);
        }

        public virtual double Translate(
            double value,
            LengthUnits lengthUnits,
            double? pixelPitch = default,
            double? opticalScaleMultiplier = default)
        {
            if (lengthUnits == LengthUnits.Pixels)
            {
                return base.Translate(value, 1);
            }

            // Example: base 100 in millimetres with pitch 5 and multiplier 2 gives 100 * 0.001 =
            // 0.1, then * 5 = 0.5, then * 2 = 1.
            var translated = value * UnitHelper.GetMicronToLengthUnitMultiplier(lengthUnits);

            return base.Translate(translated * (pixelPitch ?? PixelPitch), opticalScaleMultiplier ?? OpticalScaleMultiplier);
        }

        public void ChangePixelPitch(double pixelPitch)
        {
            // Zero, negative and NaN pitches are ignored and the previous pitch is kept, so the
            // stored pitch stays positive for the division in TranslateToBase.
            if (pixelPitch > 0)
            {
                PixelPitch = pixelPitch;
            }
        }
    }
}
