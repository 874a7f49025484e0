/*
 * Mirrors the controller's temperature and limits, and writes user edits to the limits back to the
 * controller. Controller streams set the properties. Property changes go back to the controller
 * only when they differ from its current value, which stops echoes. All subscriptions are disposed
 * with the view model, and it starts visible with preferred visibility allowed.
 */
using System;
using System.Reactive.Linq;
using BeamWatch.Source.Quabevel.UI.Controllers;
using EvsaLix.UI.ViewModels;
using EvsaLix.UI.Views;
using ReactiveUI;

namespace BeamWatch.Source.Quabevel.UI.ViewModels
{
    public class TemperatureViewModel : ViewModelBase, IVisibleAware, IVisiblePreferenceControllable
    {
        private bool _allowPreferredVisibilityChange;
        private bool _preferVisible;
        private bool _isVisible;
        private double _temperature;
        private double _minTemperature;
        private double _maxTemperature;

        public TemperatureViewModel(ITemperatureController temperatureController)
        {
            // StartWith puts the controller's current value ahead of the stream's own values, so
            // the property is set as soon as the subscription starts.
            temperatureController.MinTemperatureChange.StartWith(temperatureController.MinTemperature).Subscribe(t => MinTemperature = t).DisposeWith(this);
            temperatureController.MaxTemperatureChange.StartWith(temperatureController.MaxTemperature).Subscribe(t => MaxTemperature = t).DisposeWith(this);
            temperatureController.TemperatureChange.StartWith(temperatureController.Temperature).Subscribe(t => Temperature = t).DisposeWith(this);

            // WhenAnyValue also emits the current value, and the filter drops it along with any
            // value just copied from the controller. Example: the controller limit is 20 and the
            // user enters 25; the difference of 5 exceeds double.Epsilon, so SetMinTemperature(25)
            // runs.
            this.WhenAnyValue(x => x.MinTemperature).Where(t => Math.Abs(t - temperatureController.MinTemperature) > double.Epsilon).Subscribe(t => temperatureController.SetMinTemperature(t)).DisposeWith(this);
            this.WhenAnyValue(x => x.MaxTemperature).Where(t => Math.Abs(t - temperatureController.MaxTemperature) > double.Epsilon).Subscribe(t => temperatureController.SetMaxTemperature(t)).DisposeWith(this);

            IsVisible = true;
            AllowPreferredVisibility = true;
        }

        public double Temperature
        {
            get { return _temperature; }
            set { this.UpdateProperty(ref _temperature, value); }
        }

        public double MinTemperature
        {
            get { return _minTemperature; }
            set { this.UpdateProperty(ref _minTemperature, value); }
        }

        public double MaxTemperature
        {
            get { return _maxTemperature; }
            set { this.UpdateProperty(ref _maxTemperature, value); }
        }

        public bool PreferVisible
        {
            get { return _preferVisible; }
            set { this.UpdateProperty(ref _preferVisible, value); }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { this.UpdateProperty(ref _isVisible, value); }
        }

        /// <summary>
        /// Builds a new observable on each access, which starts with the current IsVisible.
        /// </summary>
        public IObservable<bool> VisibleChange => this.WhenAnyValue(x => x.IsVisible);

        public bool AllowPreferredVisibility
        {
            get { return _allowPreferredVisibilityChange; }
            set { this.UpdateProperty(ref _allowPreferredVisibilityChange, value); }
        }

        public IObservable<bool> AllowPreferredVisibilityChange => this.WhenAnyValue(x => x.AllowPreferredVisibility);
    }
}
