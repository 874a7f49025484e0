/*
 * Converts pixel lengths into real length units. A pixel count is multiplied by the scale
 * ScaleTranslator computes from the pixel pitch and the optical scale multiplier, then by
 * UnitHelper's micron-to-unit multiplier; Pixels passes through unchanged. The pixel pitch comes
 * from a result in the result engine. The unit comes from the beam width units in the shared
 * translator state, read through a TranslatorStateRouter that the constructor subscribes and
 * replays. A change of unit is reported to listeners as StateChanged, and AreaTranslator builds on
 * this class.
 */
#region using

using System;
using EvsaLix.Results;
using EvsaLix.Results.Translation;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.Shared.ResultEngine;
using Fenreria.Shared.Routers;
using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.TreePattern.Interfaces;

#endregion

namespace Fenreria.Result.Translator
{
    public class LengthTranslator : ScaleTranslator, ILengthTranslator
    {
        #region private

        /// <summary>
        /// Pixel pitch result; a null Value is read as 1 by PixelPitch.
        /// </summary>
        private readonly IResult _pixelPitchResult;
        private readonly ISupportServerChange _translatorState;
        /// <summary>
        /// Null stands for DefaultUnits (Millimeters), so a move between null and Millimeters is
        /// not reported as a change.
        /// </summary>
        private LengthUnits? _units;
        private readonly TranslatorStateRouter _tStateRouter;
        private readonly ResultChangeRouter _dummyCallback = new ResultChangeRouter();
        protected string _unitsStr;

        #endregion

        #region Constructors

        public LengthTranslator(ISupportInterfaceX resultEngine, ISupportInterfaceX translatorTrunk)
            : base(translatorTrunk)
        {
            if (resultEngine == null)
            {
                throw new InvalidOperationException("LengthTranslator needs a the Result engine trunk to get the pixel pitch value");
            }
            // The result name is built as RESULT, a dot, then PIXEL_PITCH.
            _pixelPitchResult = resultEngine.GetInterfaceX(string.Format("{0}.{1}", ResultEngineInterfaces.RESULT, ResultNames.PIXEL_PITCH)) as IResult;
            if (_pixelPitchResult == null)
            {
                throw new InvalidOperationException("LengthTranslator is unable to get the pixel pitch value");
            }
            _pixelPitchResult.AddCallback(_dummyCallback);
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
            _tStateRouter.BeamWidthUnitsChange += BeamWidthUnitsChange;
            // Replays the current state so BeamWidthUnitsChange can set _units before the first
            // translation.
            _translatorState.EventRefresh(_tStateRouter);
        }

        #endregion

        #region ILengthTranslator

        public virtual LengthUnits LengthUnits
        {
            get
            {
                return (_units == null) ? DefaultUnits : _units.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Inverse of the four-argument Translate. A null pitch or multiplier falls back to the
        /// current PixelPitch and OpticalScaleMultiplier. If the two factors multiply to 0.5, then
        /// 1.0 becomes 2 px.
        /// </summary>
        public virtual double TranslateToBase(double value, LengthUnits lengthUnits, double? pixelPitch = null, double? opticalScaleMultiplier = null)
        {
            return lengthUnits == LengthUnits.Pixels
                   ? value
                   : value/((base.Translate(pixelPitch == null ? PixelPitch : pixelPitch.GetValueOrDefault(),
                                            opticalScaleMultiplier == null ? OpticalScaleMultiplier : opticalScaleMultiplier.GetValueOrDefault()))*
                            (UnitHelper.GetMicronToLengthUnitMultiplier(lengthUnits)));
        }

        /// <summary>
        /// If base.Translate(pitch, multiplier) gives 5 and the unit multiplier is 0.001, then 200
        /// px becomes 200 × 5 × 0.001 = 1.0.
        /// </summary>
        public virtual double Translate(double value, LengthUnits lengthUnits, double? pixelPitch = null, double? opticalScaleMultiplier = null)
        {

            return lengthUnits == LengthUnits.Pixels
                       ? value
                       : value*(base.Translate(pixelPitch == null ? PixelPitch : pixelPitch.GetValueOrDefault(), opticalScaleMultiplier == null ? OpticalScaleMultiplier : opticalScaleMultiplier.GetValueOrDefault()))*
                                (UnitHelper.GetMicronToLengthUnitMultiplier(lengthUnits));
        }

        /// <summary>
        /// Uses the multiplier passed in, together with the current unit and pixel pitch.
        /// </summary>
        public override double TranslateToBase(double value, double opticalScaleMultiplier)
        {
            return TranslateToBase(value, LengthUnits, PixelPitch, opticalScaleMultiplier);
        }

        public double PixelPitch
        {
            get
            {
                return _pixelPitchResult.Value == null ? 1 : _pixelPitchResult.Value.GetValueOrDefault();
            }
        }

        public LengthUnits DefaultUnits
        {
            get { return LengthUnits.Millimeters; }
        }

        /// <summary>
        /// Protected and writable so derived classes can show another format.
        /// </summary>
        protected string _format = "0.000e+00";
        public override string DefaultFormat
        {
            get { return _format; }
        }

        #endregion

        #region IResultValueTranslator

        public override string Units
        {
            get {  return UnitHelper.GetLengthUnitString(LengthUnits);  }
        }


        #endregion

        #region IResultTranslate

        /// <summary>
        /// Uses the current LengthUnits, with the current pitch and multiplier as fallbacks.
        /// </summary>
        public override double Translate(double value)
        {
            return Translate(value, LengthUnits);
        }

        public override double TranslateToBase(double value)
        {
            return TranslateToBase(value, LengthUnits);
        }

        #endregion

        #region private

        protected virtual void BeamWidthUnitsChange(object sender)
        {
            var iface = sender as ITranslatorState;
            if (iface == null)
            {
                throw new InvalidOperationException("Expecting an ITranslatorState here");
            }
            // State Millimeters gives null and state Inches gives Inches; listeners are told only
            // when this differs from _units.
            LengthUnits? temp = iface.BeamWidthUnits == DefaultUnits ? default(LengthUnits?) : iface.BeamWidthUnits;
            if (temp != _units)
            {
                _units = temp;
                _callbacks.CallAll(cb => cb.StateChanged(this));
            }
        }
        #endregion
    }
}
