namespace Fenreria.Interfaces.ResultEngine
{
  public enum BeamWidthBasisType
  {
    D4Sigma,
    EPSS954,
    KnifeEdge1090,
    KnifeEdge1684,
    KnifeEdgeProg,
    PercentEnergy,
    PercentPeak,
    MovingSlit,
    SAProg,

    // The names that 039's display texts use; no basis and the second moment have none above.
    EpssShort = EPSS954,
    KEt = KnifeEdge1090,
    KEc = KnifeEdge1684,
    KeProg = KnifeEdgeProg,
    PercentOfTotalEnergy = PercentEnergy,
    PercentOfPeakCount = PercentPeak,
    EpsaProg = SAProg,
    None,
    SecondMoment,
    // The bases of the second program's result engine, as its client (018) names them; its knife edge and percent
    // clip are the programmable ones above.
    StandardDeviation,
    Separated4Sigma,
    SeparatedDerivative,
    KnifeEdgeX,
    KnifeEdgeY,
    ThresholdClip,
    KnifeEdge = KnifeEdgeProg,
    PercentClip = SAProg,
    // A basis of the user's own, which the static results' beam width basis (012) refuses to take directly.
    User,
  }
}
