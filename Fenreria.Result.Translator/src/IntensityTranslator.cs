/*
 * Scales raw intensity counts by a power of two taken from the result engine's shift result:
 * translation divides by 2^shift and the reverse multiplies by it. It listens to the shift result
 * through a ResultChangeRouter. Whenever the shift changes, it tells its own
 * IResultTranslatorStateChange listeners, because every translated value depends on the shift.
 */
using System;
using EvsaLix.Results.Translation;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.Shared.ResultEngine;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Result.Translator
{
    public class IntensityTranslator : ITranslateResults
    {
        #region private

        /// <summary>
        /// Shift result found under RESULT plus ".Shift" in the result engine; a null Value means
        /// no scaling.
        /// </summary>
        private readonly IResult _shift;
        private readonly ServerChangeCollection<IResultTranslatorStateChange> _callbacks = new ServerChangeCollection<IResultTranslatorStateChange>();
        private readonly ResultChangeRouter _router = new ResultChangeRouter();

        #endregion

        #region Constructors

        public IntensityTranslator(ISupportInterfaceX resultEngine)
        {
            if (resultEngine == null)
            {
                throw new InvalidOperationException("PETranslator needs a valid ResultEngine Trunk");
            }
            _shift = resultEngine.GetInterfaceX(ResultEngineInterfaces.RESULT.ToString() + ".Shift") as IResult;
            // The handler is attached before the router is registered, so no notice from the shift
            // result is missed.
            _router.ResultChange += _shiftChangeRouter_ResultChange;
            _shift.AddCallback(_router);
        }

        #endregion

        #region ISupportServerChange

        public bool AddCallback(IServerChange callback)
        {
            var cb = callback as IResultTranslatorStateChange;
            return _callbacks.AddCallback(cb);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            var cb = callback as IResultTranslatorStateChange;
            return _callbacks.RemoveCallback(cb);
        }

        /// <summary>
        /// Tells only the callback given, and only if it is an IResultTranslatorStateChange.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            var cb = callback as IResultTranslatorStateChange;
            cb?.StateChanged(this);
        }
        #endregion

        #region ITranslateResults

        public virtual double Translate(double value)
        {

            // Shift 3 gives 1<<3 = 8, so 40 becomes 5; the int cast drops any fraction in the
            // shift.
            return (_shift.Value == null) ? value : value/(1 << (int) _shift.Value);
        }

        public virtual double TranslateToBase(double value)
        {
            // Inverse: with shift 3, 5 becomes 40 again.
            return (_shift.Value == null) ? value : (value*(1 << (int) _shift.Value));
        }
        /// <summary>
        /// Scientific notation with three decimals and a two-digit exponent.
        /// </summary>
        public virtual string DefaultFormat { get { return "0.000e+00";} }

        #endregion

        #region IResultValueTranslator

        public virtual string Units { get; } = "cnts";

        #endregion

        #region private

        private void _shiftChangeRouter_ResultChange(double? dbl)
        {
            _callbacks.CallAll(cb => cb.StateChanged(this));
        }

        #endregion

    }

}
