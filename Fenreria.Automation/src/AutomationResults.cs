/*
 * Exposes beam analysis results from the result translator under short member names, scoped to a
 * partition of the frame. A short name is mapped through _resultNameMap, which each subclass fills
 * in its constructor. It is then joined with the RESULT prefix and the current partition id to
 * form the key the translator is asked for. GetResult caches each result by that key and registers
 * the shared router as its callback; Disable and Dispose remove those callbacks. The subclasses
 * derive the short name from the calling member's own name through reflection, so member names and
 * map keys must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Results;
using Fenreria.TreePattern;
using Fenreria.Shared.Routers;

namespace Fenreria.Automation
{
	public class AutomationResults : SingletonRefObject, IAPartitionResults, IAResultsCustomCalculation, IAResults, IAResultName
	{
		protected ISupportGetInterfaceX _resultTranslator;
		private readonly ISupportGetInterfaceX _resultEngine;
		protected Dictionary<string, string> _resultNameMap = new Dictionary<string, string>();

		/// <summary>
		/// Static, so the partition chosen through SetPartition on any instance applies to every
		/// instance of this class and its subclasses.
		/// </summary>
		static string _partitionID = "FULL_FRAME";

		/// <summary>
		/// One router per instance, added as callback to every cached result and removed again by
		/// Disable and Dispose.
		/// </summary>
		private readonly ITranslatedResultChange _router = new TranslatedResultChangeRouter();
		/// <summary>
		/// Keyed by the full name, so the same short name under two partitions gives two separate
		/// entries.
		/// </summary>
		private readonly Dictionary<string, ITranslatedResult> _results = new Dictionary<string, ITranslatedResult>();

		public AutomationResults(ISupportGetInterfaceX trunk)
		{
            _resultTranslator = trunk.GetInterfaceX("RESULT_TRANSLATOR") as ISupportGetInterfaceX;
            if (_resultTranslator == null)
				throw new AutomationCoreCorruptionException("RESULT_TRANSLATOR");
			
			_resultEngine = trunk.GetInterfaceX("RESULT_ENGINE") as ISupportGetInterfaceX;
			if (_resultEngine == null)
				throw new AutomationCoreCorruptionException("RESULT_ENGINE");
		}

		public void Dispose()
		{
			foreach (var result in _results.Values)
			{
				result.RemoveCallback(_router);
			}
		}

		/// <summary>
		/// A null name resets to the full frame. With no partition manager any name also maps to
		/// FULL_FRAME; otherwise an empty id from NameToID means the name is unknown and throws,
		/// leaving the current partition unchanged.
		/// </summary>
		public void SetPartition(string name = null)
		{
			if (name == null)
			{
				_partitionID = "FULL_FRAME";
				return;
			}
			var partitionManager = _resultEngine.GetInterfaceX("PARTITION_MANAGER") as IPartitionManager;
			var id = partitionManager == null ? "FULL_FRAME" : partitionManager.NameToID(name);
			if (id == string.Empty)
			{
				throw new InvalidOperationException("The partition \"" + name + "\" doesn't exist");
			}
			_partitionID = id;
		}

		/// <summary>
		/// Returns an empty list when the engine offers no partition manager.
		/// </summary>
		public IList<string> PartitionNames
		{
			get
			{
				var partitionManager = _resultEngine.GetInterfaceX("PARTITION_MANAGER") as IPartitionManager;
				return partitionManager != null ? partitionManager.GetPartitionNames() : new List<string>();
			}
		}

		/// <summary>
		/// Example: in AutomationResults1DGaussian with the full frame selected, "DgX" maps to
		/// gaussWidth1D_XM_ and becomes "&lt;RESULT&gt;.gaussWidth1D_XM_.FULL_FRAME", where
		/// &lt;RESULT&gt; is the text of ResultTranslatorInterfaces.RESULT; a name without a map
		/// entry is used unchanged.
		/// </summary>
		private string FullName(string name)
		{
			var mappedName = _resultNameMap.ContainsKey(name) ? _resultNameMap[name] : name;

			return $"{ResultTranslatorInterfaces.RESULT}.{mappedName}.{_partitionID}";
		}

		/// <summary>
		/// Returns the cached result when present; otherwise asks the translator, throws
		/// AutomationCoreCorruptionException if nothing of type ITranslatedResult comes back, then
		/// caches and subscribes the new result, so it never returns null.
		/// </summary>
		protected ITranslatedResult GetResult(string name)
		{
			var fqn = FullName(name);

			if (_results.ContainsKey(fqn))
				return _results[fqn];

			var result = _resultTranslator.GetInterfaceX(fqn) as ITranslatedResult;
			if (result == null)
			{
				throw new AutomationCoreCorruptionException(fqn);
			}

			// For every type but PartitionInfo, Result.Value is read once and discarded while
			// holding a lock on the engine object, so this first read cannot overlap other code
			// that locks the same object.
			if (result.ResultType != ResultType.PartitionInfo)
			{
				lock (_resultEngine)
				{
					_ = result.Result.Value;
				}
			}

			result.AddCallback(_router);
			_results[fqn] = result;
			return result;
		}

		/// <summary>
		/// A null result and a null value both read as 0.0.
		/// </summary>
		protected double Result(ITranslatedResult r)
		{
			return r?.Value ?? 0.0;
		}

		public double Result(string name)
		{
			var r = GetResult(name);
			if (r != null)
				return Result(r);

			throw new InvalidOperationException("The result named \"" + name + "\" Does not exist");
		}

		/// <summary>
		/// Affects only the entry for the current partition, and an unknown name is ignored; a
		/// later lookup of the same name fetches and subscribes it afresh.
		/// </summary>
		public void Disable(string name)
		{
			var fqn = FullName(name);
			if (!_results.ContainsKey(fqn))
				return;

			_results[fqn].RemoveCallback(_router);
			_results.Remove(fqn);
		}
	}

	public class AutomationResults1DGaussian : AutomationResults, IAResults1DGaussian
	{
		public AutomationResults1DGaussian(ICoreLogicTrunk Trunk)
			: base(Trunk)
		{
			_resultNameMap["DeltaCentroidX"] = "gaussDeltaCentroid1D_XM_";
			_resultNameMap["DeltaCentroidY"] = "gaussDeltaCentroid1D_Ym_";
			_resultNameMap["DgX"] = "gaussWidth1D_XM_";
			_resultNameMap["DgY"] = "gaussWidth1D_Ym_";
			_resultNameMap["GaussCentroidX"] = "gaussCentroid1D_XM_";
			_resultNameMap["GaussCentroidY"] = "gaussCentroid1D_Ym_";
			_resultNameMap["GaussHeightZgX"] = "gaussHeight1D_XM_";
			_resultNameMap["GaussHeightZgY"] = "gaussHeight1D_Ym_";
			_resultNameMap["GoodnessOfFitX"] = "goodnessOfFit1D_XM_";
			_resultNameMap["GoodnessOfFitY"] = "goodnessOfFit1D_Ym_";
			_resultNameMap["RoughnessOfFitX"] = "roughnessOfFit1D_XM_";
			_resultNameMap["RoughnessOfFitY"] = "roughnessOfFit1D_Ym_";
		}

		/// <summary>
		/// Each accessor appends X for Axis.X_Major and Y for any other axis to its own method
		/// name; Dg(Axis.X_Major) looks up "DgX", which maps to gaussWidth1D_XM_.
		/// </summary>
		public double DeltaCentroid(Axis a) { return Result(GetResult(MethodInfo.GetCurrentMethod().Name + (a == Axis.X_Major ? "X" : "Y"))); }
		public double Dg(Axis a) { return Result(GetResult(MethodInfo.GetCurrentMethod().Name + (a == Axis.X_Major ? "X" : "Y"))); }
		public double GaussCentroid(Axis a) { return Result(GetResult(MethodInfo.GetCurrentMethod().Name + (a == Axis.X_Major ? "X" : "Y"))); }
		public double GaussHeightZg(Axis a) { return Result(GetResult(MethodInfo.GetCurrentMethod().Name + (a == Axis.X_Major ? "X" : "Y"))); }
		public double GoodnessOfFit(Axis a) { return Result(GetResult(MethodInfo.GetCurrentMethod().Name + (a == Axis.X_Major ? "X" : "Y"))); }
		public double RoughnessOfFit(Axis a) { return Result(GetResult(MethodInfo.GetCurrentMethod().Name + (a == Axis.X_Major ? "X" : "Y"))); }
	}

	public class AutomationResults1DTopHat : AutomationResults, IAResults1DTopHat
	{
		public AutomationResults1DTopHat(ICoreLogicTrunk Trunk)
			: base(Trunk)
		{
			_resultNameMap["FlatnessX"] = "flatness1D_XM_";
			_resultNameMap["FlatnessY"] = "flatness1D_Ym_";
			_resultNameMap["EffectiveX"] = "effective1D_XM_";
			_resultNameMap["EffectiveY"] = "effective1D_Ym_";
			_resultNameMap["FractionalX"] = "fractional1D_XM_";
			_resultNameMap["FractionalY"] = "fractional1D_Ym_";
			_resultNameMap["UniformityX"] = "uniformity1D_XM_";
			_resultNameMap["UniformityY"] = "uniformity1D_Ym_";
			_resultNameMap["PlateauUniformityX"] = "plateauUniformity1D_XM_";
			_resultNameMap["PlateauUniformityY"] = "plateauUniformity1D_Ym_";
			_resultNameMap["EdgeSteepnessX"] = "edgeSteepness1D_XM_";
			_resultNameMap["EdgeSteepnessY"] = "edgeSteepness1D_Ym_";
		}

		/// <summary>
		/// Same naming scheme as the 1D Gaussian accessors: Flatness with any axis other than
		/// X_Major looks up "FlatnessY", mapped to flatness1D_Ym_.
		/// </summary>
		public double Flatness(Axis a) { return Result(GetResult(MethodInfo.GetCurrentMethod().Name + (a == Axis.X_Major ? "X" : "Y"))); }
		public double Effective(Axis a) { return Result(GetResult(MethodInfo.GetCurrentMethod().Name + (a == Axis.X_Major ? "X" : "Y"))); }
		public double Fractional(Axis a) { return Result(GetResult(MethodInfo.GetCurrentMethod().Name + (a == Axis.X_Major ? "X" : "Y"))); }
		public double Uniformity(Axis a) { return Result(GetResult(MethodInfo.GetCurrentMethod().Name + (a == Axis.X_Major ? "X" : "Y"))); }
		public double PlateauUniformity(Axis a) { return Result(GetResult(MethodInfo.GetCurrentMethod().Name + (a == Axis.X_Major ? "X" : "Y"))); }
		public double EdgeSteepness(Axis a) { return Result(GetResult(MethodInfo.GetCurrentMethod().Name + (a == Axis.X_Major ? "X" : "Y"))); }
	}

	public class AutomationResultsFrameInfoBase : AutomationResults, IAResultsFrameInfoBase
	{
		public AutomationResultsFrameInfoBase(ICoreLogicTrunk trunk)
			: base(trunk)
		{
			_resultNameMap["Comment"] = "frameInfoComment";
		}

		public string Comment
		{
			get
			{
				// The getter's method name is get_Comment, and Substring(4) strips get_ to give
				// "Comment", mapped to frameInfoComment; a null object value yields an empty
				// string.
				var result = GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4));

				return result.OValue != null
					? (string)result.OValue
					: string.Empty;
			}
		}
	}

	public class AutomationResultsGaussian : AutomationResults, IAResultsGaussian
	{
		public AutomationResultsGaussian(ICoreLogicTrunk trunk)
			: base(trunk)
		{
			_resultNameMap["DeltaCentroid"] = "gaussianDeltaCentroid";
			_resultNameMap["DeltaCentroidX"] = "gaussianDeltaCentroidX";
			_resultNameMap["DeltaCentroidY"] = "gaussianDeltaCentroidY";
			_resultNameMap["DgXMajor"] = "gaussianWidth_XM_";
			_resultNameMap["DgYMinor"] = "gaussianWidth_Ym_";
			_resultNameMap["GaussCentroidX"] = "gaussianCentroidX";
			_resultNameMap["GaussCentroidY"] = "gaussianCentroidY";
			_resultNameMap["GaussHeightZg"] = "gaussianHeight";
			_resultNameMap["GoodnessOfFit"] = "gaussianGoodnessOfFit";
			_resultNameMap["RoughnessOfFit"] = "gaussianRoughnessOfFit";
		}
		/// <summary>
		/// Property getters are named get_ plus the property name, so Substring(4) recovers it;
		/// DgXMajor looks up "DgXMajor", mapped to gaussianWidth_XM_.
		/// </summary>
		public double DeltaCentroid { get { return Result(GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); } }

		public double DeltaCentroidX { get { return Result(GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); } }
		public double DeltaCentroidY { get { return Result(GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); } }
		public double DgXMajor { get { return Result(GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); } }
		public double DgYMinor { get { return Result(GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); } }
		public double GaussCentroidX { get { return Result(GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); } }
		public double GaussCentroidY { get { return Result(GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); } }
		public double GaussHeightZg { get { return Result(GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); } }
		public double GoodnessOfFit { get { return Result(GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); } }
		public double RoughnessOfFit { get { return Result(GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); } }
	}

	public class AutomationResultsPowerEnergyBase : AutomationResults, IAResultsPowerEnergyBase
	{
		public AutomationResultsPowerEnergyBase(ICoreLogicTrunk trunk)
			: base(trunk)
		{
			_resultNameMap["Total"] = "powerEnergyTotal_PE_";
			_resultNameMap["Peak"] = "powerEnergyPeak_PE_";
			_resultNameMap["Minimum"] = "powerEnergyMin_PE_";
		}

		/// <summary>
		/// Example: Peak runs as get_Peak, is trimmed to "Peak" and resolves to powerEnergyPeak_PE_
		/// in the current partition.
		/// </summary>
		public double Total { get { return Result(GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); } }
		public double Peak { get { return Result(GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); } }
		public double Minimum { get { return Result(GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); } }
	}
}
