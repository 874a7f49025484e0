/*
 * Converts micrometre values by multiplying them by the optical scale multiplier, read live from
 * the shared settings, and divides for the reverse. Overloads take an explicit multiplier instead.
 * Every member is virtual so LengthTranslator can add unit and pixel-pitch conversion on top.
 */
using EvsaLix.Results.Properties;

namespace EvsaLix.Results.Translation
{
    public class ScaleTranslator : IScaleTranslator
    {
        private readonly TranslationSettings _translationSettings;

        public ScaleTranslator(TranslationSettings translationSettings)
        {
            _translationSettings = translationSettings;
        }

        public double OpticalScaleMultiplier => _translationSettings.OpticalScaleMultiplier;

        public virtual string DefaultFormat => "n3";

        public virtual string Units => Resources.MicrometerAbbreviation;

        public virtual double Translate(double value) => Translate(value, OpticalScaleMultiplier);

        /// <summary>
        /// Example: with multiplier 2, Translate turns 5 into 10 and TranslateToBase turns 10 back
        /// into 5. A multiplier of 0 gives infinity or NaN, as in any double division.
        /// </summary>
        public virtual double TranslateToBase(double value, double opticalScaleMultiplier) =>
            value / opticalScaleMultiplier;

        public virtual double Translate(double value, double opticalScaleMultiplier) =>
            value * opticalScaleMultiplier;

        public virtual double TranslateToBase(double value) => TranslateToBase(value, OpticalScaleMultiplier);
    }
}
