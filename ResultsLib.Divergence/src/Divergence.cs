/*
 * Turns beam widths in pixels into divergence angles for the X, Y and diagonal axes, using one of
 * three methods chosen through programmable settings. The constructor wires a change router to two
 * handlers, and InitializeDependentResults registers that router with the engine's settings
 * manager. The handlers copy settings into fields and mark the results stale. Calculate then
 * combines each width with the pixel scale, the optical scale and the distance that the method
 * uses. SetProgrammableSettings and GetProgrammableSettings map the fields to and from a persisted
 * dictionary, and missing entries are written back with the current values.
 */
using EvsaLix.Configuration;
using EvsaLix.Results;
using BG.Interfaces;
using BG.ResultEngine;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.Routers.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using System;

namespace ResultsLib.Divergence
{
    public class Divergence : Fenreria.ResultEngine.Calculation, IProgrammableCalculation, IPersistent
    {
        private IResult _beamWidthX;
        private IResult _beamWidthY;
        private IResult _beamWidthD;
        private IResult _pixelScale;
        private IResult _divX;
        private IResult _divY;
        private IResult _divD;

        private DivergenceMethod _method;
        /// <summary>
        /// Widths already measured at the first point, which the two-point method subtracts. They
        /// start at zero.
        /// </summary>
        private double _firstPointX;
        private double _firstPointY;
        private double _firstPointD;
        /// <summary>
        /// These defaults apply until settings supply values. They are also written back when the
        /// settings lack these keys.
        /// </summary>
        private double _focalLength = 1000;
        private double _detectorDistance = 1000;
        private double _separationDistance = 1000;
        /// <summary>
        /// Scales the frame pixel scale in every method. It stays 1.0 until an optical scale
        /// setting is received.
        /// </summary>
        private double _opticalScale = 1.0;

        /// <summary>
        /// Routes divergence and optical scale change events to the two handlers below. It is
        /// registered with the settings manager during initialization and removed again in Dispose.
        /// </summary>
        private BGProgrammableCalculationChangeRouter _settingsChangeRouter;

        private IManageProgrammableSettings _settingsManager;

        public Divergence()
        {
            Name = BGProgrammableCalculationNames.DIVERGENCE.ToString();
            DefaultGroup = "divergence";

            _divX = this.AddResult("divergenceAngle_XM_", ResultType.Angle);
            _divX.ISO = true;
            _divX.ISOReference = "11145 3.8.1";
            _divY = this.AddResult("divergenceAngle_Ym_", ResultType.Angle);
            _divY.ISO = true;
            _divY.ISOReference = "11145 3.8.1";
            _divD = this.AddResult("divergenceDAngle", ResultType.Angle);
            _divD.ISO = true;
            _divD.ISOReference = "11145 3.8.1";

            _settingsChangeRouter = new BGProgrammableCalculationChangeRouter();
            _settingsChangeRouter.DivergenceSettingsChange += DivergenceSettingsChanged;
            _settingsChangeRouter.OpticalScaleSettingsChange += _settingsChangeRouter_OpticalScaleSettingsChange;

            // Brings the ISO flags set just above into line with the initial method.
            UpdateISO();
        }

        public override void InitializeDependentResults()
        {
            _beamWidthX = GetDependentResult("BeamWidthX");
            _beamWidthY = GetDependentResult("BeamWidthY");
            _beamWidthD = GetDependentResult("BeamWidth");
            _pixelScale = GetDependentResult("frameInfoPixelScale");

            // SetProgrammableSettings, when it writes back missing keys, and Dispose both use this
            // field, so it must be assigned before either of them runs.
            _settingsManager = (IManageProgrammableSettings)_engine.GetInterfaceX(ResultEngineInterfaces.RESULT_SETTINGS.ToString());
            if (_settingsManager == null)
            {
                throw (new InvalidOperationException(Name + " calculation is unable to find the result settings"));
            }
            // A missing manager or a failed registration stops initialization with an exception,
            // rather than letting the calculation run on default settings.
            if (_settingsManager.AddCallback(_settingsChangeRouter) == false)
            {
                throw (new InvalidOperationException(Name + " calculation failed to register for settings change events"));
            }

            // Issued only after registration succeeds, so the router's handlers are attached when
            // the manager refreshes through it.
            _settingsManager.EventRefresh(_settingsChangeRouter);
        }

