/*
 * Picks the configurer class for a beam-width basis type, passing the same settings manager to
 * every configurer it creates.
 */
using EvsaLix.Results;
using Fenreria.Interfaces.ResultEngine;
using System;

namespace Fenreria.UI.Client.Controllers
{
  public class BasisConfigurerFactory : IBasisConfigurerFactory
  {
    private readonly IManageProgrammableSettings _settingsManager;

    public BasisConfigurerFactory(IManageProgrammableSettings settingsManager)
    {
      _settingsManager = settingsManager;
    }

    public IBasisConfigurer GetConfigurer(BeamWidthBasisType basisType)
    {
      switch (basisType)
      {
        // These four types all use the generic configurer, which only switches the stored basis
        // type.
        case BeamWidthBasisType.StandardDeviation:
        case BeamWidthBasisType.D4Sigma:
        case BeamWidthBasisType.Separated4Sigma:
        case BeamWidthBasisType.SeparatedDerivative:
          return new BasisConfigurer(_settingsManager, basisType);
        case BeamWidthBasisType.KnifeEdge:
          return new KnifeEdgeBasisConfigurer(_settingsManager);
        case BeamWidthBasisType.PercentClip:
          return new PercentClipBasisConfigurer(_settingsManager, basisType);
		  case BeamWidthBasisType.KnifeEdgeX:
		  case BeamWidthBasisType.KnifeEdgeY:
		  case BeamWidthBasisType.ThresholdClip:
		  // KnifeEdgeX, KnifeEdgeY, ThresholdClip and any undefined value have no configurer and
		  // throw ArgumentOutOfRangeException carrying the offending value.
		  default:
          throw new ArgumentOutOfRangeException(nameof(basisType), basisType, null);
      }
    }
  }
}
