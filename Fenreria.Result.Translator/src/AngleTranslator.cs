/*
 * Converts angle results between radians and a display unit. The display unit is degrees, or
 * thousandths of a radian for every other AngleUnits value. The unit comes from AngleUnitOverride
 * when that is set, and otherwise from the shared translator state. The constructor subscribes to
 * that state through a TranslatorStateRouter and replays it at once. When the divergence units in
 * the state resolve to a different unit, registered IResultTranslatorStateChange listeners get
 * StateChanged so they can re-read Units and re-translate.
 */
#region using

using System;
using EvsaLix.Results;
using EvsaLix.Results.Translation;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.TreePattern.Interfaces;

#endregion

namespace Fenreria.Result.Translator
{
    public class AngleTranslator : DegreeTranslator, IAngleTranslator
    {
        #region private

        /// <summary>
        /// Listeners added through AddCallback are told only when the unit resolved from the state
        /// really changes.
        /// </summary>
        protected ServerChangeCollection<IResultTranslatorStateChange> _callbacks = new ServerChangeCollection<IResultTranslatorStateChange>();
        private readonly ISupportServerChange _translatorState;
        /// <summary>
        /// Unit taken from the translator state, where null stands for DefaultUnits, so a move
        /// between null and MilliRad is never seen as a change.
        /// </summary>
        private AngleUnits? _units;
        private readonly TranslatorStateRouter _tStateRouter;

        #endregion


        #region Constructors

        public AngleTranslator(ISupportInterfaceX translatorTrunk)
        {
            if (translatorTrunk == null)
            {
                throw new InvalidOperationException("AngleTranslator needs a valid translator trunk");
            }
            _translatorState = translatorTrunk.GetInterfaceX(ResultTranslatorInterfaces.STATE.ToString()) as ISupportServerChange;
            if (_translatorState == null)
            {
                throw new InvalidOperationException("The TranslatedResult was unable to get the TranslatorState from the ResultTranslatorCLT");
            }
            _tStateRouter = new TranslatorStateRouter();
            if (!_translatorState.AddCallback(_tStateRouter))
            {
                throw new InvalidOperationException("TranslatedResult was unable to register for TranslatorState change events");
            }
            // The handler is attached after the router is registered, and EventRefresh then
            // replays the current state through the router, so the handler can fill _units before
            // the first translation.
            _tStateRouter.DivergenceAngleUnitsChange += DivergenceAngleUnitsChange;
            _translatorState.EventRefresh(_tStateRouter);
        }

        #endregion

        #region IResultValueTranslator

        public override string Units
        {
            get
            {
                return UnitHelper.GetAngleUnitString(AngleUnits);
            }
        }

        #endregion

        #region IAngleTranslator

        public AngleUnits AngleUnits
        {
            get
            {
                // Precedence is AngleUnitOverride, then the unit from the state, then
                // DefaultUnits; setting the override raises no StateChanged.
                if(AngleUnitOverride == null)
                {
                    if(_units == null)
                    {
                        return DefaultUnits;
                    }
                    return _units.GetValueOrDefault();
                }
                return AngleUnitOverride.GetValueOrDefault();
            }
        }

        public AngleUnits? AngleUnitOverride
        {
            get;set;
        }

        public AngleUnits DefaultUnits
        {
            get
            {
                return AngleUnits.MilliRad;
            }
        }

        /// <summary>
        /// Uses the unit passed in, not the current one: Degree defers to DegreeTranslator (degrees
        /// to radians), and any other unit is divided by 1000, so 2.5 becomes 0.0025.
        /// </summary>
        public double TranslateToBase(double value, AngleUnits angleUnits)
        {
            if(angleUnits != AngleUnits.Degree)
            {
                return value/1000d;
            }
            return base.TranslateToBase(value);
        }

        #endregion  

        #region IResultTranslate

        /// <summary>
        /// Mirror of TranslateToBase for the current unit: 0.0025 becomes 2.5 for a non-degree
        /// unit, and π/2 becomes 90 for Degree.
        /// </summary>
        public override double Translate(double value)
        {
            if (AngleUnits != AngleUnits.Degree)
            {
                return value * 1000d;
            }
            return base.Translate(value);
        }

        public override double TranslateToBase(double value)
        {
            return TranslateToBase(value, AngleUnits);
        }

        #endregion

        #region ISupportServerChange

        public override bool AddCallback(IServerChange callback)
        {
            var cb = callback as IResultTranslatorStateChange;
            return _callbacks.AddCallback(cb);
        }

        public override bool RemoveCallback(IServerChange callback)
        {
            var cb = callback as IResultTranslatorStateChange;
            return _callbacks.RemoveCallback(cb);
        }

        /// <summary>
        /// Sends the current state only to the callback given, not to all listeners, so a newly
        /// added listener can sync itself.
        /// </summary>
        public override void EventRefresh(IServerChange callback)
        {
            callback.TryAs<IResultTranslatorStateChange>(cb=>cb.StateChanged(this));
        }
        #endregion

        #region private

        private void DivergenceAngleUnitsChange(object sender)
        {
            var iface = sender as ITranslatorState;
            if(iface == null)
            {
                throw new InvalidOperationException("Expecting an ITranslatorState here");
            }

            // State Degree gives temp Degree; state MilliRad gives null, which matches an unset
            // _units and so raises no notice.
            AngleUnits? temp = iface.DivergenceAngleUnits == DefaultUnits ? default(AngleUnits?) : iface.DivergenceAngleUnits;
            if(temp != _units)
            {
                _units = temp;
                _callbacks.CallAll(cb=>cb.StateChanged(this));
            }
        }
        #endregion
    }
}
