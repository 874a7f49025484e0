/*
 * Sets up the BeamMaker simulator for RingCore each time the selected data source changes, and
 * relays its intensity and noise changes to registered IRingCoreSimulatorChange callbacks. The
 * constructor hooks a DataSourceChangeRouter onto the trunk's ISourceSelectConnect.
 * OnDataSourceChange then handles each source in one of two ways: for a source that is not a
 * BeamMaker it clears the beam and noise references. For a BeamMaker it sets up an 800x800 12-bit
 * frame, a single Laguerre beam at intensity 0.8 with pixel scale 4, and Gaussian noise at 60 dB.
 * The nullable properties read and write through those references, so they give null and ignore
 * writes until a BeamMaker source is selected.
 */
using System;
using RingCoreProfiler.Interfaces.DataSource;
using Fenreria.Interfaces;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.TreePattern.Interfaces;

namespace RingCoreProfiler.DataSource
{
    /// <summary>
    /// Configures the BeamMaker simulator for RingCore and provides callbacks
    /// for the simulator's intensity and noise changes.
    /// </summary>
  public class RingCoreSimulator : IRingCoreSimulator, ISupportServerChange
  {
        // constants ------------------------------------------------------

        /// <summary>
        /// Frame size for RingCore simulator
        /// </summary>
        private const int FRAME_WIDTH = 800;
        /// <summary>
        /// Both sizes also form the frame format name selected in OnDataSourceChange,
        /// 800X800:1b:12bpp, so the custom format and the selected name stay in step only while
        /// they share these constants.
        /// </summary>
        private const int FRAME_HEIGHT = 800;

        // fields ---------------------------------------------------------

        private IBeamMaker? _beamMaker;         // 2d-gaussian
        private INoise? _noise;
        private ILaguerre? _laguerre;           // circular hole

        /// <summary>
        /// AddCallback and RemoveCallback pass the callback on as IRingCoreSimulatorChange, so an
        /// IServerChange of any other type arrives here as null.
        /// </summary>
        private ServerChangeCollection<IRingCoreSimulatorChange> _callbacks = new();

        // ctors ----------------------------------------------------------

        /// <summary>
        /// Registers for data source changes so that the simulator is configured
        /// whenever a BeamMaker is selected.
        /// </summary>
        /// <param name="dsTrunk">
        /// A data source trunk
        /// </param>
        public RingCoreSimulator(ISupportGetInterfaceX dsTrunk)
        {
            if (dsTrunk is null)
            {
                throw new ArgumentNullException(nameof(dsTrunk));
            }

            // Construction fails with InvalidOperationException if the trunk offers no
            // ISourceSelectConnect.
            var sourceSelect = dsTrunk.GetInterfaceX(nameof(IF.SOURCE_SELECT_CONNECT))
                    as ISourceSelectConnect
                ?? throw new InvalidOperationException(
                    $"{nameof(RingCoreSimulator)} could not find {nameof(ISourceSelectConnect)}");

            var router = new DataSourceChangeRouter();

            // select camera or use a BMP, need to (re)compose @ datasource change
            if (false == sourceSelect.AddCallback(router))
            {
                throw new InvalidOperationException(
                    $"{nameof(RingCoreSimulator)} could not register callback " +
                    $"with {nameof(ISourceSelectConnect)}");
            }

            // The handler is attached after registration and before EventRefresh, so any change
            // event raised by the refresh reaches OnDataSourceChange.
            router.DSChanged += OnDataSourceChange;

            sourceSelect.EventRefresh(router);
        }

        // private --------------------------------------------------------

