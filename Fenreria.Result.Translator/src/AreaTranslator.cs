/*
 * Converts pixel-squared areas to squared length units by squaring the factor LengthTranslator
 * applies to one pixel; the unit, the pixel pitch and the change notices all come from
 * LengthTranslator.
 */
#region using

using Fenreria.TreePattern.Interfaces;

#endregion

namespace Fenreria.Result.Translator
{
    public class AreaTranslator : LengthTranslator
    {
        #region Constructors

        public AreaTranslator(ISupportInterfaceX resultEngine, ISupportInterfaceX translatorTrunk)
            : base(resultEngine, translatorTrunk)
        {
        }

        #endregion

        #region ITranslateResults

        public override double Translate(double value)
        {
            if(LengthUnits == EvsaLix.Results.Translation.LengthUnits.Pixels)
            {
                return value;
            }
            // base.Translate(1) is the length of one pixel in the current unit; if that is 0.005,
            // one px² is 0.000025, so 400 px² becomes 0.01.
            var tmp = base.Translate(1d);
            return value*tmp*tmp;
        }

        public override double TranslateToBase(double value)
        {
            if (LengthUnits == EvsaLix.Results.Translation.LengthUnits.Pixels)
            {
                return value;
            }
            // Inverse of Translate, dividing by the same squared one-pixel factor.
            var tmp = base.Translate(1d);
            return value/(tmp*tmp);
        }

        #endregion

        #region IResultValueTranslator

        public override string Units
        {
            get
            {
                return base.Units + "²";
            }
        }

        #endregion
    }
}
