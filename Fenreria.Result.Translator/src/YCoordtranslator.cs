/*
 * Converts raw Y coordinates into lengths measured from the origin center, and converts them back.
 * Every Translate and TranslateToBase overload ends in the five-argument form, which applies the
 * origin offset and flip and then hands the distance to the LengthTranslator base for units, pixel
 * pitch and optical scale. OriginChanged stores nothing. It only tells registered listeners to
 * re-read their values.
 */
using System;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.Routers;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Results.Translation;
using ISupportServerChange = Fenreria.TreePattern.Interfaces.ISupportServerChange;

namespace Fenreria.Result.Translator
{
    /// <summary>
    /// Y is measured relative to the origin center with the axis flipped: the translated value is
    /// (origin - raw) scaled, so raw values above the origin become negative.
    /// </summary>
    public class YCoordTranslator : LengthTranslator, IYCoordTranslator
    {
        private readonly IOrigin _origin;
        private readonly OriginChangeRouter _originChangeRouter = new OriginChangeRouter();

        public YCoordTranslator(ISupportInterfaceX resultEngine, ISupportInterfaceX resultTranslatorTrunk)
            : base(resultEngine, resultTranslatorTrunk)
        {
            // This check runs after the base constructor, which has already used the trunk.
            if (resultTranslatorTrunk == null)
                throw new InvalidOperationException(
                    "YCoordTranslator needs the result translator trunk to get the origin");
            _origin =
                resultTranslatorTrunk.GetInterfaceX(ResultTranslatorInterfaces.ORIGIN.ToString()) as IOrigin;
            if (_origin == null)
                throw new InvalidOperationException("YCoordTranslator needs the origin");
            // The handler is attached before AddCallback, so any notification sent while
            // registering already reaches OriginChanged.
            _originChangeRouter.OriginChange += OriginChanged;
            // The return value is ignored here as well. OriginCenterY is read live on each call.
            _origin.AddCallback(_originChangeRouter);

            // Coordinates are shown in scientific notation with six decimals in the mantissa.
            _format = "0.000000e+00";
        }

        public double OriginCenterY
        {
            get { return _origin.OriginCenter.Y; }
        }

        public double TranslateToBase(double value, double originCenterY, LengthUnits? lengthUnits = null,
            double? pixelPitch = null, double? opticalScaleMultiplier = null)
        {
            // This is the inverse of Translate. Scaled 20 with origin 100 gives raw 80.
            return originCenterY
                   - base.TranslateToBase(value, lengthUnits ?? LengthUnits, pixelPitch, opticalScaleMultiplier);
        }

        /// <summary>
        /// The offset and flip are applied in raw units before conversion. For example, raw 80 with
        /// origin 100 hands 20 to the base Translate.
        /// </summary>
        public double Translate(double value, double originCenterY, LengthUnits? lengthUnits = null,
            double? pixelPitch = null, double? opticalScaleMultiplier = null)
        {
            return base.Translate(originCenterY - value, lengthUnits ?? LengthUnits, pixelPitch, opticalScaleMultiplier);
        }

        /// <summary>
        /// Carries no value. Listeners pick up the new origin by translating again.
        /// </summary>
        private void OriginChanged(object sender)
        {
            _callbacks.CallAll(cb => { cb.StateChanged(this); });
        }

        /// <summary>
        /// Overloads without an origin argument pass through the LengthUnits overload, which fills
        /// in the current OriginCenterY, so the flip is applied exactly once per call.
        /// </summary>
        public override double Translate(double value, double opticalScaleMultiplier)
        {
            return Translate(value, LengthUnits, PixelPitch, opticalScaleMultiplier);
        }

        public override double Translate(double value, LengthUnits lengthUnits, double? pixelPitch = null, double? opticalScaleMultiplier = null)
        {
            return Translate(value, OriginCenterY, lengthUnits, pixelPitch, opticalScaleMultiplier);
        }

        public override double TranslateToBase(double value, double opticalScaleMultiplier)
        {
            return TranslateToBase(value, LengthUnits, PixelPitch, opticalScaleMultiplier);
        }

        public override double TranslateToBase(double value, LengthUnits lengthUnits, double? pixelPitch = null, double? opticalScaleMultiplier = null)
        {
            return TranslateToBase(value, OriginCenterY, lengthUnits, pixelPitch, opticalScaleMultiplier);
        }

        /// <summary>
        /// The current LengthUnits, PixelPitch and OpticalScaleMultiplier are supplied here, and
        /// the origin is added further down the chain.
        /// </summary>
        public override double Translate(double value)
        {
            return Translate(value, LengthUnits, PixelPitch,OpticalScaleMultiplier);
        }

        public override double TranslateToBase(double value)
        {
            return TranslateToBase(value, LengthUnits, PixelPitch, OpticalScaleMultiplier);
        }
    }
}
