namespace Fenreria.Automation
{
    /// <summary>
    /// Looks a result up by its string name instead of a typed member, returning it as a double.
    /// </summary>
    public interface IAResultName
    {
        double Result(string name);
    }
    /// <summary>
    /// Base of every result tab interface, so any tab can switch off one of its results by string
    /// name.
    /// </summary>
    public interface IAResults
    {
        void Disable(string name);
    }

    /// <summary>
    /// The results of the custom calculations, which have no tab of their own: read and switched
    /// off by name.
    /// </summary>
    public interface IAResultsCustomCalculation : IAResultName, IAResults
    {
    }

    /// <summary>
    /// interface to all 1D gaussian tab results
    /// </summary>
    public interface IAResults1DGaussian : IAResults
    {
        /// <summary>
        /// Each 1D Gaussian figure is reported for one axis at a time, chosen by the Axis argument.
        /// </summary>
        double GaussHeightZg(Axis a);
        double Dg(Axis a);
        double GaussCentroid(Axis a);
        double GoodnessOfFit(Axis a);
        double RoughnessOfFit(Axis a);
        double DeltaCentroid(Axis a);
    }

    /// <summary>
    /// interface to all 1D top hat tab results
    /// </summary>
    public interface IAResults1DTopHat : IAResults
    {
        /// <summary>
        /// Each 1D top hat figure is reported for one axis at a time, chosen by the Axis argument.
        /// </summary>
        double Flatness(Axis a);
        double Effective(Axis a);
        double Fractional(Axis a);
        double Uniformity(Axis a);
        double PlateauUniformity(Axis a);
        double EdgeSteepness(Axis a);
    }

    /// <summary>
    /// Interface to all Frame Information tab results
    /// </summary>
    public interface IAResultsFrameInfoBase : IAResults
    {
        /// <summary>
        /// comment or results info message
        /// </summary>
        string Comment { get; }
    }

    /// <summary>
    /// interface to all Guaussian tab results
    /// </summary>
    public interface IAResultsGaussian : IAResults
    {
        /// <summary>
        /// the fit height of the gaussian
        /// </summary>
        double GaussHeightZg { get; }

        /// <summary>
        /// the major axis 2w
        /// </summary>
        double DgXMajor { get; }

        /// <summary>
        /// the minor axis 2w
        /// </summary>
        double DgYMinor { get; }

        /// <summary>
        /// the X fit centroid
        /// </summary>
        double GaussCentroidX { get; }

        /// <summary>
        /// the Y fit centroid
        /// </summary>
        double GaussCentroidY { get; }

        /// <summary>
        /// how well the data fits the fitted curve
        /// </summary>
        double GoodnessOfFit { get; }

        /// <summary>
        /// the ratio of the Squared rms in residuals and squared in original data
        /// </summary>
        double RoughnessOfFit { get; }

        /// <summary>
        /// the delta between the centroid x and the fit centroid x
        /// </summary>
        double DeltaCentroidX { get; }

        /// <summary>
        /// the delta between the centroid y and the fit centroid y
        /// </summary>
        double DeltaCentroidY { get; }

        /// <summary>
        /// Unlike DeltaCentroidX and DeltaCentroidY, this member names no axis.
        /// </summary>
        double DeltaCentroid { get; }
    }

    /// <summary>
    /// Interface to all PowerEnergyBase tab results
    /// </summary>
    public interface IAResultsPowerEnergyBase : IAResults
    {
        /// <summary>
        /// total power
        /// </summary>
        double Total { get; }

        /// <summary>
        /// maximum power/energy for region of interest
        /// </summary>
        double Peak { get; }

        /// <summary>
        /// minimum power/energy for region of interest
        /// </summary>
        double Minimum { get; }
    }

    /// <summary>
    /// Interface that exposes all SpatialBase tab results
    /// </summary>
    public interface IAResultsSpatialBase : IAResults
    {
        /// <summary>
        /// x coordinate for the power/energy spatial centroid
        /// </summary>
        double CentroidX { get; }

        /// <summary>
        /// y coordinate for the power/energy spatial centroid
        /// </summary>
        double CentroidY { get; }

        /// <summary>
        /// x coordinate of the peak power/energy
        /// </summary>
        double PeakLocationX { get; }

        /// <summary>
        /// y coordinate of the peak power/energy
        /// </summary>
        double PeakLocationY { get; }

        /// <summary>
        /// measure of the beam width, mean of x X2 or y x 2  calculated from beam variance (m?m),
        /// 2w4? for x=major
        /// </summary>
        double D4SigmaMajor { get; }

        /// <summary>
        /// measure of the beam width, mean of x X2 or y x 2  calculated from beam variance (m?m),
        /// 2w4? for y=minor
        /// </summary>
        double D4SigmaMinor { get; }

        /// <summary>
        /// measure of the diameter of the drawn circ, 2w4? for x=y
        /// </summary>
        double D4SigmaDiameter { get; }

        /// <summary>
        /// defines spatial extent between 10 and 90% of actual power/energy in major (m?m),
        /// twice deltaR 10 and 90 for major
        /// </summary>
        double KnifeEdgeMajor_10_90 { get; }

        /// <summary>
        /// defines spatial extent between 10 and 90% of actual power/energy in minor (m?m),
        ///  twice deltaR 10 and 90 for minor
        /// </summary>
        double KnifeEdgeMinor_10_90 { get; }

