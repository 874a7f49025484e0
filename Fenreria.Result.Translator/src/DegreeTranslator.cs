/*
 * Converts angles between radians, the base value, and degrees; it holds no state, so it refuses
 * change callbacks.
 */
using System;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Result.Translator
{
    public class DegreeTranslator : Fenreria.Interfaces.ResultEngine.ITranslateResults
    {
        #region ITranslateResults

        public virtual double Translate(double value)
        {
            // Radians to degrees: π/2 gives 90 and π gives 180.
            return value * 180d/Math.PI;
        }

        /// <summary>
        /// Not virtual, so subclasses get this format unchanged.
        /// </summary>
        public string DefaultFormat 
        {
            get { return "n3"; }
        }

        #endregion

        #region IResultValueTranslator

        public virtual string Units
        {
            get { return "deg"; }
        }
        #endregion

        #region IResultVauleTranslate

        public virtual double TranslateToBase(double value)
        {
            // Degrees to radians: 180 gives π.
            return value * Math.PI / 180d;
        }
        #endregion

        #region ISupportServerChange

        /// <summary>
        /// False means no registration, as there are no state changes to report.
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
        #endregion
    }
}
