using System;
using System.Reactive;
using System.Reactive.Linq;
using EvsaLix.UI.ViewModels;
using Fenreria.Interfaces;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.RawDataSource;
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
            // Every selection raises change for all values, since they come from the new source's
            // trunk.
            _dataSourceController.DataSourceSelected.Subscribe(_ => Refresh()).DisposeWith(this);
        }

        /// <summary>
        /// Looked up again on each access, so the values always follow the trunk now selected. It
        /// is null when there is no trunk or the trunk has no EGB.
        /// </summary>
        private IEGB EGB => _dataSourceController.RawDataSourceTrunk?.GetInterfaceX("EGB") as IEGB;

        public bool IsAvailable => EGB != null;

        public double Exposure
        {
            // Reads 0 while no EGB is available.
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
            // A set with no EGB is dropped and raises nothing. After a set, Refresh makes the view
            // read back what the camera kept.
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
        private string _message;

        public LicensingViewModel(ILicensingController licensingController)
        {
            _licensingController = licensingController ?? throw new ArgumentNullException(nameof(licensingController));
            // Reads IsVisible again at each licence change and ignores the value the change
            // carries. The current state is not sent on subscribing.
            VisibleChange = licensingController.LicenseChange.Select(_ => IsVisible);
            // A non-null answer from Validate is shown as the message, and License runs only when
            // Validate answers null.
            LicenseCommand = ReactiveCommand.Create(() => { Message = Validate() ?? _licensingController.License(LicenseKey).Message; }).DisposeWith(this);
        }

        public bool IsVisible => _licensingController.IsLicensed() == false;

        public IObservable<bool> VisibleChange { get; }

        public string LicenseKey { get; set; }

        /// <summary>
        /// The source's answer to the key entered.
        /// </summary>
        public string Validate() => _licensingController.ValidateLicenseKey(LicenseKey);

        /// <summary>
        /// Licenses the source with the key entered, once the key is valid; Message tells the outcome.
        /// </summary>
        public ReactiveCommand<Unit, Unit> LicenseCommand { get; }

        public string Message
        {
            get => _message;
            private set => this.RaiseAndSetIfChanged(ref _message, value);
        }
    }

    /// <summary>
    /// The frame buffer's status: the frame shown of the frames held, and whether the slider hides while frames are
    /// captured.
    /// </summary>
    public class FrameBufferViewModel : ViewModelBase
    {
        private readonly IFrameCaptureController _frameCaptureController;
        /// <summary>
        /// By default the slider hides while capturing.
        /// </summary>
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
            // Raises nothing itself. The view updates only when CurrentFrameNumberChange fires.
            set => _frameCaptureController.DispatchFrame(value);
        }

        public bool HideSliderWhileCapturing
        {
            get => _hideSliderWhileCapturing;
            set
            {
                this.RaiseAndSetIfChanged(ref _hideSliderWhileCapturing, value);
                // Raised even when the flag did not change, because visibility also depends on
                // capture.
                this.RaisePropertyChanged(nameof(IsSliderVisible));
            }
        }

        /// <summary>
        /// Hidden only when the flag is set and a capture is running.
        /// </summary>
        public bool IsSliderVisible => !(_hideSliderWhileCapturing && _frameCaptureController.IsCapturing);
    }
}

namespace Fenreria.UI.Client.ViewModels
{
    /// <summary>
    /// The connected camera's gamma (its gamma controller).
    /// </summary>
    public class GammaViewModel : ViewModelBase
    {
        private readonly IGammaController _gammaController;

        public GammaViewModel(IGammaController gammaController)
        {
            _gammaController = gammaController ?? throw new ArgumentNullException(nameof(gammaController));
            gammaController.GammaChange.Subscribe(_ => this.RaisePropertyChanged(nameof(Gamma))).DisposeWith(this);
        }

        public double Gamma
        {
            get => _gammaController.Gamma;
            // Raises nothing itself and relies on GammaChange to update the view.
            set => _gammaController.ChangeGamma(value);
        }
    }

    /// <summary>
    /// The connected camera's trigger (its raw data source's TRIGGER): in and out, their delays and the input's
    /// polarity.
    /// </summary>
    public class TriggerViewModel : ViewModelBase
    {
        private readonly IDataSourceController _dataSourceController;

        public TriggerViewModel(IDataSourceController dataSourceController)
        {
            _dataSourceController = dataSourceController ?? throw new ArgumentNullException(nameof(dataSourceController));
            // An empty property name tells the view that every property changed.
            dataSourceController.DataSourceSelected.Subscribe(_ => this.RaisePropertyChanged(string.Empty)).DisposeWith(this);
        }

        /// <summary>
        /// Looked up again on each access and null when there is no trunk or no TRIGGER interface,
        /// so every getter falls back to its default.
        /// </summary>
        private ITrigger Trigger => _dataSourceController.RawDataSourceTrunk?.GetInterfaceX("TRIGGER") as ITrigger;

        public bool IsAvailable => Trigger != null;

        public bool TriggerIn
        {
            get => Trigger?.TriggerIn ?? false;
            set => Set(t => t.TriggerIn = value);
        }

        public double TriggerInDelay
        {
            get => Trigger?.TriggerInDelay ?? 0;
            set => Set(t => t.TriggerInDelay = value);
        }

        public TriggerPolarity TriggerInPolarity
        {
            get => Trigger?.TriggerInPolarity ?? default;
            set => Set(t => t.TriggerInPolarity = value);
        }

        public bool SupportsTriggerOut => Trigger?.SupportsTriggerOut ?? false;

        /// <summary>
        /// Which of the trigger's settings a camera's screens hide.
        /// </summary>
        public bool HideTriggerInPolarity { get; set; }

        public bool HideTriggerInDelay { get; set; }

        public bool HideOutTrigger { get; set; }

        public bool TriggerOut
        {
            get => Trigger?.TriggerOut ?? false;
            set => Set(t => t.TriggerOut = value);
        }

        private void Set(Action<ITrigger> set)
        {
            var trigger = Trigger;
            if (trigger != null)
            {
                set(trigger);
                // A set with no trigger is dropped. Otherwise every property is raised, since one
                // setting can change what the others read back.
                this.RaisePropertyChanged(string.Empty);
            }
        }
    }
}