        /// <summary>
        /// Reads from the sender, not from _settingsManager, so a sender that is not an
        /// IManageProgrammableSettings throws an exception.
        /// </summary>
        private void DivergenceSettingsChanged(object sender)
        {
            IManageProgrammableSettings divergenceSettingsManager = sender as IManageProgrammableSettings;
            if (divergenceSettingsManager == null)
            {
                throw (new InvalidOperationException("Expecting a ProgrammableSettingsManager here"));
            }

            SetProgrammableSettings(divergenceSettingsManager.GetSettings(BGProgrammableCalculationNames.DIVERGENCE.ToString()));
        }

        private void _settingsChangeRouter_OpticalScaleSettingsChange(object sender)
        {
            IManageProgrammableSettings opticalScaleSettingsManager = sender as IManageProgrammableSettings;
            if (opticalScaleSettingsManager == null)
            {
                throw (new InvalidOperationException("Expecting a ProgrammableSettingsManager here"));
            }

            // The optical scale is stored under a separate settings name. If its key is absent,
            // the previous value is kept.
            IPersistentStateDictionary dictionary = opticalScaleSettingsManager.GetSettings(ProgrammableCalculationNames.OPTICAL_SCALE.ToString());
            if (dictionary.ContainsKey(OpticalScaleSettings.OPTICAL_SCALE.ToString()))
            {
                _opticalScale = (double)dictionary[OpticalScaleSettings.OPTICAL_SCALE.ToString()];
            }
            _upToDate = false;
        }

        public override void Dispose()
        {
            // Unregisters the router before the base cleanup, so the manager no longer calls back
            // into this calculation.
            _settingsManager.RemoveCallback(_settingsChangeRouter);
            base.Dispose();
        }

        public override void Calculate()
        {
            double pixelSize;
            // In every method the pixel size is the pixel scale × the optical scale, which turns
            // pixel widths into lengths. A method not listed here leaves the previous results
            // unchanged.
            switch (_method)
            {
                case DivergenceMethod.FocalLength:
                    // Uses the form width × pixel size / focal length. Example: 100 px × 5 × 1.0 /
                    // 1000 = 0.5. A focal length of zero or less sets all three results to null
                    // instead of dividing.
                    if (_focalLength > 0)
                    {
                        pixelSize = _pixelScale.Value.Value * _opticalScale;
                        _divX.Value = _beamWidthX.Value * pixelSize / _focalLength;
                        _divY.Value = _beamWidthY.Value * pixelSize / _focalLength;
                        _divD.Value = _beamWidthD.Value * pixelSize / _focalLength;
                    }
                    else
                    {
                        _divX.Value = null;
                        _divY.Value = null;
                        _divD.Value = null;
                    }
                    break;
                case DivergenceMethod.FarFieldWideAngle:
                    pixelSize = _pixelScale.Value.Value * _opticalScale;
                    // Computes the full angle from half the physical width over the detector
                    // distance. Example: 100 px × 5 = 500, half of that is 250, and
                    // 2·atan(250/1000) ≈ 0.490.
                    _divX.Value = 2.0 * Math.Atan2(_beamWidthX.Value.Value * pixelSize / 2.0, _detectorDistance);
                    _divY.Value = 2.0 * Math.Atan2(_beamWidthY.Value.Value * pixelSize / 2.0, _detectorDistance);
                    _divD.Value = 2.0 * Math.Atan2(_beamWidthD.Value.Value * pixelSize / 2.0, _detectorDistance);
                    break;
                case DivergenceMethod.FarField2Point:
                    pixelSize = _pixelScale.Value.Value * _opticalScale;
                    // Uses the change in width since the first point over the separation distance.
                    // Math.Abs keeps the angle positive when the current width is the smaller one.
                    // Example: 600 − 400 = 200, and 2·atan(100/1000) ≈ 0.199.
                    _divX.Value = Math.Abs(2.0 * Math.Atan2((_beamWidthX.Value.Value * pixelSize - _firstPointX) / 2.0, _separationDistance));
                    _divY.Value = Math.Abs(2.0 * Math.Atan2((_beamWidthY.Value.Value * pixelSize - _firstPointY) / 2.0, _separationDistance));
                    _divD.Value = Math.Abs(2.0 * Math.Atan2((_beamWidthD.Value.Value * pixelSize - _firstPointD) / 2.0, _separationDistance));
                    break;
                default:
                    break;
            }

        }

