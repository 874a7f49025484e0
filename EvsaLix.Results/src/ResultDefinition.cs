using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvsaLix.Results.Apertures;

namespace EvsaLix.Results
{
    /// <summary>
    /// What a result library says of one of its results.
    /// </summary>
    public class ResultDefinition
    {
        public ResultDefinition(ResultIdentifier identifier, ResultType resultType, string displayName, string description,
            CalculationDefinition calculation, bool statisticsSupported, bool isHidden, IsoReference isoReference)
        {
            Identifier = identifier ?? throw new ArgumentNullException(nameof(identifier));
            ResultType = resultType;
            DisplayName = displayName;
            Description = description;
            Calculation = calculation;
            StatisticsSupported = statisticsSupported;
            IsHidden = isHidden;
            IsoReference = isoReference;
        }

        public ResultIdentifier Identifier { get; }

        public ResultType ResultType { get; }

        public string DisplayName { get; }

        public string Description { get; }

        public CalculationDefinition Calculation { get; }

        public bool StatisticsSupported { get; }

        public bool IsHidden { get; }

        /// <summary>
        /// Null when the result follows no standard.
        /// </summary>
        public IsoReference IsoReference { get; }
    }

    /// <summary>
    /// A calculation of a result library.
    /// </summary>
    public sealed class CalculationDefinition
    {
        public CalculationDefinition(CalculationIdentifier identifier, CalculationMode mode, ResultLibrary library)
        {
            Identifier = identifier ?? throw new ArgumentNullException(nameof(identifier));
            Mode = mode;
            Library = library;
        }

        public CalculationIdentifier Identifier { get; }

        public CalculationMode Mode { get; }

        public ResultLibrary Library { get; }
    }

    /// <summary>
    /// The assembly file that a result library was loaded from.
    /// </summary>
    public sealed class ResultLibrary
    {
        public ResultLibrary(FilePath filePath)
        {
            FilePath = filePath;
        }

        public FilePath FilePath { get; }
    }

    /// <summary>
    /// The clause of a standard that a result follows.
    /// </summary>
    public sealed class IsoReference
    {
        public IsoReference(string identifier)
        {
            Identifier = identifier;
        }

        public string Identifier { get; }

        public override string ToString() => Identifier;
    }

    /// <summary>
    /// Put on a result library assembly, once for each calculation it offers.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class CalculationDefinitionAttribute : Attribute
    {
        public CalculationDefinitionAttribute(Type calculationType, CalculationMode mode)
        {
            CalculationType = calculationType;
            Mode = mode;
        }

        public Type CalculationType { get; }

        public CalculationMode Mode { get; }
    }

    /// <summary>
    /// Put on a calculation, once for each result it adds.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ResultDefinitionAttribute : Attribute
    {
        public ResultDefinitionAttribute(string name, ResultType resultType)
        {
            Name = name;
            ResultType = resultType;
        }

        public string Name { get; }

        public ResultType ResultType { get; }

        public bool StatisticsSupported { get; set; } = true;

        public bool Hidden { get; set; }

        public string IsoIdentifier { get; set; }
    }

    /// <summary>
    /// Put on a calculation, once for each result it reads; Partition names the aperture of that
    /// result, blank for the result itself.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ResultDependencyAttribute : Attribute
    {
        public ResultDependencyAttribute(string dependencyName)
        {
            DependencyName = dependencyName;
        }

        public string DependencyName { get; }

        public string Partition { get; set; }
    }

    /// <summary>
    /// A calculation that another one depends on, in one aperture.
    /// </summary>
    public sealed class CalculationDependencyRelationship : IEquatable<CalculationDependencyRelationship>
    {
        public CalculationDependencyRelationship(Type calculation, ApertureName aperture)
        {
            Calculation = calculation ?? throw new ArgumentNullException(nameof(calculation));
            Aperture = aperture ?? throw new ArgumentNullException(nameof(aperture));
        }

        public Type Calculation { get; }

        public ApertureName Aperture { get; }

        public bool Equals(CalculationDependencyRelationship other) =>
            other != null && Calculation == other.Calculation && Aperture.Equals(other.Aperture);

        public override bool Equals(object obj) => Equals(obj as CalculationDependencyRelationship);

        public override int GetHashCode() => Calculation.GetHashCode() * 397 ^ Aperture.GetHashCode();
    }

    public sealed class ResultsAddedEventArgs : AsyncEventArgs
    {
        public ResultsAddedEventArgs(IReadOnlyList<ResultDefinition> results)
        {
            Results = results;
        }

        public IReadOnlyList<ResultDefinition> Results { get; }
    }

    /// <summary>
    /// Loads the calculations of a result library.
    /// </summary>
    public interface IResultsLibraryLoader
    {
        Task LoadResultsLibrary(FilePath filePath);
    }

    /// <summary>
    /// The results of the loaded libraries.
    /// </summary>
    public interface IResultsListing
    {
        event AsyncEventHandler<ResultsAddedEventArgs> ResultsAdded;

        Task<IReadOnlyList<ResultDefinition>> GetAvailableResults();

        /// <summary>
        /// Null when no loaded library gives the result.
        /// </summary>
        Type GetCalculationType(ResultIdentifier resultIdentifier);

        IReadOnlyList<CalculationDependencyRelationship> GetDependencyCalculations(Type calculationType);
    }

    /// <summary>
    /// The apertures, results and statistics in the data, and which of them the user shows.
    /// </summary>
    public interface IFilteredResultsListing
    {
        IReadOnlyList<ApertureName> AvailableApertures { get; }
        IReadOnlyList<ApertureName> EnabledApertures { get; }
        IObservable<ApertureName> ApertureAdded { get; }
        IObservable<ApertureName> ApertureRemoved { get; }
        IObservable<ApertureName> ApertureEnabled { get; }
        IObservable<ApertureName> ApertureDisabled { get; }

        IReadOnlyList<ResultIdentifier> AvailableResults { get; }
        IReadOnlyList<ResultIdentifier> EnabledResults { get; }
        IObservable<ResultIdentifier> ResultAdded { get; }
        IObservable<ResultIdentifier> ResultRemoved { get; }
        IObservable<ResultIdentifier> ResultEnabled { get; }
        IObservable<ResultIdentifier> ResultDisabled { get; }

        IReadOnlyList<StatisticIdentifier> AvailableStatistics { get; }
        IReadOnlyList<StatisticIdentifier> EnabledStatistics { get; }
        IObservable<StatisticIdentifier> StatisticAdded { get; }
        IObservable<StatisticIdentifier> StatisticRemoved { get; }
        IObservable<StatisticIdentifier> StatisticEnabled { get; }
        IObservable<StatisticIdentifier> StatisticDisabled { get; }

        void EnableAperture(ApertureName apertureName);
        void DisableAperture(ApertureName apertureName);
        void EnableResult(ResultIdentifier resultIdentifier);
        void DisableResult(ResultIdentifier resultIdentifier);
        void EnableStatistic(StatisticIdentifier statisticIdentifier);
        void DisableStatistic(StatisticIdentifier statisticIdentifier);
    }
}
