using System;
using System.Linq;

namespace Fenreria.Interfaces.ResultEngine
{
    // A unified names for the results, to be used with GetResult(name);
    public static class ResultNames
    {
        #region Power Resutls
        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String ANGULAR_FLUENCE = "angularFluenceCounts";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String ANGULAR_FLUENCE_PE = "angularFluence";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String AVERAGE_DENSITY = "avg_Density";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String AVERAGE_DENSITY_PE = "avg_PE_Density";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String AVG_PULSE_POWER = "avgPulsePower";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String RADIANT_INTENSITY = "radiantIntensityCounts";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String RADIANT_INTENSITY_PE = "radiantIntensity";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String TOTAL = "powerEnergyTotal";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String TOTAL_PE = "powerEnergyTotal_PE_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String PEAK = "powerEnergyPeak";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String PEAK_PE = "powerEnergyPeak_PE_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String PEAK_X = "peakLocX";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String PEAK_Y = "peakLocY";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String PEAK_PULSE_POWER = "peakPulsePower";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String MIN = "powerEnergyMin";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String MIN_PE = "powerEnergyMin_PE_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String CENTROID_X = "centroidX";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String CENTROID_Y = "centroidY";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String EPSS954_X = "smallestSlit954_XM_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String EPSS954_Y = "smallestSlit954_Ym_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String SA865 = "smallestAperture865";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String SAPROG = "smallestAperatureProg";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String KE1090 = "knifeEdge1090";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String KE1090_X = "knifeEdge1090_XM_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String KE1090_Y = "knifeEdge1090_Ym_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String KE1684 = "knifeEdge1684";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String KE1684_X = "knifeEdge1684_XM_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String KE1684_Y = "knifeEdge1684_Ym_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String KEPROG = "knifeEdgeProg";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String KEPROG_X = "knifeEdgeProg_XM_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String KEPROG_Y = "knifeEdgeProg_Ym_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String PERCENT_PEAK = "percentOfPeak";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String PERCENT_PEAK_X = "percentOfPeak_XM_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String PERCENT_PEAK_Y = "percentOfPeak_Ym_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String PERCENT_PEAK_CLIP = "percentPeakClip";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String PERCENT_TOTAL = "percentOfTotal";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String PERCENT_TOTAL_X = "percentOfTotal_XM_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String PERCENT_TOTAL_Y = "percentOfTotal_Ym_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String PERCENT_TOTAL_CX = "percentOfTotal_CX_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String PERCENT_TOTAL_CY = "percentOfTotal_CY_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String MOVING_SLIT = "movingSlit";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String MOVING_SLIT_X = "movingSlit_XM_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String MOVING_SLIT_Y = "movingSlit_Ym_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String EFFECTIVE = "topHatEffective";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String EFFECTIVE_PE = "topHatEffective_PE_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String EFFECTIVE_AREA = "topHatEffectiveArea";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String EFFECTIVE_AVG_FLUENCE = "topHatEffAvgFluenceCounts";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String EFFECTIVE_AVG_FLUENCE_PE = "topHatEffAvgFluence";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String FLATNESS_FACTOR = "topHatFlatness";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String FRACTIONAL = "topHatFractional_PE_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String UNIFORMITY = "topHatUniformity";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String PLATEAU_UNIFORMITY = "topHatPlateauUniformity";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String EDGE_STEEPNESS = "topHatEdgeSteepness";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String D4SIGMA = "d4Sigma";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String D4SIGMA_X = "d4Sigma_XM_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String D4SIGMA_Y = "d4Sigma_Ym_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String D4SIGMA_1D_X = "d4Sigma1D_XM_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String D4SIGMA_1D_Y = "d4Sigma1D_Ym_";
        
        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String PERCENT_IN_APERTURE = "percentInAperture";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String CROSS_SECTION_AREA = "crossSectionArea";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String EFFICIENCY = "efficiency";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String CURSOR_TO_CROSSHAIR = "cursorCrossHairDistance";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String CENTROID_TO_CROSSHAIR = "centroidCrossHairDistance";

        /// <summary>
        /// value type: System.Int32
        /// </summary>
        public const String BITS_PER_PIXEL = "frameInfoBitsPerPixel";

        /// <summary>
        /// value type: System.String
        /// </summary>
        public const String COMMENT = "frameInfoComment";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String GAMMA = "frameInfoGamma";

        /// <summary>
        /// value type: System.Int32
        /// </summary>
        public const String WIDTH = "frameInfoWidth";

        /// <summary>
        /// value type: System.Int32
        /// </summary>
        public const String HEIGHT = "frameInfoHeight";

        /// <summary>
        /// value type: System.Int32
        /// </summary>
        public const String FRAME_ID = "frameInfoId";

        /// <summary>
        /// value type: System.Int32
        /// </summary>
        public const String OFFSET_X = "frameInfoOffsetX";

