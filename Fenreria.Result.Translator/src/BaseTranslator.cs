/*
 * Identity translator: values pass through unchanged both ways, the unit text is empty and no
 * change notices are sent.
 */
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Result.Translator
{
    public class BaseTranslator:Fenreria.Interfaces.ResultEngine.ITranslateResults
    {
        #region ITranslateResults

        public virtual double Translate(double value)
        {
            return value;
        }
        /// <summary>
        /// Standard .NET numeric format with group separators and three decimal places.
        /// </summary>
        public virtual string DefaultFormat 
        {
            get { return "n3"; }
        }

        #endregion

        #region IResultValueTranslator
       
        public virtual string Units
        {
            get { return string.Empty; }
        }
        #endregion

        #region IResultVauleTranslate

        public virtual double TranslateToBase(double value)
        {
            return value;
        }
        #endregion

        #region ISupportServerChange

        /// <summary>
        /// Returns false to refuse every registration, since this translator has no state;
        /// subclasses with state override all three members.
        /// </summary>
        public virtual bool AddCallback(Fenreria.TreePattern.Interfaces.IServerChange callback)
        {
            return false;
        }

        public virtual bool RemoveCallback(Fenreria.TreePattern.Interfaces.IServerChange callback)
        {
            return false;
        }

        public virtual void EventRefresh(Fenreria.TreePattern.Interfaces.IServerChange callback)
        {
        }
        #endregion
    }
}
