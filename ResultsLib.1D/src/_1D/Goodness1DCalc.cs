/*
 * Computes per-axis beam-profile figures from a one-dimensional scan line: peak, minimum, total
 * and centroid, Gaussian goodness and roughness of fit, top-hat flatness and edge steepness, and
 * uniformity. Each public class pairs an X and a Y variant that differ only in the line
 * (HorizontalLine or VerticalLine) and the result names they use, and they share one static or
 * helper routine. The classes chain through result names: Peak1DX/Y publish Total1D*, Peak1D* and
 * centroid1D*, and TopHat1DX/Y publish effectiveArea1D* and effAvgFluence1D*. Other calculations
 * fetch those names in InitializeDependentResults and read them during Calculate.
 */
using System;
using EvsaLix.Results;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;

namespace ResultsLib._1D
{
	/// <summary>
	/// Scores how closely a scan line follows a supplied Gaussian curve by comparing sums over 30
	/// windows of different widths centred on the centroid; the worst window sets the score.
	/// </summary>
	class Goodness1DCalculator
	{
		/// <summary>
		/// A 30-by-2 table of fixed fractions; CalcGoodness reads column 0 of each row as the share
		/// of the beam width used for that row's window.
		/// </summary>
		double[,] _rand;

		/// <summary>
		/// Constructor
		/// </summary>
		public Goodness1DCalculator()
		{
			// The table is rebuilt for every instance, so each GoodnessOfFit1DX/Y owns its own
			// identical copy.
			_rand = new double[30, 2];

			_rand[0, 0] = 0.248668584157093;
			_rand[0, 1] = 0.110743977181029;

			_rand[1, 0] = 0.467010679872246;
			_rand[1, 1] = 0.771604122021982;

			_rand[2, 0] = 0.657518893786482;
			_rand[2, 1] = 0.432782601300991;

			_rand[3, 0] = 0.354083763600366;
			_rand[3, 1] = 0.943862276125635;

			_rand[4, 0] = 0.101266453555444;
			_rand[4, 1] = 0.642455555332105;

			_rand[5, 0] = 0.0286368127114311;
			_rand[5, 1] = 0.248029145527645;

			_rand[6, 0] = 0.320110131669841;
			_rand[6, 1] = 0.989767147689018;

			_rand[7, 0] = 0.682123118863498;
			_rand[7, 1] = 0.654887887022871;

			_rand[8, 0] = 0.282729223967869;
			_rand[8, 1] = 0.615346408269995;

			_rand[9, 0] = 0.704251535564778;
			_rand[9, 1] = 0.701796675427722;

			_rand[10, 0] = 0.94977844690428;
			_rand[10, 1] = 0.0933884806434570;

			_rand[11, 0] = 0.160907185711389;
			_rand[11, 1] = 0.38197107770572;

			_rand[12, 0] = 0.797947697247354;
			_rand[12, 1] = 0.169467153106568;

			_rand[13, 0] = 0.793783622697826;
			_rand[13, 1] = 0.307228242190195;

			_rand[14, 0] = 0.823028430260265;
			_rand[14, 1] = 0.886469540599021;

			_rand[15, 0] = 0.556302315814561;
			_rand[15, 1] = 0.716734007334678;

			_rand[16, 0] = 0.699295832169846;
			_rand[16, 1] = 0.0136144026245989;

			_rand[17, 0] = 0.991876096460911;
			_rand[17, 1] = 0.806301604866191;


			_rand[18, 0] = 0.858743599084552;
			_rand[18, 1] = 0.0625033248506968;

			_rand[19, 0] = 0.514393753611666;
			_rand[19, 1] = 0.525258244259869;

			_rand[20, 0] = 0.272825158328202;
			_rand[20, 1] = 0.993796349965872;

			_rand[21, 0] = 0.69110442776750;
			_rand[21, 1] = 0.386615484201636;

			_rand[22, 0] = 0.434333927665993;
			_rand[22, 1] = 0.675405530107862;

			_rand[23, 0] = 0.677381673677537;
			_rand[23, 1] = 0.472874682616850;

			_rand[24, 0] = 0.244518749529737;
			_rand[24, 1] = 0.353484110605663;

			_rand[25, 0] = 0.526252646244249;
			_rand[25, 1] = 0.169427286912420;

			_rand[26, 0] = 0.346587812223745;
			_rand[26, 1] = 0.691694964511178;

			_rand[27, 0] = 0.395143099778864;
			_rand[27, 1] = 0.155280103513636;

			_rand[28, 0] = 0.949836791469640;
			_rand[28, 1] = 0.0850396021665258;

			_rand[29, 0] = 0.973656424774628;
			_rand[29, 1] = 0.488051740679914;
		}

