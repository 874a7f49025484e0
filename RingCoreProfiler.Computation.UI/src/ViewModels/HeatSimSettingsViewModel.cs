/*
 * Keeps three heat-simulation settings (thermal diffusivity, travel speed and the heat-diffusion
 * flag) in step in both directions with an IProgrammableSettingsContainer. One observable over
 * SettingChanged is filtered per key, and each filtered stream starts with the container's current
 * value and assigns the property. Each property is also watched with WhenAnyValue and written back
 * through ChangeSettingValue. The setters' equality checks and the tolerance filters keep an
 * echoed value from looping.
 */
using EvsaLix.Results;
using EvsaLix.UI.ViewModels;
using ReactiveUI;
using RingCoreProfiler.Shared;
using Fenreria.Interfaces.ResultEngine;
using System;
using System.Reactive.Linq;

namespace RingCoreProfiler.Computation.UI.ViewModels
{
    public class HeatSimSettingsViewModel : ViewModelBase
    {
        private double _thermalDiffusivity;
        private double _travelSpeed;
        private bool _heatDiffusionSimEnabled;

        public HeatSimSettingsViewModel(IProgrammableSettingsContainer settings)
        {
            // Each Subscribe below on this observable attaches its own handler to the container's
            // SettingChanged event.
            var settingsChangeObservable = Observable.FromEventPattern<CalculationSettingChangeEventArgs>(
                 h => settings.SettingChanged += h, h => settings.SettingChanged -= h)
            .Select(args => args.EventArgs);

            // StartWith seeds the property from the container at construction. The epsilon filter
            // drops values equal to the current property: with ThermalDiffusivity at 2.5, a
            // reported 2.5 is dropped and 2.6 is assigned. The unboxing cast requires Value to be
            // boxed as a double.
            settingsChangeObservable.Where(s => s.Key == RCProgrammableSettings.ThermalDiffusivity)              
            .Select(s => (double)s.Value)
            .StartWith(settings.GetSettingValue<double>(RCProgrammableSettings.ThermalDiffusivity))
            .Where(v => Math.Abs(ThermalDiffusivity - v) > double.Epsilon)
            .Subscribe(v => ThermalDiffusivity = v).DisposeWith(this);

            settingsChangeObservable.Where(s => s.Key == RCProgrammableSettings.TravelSpeed)               
             .Select(s => (double)s.Value)
             .StartWith(settings.GetSettingValue<double>(RCProgrammableSettings.TravelSpeed))
             .Where(v => Math.Abs(TravelSpeed - v) > double.Epsilon)
             .Subscribe(v => TravelSpeed = v).DisposeWith(this);


            // The flag needs no tolerance filter, because its setter already returns early on an
            // equal value.
            settingsChangeObservable.Where(s => s.Key == RCProgrammableSettings.HeatDiffusionSimEnabled)
           .Select(s => (bool)s.Value)
           .StartWith(settings.GetSettingValue<bool>(RCProgrammableSettings.HeatDiffusionSimEnabled))
           .Subscribe(v => HeatDiffusionSimEnabled = v).DisposeWith(this);

            //Whenever changes are made locally, set in the engine
            //These events will be ignored by the event handler above (from settings)

            this.WhenAnyValue(x => x.TravelSpeed).ObserveOnTaskScheduler().Subscribe(_ =>
            {
                // WhenAnyValue also emits the current value when subscribed, so construction
                // writes initial values back once. For example, a stored TravelSpeed of -1 is
                // clamped to 0.01 by the setter, and 0.01 is then written to the container.
                settings.ChangeSettingValue(RCProgrammableSettings.TravelSpeed, this.TravelSpeed, false);
            });

            this.WhenAnyValue(x => x.ThermalDiffusivity).ObserveOnTaskScheduler().Subscribe(_ =>
            {
                settings.ChangeSettingValue(RCProgrammableSettings.ThermalDiffusivity, this.ThermalDiffusivity, false);
            });

            this.WhenAnyValue(x => x.HeatDiffusionSimEnabled).ObserveOnTaskScheduler().Subscribe(_ =>
            {
                settings.ChangeSettingValue(RCProgrammableSettings.HeatDiffusionSimEnabled, this.HeatDiffusionSimEnabled, false);
            });
        }

        public bool HeatDiffusionSimEnabled
        {
            get { return _heatDiffusionSimEnabled; }
            set
            {
                if (_heatDiffusionSimEnabled == value)
                    return;

                UpdateProperty(ref _heatDiffusionSimEnabled, value, nameof(HeatDiffusionSimEnabled));
            }
        }
        public double TravelSpeed
        {
            get { return _travelSpeed; }
            set
            {
                if (_travelSpeed == value)
                    return;

                // Zero and negative speeds become 0.01, so -3 is stored as 0.01. The equality
                // check above runs on the raw value, before this clamp.
                if (value <= 0)
                    value = 0.01;

                UpdateProperty(ref _travelSpeed, value, nameof(TravelSpeed));
            }
        }
        public double ThermalDiffusivity
        {
            get { return _thermalDiffusivity; }
            set
            {
                if (_thermalDiffusivity == value)
                    return;

                // Negative diffusivity is clamped to 0, and unlike TravelSpeed, 0 itself is
                // accepted.
                if (value < 0)
                    value = 0;

                UpdateProperty(ref _thermalDiffusivity, value, nameof(ThermalDiffusivity));
            }
        }
    }
}
