/*
 * Converts a BeamWidthBasisType into a display string from SharedResources, in a long form and a
 * short form. Both switches cover the same eleven members. Only EpssShort, KEt, KEc, KeProg and
 * EpsaProg map to different long and short resources; the other six share one string. Any other
 * value, such as an undefined integer cast to the enum, throws ArgumentOutOfRangeException.
 */
using EvsaLix.Results;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.Properties;
using System;

namespace Fenreria.Interfaces.ResultEngine
{
  public static class BeamWidthBasisTypeExtensions
  {
    /// <summary>
    /// A new enum member needs a case here and in ToShortString, or it falls through to the
    /// exception.
    /// </summary>
    public static string ToLongString(this BeamWidthBasisType beamWidthBasisType)
    {
      switch (beamWidthBasisType)
      {
        case BeamWidthBasisType.D4Sigma:
          return SharedResources.D4Sigma;

        case BeamWidthBasisType.EpssShort:
          // The long resource is used here even for the member named EpssShort; ToShortString
          // returns the short one.
          return SharedResources.EPSS954Long;

        case BeamWidthBasisType.KEt:
          return SharedResources.KE1090Long;

        case BeamWidthBasisType.KEc:
          return SharedResources.KE1684Long;

        case BeamWidthBasisType.KeProg:
          return SharedResources.KEProgLong;

        case BeamWidthBasisType.PercentOfTotalEnergy:
          return SharedResources.PercentEnergy;

        case BeamWidthBasisType.PercentOfPeakCount:
          return SharedResources.PercentPeak;

        case BeamWidthBasisType.MovingSlit:
          return SharedResources.MovingSlit;

        case BeamWidthBasisType.EpsaProg:
          return SharedResources.EPSAProgLong;

        case BeamWidthBasisType.None:
          return SharedResources.None;

        case BeamWidthBasisType.SecondMoment:
          return SharedResources.SecondMoment;
      }
      // Reached only when no case matched, since every case returns directly.
      throw new ArgumentOutOfRangeException(nameof(beamWidthBasisType), beamWidthBasisType, null);
    }

    /// <summary>
    /// Uses the same case list as ToLongString, so the two must be kept in step.
    /// </summary>
    public static string ToShortString(this BeamWidthBasisType beamWidthBasisType)
    {
      switch (beamWidthBasisType)
      {
        case BeamWidthBasisType.D4Sigma:
          return SharedResources.D4Sigma;

        case BeamWidthBasisType.EpssShort:
          return SharedResources.EPSS954Short;

        case BeamWidthBasisType.KEt:
          return SharedResources.KE1090Short;

        case BeamWidthBasisType.KEc:
          return SharedResources.KE1684Short;

        case BeamWidthBasisType.KeProg:
          return SharedResources.KEProgShort;

        case BeamWidthBasisType.PercentOfTotalEnergy:
          return SharedResources.PercentEnergy;

        case BeamWidthBasisType.PercentOfPeakCount:
          return SharedResources.PercentPeak;

        case BeamWidthBasisType.MovingSlit:
          return SharedResources.MovingSlit;

        case BeamWidthBasisType.EpsaProg:
          return SharedResources.EPSAProgShort;

        case BeamWidthBasisType.None:
          return SharedResources.None;

        case BeamWidthBasisType.SecondMoment:
          return SharedResources.SecondMoment;
      }
      throw new ArgumentOutOfRangeException(nameof(beamWidthBasisType), beamWidthBasisType, null);
    }
  }
}
