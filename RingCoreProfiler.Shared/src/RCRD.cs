namespace RingCoreProfiler.Shared
{
    /// <summary>
    /// The names of the results that the second program shows, each under the name that its calculation publishes:
    /// the engine's standard results and the ring-core library's (056). The result engine (034) routes each to the
    /// partition that computes it.
    /// </summary>
    public enum RCRD
    {
        centroidX,
        centroidY,
        powerEnergyTotal_PE_,
        d4Sigma_XM_,
        d4Sigma_Ym_,
        ellipticity,
        orientation,
        CoreCentroid,
        CoreShape,
        CoreTotalPower,
        CorePowerPercentage,
        RingCentroid,
        RingCentroidX,
        RingCentroidY,
        RingFourSigmaWidth,
        RingMeanDiameter,
        RingInnerDiameter,
        RingOuterDiameter,
        RingTotal,
        RingTotal_PE_,
        RingPeakIntensity,
        RingPeakIntensity_PE_,
        RingPowerDensity,
        RingPowerDensity_PE_,
        RingPowerFourierSeries,
        RingMeanFourierSeries,
        RingStdDevFourierSeries,
        RingPowerTolerance,
        RingPowerTwoRootTwoSigma,
        RingPowerPercentage,
        RingCoreCentroidX,
        RingCoreCentroidY,
        RingCoreOffset,
        FittedRingCoreOffset,
        RingCoreTotalPower,
        SeparationCenterX,
        SeparationCenterY,
        SeparationRadius,
        RingFittedCenter,
        RingFittedCenterX,
        RingFittedCenterY,
        RingRadiusEstimate,
    }
}