        private void OnDataSourceChange(object sender)
        {
            // The router is expected to pass the source selector as the sender; anything else
            // throws.
            if ( sender is not ISourceSelectConnect sourceSelect)
            {
                throw new InvalidOperationException(
                    $"{nameof(RingCoreSimulator)} expected {nameof(ISourceSelectConnect)}");
            }

            // do not setup when the datasource is something other than a BeamMaker
            if (sourceSelect.DataSourceInfo.IsBeamMaker() == false)
            {
                // Clearing these makes NoiseType, Noise and Intensity read null and turns their
                // setters into no-ops until a BeamMaker is selected again.
                _beamMaker = null;
                _noise = null;
                return;
            }

            // the RawDataSourceTrunk is the simulator
            var rawDataSource = sourceSelect.RawDataSourceTrunk.GetInterfaceX(nameof(IF.RAW_DATA_SOURCE)) as IRawDataSource
                ?? throw new InvalidOperationException(
                    $"{nameof(RingCoreSimulator)} could not find {nameof(IRawDataSource)}");

            // define and select a custom frame format for the simulated image
            rawDataSource.AddCustomFrameFormat(
                new RawFrame( FRAME_WIDTH, FRAME_HEIGHT, DataEncoding.L16_12, 1, 1, default(BinType))
            );

            // Selects the format just added by its name, which is built from the same constants:
            // 800X800:1b:12bpp.
            rawDataSource.SetFrameFormatByName($"{FRAME_WIDTH}X{FRAME_HEIGHT}:1b:12bpp");

            _beamMaker = sourceSelect.RawDataSourceTrunk.GetInterfaceX(nameof(IF.BEAMMAKER))
                as IBeamMaker ??
                    throw new InvalidOperationException(
                        $"{nameof(RingCoreSimulator)} could not find {nameof(IBeamMaker)}");

            var router = new BMBeamMakerRouter("BeamMaker");
            _ = _beamMaker.AddCallback(router);

            // Intensity changes made on the BeamMaker itself are relayed to this class's
            // callbacks.
            router.BeamIntensityScaleChange += OnBeamIntensityScaleChange;

            _beamMaker.BeamSelect = 0; // single beam
            _beamMaker.BeamType = GeneratorType.Laguerre;
            _laguerre = sourceSelect.RawDataSourceTrunk.GetInterfaceX(nameof(IF.LAGUERRE)) as ILaguerre
                ?? throw new InvalidOperationException(
                    $"{nameof(RingCoreSimulator)} could not find {nameof(ILaguerre)}");

            _laguerre.LTerms = 0;
            _laguerre.PTerms = 1;

            // This is set before EventRefresh on the router, so any intensity event raised by that
            // refresh reports 0.8.
            _beamMaker.BeamIntensityScale = 0.8;

            _beamMaker.EventRefresh(router);

            _beamMaker.PixelScaleX = 4;
            _beamMaker.PixelScaleY = 4;

            _noise = sourceSelect.RawDataSourceTrunk.GetInterfaceX(nameof(IF.NOISE)) as INoise
                ?? throw new InvalidOperationException(
                    $"{nameof(RingCoreSimulator)} could not find {nameof(INoise)}");

            var noiseRouter = new NoiseRouter();

            // Noise level and noise type events from the simulator are relayed to every registered
            // IRingCoreSimulatorChange callback.
            noiseRouter.NoiseDBChange += (s) => _callbacks.CallAll(cb => cb.NoiseChanged(this));
            noiseRouter.NoiseTypeChange += (s) => _callbacks.CallAll(cb => cb.NoiseTypeChanged(this));

            if (false == _noise.AddCallback(noiseRouter))
            {
                throw new InvalidOperationException(
                    $"{nameof(RingCoreSimulator)} could not register callback with {nameof(INoise)}");
            }

            // These defaults are applied after the noise router is registered, so their change
            // events can reach the callbacks through it.
            _noise.NoiseType = NoiseDistribution.Gaussian;
            _noise.NoiseDB = 60.0;
        }

        /// <summary>
        /// Forwards the BeamMaker's intensity change to the registered callbacks.
        /// </summary>
        /// <param name="sender">
        /// The BeamMaker instance
        /// </param>
        private void OnBeamIntensityScaleChange(object sender)
        {
            // This only checks that the sender is an IBeamMaker; the value itself is not used.
            _ = sender as IBeamMaker
                ?? throw new InvalidOperationException(
                    $"{nameof(RingCoreSimulator)} expected an {nameof(IBeamMaker)}");

            _callbacks.CallAll(cb => cb.IntensityChanged(this));
        }

        // IRingCoreSimulator ------------------------------------------------

        /// <inheritdoc/>
        public NoiseDistribution? NoiseType
        {
            get => _noise?.NoiseType;
            set
            {
                // When a noise source is present, assigning null throws InvalidOperationException
                // from Nullable.Value; when there is none, any value is ignored.
                if (_noise != null)
                    _noise.NoiseType = value!.Value;
            }
        }

        /// <inheritdoc/>
        public double? Noise
        {
            get => _noise?.NoiseDB;
            set
            {
                if (_noise != null)
                    _noise.NoiseDB = value!.Value;
            }
        }

        /// <inheritdoc/>
        public double? Intensity
        {
            get => _beamMaker?.BeamIntensityScale;
            set
            {
                if (_beamMaker != null)
                    _beamMaker.BeamIntensityScale = value!.Value;

                // Callbacks are notified even when no BeamMaker is set, and in that case they read
                // Intensity back as null.
                _callbacks.CallAll(cb => cb.IntensityChanged(this));
            }
        }


        /// <inheritdoc/>
        public bool AddCallback(IServerChange callback)
             => _callbacks.AddCallback(callback as IRingCoreSimulatorChange);

        /// <inheritdoc/>
        public bool RemoveCallback(IServerChange callback)
            => _callbacks.RemoveCallback(callback as IRingCoreSimulatorChange);

        /// <inheritdoc/>
        public void EventRefresh(IServerChange callback)
        {
            // Sends the current intensity, noise level and noise type, in that order, to the given
            // callback only and not to the registered ones.
            if (callback is not IRingCoreSimulatorChange simCallback)
            {
                throw new InvalidOperationException(
                    $"{nameof(RingCoreSimulator)} expected {nameof(IRingCoreSimulatorChange)}");
            }

            simCallback.IntensityChanged(this);
            simCallback.NoiseChanged(this);
            simCallback.NoiseTypeChanged(this);
        }
    }
 }