		#region Calculation Methods

		/// <summary>
		/// Calculate goodness of fit by comparing the line with the ideal gaussian over 30 slices of preset widths around the centroid
		/// </summary>
		public double? CalcGoodness(IScanLine line, ArrayLine gaussLine, IResult widthResult, IResult totalResult, IResult centroidResult)
		{
			// Reading .Value.Value requires all three results to hold values; centroid is used as
			// a sample index into both the line and GaussData, so GaussData needs at least
			// numValues entries.
			int[] GaussData = gaussLine.Data;
			double beamWidth = widthResult.Value.Value;
			double total = totalResult.Value.Value;
			double centroid = centroidResult.Value.Value;

			// The line is a forward-only cursor, so its samples are copied once into an array that
			// every window can then read again.
			int numValues = line.Count;
			long[] lineValues = new long[numValues];
			for (int i = 0; i < numValues; i++)
				lineValues[i] = line.GetValueAndAdvance();

			//the one dimensional slice is randomyl gnerated for each loop in _rand
			long worstGoodness = 0L;
			// Each pass builds a window from one table row and keeps the largest absolute
			// difference between the summed line values and the summed Gaussian values.
			for (int loopNum = 0; loopNum < 30; loopNum++)
			{
				//find center and bounds to calculate fit
				int width = (int)(beamWidth * _rand[loopNum, 0]);
				if (width < 1)
					width = 1;
				// Example: beamWidth 40 and a fraction of 0.25 give width 10 and half-width
				// (10+1)/2 = 5, so centroid 50 gives left 45 and right 55. The bounds are clamped
				// to the array, and any width under 1 is raised to 1.
				int left = (int)centroid - ((width + 1) / 2);
				if (left < 0)
					left = 0;
				int right = (int)centroid + ((width + 1) / 2);
				if (right >= numValues)
					right = numValues - 1;

				long average = 0;
				long value = 0;
				long realValue = 0;
				// The range is half-open, so index right is not summed; the example window covers
				// indices 45 to 54.
				for (int i = left; i < right; i++)
				{
					value += lineValues[i];
					realValue += GaussData[i];
				}
				average = Math.Abs(value - realValue);
				if (average > worstGoodness)
					worstGoodness = average;
			}

			// The worst difference is scaled by total and by sqrt(30), then mapped into (0,1].
			// Example: worst 100 and total 10000 give 1/(1+0.01*5.477), about 0.948, and a worst
			// difference of 0 gives exactly 1.
			return 1 / (1 + ((((double)worstGoodness / (double)total)) * Math.Sqrt(30)));
		}
		#endregion
	}


	/// <summary>
	/// Publishes goodnessOfFit1D_XM_ for the horizontal line from the beam width, total, centroid
	/// and Gaussian data of the X axis.
	/// </summary>
	public class GoodnessOfFit1DX : Fenreria.ResultEngine.Calculation1D
	{
		IResult _gaussXData;
		IResult _centroidX;
		IResult _beamWidthX;
		IResult _totalX;
		IResult _goodnessX;
		Goodness1DCalculator calculator;

		public GoodnessOfFit1DX()
		{
			DefaultGroup = "gaussian1D";

			_goodnessX = AddResult("goodnessOfFit1D_XM_", ResultType.Fraction);

			calculator = new Goodness1DCalculator();
		}


		/// <summary>
		/// Must run before Calculate, because Calculate reads these fields; Total1DX and
		/// centroid1DX come from Peak1DX.
		/// </summary>
		public override void InitializeDependentResults()
		{
			_beamWidthX = GetDependentResult("BeamWidth1DX");
			_totalX = GetDependentResult("Total1DX");
			_centroidX = GetDependentResult("centroid1DX");
			_gaussXData = GetDependentResult("GaussData1DX");
		}
		
