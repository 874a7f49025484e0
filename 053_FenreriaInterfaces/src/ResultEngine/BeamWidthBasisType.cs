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
    SAProg
  }
}