        private void UpdateISO()
        {
            // Only the focal-length method marks the three results as ISO. Both far-field methods
            // clear the flag.
            if (_method == DivergenceMethod.FocalLength)
            {
                _divX.ISO = true;
                _divY.ISO = true;
                _divD.ISO = true;
            }
            else
            {
                _divX.ISO = false;
                _divY.ISO = false;
                _divD.ISO = false;
            }
        }

        /// <summary>
        /// Each key that is present overwrites its field. A missing key keeps the field's current
        /// value and flags a write-back, so an empty dictionary keeps every default and stores them
        /// all.
        /// </summary>
        public void SetProgrammableSettings(IPersistentStateDictionary nodes)
        {
            bool addSettings = false;
            if (nodes.ContainsKey(DivergenceSettings.DIVERGENCE_METHOD.ToString()))
            {
                _method = (DivergenceMethod)nodes[DivergenceSettings.DIVERGENCE_METHOD.ToString()];
            }
            else
            {
                addSettings = true;
            }
            if (nodes.ContainsKey(DivergenceSettings.DETECTOR_DISTANCE.ToString()))
            {
                // Each cast unboxes the stored object, so a value of another boxed type, such as
                // an int distance, throws InvalidCastException.
                _detectorDistance = (double)nodes[DivergenceSettings.DETECTOR_DISTANCE.ToString()];
            }
            else
            {
                addSettings = true;
            }
            if (nodes.ContainsKey(DivergenceSettings.FOCAL_LENGTH.ToString()))
            {
                _focalLength = (double)nodes[DivergenceSettings.FOCAL_LENGTH.ToString()];
            }
            else
            {
                addSettings = true;
            }
            if (nodes.ContainsKey(DivergenceSettings.SEPARATION_DISTANCE.ToString()))
            {
                _separationDistance = (double)nodes[DivergenceSettings.SEPARATION_DISTANCE.ToString()];
            }
            else
            {
                addSettings = true;
            }
            if (nodes.ContainsKey(DivergenceSettings.FIRST_POINT_X.ToString()))
            {
                _firstPointX = (double)nodes[DivergenceSettings.FIRST_POINT_X.ToString()];
            }
            else
            {
                addSettings = true;
            }
            if (nodes.ContainsKey(DivergenceSettings.FIRST_POINT_Y.ToString()))
            {
                _firstPointY = (double)nodes[DivergenceSettings.FIRST_POINT_Y.ToString()];
            }
            else
            {
                addSettings = true;
            }
            if (nodes.ContainsKey(DivergenceSettings.FIRST_POINT_D.ToString()))
            {
                _firstPointD = (double)nodes[DivergenceSettings.FIRST_POINT_D.ToString()];
            }
            else
            {
                addSettings = true;
            }

            // Reapplied so that the ISO flags follow any change of method. The results are then
            // marked stale for recalculation.
            UpdateISO();
            _upToDate = false;

            if (addSettings)
            {
                // The handler is detached during the write-back, so a change event raised by
                // AddSettings cannot re-enter this method, and it is reattached afterwards. The
                // full set is stored, not just the missing keys.
                _settingsChangeRouter.DivergenceSettingsChange -= DivergenceSettingsChanged;
                _settingsManager.AddSettings(BGProgrammableCalculationNames.DIVERGENCE.ToString(), GetProgrammableSettings());
                _settingsChangeRouter.DivergenceSettingsChange += DivergenceSettingsChanged;
            }
        }

        public IPersistentStateDictionary GetProgrammableSettings()
        {
            // Builds a fresh dictionary on each call with all seven settings, the same keys that
            // SetProgrammableSettings reads.
            IPersistentStateDictionary dictionary = new PersistentStateDictionary();
            dictionary[DivergenceSettings.DETECTOR_DISTANCE.ToString()] = _detectorDistance;
            dictionary[DivergenceSettings.DIVERGENCE_METHOD.ToString()] = _method;
            dictionary[DivergenceSettings.FIRST_POINT_X.ToString()] = _firstPointX;
            dictionary[DivergenceSettings.FIRST_POINT_Y.ToString()] = _firstPointY;
            dictionary[DivergenceSettings.FIRST_POINT_D.ToString()] = _firstPointD;
            dictionary[DivergenceSettings.FOCAL_LENGTH.ToString()] = _focalLength;
            dictionary[DivergenceSettings.SEPARATION_DISTANCE.ToString()] = _separationDistance;
            return dictionary;
        }
    }
}
