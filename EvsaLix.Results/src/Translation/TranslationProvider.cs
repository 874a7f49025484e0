/*
 * Owns one translator for each kind of result and keeps their run-time parameters current as data
 * passes through. It creates a single PersistedTranslationSettings and hands it to the length,
 * scale, power/energy and coordinate translators, so a settings change reaches all of them at
 * once. Only that settings object is saved and restored, nested under one key. HandleData takes
 * pixel scale and data encodings from processed-data metadata, and HandleValues takes pixel scale
 * and shift from full-aperture result values. Both push these into the translators while holding
 * one semaphore. GetTranslator maps each result type to its shared translator instance.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using EvsaLix.Configuration;
using EvsaLix.DataSource;
using EvsaLix.Extensions;
using EvsaLix.Profiling;
using EvsaLix.Results.Apertures;

namespace EvsaLix.Results.Translation
{
    [PersistentStateKey("Translation")]
    public sealed class TranslationProvider : AsyncDisposableBase, ITranslationProvider
    {
        /// <summary>
        /// Only the full-aperture pixel scale and shift results update the translators; results for
        /// other apertures are not looked up.
        /// </summary>
        private static readonly ResultValueIdentifier PixelScaleResultIdentifier =
            ResultIdentifiers.PixelScale.ForAperture(ApertureName.Full);

        private static readonly ResultValueIdentifier ShiftResultIdentifier =
            ResultIdentifiers.Shift.ForAperture(ApertureName.Full);

        private readonly IntensityTranslator _intensityTranslator;
        private readonly LengthTranslator _lengthTranslator;
        private readonly PassthroughTranslator _passthroughTranslator;
        private readonly PercentageTranslator _percentageTranslator;
        private readonly PowerEnergyTranslator _peTranslator;
        /// <summary>
        /// A single-slot semaphore lets only one of HandleData and HandleValues update the
        /// translators at a time. GetTranslator does not take it.
        /// </summary>
        private readonly SemaphoreSlim _translatorLock = new SemaphoreSlim(1, 1);
        private readonly ScaleTranslator _scaleTranslator;
        private readonly XCoordinateTranslator _xCoordinateTranslator;
        private readonly YCoordinateTranslator _yCoordinateTranslator;

        public TranslationProvider()
        {
            // Created first because the translators built below keep a reference to this instance.
            Settings = new PersistedTranslationSettings();

            _lengthTranslator = new LengthTranslator(Settings);

            _intensityTranslator = new IntensityTranslator();
            _passthroughTranslator = new PassthroughTranslator();
            _percentageTranslator = new PercentageTranslator();
            _scaleTranslator = new ScaleTranslator(Settings);
            _peTranslator = new PowerEnergyTranslator(Settings);
            _xCoordinateTranslator = new XCoordinateTranslator(Settings);
            _yCoordinateTranslator = new YCoordinateTranslator(Settings);
        }

        /// <summary>
        /// The settings state is nested under its own key, so this provider's saved state holds
        /// exactly one entry.
        /// </summary>
        public IPersistentStateDictionary GetState() => new PersistentStateDictionary
        {
            [nameof(TranslationProviderStateName.Settings)] = Settings.GetState()
        };

        /// <summary>
        /// Reads the nested dictionary under the same key that GetState writes and hands it to
        /// Settings.SetState.
        /// </summary>
        public void SetState(IPersistentStateDictionary nodes) => nodes.TryApplyValue<PersistentStateDictionary>(
            nameof(TranslationProviderStateName.Settings),
            settings => Settings.SetState(settings),
            new PersistentStateDictionary());

        public async ValueTask HandleData(IProcessedData processedData, ProcessedDataHandlerDelegate next)
        {
            using (await _translatorLock.WaitAsyncAsDisposable().ConfigureAwait(false))
            {
                // One pixel scale is pushed to the length translator and both coordinate
                // translators so they share the same pitch; LengthTranslator ignores values of
                // zero or less.
                if (processedData.Metadata.TryGetMetadata(ReservedMetadataKeys.PixelScale, out double pixelScale))
                {
                    _lengthTranslator.ChangePixelPitch(pixelScale);
                    _xCoordinateTranslator.ChangePixelPitch(pixelScale);
                    _yCoordinateTranslator.ChangePixelPitch(pixelScale);
                }

                // Both the original and current encodings must be present; otherwise the existing
                // shift is kept.
                if (processedData.Metadata.TryGetMetadata(
                        ReservedMetadataKeys.OriginalDataEncoding,
                        out DataEncoding originalDataEncoding) &&
                    processedData.Metadata.TryGetMetadata(
                        ReservedMetadataKeys.DataEncoding,
                        out DataEncoding dataEncoding))
                {
                    // The shift from CalculateShift goes to both translators that divide by 1 <<
                    // shift, so intensity and power/energy counts stay consistent.
                    var shift = dataEncoding.CalculateShift(originalDataEncoding);

                    _intensityTranslator.ChangeShift(shift);
                    _peTranslator.ChangeShift(shift);
                }
            }
        }

        public async ValueTask HandleValues(IResultValueCollection resultValues)
        {
            using (await _translatorLock.WaitAsyncAsDisposable().ConfigureAwait(false))
            {
                NumericResultValue pixelScaleValue;
                if (resultValues.TryGetValue(
                        PixelScaleResultIdentifier,
                        out pixelScaleValue))
                {
                    // A pixel scale result with no value leaves the current pitch in place.
                    if (pixelScaleValue.Value != null)
                    {
                        var pixelScale = pixelScaleValue.Value.Value;
                        _lengthTranslator.ChangePixelPitch(pixelScale);
                        _xCoordinateTranslator.ChangePixelPitch(pixelScale);
                        _yCoordinateTranslator.ChangePixelPitch(pixelScale);
                    }
                }

                NumericResultValue shiftValue;
                if (resultValues.TryGetValue(
                        ShiftResultIdentifier,
                        out shiftValue))
                {
                    if (shiftValue.Value != null)
                    {
                        // The cast truncates toward zero, so a shift result of 2.9 becomes 2.
                        var shift = (int) shiftValue.Value.Value;
                        _intensityTranslator.ChangeShift(shift);
                        _peTranslator.ChangeShift(shift);
                    }
                }
            }
        }

        public Sequence Sequence => ResultValueHandlingSequences.Translation;

        public TranslationSettings Settings { get; }

        public IResultValueTranslator GetTranslator(ResultType resultType)
        {
            // Bounds and beam width share the length translator, and count, qualification, file,
            // text and alignment results all share the passthrough translator. Any type without a
            // case here throws, so each new ResultType needs one.
            switch (resultType)
            {
                case ResultType.PowerEnergy:
                    return _peTranslator;

                case ResultType.XCoordinate:
                    return _xCoordinateTranslator;

                case ResultType.YCoordinate:
                    return _yCoordinateTranslator;

                case ResultType.Percentage:
                    return _percentageTranslator;

                case ResultType.Bounds:
                case ResultType.BeamWidth:
                    return _lengthTranslator;

                case ResultType.OpticalScale:
                    return _scaleTranslator;

                case ResultType.Count:
                case ResultType.Qualification:
                case ResultType.File:
                case ResultType.Text:
                case ResultType.Alignment:
                    return _passthroughTranslator;

                case ResultType.Intensity:
                    return _intensityTranslator;

                default:
                    throw new ArgumentOutOfRangeException(
                        nameof(resultType),
                        $"The specified result type {resultType} does not have a translator");
            }
        }

        /// <summary>
        /// The semaphore is released before the base disposal runs.
        /// </summary>
        protected override ValueTask DisposeAsync(bool disposing)
        {
            _translatorLock.Dispose();

            return base.DisposeAsync(disposing);
        }

        public enum TranslationProviderStateName
        {
            Settings
        }
    }
}