        /// <summary>
        /// value type: System.Int32
        /// </summary>
        public const String OFFSET_Y = "frameInfoOffsetY";

        /// <summary>
        /// value type: System.String
        /// </summary>
        public const String TIMESTAMP = "frameInfoTimestamp";

        /// <summary>
        /// value type: System.Int32
        /// </summary>
        public const String BINNING = "frameInfoBinning";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String PIXEL_PITCH = "frameInfoPixelScale";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String GAUSS_CENTROID_X = "gaussianCentroidX";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String GAUSS_CENTROID_Y = "gaussianCentroidY";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String DELTA_CENTROID_X = "gaussianDeltaCentroidX";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String DELTA_CENTROID_Y = "gaussianDeltaCentroidY";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String DG_X = "gaussianWidth_XM_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String DG_Y = "gaussianWidth_Ym_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String GOODNESS_OF_FIT = "gaussianGoodnessOfFit";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String ROUGHNESS_OF_FIT = "gaussianRoughnessOfFit";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String GAUSS_HEIGHT_ZG = "gaussianHeightCounts";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String GAUSS_HEIGHT_ZG_PE = "gaussianHeight";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String DELTA_CENTROID = "gaussianDeltaCentroid";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String DIVERGENCE = "divergenceDAngle";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String DIVERGENCE_X = "divergenceAngle_XM_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String DIVERGENCE_Y = "divergenceAngle_Ym_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String ORIENTATION = "Orientation_DoesNotForceOffAxis";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String ELLIPTICITY = "Ellipticity_DoesNotForceOffAxis";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String ECCENTRICITY = "Eccentricity_DoesNotForceOffAxis";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String ORIENTATION_FORCES_OFFAXIS = "orientation";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String ELLIPTICITY_FORCES_OFFAXIS = "ellipticity";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String ECCENTRICITY_FORCES_OFFAXIS = "eccentricity";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String FLATNESS_FACTOR_1D_X = "flatness1D_XM_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String FLATNESS_FACTOR_1D_Y = "flatness1D_Ym_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String EFFECTIVE_AREA_1D_X = "effectiveArea1D_XM_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String EFFECTIVE_AREA_1D_Y = "effectiveArea1D_Ym_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String EFFECTIVE_1D_X = "effective1DCounts_XM_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String EFFECTIVE_1D_X_PE = "effective1D_XM_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String EFFECTIVE_1D_Y = "effective1DCounts_Ym_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String EFFECTIVE_1D_Y_PE = "effective1D_Ym_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String EFFECTIVE_AVG_FLUENCE_1D_X = "effAvgFluence1D_XM_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String EFFECTIVE_AVG_FLUENCE_1D_Y = "effAvgFluence1D_Ym_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String FRACTIONAL_1D_X = "fractional1D_XM_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String FRACTIONAL_1D_Y = "fractional1D_Ym_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String EDGE_STEEPNESS_1D_X = "edgeSteepness1D_XM_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String EDGE_STEEPNESS_1D_Y = "edgeSteepness1D_Ym_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String UNIFORMITY_1D_X = "uniformity1D_XM_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String UNIFORMITY_1D_Y = "uniformity1D_Ym_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String PLATEAU_UNIFORMITY_1D_X = "plateauUniformity1D_XM_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String PLATEAU_UNIFORMITY_1D_Y = "plateauUniformity1D_Ym_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String GAUSS_HEIGHT_ZG_1D_X = "gaussHeight1DCounts_XM_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String GAUSS_HEIGHT_ZG_1D_PE_X = "gaussHeight1D_XM_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String GAUSS_HEIGHT_ZG_1D_Y = "gaussHeight1DCounts_Ym_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String GAUSS_HEIGHT_ZG_1D_PE_Y = "gaussHeight1D_Ym_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String DG_1D_X = "gaussWidth1D_XM_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String DG_1D_Y = "gaussWidth1D_Ym_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String GAUSS_CENTROID_1D_X = "gaussCentroid1D_XM_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String GAUSS_CENTROID_1D_Y = "gaussCentroid1D_Ym_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String DELTA_CENTROID_1D_X = "gaussDeltaCentroid1D_XM_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String DELTA_CENTROID_1D_Y = "gaussDeltaCentroid1D_Ym_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String GOODNESS_OF_FIT_1D_X = "goodnessOfFit1D_XM_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String GOODNESS_OF_FIT_1D_Y = "goodnessOfFit1D_Ym_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String ROUGHNESS_OF_FIT_1D_X = "roughnessOfFit1D_XM_";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String ROUGHNESS_OF_FIT_1D_Y = "roughnessOfFit1D_Ym_";


