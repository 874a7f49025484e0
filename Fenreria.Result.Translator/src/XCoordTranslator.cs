/*
 * Length translator for X coordinates that offsets values by the origin's center X. Translate
 * subtracts OriginCenterX before LengthTranslator's conversion, and TranslateToBase adds it after
 * the inverse conversion. Every override funnels into the two five-argument methods, which call
 * the base four-argument overloads directly. Origin changes notify listeners through the inherited
 * _callbacks, and the default format becomes scientific with six decimals.
 */
using System;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.Routers;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Results.Translation;
using ISupportServerChange = Fenreria.TreePattern.Interfaces.ISupportServerChange;

namespace Fenreria.Result.Translator
{
    public class XCoordTranslator : LengthTranslator, IXCoordTranslator
    {
        private readonly IOrigin _origin;
        private readonly OriginChangeRouter _originChangeRouter = new OriginChangeRouter();

        public XCoordTranslator(ISupportInterfaceX resultEngine, ISupportInterfaceX resultTranslatorTrunk)
            : base(resultEngine, resultTranslatorTrunk)
        {
            _origin =
                resultTranslatorTrunk.GetInterfaceX(ResultTranslatorInterfaces.ORIGIN.ToString()) as IOrigin;
            if (_origin == null)
                throw new InvalidOperationException("XCoordTranslator needs the origin");
            _originChangeRouter.OriginChange += OriginChanged;
            // The handler is attached before registering, so notifications routed after
            // registration reach OriginChanged.
            _origin.AddCallback(_originChangeRouter);

            // Overrides the inherited format field that the base constructor set.
            _format = "0.000000e+00";
        }


        private void OriginChanged(object sender)
        {
            _callbacks.CallAll(cb => { cb.StateChanged(this); });
        }

        public double OriginCenterX
        {
            get { return _origin.OriginCenter.X; }
        }

        /// <summary>
        /// Example: with origin X 100, the value is first converted back to base units by
        /// LengthTranslator, then 100 is added. A null lengthUnits falls back to the current
        /// LengthUnits.
        /// </summary>
        public double TranslateToBase(double value, double originCenterX, LengthUnits? lengthUnits = null,
            double? pixelPitch = null, double? opticalScaleMultiplier = null)
        {
            return base.TranslateToBase(value, lengthUnits ?? LengthUnits, pixelPitch, opticalScaleMultiplier) +
                   originCenterX;
        }

        /// <summary>
        /// Example: with origin X 100, a base value of 150 becomes 50 before LengthTranslator
        /// converts it to display units.
        /// </summary>
        public double Translate(double value, double originCenterX, LengthUnits? lengthUnits = null, double? pixelPitch = null,
            double? opticalScaleMultiplier = null)
        {
            return base.Translate(value - originCenterX, lengthUnits ?? LengthUnits, pixelPitch, opticalScaleMultiplier);
        }

        /// <summary>
        /// Routes through the four-argument override below, which supplies OriginCenterX to the
        /// origin-aware overload.
        /// </summary>
        public override double Translate(double value, double opticalScaleMultiplier)
        {
            return Translate(value, LengthUnits, PixelPitch, opticalScaleMultiplier);
        }

        public override double Translate(double value, LengthUnits lengthUnits, double? pixelPitch = null, double? opticalScaleMultiplier = null)
        {
            return Translate(value, OriginCenterX, lengthUnits, pixelPitch, opticalScaleMultiplier);
        }

        public override double TranslateToBase(double value, double opticalScaleMultiplier)
        {
            return TranslateToBase(value, LengthUnits, PixelPitch, opticalScaleMultiplier);
        }

        public override double TranslateToBase(double value, LengthUnits lengthUnits, double? pixelPitch = null, double? opticalScaleMultiplier = null)
        {
            return TranslateToBase(value, OriginCenterX, lengthUnits, pixelPitch, opticalScaleMultiplier);
        }

        /// <summary>
        /// Uses the current length units, pixel pitch and optical scale, all read at call time.
        /// </summary>
        public override double Translate(double value)
        {
            return Translate(value, LengthUnits, PixelPitch, OpticalScaleMultiplier);
        }

        public override double TranslateToBase(double value)
        {
            return TranslateToBase(value, LengthUnits, PixelPitch, OpticalScaleMultiplier);
        }
    }
}
