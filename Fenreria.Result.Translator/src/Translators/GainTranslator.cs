/*
 * Passes gain values through unchanged in both directions and reports them in decibels with two
 * decimals. It does not derive from BaseTranslator, so it implements the translation and
 * change-notification interfaces itself. Registration returns false and refresh does nothing,
 * because nothing here ever changes.
 */
namespace Fenreria.Result.Translator.Translators
{
    using Fenreria.Interfaces.ResultEngine;
    using Fenreria.TreePattern.Interfaces;

    public class GainTranslator : ITranslateResults, EvsaLix.Results.Translation.IResultValueTranslator, ISupportServerChange
    {
        public string DefaultFormat => "0.00";

        public string Units => "dB";

        public double Translate(double value)
        {
            // An identity conversion, so TranslateToBase(Translate(x)) returns x.
            return value;
        }

        public double TranslateToBase(double value)
        {
            return value;
        }

        public virtual bool AddCallback(IServerChange callback)
        {
            return false;
        }

        public virtual bool RemoveCallback(IServerChange callback)
        {
            return false;
        }

        public virtual void EventRefresh(IServerChange callback)
        {
        }
    }
}
