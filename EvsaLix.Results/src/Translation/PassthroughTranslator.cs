/*
 * Returns every value unchanged in both directions, with an empty unit string and an empty default
 * format.
 */
namespace EvsaLix.Results.Translation
{
    internal class PassthroughTranslator : IResultValueTranslator
    {
        public string DefaultFormat => string.Empty;

        public string Units => string.Empty;

        public double Translate(double value) => value;

        public double TranslateToBase(double value) => value;
    }
}
