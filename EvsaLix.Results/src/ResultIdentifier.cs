using System;
using EvsaLix.Results.Apertures;

namespace EvsaLix.Results
{
    /// <summary>
    /// Names a result; two identifiers with the same name are the same result.
    /// </summary>
    public sealed class ResultIdentifier : IEquatable<ResultIdentifier>
    {
        public ResultIdentifier(string name)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
        }

        public string Name { get; }

        /// <summary>
        /// The key of this result's value for one aperture.
        /// </summary>
        public ResultValueIdentifier ForAperture(ApertureName apertureName) => new ResultValueIdentifier(this, apertureName);

        /// <summary>
        /// The key of this result's value for the whole frame.
        /// </summary>
        public ResultValueIdentifier ForAperture() => ForAperture(ApertureName.Full);

        public bool Equals(ResultIdentifier other) => other != null && string.Equals(Name, other.Name, StringComparison.Ordinal);

        public override bool Equals(object obj) => Equals(obj as ResultIdentifier);

        public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(Name);

        public override string ToString() => Name;
    }

    /// <summary>
    /// Names a statistic (mean, minimum, …) taken over the values of a result.
    /// </summary>
    public sealed class StatisticIdentifier : IEquatable<StatisticIdentifier>
    {
        public StatisticIdentifier(string name)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
        }

        public string Name { get; }

        public bool Equals(StatisticIdentifier other) => other != null && string.Equals(Name, other.Name, StringComparison.Ordinal);

        public override bool Equals(object obj) => Equals(obj as StatisticIdentifier);

        public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(Name);

        public override string ToString() => Name;
    }

    /// <summary>
    /// The key of one result value: a result in an aperture.
    /// </summary>
    public class ResultValueIdentifier : IEquatable<ResultValueIdentifier>
    {
        public ResultValueIdentifier(ResultIdentifier resultIdentifier, ApertureName apertureName)
        {
            ResultIdentifier = resultIdentifier ?? throw new ArgumentNullException(nameof(resultIdentifier));
            ApertureName = apertureName ?? throw new ArgumentNullException(nameof(apertureName));
        }

        /// <summary>
        /// The key of the named result for the whole frame.
        /// </summary>
        public ResultValueIdentifier(string resultName)
            : this(new ResultIdentifier(resultName), ApertureName.Full)
        {
        }

        public ResultIdentifier ResultIdentifier { get; }

        public ApertureName ApertureName { get; }

        /// <summary>
        /// A statistic key never equals the plain key of the same result and aperture.
        /// </summary>
        public virtual bool Equals(ResultValueIdentifier other) =>
            other != null && other.GetType() == GetType() &&
            ResultIdentifier.Equals(other.ResultIdentifier) && ApertureName.Equals(other.ApertureName);

        public override bool Equals(object obj) => Equals(obj as ResultValueIdentifier);

        public override int GetHashCode() => ResultIdentifier.GetHashCode() * 397 ^ ApertureName.GetHashCode();

        public override string ToString() => ApertureName.Value + "." + ResultIdentifier.Name;
    }

    /// <summary>
    /// The key of a statistic of a result in an aperture.
    /// </summary>
    public sealed class StatisticValueIdentifier : ResultValueIdentifier
    {
        public StatisticValueIdentifier(ResultIdentifier resultIdentifier, ApertureName apertureName, StatisticIdentifier statisticIdentifier)
            : base(resultIdentifier, apertureName)
        {
            StatisticIdentifier = statisticIdentifier ?? throw new ArgumentNullException(nameof(statisticIdentifier));
        }

        public StatisticIdentifier StatisticIdentifier { get; }

        public override bool Equals(ResultValueIdentifier other) =>
            base.Equals(other) && StatisticIdentifier.Equals(((StatisticValueIdentifier)other).StatisticIdentifier);

        public override int GetHashCode() => base.GetHashCode() * 397 ^ StatisticIdentifier.GetHashCode();

        public override string ToString() => base.ToString() + "." + StatisticIdentifier.Name;
    }

    /// <summary>
    /// Names a calculation, by the full name of its type.
    /// </summary>
    public sealed class CalculationIdentifier : IEquatable<CalculationIdentifier>
    {
        public CalculationIdentifier(string name)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
        }

        public string Name { get; }

        public static implicit operator CalculationIdentifier(string name) => new CalculationIdentifier(name);

        public bool Equals(CalculationIdentifier other) => other != null && string.Equals(Name, other.Name, StringComparison.Ordinal);

        public override bool Equals(object obj) => Equals(obj as CalculationIdentifier);

        public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(Name);

        public override string ToString() => Name;
    }
}
