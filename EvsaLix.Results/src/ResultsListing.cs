/*
 * Loads calculation libraries through the plugin host and sorts their declared calculations into
 * three graphs by calculation mode. It then serves result listings, calculation lookups and graph
 * creation from those graphs. Loading raises CalculationGraphChanged and then ResultsAdded,
 * awaiting each event's handlers before moving on. Hidden results are left out of both the
 * ResultsAdded payload and GetAvailableResults. Lookups try the frame-info, per-aperture and
 * cross-aperture graphs in that order and take the first answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using EvsaLix.Extensions;

namespace EvsaLix.Results
{
	public class ResultsListing : IResultsLibraryLoader, IResultsListing, ICalculationFactory
	{
		private readonly IPluginHost _pluginHost;

		private readonly CalculationGraph _frameInfoGraph = new CalculationGraph();
		private readonly CalculationGraph _perApertureGraph = new CalculationGraph();
		private readonly CalculationGraph _crossApertureGraph = new CalculationGraph();

		public ResultsListing(IPluginHost pluginHost)
		{
			_pluginHost = pluginHost ?? throw new ArgumentNullException(nameof(pluginHost));
		}

		public async Task LoadResultsLibrary(FilePath filePath)
		{
			var assembly = _pluginHost.LoadAssembly(filePath);
			
			if (assembly == null)
				throw new ArgumentException("The results library could not be loaded.");

			// get results with flag attr
			var definitions = assembly.GetCustomAttributes<CalculationDefinitionAttribute>().ToList();

			if (definitions.Count == 0)
				throw new ArgumentException("The specified result library does not have any defined calculations. Make sure to add the " +
				                            "CalculationDefinitionAttribute to indicate which calculations are available");

			// Definitions are split by Mode, so one whose mode is none of the three is loaded into
			// no graph.
			var calcDefinitions = _perApertureGraph.LoadResults(assembly, filePath, definitions.Where(c => c.Mode == CalculationMode.PerAperture))
				.ToList();

			calcDefinitions = calcDefinitions.Concat(_frameInfoGraph.LoadResults(assembly, filePath, definitions.Where(c => c.Mode == CalculationMode.FrameInfo)))
				.ToList();

			calcDefinitions = calcDefinitions.Concat(_crossApertureGraph.LoadResults(assembly, filePath, definitions.Where(c => c.Mode == CalculationMode.CrossAperture)))
				.ToList();

			// Graph-change handlers finish before ResultsAdded is raised, so the graphs are
			// already updated when results are announced.
			var args = new AsyncEventArgs();
			CalculationGraphChanged?.Invoke(this, args);
			await args.WaitForHandlers().ConfigureAwait(false);

			// Creat a global results added & invoke resultsadded if necessary

			var results = calcDefinitions.SelectMany(c => c.Results).Where(r => !r.IsHidden).ToList();
			var resultsAddedArgs = new ResultsAddedEventArgs(results);
			ResultsAdded?.Invoke(this, resultsAddedArgs);

			await resultsAddedArgs.WaitForHandlers().ConfigureAwait(false);
		}

		public event AsyncEventHandler CalculationGraphChanged;

		public event AsyncEventHandler<ResultsAddedEventArgs> ResultsAdded;

		/// <summary>
		/// Built synchronously and wrapped in an already completed task.
		/// </summary>
		public Task<IReadOnlyList<ResultDefinition>> GetAvailableResults()
		{
			var results = _frameInfoGraph.GetAvailableResults()
				.Concat(_perApertureGraph.GetAvailableResults())
				.Concat(_crossApertureGraph.GetAvailableResults())
				.Where(r => !r.IsHidden);

			return Task.FromResult<IReadOnlyList<ResultDefinition>>(results.ToList());
		}

		/// <summary>
		/// Picks the graph for the mode; any value outside the three modes throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public IResultCalculation CreateGraph(CalculationMode calculationMode)
		{
			return calculationMode switch
			{
				CalculationMode.FrameInfo => _frameInfoGraph.CreateGraph(),
				CalculationMode.PerAperture => _perApertureGraph.CreateGraph(),
				CalculationMode.CrossAperture => _crossApertureGraph.CreateGraph(),
				_ => throw new ArgumentOutOfRangeException(nameof(calculationMode), calculationMode, null),
			};
		}

		/// <summary>
		/// Returns null when no graph knows the identifier; if two graphs do, the frame-info graph
		/// wins.
		/// </summary>
		public Type GetCalculationType(ResultIdentifier resultIdentifier)
		{
			return _frameInfoGraph.GetCalculationType(resultIdentifier)
				?? _perApertureGraph.GetCalculationType(resultIdentifier)
				?? _crossApertureGraph.GetCalculationType(resultIdentifier);
		}

		/// <summary>
		/// Uses the same graph order as GetCalculationType and takes the first non-null list.
		/// </summary>
		public IReadOnlyList<CalculationDependencyRelationship> GetDependencyCalculations(Type calculationType)
		{
			// Throws when no graph knows the type.
			return _frameInfoGraph.GetDependencyCalculations(calculationType)
				?? _perApertureGraph.GetDependencyCalculations(calculationType)
				?? _crossApertureGraph.GetDependencyCalculations(calculationType)
				?? throw new ArgumentException("The specified calculation type is not known");
		}
	}
}
