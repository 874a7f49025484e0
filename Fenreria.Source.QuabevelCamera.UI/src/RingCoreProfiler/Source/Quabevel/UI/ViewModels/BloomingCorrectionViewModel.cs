/*
 * Mirrors a core IBloomingCorrection as bindable properties. The constructor wires a change router
 * whose events copy Enabled, Wavelength and CorrectionAvailable from the event sender. It
 * registers the router as a callback and then asks the core to refresh, which seeds the current
 * state. Enabled and Wavelength write user changes back to the core, while the wavelength limits
 * and IsVisible are read only once during construction.
 */
using System;
using EvsaLix.UI.ViewModels;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Events;
using Fenreria.Shared.Routers.DataSource;

namespace RingCoreProfiler.Source.Quabevel.UI.ViewModels
{
    public class BloomingCorrectionViewModel : ViewModelBase
    {
        private readonly IBloomingCorrection _bloomingCorrection;

        public BloomingCorrectionViewModel(
            IBloomingCorrection bloomingCorrection,
            IPointSpreadCoordinator pointSpreadCoordinator)
        {
             _bloomingCorrection = bloomingCorrection 
                                  ?? throw new ArgumentNullException(nameof(bloomingCorrection));
            
             if (pointSpreadCoordinator == null)
             {
                throw new ArgumentNullException(nameof(pointSpreadCoordinator));
             }

             // Handlers are attached before AddCallback and EventRefresh, so the values pushed by
             // the initial refresh already reach the properties.
             var router = new BloomingCorrectionChangeRouter();
             router.EnableChange += OnEnabledChange;
             router.WaveLengthChange += OnWavelengthChange;
             router.IsAvailableChange += CorretionAvailableChange;

            // WavelengthLimits is a pair, with Item1 the minimum and Item2 the maximum. Nothing
            // updates these after construction.
            MinWavelength = _bloomingCorrection.WavelengthLimits.Item1;
            MaxWavelength = _bloomingCorrection.WavelengthLimits.Item2;
            
            IsVisible = pointSpreadCoordinator.BloomingCorrectionIsSupported;
            
            // If the core refuses the callback, construction fails with InvalidOperationException
            // instead of leaving a view model that would never receive changes.
            if (!_bloomingCorrection.AddCallback(router))
            {
                throw new InvalidOperationException(
                    "BloomingCorrectionViewModel unable to add callback to core IBloomingCorrection implementation");
            }

            // The refresh is sent to the router just registered, so the initial Enabled,
            // Wavelength and CorrectionAvailable values arrive through the same handlers as later
            // changes.
            _bloomingCorrection.EventRefresh(router);
        }

        private void CorretionAvailableChange(object sender)
        {
            // Each handler requires the sender to be an IBloomingCorrection and throws otherwise.
            // The value is read from the sender, not from the injected _bloomingCorrection.
            if (!(sender is IBloomingCorrection viewModel))
            {
                throw new InvalidOperationException("Expected blooming correction event from an implementation of IBloomingCorrection");
            }

            CorrectionAvailable = viewModel.CorrectionIsAvailable;
        }

        private void OnWavelengthChange(object sender)
        {
            if (!(sender is IBloomingCorrection viewModel))
            {
                throw new InvalidOperationException("Expected blooming correction event from an implementation of IBloomingCorrection");
            }

            Wavelength = viewModel.Wavelength;
        }

        private void OnEnabledChange(object sender)
        {
            if (!(sender is IBloomingCorrection viewModel))
            {
                throw new InvalidOperationException("Expected blooming correction event from an implementation of IBloomingCorrection");
            }

            Enabled = viewModel.Enabled;
        }

        public bool Enabled
        {
            get => _enabled;
            set
            {
                // An update carrying the value already held returns here, before notifying or
                // writing back to the core.
                if (_enabled == value)
                {
                    return;
                }

                UpdateProperty(ref _enabled, value,
                    nameof(Enabled));
                
                // The core is written after the change notification. This path also runs for
                // values that arrive from OnEnabledChange when they differ from the held value.
                _bloomingCorrection.Enabled = value;
            }
        }
        public bool CorrectionAvailable
        {
            get => _correctionAvailable;
            set
            {
                if (_correctionAvailable == value)
                {
                    return;
                }

                // No write-back here: availability only flows from the core into the view model.
                UpdateProperty(ref _correctionAvailable, value,
                    nameof(CorrectionAvailable));
            }
        }

        public int Wavelength
        {
            get => _wavelength;
            set
            {
                if (_wavelength == value)
                {
                    return;
                }

                UpdateProperty(ref _wavelength, value,
                    nameof(Wavelength));
                
                // The value is passed to the core as it is. This setter does not check it against
                // MinWavelength or MaxWavelength.
                _bloomingCorrection.Wavelength = value;
            }
        }

        public int MinWavelength
        {
            get => _minWavelength;
            private set
            {
                if (_minWavelength == value)
                {
                    return;
                }

                UpdateProperty(ref _minWavelength, value,
                    nameof(MinWavelength));
            }
        }
        public int MaxWavelength
        {
            get => _maxWavelength;
            private set
            {
                if (_maxWavelength == value)
                {
                    return;
                }

                _maxWavelength = value;
                UpdateProperty(ref _maxWavelength, value,
                    nameof(MaxWavelength));
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            private set
            {
                if (_isVisible == value)
                {
                    return;
                }

                _isVisible = value;
                UpdateProperty(ref _isVisible, value,
                    nameof(IsVisible));
            }
        }

        private bool _enabled;
        private int _wavelength;
        private int _minWavelength;
        private int _maxWavelength;
        private bool _isVisible;
        private bool _correctionAvailable;
    }
}
