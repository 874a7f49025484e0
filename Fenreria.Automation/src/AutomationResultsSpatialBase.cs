/*
 * Exposes spatial beam measurements as read-only double properties, each resolved by name through
 * the inherited _resultNameMap that the constructor fills. Most getters work out their map key
 * from their own accessor name at run time, pass it to the inherited GetResult, and return what
 * the inherited Result makes of it. For that to work, each such property name must match a
 * constructor key exactly. The two 95.4 percent measurements are the exception: they use literal
 * keys, and each has a second property that aliases it.
 */
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Shared;
using System.Reflection;

namespace Fenreria.Automation
{
	/// <summary>
	/// Spatial parameters which are available from the AutomationBase Interface
	/// </summary>
	public class AutomationResultsSpatialBase : AutomationResults, IAResultsSpatialBase
	{
		/// <summary>
		/// Each key is a public property name and each value is the internal result name it stands
		/// for. The base constructor runs first, so the map already exists when these entries are
		/// added.
		/// </summary>
		public AutomationResultsSpatialBase(ICoreLogicTrunk trunk)
			: base(trunk)
		{
			this._resultNameMap["CentroidX"] = "centroidX";
			this._resultNameMap["CentroidY"] = "centroidY";
			this._resultNameMap["D4SigmaDiameter"] = "d4Sigma";
			// Major-axis results map to names ending in _XM_ and minor-axis results to names
			// ending in _Ym_, while the plain D4SigmaDiameter entry carries no suffix.
			this._resultNameMap["D4SigmaMajor"] = "d4Sigma_XM_";
			this._resultNameMap["D4SigmaMinor"] = "d4Sigma_Ym_";
			// These two keys differ only in the case of the letter after Depss. The map must
			// therefore compare keys case-sensitively; otherwise the second assignment would
			// replace the first and both properties would read the minor result.
			this._resultNameMap["DepssM_95Point4"] = "smallestSlit954_XM_";
			this._resultNameMap["Depssm_95Point4"] = "smallestSlit954_Ym_";
			this._resultNameMap["Eccentricity"] = "eccentricity";
			this._resultNameMap["Ellipticity"] = "ellipticity";
			this._resultNameMap["KnifeEdgeDiameterProgrammable"] = "knifeEdgeProg";
			this._resultNameMap["KnifeEdgeDiameter_10_90"] = "knifeEdge1090";
			this._resultNameMap["KnifeEdgeDiameter_16_84"] = "knifeEdge1684";
			this._resultNameMap["KnifeEdgeMajorProgrammable"] = "knifeEdgeProg_XM_";
			this._resultNameMap["KnifeEdgeMajor_10_90"] = "knifeEdge1090_XM_";
			this._resultNameMap["KnifeEdgeMajor_16_84"] = "knifeEdge1684_XM_";
			this._resultNameMap["KnifeEdgeMinorProgrammable"] = "knifeEdgeProg_Ym_";
			this._resultNameMap["KnifeEdgeMinor_10_90"] = "knifeEdge1090_Ym_";
			this._resultNameMap["KnifeEdgeMinor_16_84"] = "knifeEdge1684_Ym_";
			this._resultNameMap["MovingSlitMajor"] = "movingSlit_XM_";
			this._resultNameMap["MovingSlitMinor"] = "movingSlit_Ym_";
			this._resultNameMap["Orientation"] = "orientation";
			this._resultNameMap["PeakLocationX"] = "peakLocX";
			this._resultNameMap["PeakLocationY"] = "peakLocY";
			this._resultNameMap["PercentOfPeakDiameter"] = "percentOfPeak";
			this._resultNameMap["PercentOfPeakMajor"] = "percentOfPeak_XM_";
			this._resultNameMap["PercentOfPeakMinor"] = "percentOfPeak_Ym_";
			this._resultNameMap["PercentOfTotalDiameter"] = "percentOfTotal";
			this._resultNameMap["PercentOfTotalMajor"] = "percentOfTotal_XM_";
			this._resultNameMap["PercentOfTotalMinor"] = "percentOfTotal_Ym_";
		}

		public double CentroidX
		{
			// Inside the getter the current method is get_CentroidX, and Substring(4) drops the
			// get_ prefix, leaving CentroidX, the key added in the constructor. Renaming the
			// property without renaming its key breaks the lookup.
			get { return this.Result(this.GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); }
		}

