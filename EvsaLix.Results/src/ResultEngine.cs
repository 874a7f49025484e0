/*
 * Turns processed data into a collection of result values by running three groups of calculations
 * in a fixed order (full frame, per aperture, then cross aperture), followed by the statistics
 * engine. The calculations are built from the factory's graphs and the aperture list, first on
 * demand and again whenever the factory's graph or the set of apertures changes, after which
 * CalculationsChanged is raised. One semaphore keeps calculation, rebuilding and disposal from
 * overlapping.
 */
using System;
using System.Collections.Immutable;
using System.Threading;
using System.Threading.Tasks;
using EvsaLix.Extensions;
using EvsaLix.Profiling;
using EvsaLix.Results.Apertures;
using EvsaLix.Results.Statistics;

namespace EvsaLix.Results
{
    public abstract class ResultEngine : AsyncDisposableBase, IResultEngine
    {
        /// <remarks>
        /// Used for any of the calculation settings that requires it.
        /// </remarks>
        public abstract IApertureScanLineBuilder ApertureScanLineBuilder { get; }

        /// <summary>
        /// Allows one holder at a time, so a rebuild never replaces calculations while
        /// CalculateResults is using them.
        /// </summary>
        private readonly SemaphoreSlim _aperturesLock = new(1,1);
        private readonly ICalculationFactory _calculationFactory;
        private readonly ICalculationSettingsContainer _calculationSettings;
        private readonly IApertureControl _apertureControl;
        private readonly IAperture _fullAperture;
        private readonly IStatisticsEngine _statsEngine;

        private ApertureCalculation _fullFrameCalculations;
        private ApertureCalculation _crossApertureCalculations;
        /// <summary>
        /// Immutable map from aperture name to its calculation; each change assigns a new map.
        /// </summary>
        private ImmutableDictionary<ApertureName, ApertureCalculation>
            _resultCalculations = ImmutableDictionary<ApertureName, ApertureCalculation>.Empty;

        protected ResultEngine(
            ICalculationFactory calculationFactory,
            ICalculationSettingsContainer calculationSettings,
            IApertureControl apertureControl,
            IStatisticsEngine statsEngine)
        {
            _calculationFactory = calculationFactory;
            _calculationSettings = calculationSettings ?? throw new ArgumentNullException(nameof(calculationSettings));
            _apertureControl = apertureControl;
            _fullAperture = new FullAperture(0);
            _statsEngine = statsEngine;
            // All three events rebuild the calculations through the same handler.
            _calculationFactory.CalculationGraphChanged += CalculationGraphChanged;
            _apertureControl.ApertureAdded += CalculationGraphChanged;
            _apertureControl.ApertureRemoved += CalculationGraphChanged;
        }

        /// <inheritdoc />
        public async Task<IResultValueCollection> CalculateResults(IProcessedData data)
        {
            // A new collection per call, filled by every stage below and returned to the caller.
            var resultValues = new ResultValueCollection();

            using (await _aperturesLock.WaitAsyncAsDisposable().ConfigureAwait(false))
            {
                if (_fullFrameCalculations == null)
                {
                    // Calculations are built here on the first call unless a change event has
                    // already built them.
                    await CreateApertures().ConfigureAwait(false);
                }

                {//Full Frame
                    _fullFrameCalculations.ReceiveData(data);
                    _fullFrameCalculations.Calculate(resultValues,_calculationSettings);
                }
                    //Apertures
                    _resultCalculations.ForEachValue(v =>
                    {
                        // Every aperture receives the data before any of them calculates.
                        v.ReceiveData(data);
                    });

                    _resultCalculations.ForEachValue(v =>
                    {
                        v.Calculate(resultValues, _calculationSettings);
                    });


                {//Cross Apertures
                    // Cross-aperture work runs after the per-aperture loop, so the values the
                    // apertures wrote are already in the collection.
                    _crossApertureCalculations.ReceiveData(data);
                    _crossApertureCalculations.Calculate(resultValues, _calculationSettings);
                }

                // Statistics are computed last, over everything written above, while the lock is
                // still held.
                await _statsEngine.Calculate(resultValues).ConfigureAwait(false);
            }


            return resultValues;
        }

        #region Events
        public event AsyncEventHandler? CalculationsChanged;
        #endregion

        #region Disposable
        protected override async ValueTask DisposeAsync(bool disposing)
        {
            if (disposing)
            {
                using (await _aperturesLock.WaitAsyncAsDisposable().ConfigureAwait(false))
                {
                    _resultCalculations.ForEachValue(v => v.Dispose());
                    // Clear returns a new empty map that must be assigned back.
                    _resultCalculations = _resultCalculations.Clear();
                    _fullFrameCalculations?.Dispose();
                    _fullFrameCalculations = null;
                    _crossApertureCalculations?.Dispose();
                    _crossApertureCalculations = null;
                }
                // Disposed only after the using block has released it.
                _aperturesLock.Dispose();
            }

            await base.DisposeAsync(disposing).ConfigureAwait(false);
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// The async void handler hands its work to HandleAsync on the event arguments.
        /// </summary>
        private async void CalculationGraphChanged(object sender, AsyncEventArgs e)
        {
            await e.HandleAsync(async () =>
            {
                using (await _aperturesLock.WaitAsyncAsDisposable().ConfigureAwait(false))
                {
                    await CreateApertures().ConfigureAwait(false);
                }

                // Raised after the lock is released, so handlers of CalculationsChanged can call
                // CalculateResults without waiting on this rebuild.
                await OnCalculationsChanged().ConfigureAwait(false);

            }).ConfigureAwait(false);
        }

        private async Task CreateApertures()
        {
            
            // Each old calculation is disposed before its replacement is made; callers must hold
            // the aperture lock.
            _fullFrameCalculations?.Dispose();
            _fullFrameCalculations = new ApertureCalculation(
                _fullAperture,
                ApertureScanLineBuilder,
                _calculationFactory.CreateGraph(CalculationMode.FullFrame));
                
            _crossApertureCalculations?.Dispose();
            _crossApertureCalculations = new ApertureCalculation(
                    _fullAperture,
                    ApertureScanLineBuilder,
                    _calculationFactory.CreateGraph(CalculationMode.FullFrameCross));

            _resultCalculations.ForEachValue(v => v.Dispose());
            _resultCalculations = _resultCalculations.Clear();

            // Every aperture named by the aperture control gets its own calculation built from the
            // aperture-mode graph; ImmutableDictionary.Add throws if the list names one aperture
            // twice.
            foreach (var apertureName in await _apertureControl.GetAperturesList().ConfigureAwait(false))
            {
                var aperture = await _apertureControl.GetAperture(apertureName).ConfigureAwait(false);
                var calc = new ApertureCalculation(
                    aperture,
                    ApertureScanLineBuilder,
                    _calculationFactory.CreateGraph(CalculationMode.Aperture));
                _resultCalculations = _resultCalculations.Add(apertureName, calc);
            }
        }
        #endregion

        #region Event Handling
        protected virtual async Task OnCalculationsChanged()
        {
            var eventArgs = new AsyncEventArgs();
            CalculationsChanged?.Invoke(this, eventArgs);
            await eventArgs.WaitForHandlers().ConfigureAwait(false);
        }
        #endregion


    }
}