		public override void Calculate()
		{
			// OValue is cast with "as", so a value of any other type reaches CalcGoodness as null.
			_goodnessX.Value = calculator.CalcGoodness(HorizontalLine, _gaussXData.OValue as ArrayLine, _beamWidthX, _totalX, _centroidX);
		}
	}
	/// <summary>
	/// Mirrors GoodnessOfFit1DX for the vertical line, using the Y-axis dependent results.
	/// </summary>
	public class GoodnessOfFit1DY : Fenreria.ResultEngine.Calculation1D
	{
		IResult _gaussYData;
		IResult _centroidY;
		IResult _beamWidthY;
		IResult _totalY;
		IResult _goodnessY;
		Goodness1DCalculator calculator;

		public GoodnessOfFit1DY()
		{
			DefaultGroup = "gaussian1D";

			_goodnessY = AddResult("goodnessOfFit1D_Ym_", ResultType.Fraction);

			calculator = new Goodness1DCalculator();
		}


		public override void InitializeDependentResults()
		{
			_beamWidthY = GetDependentResult("BeamWidth1DY");
			_totalY = GetDependentResult("Total1DY");
			_centroidY = GetDependentResult("centroid1DY");
			_gaussYData = GetDependentResult("GaussData1DY");
		}
		
		public override void Calculate()
		{
			_goodnessY.Value = calculator.CalcGoodness(VerticalLine, this._gaussYData.OValue as ArrayLine, _beamWidthY, _totalY, _centroidY);
		}
	}


	/// <summary>
	/// Publishes hidden peak, minimum, total and centroid results for the horizontal line, which
	/// the goodness, top-hat and uniformity classes consume by name.
	/// </summary>
	public class Peak1DX : Fenreria.ResultEngine.Calculation1D
	{
		IResult _totalX;
		IResult _peakX;
		IResult _minX;

		IResult _centroidX;

		public Peak1DX()
		{
			_peakX = AddResult("Peak1DX", ResultType.Counts);
			_peakX.Hide();
			_minX = AddResult("Min1DX", ResultType.Counts);
			_minX.Hide();
			_totalX = AddResult("Total1DX", ResultType.Counts);
			_totalX.Hide();
			_centroidX = AddResult("centroid1DX", ResultType.Mm);
			_centroidX.Hide();
		}

		public override void Calculate()
		{
			Calc(HorizontalLine, _peakX, _minX, _totalX, _centroidX);
		}

		/// <summary>
		/// Static calc method that is called by both classes Peak1DX and Peak1DY
		/// </summary>
		public static void Calc(IScanLine line, IResult peakResult, IResult minResult, IResult totalResult, IResult centroidResult)
		{
			// A single pass over the line's remaining samples accumulates the sum, the extremes
			// and the first moment. On an empty line min stays Int64.MaxValue, max stays
			// Int64.MinValue and total is 0.
			long total = 0;
			long xMoment = 0;
			long min = Int64.MaxValue;
			long max = Int64.MinValue;

			int vCount = line.Count;

			for (int i = 0; i < vCount; i++)
			{
				long value = line.GetValueAndAdvance();
				total += value;
				if (value > max)
					max = value;
				if (value < min)
					min = value;
				// The first moment is weighted by sample index, so the centroid is in index units;
				// CalcGoodness treats it that way.
				xMoment += i * value;
			}

			totalResult.Value = total;
			peakResult.Value = max;
			minResult.Value = min;

			// Example: values 0, 2, 4 give total 6 and moment 0+2+8 = 10, so the centroid is
			// 1.667. All the weight at index 0 gives moment 0 and a null centroid.
			if ((xMoment <= 0) || (total == 0))
				centroidResult.Value = null;
			else
				centroidResult.Value = (double)xMoment / (double)total;
		}
	}
	/// <summary>
	/// Runs Peak1DX.Calc on the vertical line and stores the results under the Y names.
	/// </summary>
	public class Peak1DY : Fenreria.ResultEngine.Calculation1D
	{
		IResult _totalY;
		IResult _peakY;
		IResult _minY;
		IResult _centroidY;

