/*
 * Truncates values toward zero for display with no decimals; the base conversion stays the
 * identity from BaseTranslator.
 */
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Result.Translator
{
    public class IntegerTranslator : BaseTranslator
    {
        #region ITranslateResults

        public override double Translate(double value)
        {
            // The cast drops the fraction toward zero: 2.9 gives 2 and -2.9 gives -2.
            return (int)value;
        }
        public override string DefaultFormat { get { return "n0";} }

        #endregion

        #region ISupportServerChange

        /// <summary>
        /// Same refusal as BaseTranslator, since there is no state to report.
        /// </summary>
        public override bool AddCallback(Fenreria.TreePattern.Interfaces.IServerChange callback)
        {
            return false;
        }

        public override bool RemoveCallback(Fenreria.TreePattern.Interfaces.IServerChange callback)
        {
            return false;
        }

        public override void EventRefresh(Fenreria.TreePattern.Interfaces.IServerChange callback)
        {
        }
        #endregion
    }
}
