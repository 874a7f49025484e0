/*
 * Extends power/energy translation with a per-area form. Unless the energy monitor type is NONE, a
 * translated value is divided by the area of one unit, taken from the fixed area translator, and
 * the unit text gains a per-square suffix. The area unit follows the beam width units in the
 * shared translator state and is folded into pixels, inches or centimeters. The constructor
 * subscribes to both the translator state and the fixed area translator. Each change from either
 * is passed on to this object's listeners as StateChanged, because either one alters the result.
 */
#region using

using System;
using EvsaLix.Results;
using EvsaLix.Results.Translation;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Result.Translator.Properties;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.Shared.Properties;
using Fenreria.TreePattern.Interfaces;

#endregion

namespace Fenreria.Result.Translator
{
    public class FluenceTranslator : PETranslator, IFluenceTranslator
    {
        #region private

        /// <summary>
        /// Fixed area translator from the trunk, used only to convert 1 into _areaTranslatorUnits
        /// for the divisor in Translate and the multiplier in TranslateToBase.
        /// </summary>
        private readonly ILengthTranslator _areaTranslator;
        private readonly ISupportServerChange _translatorState;
        private readonly TranslatorStateRouter _tStateRouter;
        /// <summary>
        /// Area unit text and its matching unit, both set by BeamWidthUnitsChange, first during the
        /// constructor's EventRefresh.
        /// </summary>
        private string _unitsStr;
        private LengthUnits _areaTranslatorUnits;

        #endregion

        #region Constructors

        public FluenceTranslator(ISupportInterfaceX resultEngine, ISupportInterfaceX translatorTrunk)
            : base(resultEngine, translatorTrunk)
        {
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
            _areaTranslator = translatorTrunk.GetInterfaceX(ResultTranslatorInterfaces.FIXED_AREA_TRANSLATOR.ToString()) as ILengthTranslator;
            if(_areaTranslator == null)
            {
                throw new InvalidOperationException("AreaPETranslator needs to use the fixed area Translator");
            }
            // Local router: it stays registered with the area translator, so areaChanged keeps
            // being raised without a field holding it.
            var _areaRouter = new TranslatedResultStateChangeRouter();
            if(!(_areaTranslator as ISupportServerChange).AddCallback(_areaRouter))
            {
                throw new InvalidOperationException("AreaPETranslator needs to register for area change events");
            }
            _tStateRouter.BeamWidthUnitsChange += BeamWidthUnitsChange;
            // Replays the current state so BeamWidthUnitsChange can set _areaTranslatorUnits and
            // _unitsStr before any translation uses them.
            _translatorState.EventRefresh(_tStateRouter);
            _areaRouter.StateChange += areaChanged;
        }

        #endregion

        #region ITranslateResults

        public override double Translate(double value)
        {
            if (_peType == EnergyMonitorType.NONE)
            {
                return base.Translate(value);
            }
            // If base gives 6 and the area translator turns 1 into 2, the result is 3 per unit
            // area.
            return base.Translate(value)/_areaTranslator.Translate(1, _areaTranslatorUnits);
        }

        public override double TranslateToBase(double value)
        {
            return TranslateToBase(value, Quantifier);
        }

        /// <summary>
        /// Inverse of Translate for a chosen quantifier: multiplies by the same area factor instead
        /// of dividing.
        /// </summary>
        public override double TranslateToBase(double value, EnergyUnitQuantifier energyUnitQuantifier)
        {
            if (_peType == EnergyMonitorType.NONE)
            {
                return base.TranslateToBase(value, energyUnitQuantifier);
            }
            return base.TranslateToBase(value, energyUnitQuantifier) * _areaTranslator.Translate(1, _areaTranslatorUnits);
        }

        #endregion
        
        #region IResultValueTranslator

        public override string Units
        {
            get
            {
                if (_peType == EnergyMonitorType.NONE)
                {
                    return base.Units;
                }
                // Base unit text followed by "/", the area unit text and "²".
                return base.Units + "/" + _unitsStr + "²";
            }
        }

        #endregion

        #region IPEQuantifierTranslator

        /// <summary>
        /// QuantifierOverride wins when set; otherwise the quantifier from PETranslator is used.
        /// </summary>
        public override EnergyUnitQuantifier Quantifier
        {
            get
            {
                if(QuantifierOverride == null)
                {
                    return base.Quantifier;
                }
                return QuantifierOverride.GetValueOrDefault();
            }
        }

        public EnergyUnitQuantifier? QuantifierOverride
        {
            get;set;
        }

        #endregion

        #region private

        /// <summary>
        /// A change in the area translator alters every value translated here, so all listeners are
        /// told.
        /// </summary>
        private void areaChanged(object sender)
        {
            _callbacks.CallAll(cb => cb.StateChanged(this));
        }
        private void BeamWidthUnitsChange(object sender)
        {
            var iface = sender as ITranslatorState;
            if (iface == null)
            {
                throw new InvalidOperationException("Expecting an ITranslatorState here");
            }
            Resources.Culture = SPGlobalization.GetGlobalization().GetCulture;

            // Pixels stay pixels, Inches and Mils both map to inches, and any other unit maps to
            // centimeters; the default label's position does not matter, since C# matches cases by
            // value.
            switch (iface.BeamWidthUnits)
            {
                case LengthUnits.Pixels:
                    _areaTranslatorUnits = LengthUnits.Pixels;
                    _unitsStr = SharedResources.Pixels;
                    break;

                default:
                    _areaTranslatorUnits = LengthUnits.Centimeters;
                    _unitsStr = SharedResources.CentimeterAbbreviation;
                    break;

                case LengthUnits.Inches:
                case LengthUnits.Mils:
                    _areaTranslatorUnits = LengthUnits.Inches;
                    _unitsStr = SharedResources.InchAbbreviation;
                    break;
            }
            // Notifies on every call, even when the unit did not change.
            _callbacks.CallAll(cb => cb.StateChanged(this));
        }
        #endregion
    }
}
