/*
 * Converts fractions to percentages and back, shown with two decimals and a "%" unit; it has no
 * state, so every callback is refused.
 */
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Result.Translator
{
    public class PercentageTranslator : BaseTranslator
    {
        #region IResultVauleTranslate

        public override double TranslateToBase(double value)
        {
            // Percent to fraction: 12.5 becomes 0.125.
            return value / 100d;
        }
        #endregion

        #region ISupportServerChange

        public override bool AddCallback(IServerChange callback)
        {
            return false;
        }

        public override bool RemoveCallback(IServerChange callback)
        {
            return false;
        }

        public override void EventRefresh(IServerChange callback)
        {
        }
        #endregion

        #region ITranslateResults

        public override double Translate(double value)
        {
            // Fraction to percent: 0.125 shows as 12.5.
            return value * 100d;
        }
        public override string DefaultFormat { get { return "n2"; } }

        #endregion

        #region IResultValueTranslator

        public override string Units
        {
            get { return "%"; }
        }
        #endregion
    }
}
