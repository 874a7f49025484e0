/*
 * Mirrors an IOpticalScale's enabled flag and scale value as bindable properties in both
 * directions. Changes on the scale arrive through an OpticalScaleChangeRouter registered as its
 * callback and are copied into the properties. The property setters write each new value back to
 * the scale.
 */
using EvsaLix.UI.ViewModels;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.Routers.Result_Engine;
using System;

namespace RingCoreProfiler.Computation.UI.ViewModels
{
    public class OpticalScalingSettingsViewModel : ViewModelBase
    {
        private readonly IOpticalScale _opticalScale;
        private bool _isEnabled;
        private double _scaleValue;

        public OpticalScalingSettingsViewModel(IOpticalScale opticalScale)
        {
            // A null scale throws InvalidOperationException, as does a failed AddCallback just
            // below.
            _opticalScale = opticalScale ?? throw new InvalidOperationException("OpticalScalingSettingsViewModel received null for IOpticalScale");

            var opticalScaleChangeRouter = new OpticalScaleChangeRouter();
            if (!_opticalScale.AddCallback(opticalScaleChangeRouter))
                throw new InvalidOperationException("OpticalScalingSettingsViewModel is unable to add callback for IOpticalScale");                       

            opticalScaleChangeRouter.EnableChange += EnableChanged;
            opticalScaleChangeRouter.ScaleValueChange += ScaleValueChanged;

            // The handlers are attached before these initial copies and before EventRefresh, so
            // anything the router raises from that call reaches them.
            IsEnabled = _opticalScale.Enabled;
            ScaleValue = _opticalScale.ScaleValue;
            _opticalScale.EventRefresh(opticalScaleChangeRouter);
        }

        private void EnableChanged(object sender)
        {
            // A sender that is not an IOpticalScale is ignored.
            if (sender is IOpticalScale opticalScale)
                this.IsEnabled = opticalScale.Enabled;
        }

        private void ScaleValueChanged(object sender)
        {
            if (sender is IOpticalScale opticalScale)
                this.ScaleValue = opticalScale.ScaleValue;
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled == value)
                    return;

                // The equality guard keeps a value copied in from the scale from being written
                // back when it already matches. A differing value is stored locally first and then
                // pushed to the scale.
                UpdateProperty(ref _isEnabled, value);
                _opticalScale.Enabled = value;
            }
        }

        public double ScaleValue
        {
            get { return _scaleValue; }
            set
            {
                if (_scaleValue == value)
                    return;

                UpdateProperty(ref _scaleValue, value);
                _opticalScale.ScaleValue = value;
            }
        }
    }
}
