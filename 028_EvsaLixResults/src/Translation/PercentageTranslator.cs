namespace EvsaLix.Results.Translation
{
    /// <summary>
    /// Displays fractions as percentages, for example 0.25 becomes 25.
    /// </summary>
    public class PercentageTranslator : IResultValueTranslator
    {
        /// <summary>
        /// The "p" format itself multiplies by 100 when formatting, so it applies on top of
        /// Translate.
        /// </summary>
        public string DefaultFormat => "p5";

        public string Units => "%";

        public double Translate(double value) => value*100;

        public double TranslateToBase(double value) => value/100;
    }
}
