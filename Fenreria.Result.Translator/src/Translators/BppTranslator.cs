/*
 * Identity translator: values pass through unchanged in both directions. It formats in scientific
 * notation and takes its unit abbreviation from resources. It keeps no listeners: AddCallback and
 * RemoveCallback return false, and EventRefresh does nothing, so subscribers never receive state
 * changes.
 */
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Result.Translator.Properties;
using EvsaLix.Results.Translation;
using Fenreria.TreePattern.Interfaces;
using ISupportServerChange = Fenreria.TreePattern.Interfaces.ISupportServerChange;

namespace Fenreria.Result.Translator.Translators
{
    public class BppTranslator : ITranslateResults
    {
        public double Translate(double value)
        {
            return value;
        }

        public double TranslateToBase(double value)
        {
            return value;
        }

        public string DefaultFormat
        {
            get { return "0.000e+00"; }
        }

        public string Units
        {
            get { return Resources.BppUnitAbbreviation; }
        }

        /// <summary>
        /// These three members are virtual, so a subclass can override them to support listeners.
        /// </summary>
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
