/*
 * Shows a power/energy value as a percentage by scaling with PETranslator's _multiplier and by
 * 100, and undoes both for the base value.
 */
#region using

using Fenreria.TreePattern.Interfaces;

#endregion

namespace Fenreria.Result.Translator
{
    public class PEPercentageTranslator : PETranslator
    {
        #region Constructors

        public PEPercentageTranslator(ISupportInterfaceX resultEngine, ISupportInterfaceX translatorTrunk)
            : base(resultEngine, translatorTrunk)
        {
        }

        #endregion

        #region ITranslateResults

        public override double Translate(double value)
        {
            // With _multiplier 0.5, a value of 0.5 gives 25.
            return value * _multiplier * 100d;
        }

        public override double TranslateToBase(double value)
        {
            // Undoes Translate: with _multiplier 0.5, 25 becomes 0.5 again.
            return value / _multiplier / 100d;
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
