/*
 * Converts distances between a millimeter base and the selected length unit, optionally also
 * scaling through the optical scale multiplier handled by ScaleTranslator. The constructor takes
 * the object stored under "STATE" in the trunk, registers a router with it, attaches
 * DistanceUnitsChange to the router's distance-unit event and then calls EventRefresh. A unit
 * delivered through that event is kept in _units. When the unit changes, every callback in
 * _callbacks receives StateChanged.
 */
namespace Fenreria.Result.Translator.Translators
{
    using EvsaLix.Results;
    using EvsaLix.Results.Translation;
    using Fenreria.Interfaces;
    using Fenreria.Interfaces.Events;
    using Fenreria.Interfaces.ResultEngine;
    using Fenreria.Shared.Routers;
    using Fenreria.TreePattern.Interfaces;
    using System;

    public class DistanceTranslator : Fenreria.Result.Translator.ScaleTranslator, EvsaLix.Results.Translation.IDistanceTranslator, EvsaLix.Results.Translation.IResultValueTranslator
    {
        private readonly ISupportServerChange _translatorState;
        private readonly TranslatorStateRouter _tStateRouter;
        /// <summary>
        /// Null until DistanceUnitsChange stores a unit; until then DistanceUnits reports
        /// Millimeters.
        /// </summary>
        private LengthUnits? _units;

        public DistanceTranslator(ISupportInterfaceX translatorTrunk) : base(translatorTrunk)
        {
            this._translatorState = translatorTrunk.GetInterfaceX("STATE") as ISupportServerChange;
            if (this._translatorState == null)
            {
                throw new InvalidOperationException("The TranslatedResult was unable to get the TranslatorState from the ResultTranslatorCLT");
            }
            this._tStateRouter = new TranslatorStateRouter();
            // If registration fails the constructor throws, so an instance cannot exist without
            // receiving unit changes.
            if (!this._translatorState.AddCallback(this._tStateRouter))
            {
                throw new InvalidOperationException("TranslatedResult was unable to register for TranslatorState change events");
            }
            this._tStateRouter.DistanceUnitsChange += new Void_Object(this.DistanceUnitsChange);
            // Called after the handler is attached, so a unit reported during this refresh reaches
            // DistanceUnitsChange.
            this._translatorState.EventRefresh(this._tStateRouter);
        }

        public LengthUnits DistanceUnits => this._units ?? this.DefaultUnits;
        public LengthUnits DefaultUnits => LengthUnits.Millimeters;

        public virtual double Translate(double value, LengthUnits distanceUnits)
        {
            // Applies the unit factor only; no optical scale is involved in this overload.
            return value * distanceUnits.GetMillimeterToLengthUnitMultiplier();
        }

        public double TranslateToBase(double value, LengthUnits distanceUnits)
        {
            return value * distanceUnits.GetLengthUnitToMillimeterMultiplier();
        }

        public override string DefaultFormat => "0.000e+00";

        public override string Units => this.DistanceUnits.GetLengthUnitString();

        public virtual double TranslateToBase(double value, LengthUnits distanceUnit,
            double? opticalScaleMultiplier = null)
        {
            // An explicit multiplier overrides OpticalScaleMultiplier. For example, if
            // base.Translate gives 2 and the unit factor is 10, then 50 becomes 2.5.
            return value / (base.Translate(opticalScaleMultiplier ?? this.OpticalScaleMultiplier) *
                            distanceUnit.GetMillimeterToLengthUnitMultiplier());
        }

        public virtual double Translate(double value, LengthUnits distanceUnit,
            double? opticalScaleMultiplier = null)
        {
            // Scales through the base class first, then applies the millimeter-to-unit factor.
            return base.Translate(value, opticalScaleMultiplier ?? this.OpticalScaleMultiplier) *
                   distanceUnit.GetMillimeterToLengthUnitMultiplier();
        }

        public override double TranslateToBase(double value, double opticalScaleMultiplier)
        {
            return this.TranslateToBase(value, this.DistanceUnits, opticalScaleMultiplier);
        }

        public override double Translate(double value)
        {
            // C# prefers the overload without optional parameters, so this calls Translate(double,
            // LengthUnits) and skips the optical scale.
            return Translate(value, this.DistanceUnits);
        }

        public override double TranslateToBase(double value)
        {
            // Overload resolution picks TranslateToBase(double, LengthUnits), which only undoes
            // the unit factor.
            return this.TranslateToBase(value, this.DistanceUnits);
        }

        protected virtual void DistanceUnitsChange(object sender)
        {
            if (!(sender is ITranslatorState translatorState))
            {
                throw new InvalidOperationException(
                    "Expecting an ITranslatorState here");
            }

            var newValue = translatorState.DistanceUnits;

            // Equal units return without notifying. The first event always stores its value,
            // because _units starts as null.
            if (this._units == newValue) return;

            this._units = newValue;
            this._callbacks.CallAll(cb => cb.StateChanged(this));
        }
    }
}