        /// <summary>
        /// defines spatial extent between 10 and 90% of actual power/energy (m?m),
        /// twice deltaR and 10 and 90 for x=y
        /// </summary>
        double KnifeEdgeDiameter_10_90 { get; }

        /// <summary>
        /// defines spatial extent between 16 and 84% of actual power/energy in major (m?m),
        /// twice deltaR and 16 and 84 for major
        /// </summary>
        double KnifeEdgeMajor_16_84 { get; }

        /// <summary>
        /// defines spatial extent between 16 and 84% of actual power/energy in minor (m?m),
        /// twice deltaR between 16 and 84 for minor
        /// </summary>
        double KnifeEdgeMinor_16_84 { get; }

        /// <summary>
        /// defines spatial extent between 16 and 84% of actual power/energy (mm),
        /// twice deltaR between 16 and 84 for x=y
        /// </summary>
        double KnifeEdgeDiameter_16_84 { get; }

        /// <summary>
        /// defines spatial X extent between lower and upper percentages of actual power/energy programmable
        /// twice deltaR for user programmable limits
        /// </summary>
        double KnifeEdgeMajorProgrammable { get; }

        /// <summary>
        /// defines spatial Y extent between lower and upper percentages of actual power/energy programmable
        /// twice deltaR for user programmable limits
        /// </summary>
        double KnifeEdgeMinorProgrammable { get; }

        /// <summary>
        /// defines spatial XY extent between lower and upper percentages of actual power/energy programmable
        /// twice deltaR for user programmable limits
        /// </summary>
        double KnifeEdgeDiameterProgrammable { get; }

        /// <summary>
        /// measure of the spatial extent of X at the percentage 1/e2 [13.5%] of the centroid ratio, 1/e2 peak major,
        /// 2w at 1/e2 for major
        /// </summary>
        double PercentOfPeakMajor { get; }

        /// <summary>
        /// measure of the spatial extent of Y at the integral percentage 1/e2 [13.5%] of the peak, 1/e2 peak minor,
        /// 2w at 1/e2for minor
        /// </summary>
        double PercentOfPeakMinor { get; }

        /// <summary>
        /// measure of the spatial extent of X and Y at the integral percentage 1/e2 [13.5%] of the peak,
        /// 2w at 1/e2 for x=y
        /// </summary>
        double PercentOfPeakDiameter { get; }

        /// <summary>
        /// measure of the spatial extent in X using a slit moved across the beam to various points along any arbitrary line in major scan,
        /// 2w at 1/e2 slit for major
        /// </summary>

        double MovingSlitMajor { get; }

        /// <summary>
        ///  measure of the spatial extent in Y using a slit moved across the beam to various points along any arbitrary line in minor scan,
        ///  2w at 1/e2 slit for minor
        /// </summary>

        double MovingSlitMinor { get; }

        /// <summary>
        /// measure of the spatial extent in X at the percentage constant of total power/energy in major result, 99% power/energy
        /// </summary>
        double PercentOfTotalMajor { get; }

        /// <summary>
        /// measure of the spatial extent in Y at the percentage constant of the total power/energy in minor result, 99% power/energy
        /// </summary>
        double PercentOfTotalMinor { get; }

        /// <summary>
        /// measure of the spatial extent in X and Y at the percentage constant of the total power/energy, 99% power/energy
        /// </summary>
        double PercentOfTotalDiameter { get; }

        /// <summary>
        /// These four members differ only in name case and underscores, so callers must spell them
        /// exactly to pick the intended one.
        /// </summary>
        double DepssM_95Point4 { get; }
        double Depssm_95Point4 { get; }
        double Depss_Major_95Point4 { get; }
        double Depss_Minor_95Point4 { get; }

        /// <summary>
        /// the angle of rotation
        /// </summary>
        double Orientation { get; }

        /// <summary>
        /// measure of the beam width, mean of x X2 or y x 2  calculated from beam variance (m?m),
        /// proportion minor/major
        /// </summary>
        double Ellipticity { get; }

        /// <summary>
        /// can be sqrt(1- ((short*short)/(long*long)))
        /// </summary>
        double Eccentricity { get; }
    }

    /// <summary>
    /// Two-dimensional counterpart of IAResults1DTopHat: the same top hat figures as single values,
    /// plus EffectiveArea and EffectiveAverageFluence.
    /// </summary>
    public interface IAResultsTopHat : IAResults
    {
        /// <summary>
        /// uses d sigma and and looks for area over a percentile, if n &lt; 90% will say TopHatIsGaussian
        /// </summary>
        double Flatness { get; }


        /// <summary>
        /// EffectiveArea and Effective are separate members; the effective average fluence
        /// documented below divides power/energy by the effective area.
        /// </summary>
        double EffectiveArea { get; }
        double Effective { get; }

        /// <summary>
        /// % of peak (AX>a)/total 
        /// </summary>
        double Fractional { get; }

        /// <summary>
        /// PowerEnergy over effective area
        /// </summary>
        double EffectiveAverageFluence { get; }


        /// <summary>
        /// Kept apart from PlateauUniformity, which is measured only after the beam width is found.
        /// </summary>
        double Uniformity { get; }

        /// <summary>
        /// this is measured after the width of the beam is found
        /// </summary>
        double PlateauUniformity { get; }

        /// <summary>
        /// Reported alongside the 1D top hat EdgeSteepness, which gives the same figure per axis.
        /// </summary>
        double EdgeSteepness { get; }
    }
}
