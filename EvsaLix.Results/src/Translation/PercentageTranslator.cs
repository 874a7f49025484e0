namespace EvsaLix.Results.Translation
{
    /// <summary>
    /// Displays fractions as percentages, for example 0.25 becomes 25.
    /// </summary>
    public class PercentageTranslator : IResultValueTranslator
    {
        /// <summary>
        /// The "f" format does not scale the value, so Translate alone gives the
        /// percentage.
        /// </summary>
        public string DefaultFormat => "f5";

        public string Units => "%";

        public double Translate(double value) => value*100;

        public double TranslateToBase(double value) => value/100;
    }
}
