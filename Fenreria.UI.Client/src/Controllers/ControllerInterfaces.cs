using System;
using System.Collections.Generic;
using System.Reactive;
using System.Threading.Tasks;
using EvsaLix;
using EvsaLix.Extensions.ValueTypes;
using EvsaLix.Results;
using EvsaLix.UI.Controllers;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.UI.Client.Controllers
{
    // The controllers' contracts, as the screens (018 022 032 048 049 098 101) call them; each is implemented by the
    // controller of the same name over the program's trunks.

    /// <summary>
    /// The trunks of the running program: the data source's, the result engine's, and the observed (raw) data
    /// source's.
    /// </summary>
    public enum CoreLogicType
    {
        DataSource,
        ResultEngine,
        Observed
    }

    public interface ITrunkFactory
    {
        ICoreLogicTrunk GetTrunk(CoreLogicType type);

        ISupportGetInterfaceX GetSupportInterface(CoreLogicType type);

        ISupportServerChange GetSupportServer(CoreLogicType type);
    }

    /// <summary>
    /// The data sources that the program can use, the one selected, its state, and connecting and capturing.
    /// </summary>
    public interface IDataSourceController
    {
        IReadOnlyList<IDSInfo> AvailableDataSources { get; }

        IObservable<IReadOnlyList<IDSInfo>> AvailableDataSourcesChange { get; }

        IDSInfo CurrentDataSource { get; }

        /// <summary>
        /// The source about to be selected (null: about to disconnect).
        /// </summary>
        IObservable<IDSInfo> DataSourceSelecting { get; }

        /// <summary>
        /// The source selected (null: disconnected).
        /// </summary>
        IObservable<IDSInfo> DataSourceSelected { get; }

        ICoreLogicTrunk RawDataSourceTrunk { get; }

        DataSourceStatus CurrentDataSourceStatus { get; }

        IObservable<DataSourceStatus> CurrentDataSourceStatusChange { get; }

        bool CurrentDataSourceOnline { get; }

        IObservable<bool> CurrentDataSourceOnlineChange { get; }

        /// <summary>
        /// The errors that stop the current source.
        /// </summary>
        IObservable<Exception> CurrentDataSourceError { get; }

        void RefreshDataSources();

        void ConnectToDataSource(IDSInfo dataSource);

        void DisconnectDataSource();

        void EnableCapture();

        void DisableCapture();
    }

    public interface IFrameCaptureController
    {
        ulong BufferedFrameSize { get; }
        IObservable<ulong> BufferedFrameSizeChange { get; }
        int CaptureRate { get; }
        IObservable<int> CaptureRateChange { get; }
        int CurrentFrameNumber { get; }
        IObservable<int> CurrentFrameNumberChange { get; }
        int FrameBufferSize { get; set; }
        IObservable<int> FrameBufferSizeChange { get; }
        bool IsCapturing { get; }
        IObservable<bool> IsCapturingChange { get; }
        IList<int> LockedFrames { get; }
        bool BufferHasData { get; }
        FrameCount FrameCaptureCount { get; }
        IObservable<FrameCount> FrameCaptureCountChange { get; }
        void DispatchFrame(int frameNumber);
        void DispatchFrame(IFrame frame);
        IFrame GetFrameFromBuffer(int frameNumber);
        IFrame GetFrameFromBufferForLoad(int frameNumber);
        void UnlockFrame(int frameNumber);
        void SetFrameCaptureCount(FrameCount frameCount);
        void LockAllFrames();
    }

    public interface IFrameFormatController
    {
        IRawFrameFormat CurrentFormat { get; }
        IObservable<IRawFrameFormat> FormatChange { get; }
        IList<string> SupportedFormats { get; }
        int CurrentBitsPerPixel { get; }
        IList<int> SupportedBitsPerPixel { get; }
        IObservable<int> BitsPerPixelChange { get; }
        Task<bool> SetBitsPerPixel(int bitsPerPixel);
        Task<bool> SetFrameFormat(string formatName);
    }

    public interface IFrameProcessingController
    {
        IObservable<FrameCount> FrameSummingCountChanged { get; }
        IObservable<FrameCount> FrameAveragingCountChanged { get; }
        FrameCount FrameSummingCount { get; }
        FrameCount FrameAveragingCount { get; }
        bool IsProcessingEnabled { get; }
        IObservable<bool> IsProcessingEnabledChange { get; }
        void DisableFrameAveraging();
        void DisableFrameProcessing();
        void DisableFrameSumming();
        void EnableFrameAveraging(FrameCount frameCount);
        void EnableFrameProcessing();
        void EnableFrameSumming(FrameCount frameCount);
    }

    public interface IGammaController
    {
        IObservable<double> GammaChange { get; }
        double Gamma { get; }
        void ChangeGamma(double gamma);
    }

    public interface IAutoXController : IFrameComputer
    {
        event EventHandler AutoXStatus;
        bool IsAutoXInProcess { get; }
        IObservable<bool> AutoXInProcessChange { get; }
        void ToggleAutoX();
    }

    public interface ILicensingController
    {
        IObservable<Unit> LicenseChange { get; }
        bool? IsLicensed();
        LicenseResult License(string licenseKey);
        string ValidateLicenseKey(string licenseKey);
    }

    /// <summary>
    /// The background calibration (Ultracal) of the current source.
    /// </summary>
    public interface IUltracalController
    {
        /// <summary>
        /// Raised with UltracalEventArgs when a calibration reports its status.
        /// </summary>
        event EventHandler UltracalStatus;
        Progress UltracalProgress { get; }
        IObservable<Progress> UltracalProgressChange { get; }
        bool IsUltracalInProcess { get; }
        IObservable<bool> UltracalInProcessChange { get; }
        IObservable<bool> RequestBlockBeam { get; }

        /// <summary>
        /// Each time calibration finds the beam blocked.
        /// </summary>
        IObservable<System.Reactive.Unit> BeamBlocked { get; }

        void ToggleUltracal();

        void ForceUltracal();
    }

    public class UltracalEventArgs : EventArgs
    {
        public ProcessingStatus UltracalStatus { get; set; }
    }

    public interface IPartitionsController
    {
        IPartition GetPartitionByName(string name);
    }

    public interface IApertureProvider
    {
        IAutoAperture GetAutoAperture(string partitionName = null);
        IManualAperture GetManualAperture(string partitionName = null);
    }

    public interface IBasisConfigurer
    {
        BeamWidthBasisType BasisType { get; }
        bool IsEnabled { get; }
        IObservable<bool> EnabledChange { get; }
        void Enable();
    }

    public interface IKnifeEdgeBasisConfigurer : IBasisConfigurer
    {
        KnifeEdgeConfiguration CurrentConfiguration { get; }
        IObservable<KnifeEdgeConfiguration> CurrentConfigurationChange { get; }
        void Configure(KnifeEdgeConfiguration configuration);
    }

    public interface IPercentClipBasisConfigurer : IBasisConfigurer
    {
        PercentClip CurrentClip { get; }
        IObservable<PercentClip> CurrentClipChange { get; }
        void Configure(PercentClip clip);
    }

    public interface IBasisConfigurerFactory
    {
        IBasisConfigurer GetConfigurer(BeamWidthBasisType basisType);
    }

    /// <summary>
    /// Whether the result engine's energy monitor has a power or energy source (a power meter's readings or the
    /// user's calibration), by which the power and energy results have a value in watts or joules.
    /// </summary>
    public interface IPowerEnergyController
    {
        bool IsPowerEnergySource { get; }

        IObservable<bool> PowerEnergySourceChanged { get; }
    }

    public interface IBeamWidthBasisNotifier
    {
        BeamWidthBasisType CurrentBasis { get; }
        IObservable<BeamWidthBasisType> CurrentBasisChange { get; }
    }
}
