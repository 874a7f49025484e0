/*
 * Applies an optical scale factor on top of BaseTranslator's conversion. Translate multiplies the
 * base result by the scale, and TranslateToBase divides the base-converted value by it. The
 * constructor looks up the optical scale on the translator trunk, registers a router, attaches the
 * handler, then calls EventRefresh. Scale changes notify listeners held in this class's own
 * callback collection, which the AddCallback, RemoveCallback and EventRefresh overrides use.
 */
using System;
using System.Windows;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.Shared.Properties;
using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces;
using EvsaLix.Results.Translation;
using Fenreria.TreePattern;
using ISupportServerChange = Fenreria.TreePattern.Interfaces.ISupportServerChange;

namespace Fenreria.Result.Translator
{
    public class ScaleTranslator : BaseTranslator, IScaleTranslator
    {
        private readonly IOpticalScale _opticalScale;
        private readonly OpticalScaleChangeRouter _opticalScaleRouter = new OpticalScaleChangeRouter();
        /// <summary>
        /// Listeners registered through this class's AddCallback override are kept here and told
        /// about scale changes.
        /// </summary>
        protected ServerChangeCollection<IResultTranslatorStateChange> _callbacks =
            new ServerChangeCollection<IResultTranslatorStateChange>();

        public ScaleTranslator(ISupportInterfaceX translatorTrunk)
        {
            if (translatorTrunk == null)
                throw new InvalidOperationException("Scale Translator needs a valid Translator trunk");

            _opticalScale =
                translatorTrunk.GetInterfaceX(ResultTranslatorInterfaces.OPTICAL_SCALE.ToString()) as IOpticalScale;
            if (_opticalScale == null)
                throw new InvalidOperationException("LengthTranslator needs a valid Optical Scale");

            if (!_opticalScale.AddCallback(_opticalScaleRouter))
                throw new InvalidOperationException("Translated result was unable to register for Optical Scale events");

            // The handler is attached after registering but before EventRefresh, so the refresh
            // reaches OpticaleScaleValueChange.
            _opticalScaleRouter.ScaleValueChange += OpticaleScaleValueChange;
            _opticalScale.EventRefresh(_opticalScaleRouter);
        }

        public double OpticalScaleMultiplier
        {
            // Read live from the optical scale on every access, not cached.
            get { return _opticalScale.ScaleValue; }
        }

        /// <summary>
        /// Example: if BaseTranslator's TranslateToBase turns the value into 10 and the multiplier
        /// is 2, the result is 5. A zero multiplier follows double division and gives infinity or
        /// NaN.
        /// </summary>
        public virtual double TranslateToBase(double value, double opticalScaleMultiplier)
        {
            return base.TranslateToBase(value)/opticalScaleMultiplier;
        }

        /// <summary>
        /// Example: a base translation of 5 with multiplier 2 gives 10.
        /// </summary>
        public virtual double Translate(double value, double opticalScaleMultiplier)
        {
            return base.Translate(value)*opticalScaleMultiplier;
        }

        /// <summary>
        /// The parameterless overloads use the scale value current at call time.
        /// </summary>
        public override double Translate(double value)
        {
            return Translate(value, OpticalScaleMultiplier);
        }

        public override double TranslateToBase(double value)
        {
            return TranslateToBase(value, OpticalScaleMultiplier);
        }

        public override string Units
        {
            get { return SharedResources.MicrometerAbbreviation; }
        }

        /// <summary>
        /// The sender is only type-checked; listeners read the new scale through
        /// OpticalScaleMultiplier.
        /// </summary>
        private void OpticaleScaleValueChange(object sender)
        {
            var opticalScale = sender as IOpticalScale;
            if (opticalScale == null)
                throw new InvalidOperationException("Expecting an IOpticalScale here");
            _callbacks.CallAll(cb => { cb.StateChanged(this); });
        }
        public override bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as IResultTranslatorStateChange);
        }

        public override bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IResultTranslatorStateChange);
        }

        /// <summary>
        /// Only the given callback is notified, and only if it implements
        /// IResultTranslatorStateChange.
        /// </summary>
        public override void EventRefresh(IServerChange callback)
        {
            var chng = callback as IResultTranslatorStateChange;
            if (chng != null)
                chng.StateChanged(this);
        }
    }
}