		public Peak1DY()
		{
			_peakY = AddResult("Peak1DY", ResultType.Counts);
			_peakY.Hide();
			_minY = AddResult("Min1DY", ResultType.Counts);
			_minY.Hide();
			_totalY = AddResult("Total1DY", ResultType.Counts);
			_totalY.Hide();
			_centroidY = AddResult("centroid1DY", (ResultType)5);
			_centroidY.Hide();
		}

		public override void Calculate()
		{
			Peak1DX.Calc(VerticalLine, _peakY, _minY, _totalY, _centroidY);
		}

		
	}


	/// <summary>
	/// Publishes roughnessOfFit1D_XM_, the largest pointwise deviation from the Gaussian data
	/// divided by the line's highest value.
	/// </summary>
	public class RoughnessOfFit1DX : Fenreria.ResultEngine.Calculation1D
	{
		IResult _gaussXData;
		IResult _roughnessX;

		public RoughnessOfFit1DX()
		{
			DefaultGroup = "gaussian1D";

			_roughnessX = AddResult("roughnessOfFit1D_XM_", ResultType.Fraction);
		}

		public override void InitializeDependentResults()
		{
			_gaussXData = GetDependentResult("GaussData1DX");
		}

		public override void Calculate()
		{
			_roughnessX.Value = Calc(HorizontalLine, (this._gaussXData.OValue as ArrayLine));

		}

		/// <summary>
		/// Example: a highest sample of 500 and a largest deviation of 50 give 0.1.
		/// </summary>
		public static double? Calc(IScanLine line, ArrayLine gaussLine)
		{
			int[] GaussData = gaussLine.Data;
			long maxDiff = 0;
			long maxValue = 0;

			int vCount = line.Count;

			for (int i = 0; i < vCount; i++)
			{
				int lineValue = line.GetValueAndAdvance();
				// GaussData is indexed in step with the line, so it needs at least line.Count
				// entries.
				int diff = Math.Abs(lineValue - GaussData[i]);
				if (lineValue > maxValue)
					maxValue = lineValue;
				if (diff > maxDiff)
					maxDiff = diff;
			}

			// maxValue starts at 0, so a line with no positive sample returns null rather than
			// dividing by zero.
			if (maxValue > 0)
				return (double)maxDiff / (double)maxValue;

			return null;
		}

	}
	public class RoughnessOfFit1DY : Fenreria.ResultEngine.Calculation1D
	{
		IResult _gaussYData;
		IResult _roughnessY;

		public RoughnessOfFit1DY()
		{
			DefaultGroup = "gaussian1D";

			_roughnessY = AddResult("roughnessOfFit1D_Ym_", ResultType.Fraction);
		}


		public override void InitializeDependentResults()
		{
			_gaussYData = GetDependentResult("GaussData1DY");
		}


		public override void Calculate()
		{
			_roughnessY.Value = RoughnessOfFit1DX.Calc(this.VerticalLine, (this._gaussYData.OValue as ArrayLine));
		}
	}


	/// <summary>
	/// Publishes the top-hat figures for the horizontal line from the total and peak of Peak1DX and
	/// a clip threshold; it also publishes the hidden effective counts, area and average that
	/// TopHat1DXPE and Uniformity1DX read.
	/// </summary>
	public class TopHat1DX : Fenreria.ResultEngine.Calculation1D
	{
		IResult _effectiveX;
		IResult _effectiveAreaX;
		IResult _effectiveAvgFluenceX;
		IResult _flatnessX;
		IResult _fractionalX;
		IResult _edgeSteepnessX;
		IResult _topHat1DClipX;
		IResult _totalX;
		IResult _peakX;

		public TopHat1DX()
		{
			DefaultGroup = "topHat1D";

			_flatnessX = AddResult("flatness1D_XM_", ResultType.Fraction);
			_effectiveX = AddResult("effective1DCounts_XM_", ResultType.Fraction);
			_effectiveX.Hide();
			_effectiveAreaX = AddResult("effectiveArea1D_XM_", ResultType.Mm2);
			_effectiveAreaX.Hide();
			_effectiveAvgFluenceX = AddResult("effAvgFluence1D_XM_", ResultType.Fraction);
			_effectiveAvgFluenceX.Hide();
			_fractionalX = AddResult("fractional1D_XM_", ResultType.Fraction);
			_edgeSteepnessX = AddResult("edgeSteepness1D_XM_", ResultType.Fraction);
		}

