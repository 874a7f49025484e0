/*
 * Exposes top-hat beam measurements as read-only double properties, resolved through
 * _resultNameMap entries that the constructor adds. Each getter turns its own accessor name into a
 * map key at run time and returns the inherited Result of GetResult for that key.
 */
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Shared;
using System.Reflection;

namespace Fenreria.Automation
{
	/// <summary>
	/// Top hat measurements which are available from the AutomationBase interface
	/// </summary>
	public class AutomationResultsTopHat : AutomationResults, IAResultsTopHat
	{
		public AutomationResultsTopHat(ICoreLogicTrunk trunk)
			: base(trunk)
		{
			this._resultNameMap["Flatness"] = "topHatFlatness";
			this._resultNameMap["EffectiveArea"] = "topHatEffectiveArea";
			// Effective and Fractional map to names ending in _PE_, unlike the other top-hat
			// entries.
			this._resultNameMap["Effective"] = "topHatEffective_PE_";
			this._resultNameMap["Fractional"] = "topHatFractional_PE_";
			this._resultNameMap["EffectiveAverageFluence"] = "topHatEffAvgFluence";
			this._resultNameMap["Uniformity"] = "topHatUniformity";
			this._resultNameMap["PlateauUniformity"] = "topHatPlateauUniformity";
			this._resultNameMap["EdgeSteepness"] = "topHatEdgeSteepness";
		}

		public double Flatness
		{
			// The accessor is named get_Flatness, and Substring(4) strips get_ to give Flatness,
			// so the property name and its map key must stay identical.
			get { return this.Result(this.GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); }
		}

		public double EffectiveArea
		{
			get { return this.Result(this.GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); }
		}

		public double Effective
		{
			get { return this.Result(this.GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); }
		}

		public double Fractional
		{
			get { return this.Result(this.GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); }
		}

		public double EffectiveAverageFluence
		{
			get { return this.Result(this.GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); }
		}

		public double Uniformity
		{
			get { return this.Result(this.GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); }
		}

		public double PlateauUniformity
		{
			get { return this.Result(this.GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); }
		}

		public double EdgeSteepness
		{
			// This is the last reflective getter; its key EdgeSteepness resolves to
			// topHatEdgeSteepness.
			get { return this.Result(this.GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); }
		}
	}
}
