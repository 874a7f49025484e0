using System;
using System.Reactive;
using System.Reactive.Linq;
using EvsaLix.UI.ViewModels;
using Fenreria.Interfaces;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.UI.Client.Controllers;
using ReactiveUI;

namespace Fenreria.UI.Client.ViewModels
{
    /// <summary>
    /// The connected camera's exposure, gain and black level (its raw data source's EGB), and which of them a
    /// camera's screens hide.
    /// </summary>
    public class EGBViewModel : ViewModelBase
    {
        private readonly IDataSourceController _dataSourceController;
        private bool _hideExposure;
        private bool _hideGain;
        private bool _hideBlackLevel;

        public EGBViewModel(IDataSourceController dataSourceController)
        {
            _dataSourceController = dataSourceController ?? throw new ArgumentNullException(nameof(dataSourceController));
            _dataSourceController.DataSourceSelected.Subscribe(_ => Refresh()).DisposeWith(this);
        }

        private IEGB EGB => _dataSourceController.RawDataSourceTrunk?.GetInterfaceX("EGB") as IEGB;

        public bool IsAvailable => EGB != null;

        public double Exposure
        {
            get => EGB?.Exposure ?? 0;
            set => Set(egb => egb.Exposure = value);
        }

        public double Gain
        {
            get => EGB?.Gain ?? 0;
            set => Set(egb => egb.Gain = value);
        }

        public int BlackLevel
        {
            get => EGB?.Blacklevel ?? 0;
            set => Set(egb => egb.Blacklevel = value);
        }

        public bool HideExposure
        {
            get => _hideExposure;
            set => this.RaiseAndSetIfChanged(ref _hideExposure, value);
        }

        public bool HideGain
        {
            get => _hideGain;
            set => this.RaiseAndSetIfChanged(ref _hideGain, value);
        }

        public bool HideBlackLevel
        {
            get => _hideBlackLevel;
            set => this.RaiseAndSetIfChanged(ref _hideBlackLevel, value);
        }

        private void Set(Action<IEGB> set)
        {
            var egb = EGB;
            if (egb != null)
            {
                set(egb);
                Refresh();
            }
        }

        private void Refresh()
        {
            this.RaisePropertyChanged(nameof(IsAvailable));
            this.RaisePropertyChanged(nameof(Exposure));
            this.RaisePropertyChanged(nameof(Gain));
            this.RaisePropertyChanged(nameof(BlackLevel));
        }
    }

    /// <summary>
    /// The licensing group: shown while the connected source keeps a licence that does not license the program.
    /// </summary>
    public class LicensingViewModel : ViewModelBase
    {
        private readonly ILicensingController _licensingController;

        public LicensingViewModel(ILicensingController licensingController)
        {
            _licensingController = licensingController ?? throw new ArgumentNullException(nameof(licensingController));
            VisibleChange = licensingController.LicenseChange.Select(_ => IsVisible);
        }

        public bool IsVisible => _licensingController.IsLicensed() == false;

        public IObservable<bool> VisibleChange { get; }

        public string LicenseKey { get; set; }

        /// <summary>
        /// The source's answer to the key entered.
        /// </summary>
        public string Validate() => _licensingController.ValidateLicenseKey(LicenseKey);
    }

    /// <summary>
    /// The frame buffer's status: the frame shown of the frames held, and whether the slider hides while frames are
    /// captured.
    /// </summary>
    public class FrameBufferViewModel : ViewModelBase
    {
        private readonly IFrameCaptureController _frameCaptureController;
        private bool _hideSliderWhileCapturing = true;

        public FrameBufferViewModel(IFrameCaptureController frameCaptureController)
        {
            _frameCaptureController = frameCaptureController ?? throw new ArgumentNullException(nameof(frameCaptureController));
            frameCaptureController.CurrentFrameNumberChange.Subscribe(_ => this.RaisePropertyChanged(nameof(CurrentFrameNumber))).DisposeWith(this);
            frameCaptureController.FrameBufferSizeChange.Subscribe(_ => this.RaisePropertyChanged(nameof(FrameBufferSize))).DisposeWith(this);
            frameCaptureController.IsCapturingChange.Subscribe(_ => this.RaisePropertyChanged(nameof(IsSliderVisible))).DisposeWith(this);
        }

        public int FrameBufferSize => _frameCaptureController.FrameBufferSize;

        public int CurrentFrameNumber
        {
            get => _frameCaptureController.CurrentFrameNumber;
            set => _frameCaptureController.DispatchFrame(value);
        }

        public bool HideSliderWhileCapturing
        {
            get => _hideSliderWhileCapturing;
            set
            {
                this.RaiseAndSetIfChanged(ref _hideSliderWhileCapturing, value);
                this.RaisePropertyChanged(nameof(IsSliderVisible));
            }
        }

        public bool IsSliderVisible => !(_hideSliderWhileCapturing && _frameCaptureController.IsCapturing);
    }
}