		public override void InitializeDependentResults()
		{
			_totalX = GetDependentResult("Total1DX");
			_peakX = GetDependentResult("Peak1DX");
			_topHat1DClipX = GetDependentResult("TopHatClip1DX");
		}

		public override void Calculate()
		{
			CalcTopHat(HorizontalLine, _totalX, _peakX, _effectiveX, _effectiveAreaX, _effectiveAvgFluenceX, _flatnessX, _fractionalX, _edgeSteepnessX, _topHat1DClipX);
		}

		/// <summary>
		/// Samples at or above the clip value make up the effective region. Its sum, count and mean
		/// give effective, effectiveArea and effectiveAvgFluence, which feed flatness (mean over
		/// peak) and fractional (sum over total).
		/// </summary>
		public static void CalcTopHat(IScanLine line, IResult total, IResult peak, IResult effective, IResult effectiveArea, IResult effectiveAvgFluence, IResult flatness,
			IResult fractional, IResult edgeSteepness, IResult clip)
		{
			long clippedTotal = 0;
			double rCount = 0;

			double peakValue = peak.Value.Value;
			// The 10% and 90% of peak levels are truncated to int before the comparisons.
			int tenPerValue = (int)(peakValue * 0.1);
			int ninetyPerValue = (int)(peakValue * 0.9);

			double lineLenPeak = 0;
			double lineLenEdge = 0;

			double clipVal = clip.Value.Value;

			// Reset rewinds the cursor so every sample is read; the lock serialises this pass with
			// any other code that locks the same line object.
			lock (line)
			{
				line.Reset();
				for (int i = 0; i < line.Count; i++)
				{
					int value = line.GetValueAndAdvance();
					//for total
					if (value >= clipVal)
					{
						clippedTotal += value;
						rCount++;
					}

					//for convergence in the 10/90 alg
					if (value >= tenPerValue) lineLenPeak++;
					if (value >= ninetyPerValue) lineLenEdge++;
				}
			}

			// The effective area is a sample count, not a physical area, even though its result
			// type is Mm2.
			effectiveArea.Value = rCount;
			effective.Value = clippedTotal;
			double effAvg = 0;
			if (rCount > 0)
			{
				effAvg = (double)clippedTotal / rCount;
				effectiveAvgFluence.Value = effAvg;
			}
			else effectiveAvgFluence.Value = null;

			// When no sample reaches the clip value, effAvg stays 0, so flatness is 0 rather than
			// null as long as the peak is positive.
			if (peakValue > 0)
				flatness.Value = effAvg / peak.Value;
			else flatness.Value = null;

			if (total.Value > 0)
				fractional.Value = (double)clippedTotal / (double)total.Value;
			else fractional.Value = null;

			// Example: peak 1000 gives levels 100 and 900; 20 samples at or above 100 and 12 at or
			// above 900 give (20-12)/20 = 0.4.
			if (lineLenPeak > 0)
				edgeSteepness.Value = (lineLenPeak - lineLenEdge) / lineLenPeak;
			else
				edgeSteepness.Value = null;
		}

	}
	/// <summary>
	/// Publishes effective1D_XM_ as the hidden effective counts of TopHat1DX multiplied by
	/// MultiplierPE; the base class steps run first in both overrides.
	/// </summary>
	public class TopHat1DXPE : Fenreria.ResultEngine.Calculation1DPE
	{
		IResult _effectiveX;
		IResult _effectiveXPE;

		public TopHat1DXPE()
		{
			Name = "TopHat1DXPE";
			DefaultGroup = "topHat1D";

			_effectiveXPE = AddResult("effective1D_XM_", ResultType.Counts);
		}

		public override void InitializeDependentResults()
		{
			base.InitializeDependentResults();
			_effectiveX = GetDependentResult("effective1DCounts_XM_");
		}


