/*
 * Copies the optical scale's effective value into the result engine's programmable settings under
 * "OPTICAL_SCALE". This happens once at construction and again on every scale change, so a
 * disabled scale is written as 1.0.
 */
using EvsaLix.Configuration;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.TreePattern.Interfaces;
using System;

namespace Fenreria.Result.Translator
{
    public class OpticalScaleUpdater
    {
        #region Fields
        private readonly IManageProgrammableSettings _settingsManager;
        #endregion

        #region Constructors
        public OpticalScaleUpdater(IOpticalScale opticalScale, ISupportGetInterfaceX resultEngine)
        {
            _settingsManager = resultEngine.GetInterfaceX("RESULT_SETTINGS") as IManageProgrammableSettings;

            if (_settingsManager == null)
            {
                throw new InvalidOperationException("OpticalScaleUpdater is Unable to get the ProgrammableSettingsManager");
            }

            OpticalScaleChangeRouter rtr = new OpticalScaleChangeRouter();
            rtr.ScaleValueChange += _opticalScaleRouter_ScaleValueChange;
            opticalScale.AddCallback(rtr);
            // Pushes the current value at once, so the settings match the scale before any change
            // occurs.
            opticalScale.EventRefresh(rtr);
        }

        #endregion

        #region Event Handlers
        void _opticalScaleRouter_ScaleValueChange(object sender)
        {
            // Only a sender that is an IOpticalScale is written; any other sender is ignored.
            if(!(sender as IOpticalScale is IOpticalScale os))
            {
                return;
            }

            IPersistentStateDictionary nodes = new PersistentStateDictionary();
            nodes["OPTICAL_SCALE"] = os.ScaleValue;
            _settingsManager.AddSettings("OPTICAL_SCALE", nodes);
        }
        #endregion
    }
}