		public double CentroidY
		{
			get { return this.Result(this.GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); }
		}

		public double D4SigmaDiameter
		{
			get { return this.Result(this.GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); }
		}

		public double D4SigmaMajor
		{
			get { return this.Result(this.GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); }
		}

		public double D4SigmaMinor
		{
			get { return this.Result(this.GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); }
		}

		/// <summary>
		/// This uses a literal key because the property's own name, Depss_Major_95Point4, is not in
		/// the map, so the reflective Substring(4) pattern would look up a missing key.
		/// </summary>
		public double Depss_Major_95Point4
		{
			get { return this.Result(this.GetResult("DepssM_95Point4")); }
		}

		public double Depss_Minor_95Point4
		{
			get { return this.Result(this.GetResult("Depssm_95Point4")); }
		}

		/// <summary>
		/// Alias that returns the same value as Depss_Major_95Point4, reaching the shared map key
		/// through it.
		/// </summary>
		public double DepssM_95Point4
		{
			get { return this.Depss_Major_95Point4; }
		}

		/// <summary>
		/// Minor-axis counterpart of the alias above; the two names differ only by the lowercase m.
		/// </summary>
		public double Depssm_95Point4
		{
			get { return this.Depss_Minor_95Point4; }
		}

		public double Eccentricity
		{
			get { return this.Result(this.GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); }
		}

		public double Ellipticity
		{
			get { return this.Result(this.GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); }
		}

		/// <summary>
		/// Returns the current knife edge diameter as computed based upon user-programmed values
		/// </summary>
		public double KnifeEdgeDiameterProgrammable
		{
			// The key KnifeEdgeDiameterProgrammable maps to knifeEdgeProg, and the 10_90 and 16_84
			// variants below map to knifeEdge1090 and knifeEdge1684.
			get { return this.Result(this.GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); }
		}

		public double KnifeEdgeDiameter_10_90
		{
			get { return this.Result(this.GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); }
		}

		public double KnifeEdgeDiameter_16_84
		{
			get { return this.Result(this.GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); }
		}

		/// <summary>
		/// Returns the current knife edge diameter as computed based upon user-programmed values
		/// along the Major Axis
		/// </summary>
		public double KnifeEdgeMajorProgrammable
		{
			get { return this.Result(this.GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); }
		}

		public double KnifeEdgeMajor_10_90
		{
			get { return this.Result(this.GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); }
		}

		public double KnifeEdgeMajor_16_84
		{
			get { return this.Result(this.GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); }
		}

		/// <summary>
		/// Returns the current knife edge diameter as computed based upon user-programmed values
		/// along the Minor Axis
		/// </summary>
		public double KnifeEdgeMinorProgrammable
		{
			get { return this.Result(this.GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); }
		}

		public double KnifeEdgeMinor_10_90
		{
			get { return this.Result(this.GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); }
		}

		public double KnifeEdgeMinor_16_84
		{
			get { return this.Result(this.GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); }
		}

		public double MovingSlitMajor
		{
			get { return this.Result(this.GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); }
		}

		public double MovingSlitMinor
		{
			get { return this.Result(this.GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); }
		}

		public double Orientation
		{
			get { return this.Result(this.GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); }
		}

		public double PeakLocationX
		{
			get { return this.Result(this.GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); }
		}

		public double PeakLocationY
		{
			get { return this.Result(this.GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); }
		}

		public double PercentOfPeakDiameter
		{
			get { return this.Result(this.GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); }
		}

		public double PercentOfPeakMajor
		{
			get { return this.Result(this.GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); }
		}

		public double PercentOfPeakMinor
		{
			get { return this.Result(this.GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); }
		}

		public double PercentOfTotalDiameter
		{
			get { return this.Result(this.GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); }
		}

		public double PercentOfTotalMajor
		{
			get { return this.Result(this.GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); }
		}

		public double PercentOfTotalMinor
		{
			// Like every reflective getter here, this one depends on its property name,
			// PercentOfTotalMinor, appearing word for word as a constructor key.
			get { return this.Result(this.GetResult(MethodInfo.GetCurrentMethod().Name.Substring(4))); }
		}
	}
}