		public override void Calculate()
		{
			base.Calculate();
			_effectiveXPE.Value = _effectiveX.Value * MultiplierPE;
		}

	}
	/// <summary>
	/// Runs TopHat1DX.CalcTopHat on the vertical line with the Y-axis inputs and outputs.
	/// </summary>
	public class TopHat1DY : Fenreria.ResultEngine.Calculation1D
	{
		IResult _effectiveY;
		IResult _effectiveAreaY;
		IResult _effectiveAvgFluenceY;
		IResult _flatnessY;
		IResult _fractionalY;
		IResult _edgeSteepnessY;
		IResult _topHat1DClipY;
		IResult _totalY;
		IResult _peakY;

		public TopHat1DY()
		{
			DefaultGroup = "topHat1D";

			_flatnessY = AddResult("flatness1D_Ym_", ResultType.Fraction);
			_effectiveY = AddResult("effective1DCounts_Ym_", ResultType.Fraction);
			_effectiveY.Hide();
			_effectiveAreaY = AddResult("effectiveArea1D_Ym_", ResultType.Mm2);
			_effectiveAreaY.Hide();
			_effectiveAvgFluenceY = AddResult("effAvgFluence1D_Ym_", ResultType.Fraction);
			_effectiveAvgFluenceY.Hide();
			_fractionalY = AddResult("fractional1D_Ym_", ResultType.Fraction);
			_edgeSteepnessY = AddResult("edgeSteepness1D_Ym_", ResultType.Fraction);
		}

		public override void InitializeDependentResults()
		{
			_totalY = GetDependentResult("Total1DY");
			_peakY = GetDependentResult("Peak1DY");
			_topHat1DClipY = GetDependentResult("TopHatClip1DY");
		}

		public override void Calculate()
		{
			TopHat1DX.CalcTopHat(VerticalLine, _totalY, _peakY, _effectiveY, _effectiveAreaY, _effectiveAvgFluenceY, _flatnessY, _fractionalY, _edgeSteepnessY, _topHat1DClipY);
		}
	}


	/// <summary>
	/// Publishes uniformity and plateau uniformity for the horizontal line, using the effective
	/// area and average that TopHat1DX produces, the shared clip threshold and a Shift bit count.
	/// </summary>
	public class Uniformity1DX : Fenreria.ResultEngine.Calculation1D
	{
		IResult _uniformityX;
		IResult _plateauUniformityX;

		IResult _shift;
		IResult _effAreaX;
		IResult _effAvgFluenceX;
		IResult _peakX;
		IResult _topHat1DClipX;

		public Uniformity1DX()
		{
			DefaultGroup = "topHat1D";

			_uniformityX = AddResult("uniformity1D_XM_", ResultType.Fraction);
			_plateauUniformityX = AddResult("plateauUniformity1D_XM_", ResultType.Fraction);
		}

		public override void InitializeDependentResults()
		{
			_shift = GetDependentResult("Shift");
			_effAreaX = GetDependentResult("effectiveArea1D_XM_");
			_effAvgFluenceX = GetDependentResult("effAvgFluence1D_XM_");
			_peakX = GetDependentResult("Peak1DX");
			_topHat1DClipX = GetDependentResult("TopHatClip1DX");
		}

		public override void Calculate()
		{
			CalcUniformity(HorizontalLine, _effAreaX, _effAvgFluenceX, _peakX, _uniformityX, _plateauUniformityX, _topHat1DClipX, _shift);
		}

