using System;
using System.Collections.Generic;

namespace EvsaLix.Results
{
    /// <summary>
    /// One calculated value, keyed by its result, aperture and statistic.
    /// </summary>
    public interface IResultValue
    {
        ResultValueIdentifier ResultValueIdentifier { get; }
    }

    /// <summary>
    /// The values of one frame.
    /// </summary>
    public interface IResultValueCollection : IEnumerable<IResultValue>
    {
        int Count { get; }

        IReadOnlyList<Apertures.ApertureName> Apertures { get; }

        IReadOnlyList<ResultIdentifier> Results { get; }

        IReadOnlyList<StatisticIdentifier> Statistics { get; }

        /// <summary>
        /// False when no value is stored under the key or the stored value is not a T.
        /// </summary>
        bool TryGetValue<T>(ResultValueIdentifier key, out T value) where T : IResultValue;

        /// <summary>
        /// Replaces a value stored under the same key.
        /// </summary>
        void Add(IResultValue resultValue);

        void AddRange(IEnumerable<IResultValue> resultValues);

        void AddRange(params IResultValue[] resultValues);
    }

    public static class ResultValue
    {
        public static NumericResultValue Create(ResultValueIdentifier resultValueIdentifier, double? value) =>
            new NumericResultValue(resultValueIdentifier, value);
    }

    /// <summary>
    /// A number; null when the calculation had no value for the frame.
    /// </summary>
    public sealed class NumericResultValue : IResultValue
    {
        public NumericResultValue(ResultValueIdentifier resultValueIdentifier, double? value)
        {
            ResultValueIdentifier = resultValueIdentifier ?? throw new ArgumentNullException(nameof(resultValueIdentifier));
            Value = value;
        }

        public ResultValueIdentifier ResultValueIdentifier { get; }

        public double? Value { get; }
    }

    public sealed class StringResultValue : IResultValue
    {
        public StringResultValue(ResultValueIdentifier resultValueIdentifier, string value)
        {
            ResultValueIdentifier = resultValueIdentifier ?? throw new ArgumentNullException(nameof(resultValueIdentifier));
            Value = value;
        }

        public ResultValueIdentifier ResultValueIdentifier { get; }

        public string Value { get; }
    }

    public sealed class BooleanResultValue : IResultValue
    {
        public BooleanResultValue(ResultValueIdentifier resultValueIdentifier, bool value)
        {
            ResultValueIdentifier = resultValueIdentifier ?? throw new ArgumentNullException(nameof(resultValueIdentifier));
            Value = value;
        }

        public ResultValueIdentifier ResultValueIdentifier { get; }

        public bool Value { get; }
    }

    public sealed class DateTimeResultValue : IResultValue
    {
        public DateTimeResultValue(ResultValueIdentifier resultValueIdentifier, DateTime value)
        {
            ResultValueIdentifier = resultValueIdentifier ?? throw new ArgumentNullException(nameof(resultValueIdentifier));
            Value = value;
        }

        public ResultValueIdentifier ResultValueIdentifier { get; }

        public DateTime Value { get; }
    }

    public sealed class EnumResultValue<TEnum> : IResultValue
        where TEnum : struct, Enum
    {
        public EnumResultValue(ResultValueIdentifier resultValueIdentifier, TEnum value)
        {
            ResultValueIdentifier = resultValueIdentifier ?? throw new ArgumentNullException(nameof(resultValueIdentifier));
            Value = value;
        }

        public ResultValueIdentifier ResultValueIdentifier { get; }

        public TEnum Value { get; }
    }

    /// <summary>
    /// Stands in for a value that could not be calculated or read.
    /// </summary>
    public sealed class ErrorResultValue : IResultValue
    {
        public ErrorResultValue(ResultValueIdentifier resultValueIdentifier, string message, string details)
        {
            ResultValueIdentifier = resultValueIdentifier ?? throw new ArgumentNullException(nameof(resultValueIdentifier));
            Message = message;
            Details = details;
        }

        public ResultValueIdentifier ResultValueIdentifier { get; }

        public string Message { get; }

        public string Details { get; }
    }

    /// <summary>
    /// Keys of the results that the engine itself and the translators use.
    /// </summary>
    public static class ResultIdentifiers
    {
        public static readonly ResultIdentifier PixelScale = new ResultIdentifier("frameInfoPixelScale");
        public static readonly ResultIdentifier Shift = new ResultIdentifier("Shift");
        public static readonly ResultIdentifier ApertureLeftAbsolute = new ResultIdentifier("ApertureLeftAbsolute");
        public static readonly ResultIdentifier ApertureLeftNormalizedPercentage = new ResultIdentifier("ApertureLeftNormalizedPercentage");
        public static readonly ResultIdentifier ApertureRightAbsolute = new ResultIdentifier("ApertureRightAbsolute");
        public static readonly ResultIdentifier ApertureRightNormalizedPercentage = new ResultIdentifier("ApertureRightNormalizedPercentage");
    }
}