        /// <summary>
        /// These faked out results are used to indicate that you do not want side effects 
        /// by sampling the data, but just need the data that was calculated
        /// during the last windows estimation of the knife edge totals.
        /// </summary>
        /// <remarks>
        /// You can both retrieve results and change the cursor position. When 
        /// the results are calculated, you will not affect the data. These named routines
        /// return a data array for the specified edges from the last time a window was
        /// drawn and the totals calculated.
        /// </remarks>
        public const String KNIFE_EDGE_TOTALS_X = "KnifeEdgeTotals_X";
        /// <summary>
        /// The knife edge total names carry no value type note, unlike the rest of this class.
        /// Callers must agree with the producer on the array shape, since nothing here fixes it.
        /// </summary>
        public const String KNIFE_EDGE_TOTALS_Y = "KnifeEdgeTotals_Y";
        /// <summary>
        /// Each centroid index name is paired with the totals array of the same axis. The index is
        /// only meaningful against the array taken from that same last window.
        /// </summary>
        public const String KNIFE_EDGE_TOTALS_X_CENTROID_INDEX = "KnifeEdgeTotals_X_CentroidIndex";
        public const String KNIFE_EDGE_TOTALS_Y_CENTROID_INDEX = "KnifeEdgeTotals_Y_CentroidIndex";
        #endregion

        #region Beam Widths


        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String SIGMA_X2_ON_AXIS = "SigmaX2_OnAxis";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String SIGMA_Y2_ON_AXIS = "SigmaY2_OnAxis";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String SIGMA_XY_ON_AXIS = "SigmaXY_OnAxis";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String BEAM_WIDTH = "BeamWidth";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String BEAM_WIDTH_X = "BeamWidthX";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String BEAM_WIDTH_Y = "BeamWidthY";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String BEAM_TOTAL = "BeamTotal";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String BEAM_TOTAL_LEGACY = "BeamTotalLegacy";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String PERCENT_TOTAL_CLIP = "PercentTotalClip";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String PERCENT_TOTAL_CLIP_BEAM_WIDTH_BASIS = "PercentTotalClipBasedOnBeamWidthBasis";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String ORIENTATION_ISO = "OrientationISO";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String ORIENTATION_LEGACY = "OrientationLegacy";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String SHIFT = "Shift";
        // Gaussian
        /// <summary>
        /// value type: FenreriaTwo.Inside.BasicData[]
        /// </summary>
        public const String GAUSS_DATA = "GaussData";
        /// <summary>
        /// value type: FenreriaTwo.Inside.BasicData[]
        /// </summary>
        public const String GAUSS_DATA_1D_X = "GaussData1DX";
        /// <summary>
        /// value type: FenreriaTwo.Inside.BasicData[]
        /// </summary>
        public const String GAUSS_DATA_1D_Y = "GaussData1DY";

        // TopHat
        /// <summary>
        /// value type: FenreriaTwo.Inside.BasicData[]
        /// </summary>
        public const String TOPHAT_CLIP = "TopHatClip";
        /// <summary>
        /// value type: FenreriaTwo.Inside.BasicData[]
        /// </summary>
        public const String TOPHAT_CLIP_1D_X = "TopHatClip1DX";
        /// <summary>
        /// value type: FenreriaTwo.Inside.BasicData[]
        /// </summary>
        public const String TOPHAT_CLIP_1D_Y = "TopHatClip1DY";

        /// <summary>
        /// value type: FenreriaTwo.Inside.BasicData[]
        /// </summary>
        public const String CURSOR_DATA_1D = "CursorData1D";
        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String PEAK_1D_X = "Peak1DX";
        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String PEAK_1D_Y = "Peak1DY";
        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String MIN_1D_X = "Min1DX";
        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String MIN_1D_Y = "Min1DY";
        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String TOTAL_1D_X = "Total1DX";
        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String TOTAL_1D_Y = "Total1DY";
        /*
         * Since the ZGD algorithm can be used in 1D mode, we need to also include those
         * ZGD results.
         */
        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String CENTROID_1D_X = "centroid1DX";
        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String CENTROID_1D_Y = "centroid1DY";
        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String BEAM_WIDTH_1D_X = "BeamWidth1DX";
        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String BEAM_WIDTH_1D_Y = "BeamWidth1DY";

        /// <summary>
        /// value type: FenreriaTwo.Core.UnitPoint
        /// </summary>
        public const String CENTROID_POSITION_POINT = "CentroidPositionPoint";

        /// <summary>
        /// value type: FenreriaTwo.Core.UnitPoint
        /// </summary>
        public const String PEAK_POSITION_POINT = "PeakPositionPoint";

        #endregion

        #region Statistics
        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String STATISTIC_MIN = "Min";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String STATISTIC_MAX = "Max";
        
        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String STATISTIC_STDDEV = "StdDev";

        /// <summary>
        /// value type: System.Double
        /// </summary>
        public const String STATISTIC_MEAN = "Mean";

        /// <summary>
        /// value type: System.Int64
        /// </summary>
        public const String STATISTIC_SAMPLESIZE = "SampleSize";

        /// <summary>
        /// What is displayed on-screen (converted if necessary)
        /// </summary>
        public const String DISPLAYED = "Displayed";
        #endregion
    }
}