		/// <summary>
		/// Uniformity is the RMS deviation from effAvg over the clipped samples divided by effAvg.
		/// Plateau uniformity comes from a histogram of all samples whose bin width is
		/// 2^shiftValue. effArea must be nonzero, because the decimal division throws on zero.
		/// </summary>
		public static void CalcUniformity(IScanLine line, IResult effArea, IResult effAvgFluence, IResult peak, IResult uniformity, IResult plateauUniformity, IResult clip, IResult shift)
		{
			decimal resultVal = 0;
			decimal rCount = (decimal)effArea.Value.Value;
			double effAvg = effAvgFluence.Value.Value;

			int shiftValue = (int)shift.Value.Value;
			// Any shift below 15 is replaced by 16; 15 and above are kept as they are.
			if (shiftValue < 15)
				shiftValue = 16;
			// The histogram has 2^(32-shift) bins, so shift 16 gives 65536 bins of width 65536
			// each.
			int[] diffHistogram = new int[1 << (32 - shiftValue)];
			int histMaxPos = 0;

			double clipVal = clip.Value.Value;

			for (int i = 0; i < line.Count; i++)
			{
				int value = line.GetValueAndAdvance();

				//for uniformity
				if (value >= clipVal)
				{
					// The deviation is truncated to long before squaring and accumulates in
					// decimal.
					long diff = (long)(value - effAvg);
					resultVal += (diff * diff);
				}
				//additional function - for plateau uniformity
				int idx = ((value + (1 << (shiftValue - 1))) >> shiftValue);
				// Adding half a bin before shifting rounds to the nearest bin: with shift 16, the
				// value 100000 becomes (100000+32768)>>16 = 2. Negative indices are clamped to bin
				// 0.
				if (idx < 0)
					idx = 0;
				if (idx > histMaxPos)
					histMaxPos = idx;
				diffHistogram[idx]++;
			}

			// The sum of squares is averaged over the effective-area count taken from TopHat,
			// which uses the same clip threshold.
			uniformity.Value = Math.Sqrt((double)(resultVal / rCount)) / effAvg;

			// When all samples fall in bin 0, there is no plateau to measure and the result is 0.
			if (histMaxPos <= 0)
			{
				plateauUniformity.Value = 0;
				return;
			}

			int maxHistVal = 0;
			int minHistPos = 0;
			// Finds the fullest bin in the upper half of the occupied range; histMaxPos 10 scans
			// bins 10 down to 6.
			for (int i = histMaxPos; i > (histMaxPos / 2); i--)
			{
				if (diffHistogram[i] > maxHistVal)
				{
					maxHistVal = diffHistogram[i];
					minHistPos = i;
				}
			}

			decimal plateauHistValsCount = 0;
			double stopLevel = ((double)maxHistVal * 0.3);
			// Walks down from the highest bin past the fullest one and continues while bins stay
			// above 30% of its height, stopping at bin 1. Bins more than half the fullest height
			// are counted.
			for (int i = histMaxPos; ((i > minHistPos) || (diffHistogram[i] > stopLevel)) && (i > 0); i--)
			{
				if (diffHistogram[i] > (maxHistVal / 2))
					plateauHistValsCount++;
			}

			// The counted plateau bins are divided by the index of the highest occupied bin,
			// giving a value between 0 and 1.
			plateauUniformity.Value = (double)(plateauHistValsCount / (decimal)histMaxPos);
		}
	}
	/// <summary>
	/// Runs Uniformity1DX.CalcUniformity on the vertical line with the Y-axis TopHat results and
	/// the shared Shift.
	/// </summary>
	public class Uniformity1DY : Fenreria.ResultEngine.Calculation1D
	{
		IResult _uniformityY;
		IResult _plateauUniformityY;

		IResult _shift;
		IResult _effAreaY;
		IResult _effAvgFluenceY;
		IResult _peakY;
		IResult _topHat1DClipY;

		public Uniformity1DY()
		{
			DefaultGroup = "topHat1D";

			_uniformityY = AddResult("uniformity1D_Ym_", ResultType.Fraction);
			_plateauUniformityY = AddResult("plateauUniformity1D_Ym_", ResultType.Fraction);
		}

		public override void InitializeDependentResults()
		{
			_shift = GetDependentResult("Shift");
			_effAreaY = GetDependentResult("effectiveArea1D_Ym_");
			_effAvgFluenceY = GetDependentResult("effAvgFluence1D_Ym_");
			_peakY = GetDependentResult("Peak1DY");
			_topHat1DClipY = GetDependentResult("TopHatClip1DY");
		}

		public override void Calculate()
		{
			Uniformity1DX.CalcUniformity(VerticalLine, _effAreaY, _effAvgFluenceY, _peakY, _uniformityY, _plateauUniformityY, _topHat1DClipY, _shift);
		}
	}
}
