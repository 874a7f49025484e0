/*
 * Keeps a registry of result calculation types loaded from result library assemblies and builds a
 * calculation graph from it. LoadResults reads the result and dependency attributes of each
 * calculation type and resolves display names and descriptions from the assembly's resources. It
 * then records which type owns each result name and which calculations each type depends on. A
 * dependency may point at a result from the same load or from an earlier one, so a library must be
 * loaded after the libraries it depends on. CreateGraph then wraps each owned calculation,
 * preceded recursively by its dependencies, in composite calculations that share one instance per
 * type within that graph.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using EvsaLix.Results.Apertures;

namespace EvsaLix.Results
{
    internal class CalculationGraph
    {
        private const string ResourceClassName = "ResultResource";
        private const string DisplayNameResourceSuffixe = "_DisplayName";
        private const string DescriptionNameResourceSuffixe = "_Description";
        private readonly Dictionary<Type, IReadOnlyList<CalculationDependencyRelationship>> _dependencyCalculations = new Dictionary<Type, IReadOnlyList<CalculationDependencyRelationship>>();
        private readonly Dictionary<string, IReadOnlyList<ResultCalculatorDefinition>> _loadedResultIdentifiers = new Dictionary<string, IReadOnlyList<ResultCalculatorDefinition>>();
        private readonly Dictionary<string, Type> _resultOwners = new Dictionary<string, Type>();

        /// <summary>
        /// Returns null for a null, empty or whitespace identifier, so results without an ISO
        /// identifier get no reference.
        /// </summary>
        internal static IsoReference CreateReference(string identifier)
        {
            if (string.IsNullOrWhiteSpace(identifier))
            {
                return null;
            }

            return new IsoReference(identifier);
        }

        public Type GetCalculationType(ResultIdentifier resultIdentifier)
        {
            if (!_resultOwners.TryGetValue(resultIdentifier.Name, out var result))
            {
                return null;
            }

            return result;
        }

        public IReadOnlyList<CalculationDependencyRelationship> GetDependencyCalculations(Type calculationType)
        {
            if (!_dependencyCalculations.TryGetValue(calculationType, out var dependencies))
            {
                return null;
            }

            return dependencies;
        }

        public IEnumerable<ResultDefinition> GetAvailableResults()
        {
            return _loadedResultIdentifiers.Values.SelectMany(x => x.SelectMany(y => y.Results)).ToList();
        }

        public IReadOnlyList<ResultCalculatorDefinition> LoadResults(Assembly resultLibraryAssembly, FilePath resultLibraryFilePath,
            IEnumerable<CalculationDefinitionAttribute> calculationTypes)
        {
            var resultLibrary = new ResultLibrary(resultLibraryFilePath);
            // The resource manager is created lazily, at most once per load, on the first name or
            // description lookup. It uses the first manifest resource whose name contains the
            // resource class name, compared case-insensitively. A trailing .resources is stripped
            // because ResourceManager expects a base name. With no matching resource the value is
            // null.
            var resultLibraryResources = new Lazy<ResourceManager>(() =>
            {
                var resourceNames = resultLibraryAssembly.GetManifestResourceNames();
                var resourceName = resourceNames.FirstOrDefault(r => r.CaseInsensitiveContains(ResourceClassName));
                if (resourceName != null)
                {
                    resourceName = resourceName.EndsWith(".resources", StringComparison.OrdinalIgnoreCase)
                        ? resourceName.Substring(0, resourceName.Length - ".resources".Length)
                        : resourceName;
                    return new ResourceManager(resourceName, resultLibraryAssembly);
                }

                return null;
            });
            // Falls back to the raw result name when there are no resources or the key
            // resultName_DisplayName is missing.
            string ResolveDisplayName(string resultName)
            {
                return resultLibraryResources.Value?.GetString(resultName + DisplayNameResourceSuffixe, CultureInfo.CurrentCulture) ?? resultName;
            }

            // The description also falls back to the result name, not to an empty string.
            string ResolveDescription(string resultName)
            {
                return resultLibraryResources.Value?.GetString(resultName + DescriptionNameResourceSuffixe, CultureInfo.CurrentCulture) ?? resultName;
            }

            var calculationDefinitions = calculationTypes.Select(t =>
            {
                var calculationDefinition = new CalculationDefinition((CalculationIdentifier)t.CalculationType.FullName, t.Mode, resultLibrary);
                var resultDefinitions = t.CalculationType.GetCustomAttributes<ResultDefinitionAttribute>()
                    .Select(a => new ResultDefinition(new ResultIdentifier(a.Name), a.ResultType, ResolveDisplayName(a.Name),
                        ResolveDescription(a.Name), calculationDefinition, a.StatisticsSupported, a.Hidden, CreateReference(a.IsoIdentifier)));
                return new ResultCalculatorDefinition(t.CalculationType, resultDefinitions.ToList());
            }).ToList();
            // Maps each result name to the calculation type that defines it. ToDictionary throws
            // if two calculations in this assembly declare the same result name.
            var results = calculationDefinitions.SelectMany(d => d.Results.Select(r => (r.Identifier.Name, d.CalculationType))).ToDictionary(x => x.Name, x => x.CalculationType);
            var dependencyCalculations = new Dictionary<Type, IReadOnlyList<CalculationDependencyRelationship>>();
            foreach (var resultCalculatorDefinition in calculationDefinitions)
            {
                var dependencies = resultCalculatorDefinition.CalculationType.GetCustomAttributes<ResultDependencyAttribute>();
                var dependencyRelationships = new List<CalculationDependencyRelationship>();
                foreach (var dependency in dependencies)
                {
                    // A dependency is looked up first among this assembly's results and then among
                    // results of earlier loads. If neither has it, loading stops with an exception
                    // before any registry has been changed.
                    if (!results.TryGetValue(dependency.DependencyName, out var dependencyCalculation))
                    {
                        if (!_resultOwners.TryGetValue(dependency.DependencyName, out dependencyCalculation))
                        {
                            throw new ResultDependencyMissingException("Calculation " + resultCalculatorDefinition.CalculationType.FullName + " depends on result " +
                                                                       dependency.DependencyName + " which is not available.");
                        }
                    }

                    // An empty or whitespace partition means the dependency has no named aperture.
                    var aperture = string.IsNullOrWhiteSpace(dependency.Partition) ? ApertureName.Empty : ApertureName.FromString(dependency.Partition);
                    var dependencyRelationship = new CalculationDependencyRelationship(dependencyCalculation, aperture);
                    // Repeated dependency attributes that name the same calculation and aperture
                    // are kept once, by the relationship type's equality.
                    if (!dependencyRelationships.Contains(dependencyRelationship))
                    {
                        dependencyRelationships.Add(dependencyRelationship);
                    }
                }

                // A type without dependencies gets no entry, and CreateGraph treats such a type as
                // a leaf calculation.
                if (dependencyRelationships.Count > 0)
                {
                    dependencyCalculations.Add(resultCalculatorDefinition.CalculationType, dependencyRelationships);
                }
            }

            // The registries are updated only after every dependency has resolved. Add throws if
            // the assembly name or a result name was already registered by an earlier load.
            _loadedResultIdentifiers.Add(resultLibraryAssembly.GetName().Name, calculationDefinitions);
            results.ForEach(entry => _resultOwners.Add(entry.Key, entry.Value));
            dependencyCalculations.ForEach(entry => _dependencyCalculations.Add(entry.Key, entry.Value));
            return calculationDefinitions;
        }

        public IResultCalculation CreateGraph()
        {
            var instanceCache = new Dictionary<string, IResultCalculation>();
            // Recursively builds the calculation for a type. A leaf type returns its cached
            // instance. Any other type gets a composite of its dependencies' calculations followed
            // by its own instance. Union keeps first-appearance order and drops repeated cached
            // instances, which are the same reference.
            IResultCalculation CreateCalculation(Type resultType, Func<Type, IResultCalculation> calculationBuilder)
            {
                if (!_dependencyCalculations.TryGetValue(resultType, out var dependencies))
                {
                    return calculationBuilder(resultType);
                }

                IResultCalculation calculation = new CompositeResultCalculation(dependencies.Select(d => CreateCalculation(d.Calculation, calculationBuilder))
                    .Union(new[] {calculationBuilder(resultType)}));
                return calculation;
            }

            var compositeCalculation = new List<IResultCalculation>();
            // One entry is built per result name, so a type that owns several results is wrapped
            // several times, each time reusing the same cached instances.
            foreach (var resultOwner in _resultOwners)
            {
                var calculation = CreateCalculation(resultOwner.Value, t => CreateSingleInstance(t, instanceCache));
                compositeCalculation.Add(calculation);
            }

            return new CompositeResultCalculation(compositeCalculation);
        }

        /// <summary>
        /// Creates each type at most once per cache, keyed by full type name, using its
        /// parameterless constructor. The as cast stores null if the type does not implement
        /// IResultCalculation.
        /// </summary>
        internal static IResultCalculation CreateSingleInstance(Type type, Dictionary<string, IResultCalculation> instanceCache)
        {
            var t = type.FullName ?? throw new ArgumentException("The full type name of the calculation could not be determined.");
            if (instanceCache.TryGetValue(t, out var existingInstance))
            {
                return existingInstance;
            }

            var instance = Activator.CreateInstance(type) as IResultCalculation;
            instanceCache.Add(t, instance);
            return instance;
        }
    }
}
