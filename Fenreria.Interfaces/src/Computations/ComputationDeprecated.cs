/*
 * Maps each ResultPrivileges value to a fixed result name string through one static dictionary,
 * and converts between the two aperture shape enums by casting. Nothing here holds instance state:
 * the dictionary is built once when the type is first used, and every useful member is static.
 * Callers read resultLookup directly by key, because the class has no lookup method that could
 * handle an absent key for them.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.Interfaces.Computations
{
    public class ComputationDeprecated
    {
        /// <summary>
        /// A collection initializer calls Add once per entry, so adding a key that is already
        /// present throws ArgumentException while the type initializes, which shows up as
        /// TypeInitializationException on first use. Reading an absent key with the indexer throws
        /// KeyNotFoundException, and TryGetValue avoids that. Names are not unique: BINNINGX and
        /// BINNINGY both map to frameInfoBinning, and PIXELSCALEX and PIXELSCALEY both map to
        /// frameInfoPixelScale, so a reverse search from a name back to a privilege can match two
        /// keys. The field is public and not readonly, so any code can replace or change the one
        /// dictionary that every reader shares.
        /// </summary>
        public static Dictionary<ResultPrivileges, string> resultLookup = new Dictionary<ResultPrivileges, string> {
            { ResultPrivileges.ANGULARFLUENCE_PRIVILEGE, "angularFluence" },
            { ResultPrivileges.AVGBEAMPOWER_PRIVILEGE, "avg_Density" },
            { ResultPrivileges.AVGPULSEPOWER_PRIVILEGE, "avgPulsePower" },
            { ResultPrivileges.TOTAL_PRIVILEGE, "powerEnergyTotal" },
            { ResultPrivileges.PEAK_PRIVILEGE, "powerEnergyPeak" },
            { ResultPrivileges.PEAKLOCX_PRIVILEGE, "peakLocX" },
            { ResultPrivileges.PEAKLOCY_PRIVILEGE, "peakLocY" },
            { ResultPrivileges.PEAKPULSEPOWER_PRIVILEGE, "peakPulsePower" }, // Peak Pulse Power
            { ResultPrivileges.MIN_PRIVILEGE, "powerEnergyMin" },
            { ResultPrivileges.CENTROIDX_PRIVILEGE, "centroidX" },
            { ResultPrivileges.CENTROIDY_PRIVILEGE, "centroidY" },
            { ResultPrivileges.EPSSX_PRIVILEGE, "smallestSlit954_XM_" },
            { ResultPrivileges.EPSSY_PRIVILEGE, "smallestSlit954_Ym_" },
            { ResultPrivileges.EPSA865_PRIVILEGE, "smallestAperture865" },
            { ResultPrivileges.EPSAPROG_PRIVILEGE, "smallestAperatureProg" },                    
            { ResultPrivileges.KE1090DIAMETER_PRIVILEGE, "knifeEdge1090" },
            { ResultPrivileges.KE1090MAJOR_PRIVILEGE, "knifeEdge1090_XM_" },
            { ResultPrivileges.KE1090MINOR_PRIVILEGE, "knifeEdge1090_Ym_" },
            { ResultPrivileges.KE1684DIAMETER_PRIVILEGE, "knifeEdge1684" },
            { ResultPrivileges.KE1684MAJOR_PRIVILEGE, "knifeEdge1684_XM_" },
            { ResultPrivileges.KE1684MINOR_PRIVILEGE, "knifeEdge1684_Ym_" },
            { ResultPrivileges.KEPROGDIAMETER_PRIVILEGE, "knifeEdgeProg" },
            { ResultPrivileges.KEPROGMAJOR_PRIVILEGE, "knifeEdgeProg_XM_" },
            { ResultPrivileges.KEPROGMINOR_PRIVILEGE, "knifeEdgeProg_Ym_" },
            { ResultPrivileges.PERCENTPEAKDIAMETER_PRIVILEGE, "percentOfPeak" }, // Percent of peak
            { ResultPrivileges.PERCENTPEAKMAJOR_PRIVILEGE, "percentOfPeak_XM_" },
            { ResultPrivileges.PERCENTPEAKMINOR_PRIVILEGE, "percentOfPeak_Ym_" },
            { ResultPrivileges.PERCENTTOTALDIAMETER_PRIVILEGE, "percentOfTotal" },
            { ResultPrivileges.PERCENTTOTALMAJOR_PRIVILEGE, "percentOfTotal_XM_" },
            { ResultPrivileges.PERCENTTOTALMINOR_PRIVILEGE, "percentOfTotal_Ym_" },
            { ResultPrivileges.MOVINGSLITMAJOR_PRIVILEGE, "movingSlit_XM_" },
            { ResultPrivileges.MOVINGSLITMINOR_PRIVILEGE, "movingSlit_Ym_" },
            { ResultPrivileges.POWER_PRIVILEGE, "topHatEffective" },
            { ResultPrivileges.AREA_PRIVILEGE, "topHatEffectiveArea" },
            { ResultPrivileges.AVERAGE_PRIVILEGE, "topHatEffAvgFluenceCounts" },
            { ResultPrivileges.FLATNESS_PRIVILEGE, "topHatFlatness" },
            { ResultPrivileges.FRACTIONAL_PRIVILEGE, "topHatFractional_PE_" },
            { ResultPrivileges.UNIFORMITY_PRIVILEGE, "topHatUniformity" },
            { ResultPrivileges.PLATEAU_PRIVILEGE, "topHatPlateauUniformity" },
            { ResultPrivileges.STEEPNESS_PRIVILEGE, "topHatEdgeSteepness" },
            { ResultPrivileges.D4SIGMADIAMETER_PRIVILEGE, "d4Sigma" },
            { ResultPrivileges.D4SIGMAMAJOR_PRIVILEGE, "d4Sigma_XM_" },
            { ResultPrivileges.D4SIGMAMINOR_PRIVILEGE, "d4Sigma_Ym_" },
            { ResultPrivileges.PERCENTINAPERTURE_PRIVILEGE, "percentInAperture" },
            { ResultPrivileges.CROSSSECTIONAREA_PRIVILEGE, "crossSectionArea" },
            { ResultPrivileges.EFFICIENCY_PRIVILEGE, "efficiency" },
            { ResultPrivileges.CURSORTOCROSSHAIR_PRIVILEGE, "cursorCrossHairDistance" },
            { ResultPrivileges.CENTROIDTOCROSSHAIR_PRIVILEGE, "centroidCrossHairDistance" },
            { ResultPrivileges.BITSPERPIXEL_PRIVILEGE, "frameInfoBitsPerPixel" },
            { ResultPrivileges.COMMENT_PRIVILEGE, "frameInfoComment" },
            { ResultPrivileges.GAMMA_PRIVILEGE, "frameInfoGamma" },
            { ResultPrivileges.WIDTH_PRIVILEGE, "frameInfoWidth" },
            { ResultPrivileges.HEIGHT_PRIVILEGE, "frameInfoHeight" },
            { ResultPrivileges.SEQUENCEID_PRIVILEGE, "frameInfoId" },
            { ResultPrivileges.OFFSETX_PRIVILEGE, "frameInfoOffsetX" },
            { ResultPrivileges.OFFSETY_PRIVILEGE, "frameInfoOffsetY" },
            { ResultPrivileges.TIMESTAMP_PRIVILEGE, "frameInfoTimestamp" },
            { ResultPrivileges.BINNINGX_PRIVILEGE, "frameInfoBinning" },
            { ResultPrivileges.BINNINGY_PRIVILEGE, "frameInfoBinning" },
            { ResultPrivileges.PIXELSCALEX_PRIVILEGE, "frameInfoPixelScale" },
            { ResultPrivileges.PIXELSCALEY_PRIVILEGE, "frameInfoPixelScale" },
            { ResultPrivileges.GAUSSIAN_CENTROIDX_PRIVILEGE, "gaussianCentroidX" },
            { ResultPrivileges.GAUSSIAN_CENTROIDY_PRIVILEGE, "gaussianCentroidY" },
            { ResultPrivileges.GAUSSIAN_DELTAX_PRIVILEGE, "gaussianDeltaCentroidX" },
            { ResultPrivileges.GAUSSIAN_DELTAY_PRIVILEGE, "gaussianDeltaCentroidY" },
            { ResultPrivileges.GAUSSIAN_MAJOR_PRIVILEGE, "gaussianWidth_XM_" },
            { ResultPrivileges.GAUSSIAN_MINOR_PRIVILEGE, "gaussianWidth_Ym_" },
            { ResultPrivileges.GAUSSIAN_GOODNESS_PRIVILEGE, "gaussianGoodnessOfFit" },
            { ResultPrivileges.GAUSSIAN_ROUGHNESS_PRIVILEGE, "gaussianRoughnessOfFit" },
            { ResultPrivileges.GAUSSIAN_HEIGHT_PRIVILEGE, "gaussianHeightCounts" },
            { ResultPrivileges.GAUSSIAN_DELTA_PRIVILEGE, "gaussianDeltaCentroid" },
            { ResultPrivileges.ORIENTATION_PRIVILEGE, "orientation" }, // orientation
            { ResultPrivileges.ELLIPTICITY_PRIVILEGE, "ellipticity" }, // ellipticity
            { ResultPrivileges.ECCENTRICITY_PRIVILEGE, "eccentricity" },  // eccentricity
            { ResultPrivileges.DANGLE_PRIVILEGE, "divergenceDAngle" },
            { ResultPrivileges.XANGLE_PRIVILEGE, "divergenceAngle_XM_" },
            { ResultPrivileges.YANGLE_PRIVILEGE, "divergenceAngle_Ym_" } 
            };
        /// <summary>
        /// Creates an instance with no state, since all useful members are static and are reached
        /// through the type name.
        /// </summary>
        public ComputationDeprecated()
        {
        }
        /// <summary>
        /// Converts EApertureShapes to ApertureShape
        /// </summary>
        /// <param name="eApertureShape">The aperture shape this method will convert</param>
        /// <returns>ApertureShape</returns>
        public static ApertureShape EApertureShapesToApertureShape(EApertureShapes eApertureShape)
        {
            // The cast reinterprets the underlying integer, so the result is right only while both
            // enums give each shape the same number. C# does not check enum casts, so a value with
            // no named member in ApertureShape passes through unchanged instead of throwing. For
            // example, if a shape is 2 in EApertureShapes, the result is whatever ApertureShape
            // names 2.
            return (ApertureShape)eApertureShape;
        }
    }
}
