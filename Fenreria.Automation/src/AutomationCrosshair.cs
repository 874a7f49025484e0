/*
 * Lets automation clients read and move the crosshair and choose how it tracks the beam, by
 * forwarding each property to the result engine's crosshair object. The engine is resolved in the
 * constructor, while the crosshair itself is resolved on first property access and cached.
 * Tracking values are translated between the automation and core enums in both directions.
 */
using System;
using System.Windows;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Results;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.Automation
{
   public class AutomationCrosshair : SingletonRefObject, IACrosshair
   {
      /// <summary>
      /// A null trunk throws NullReferenceException rather than ArgumentNullException; a failed
      /// engine lookup throws AutomationCoreCorruptionException.
      /// </summary>
      public AutomationCrosshair(ISupportGetInterfaceX trunk)
      {
         _resultEngine = trunk.GetInterfaceX(
               nameof(ResultEngineInterfaces.RESULT_ENGINE))
            as ISupportGetInterfaceX;
         if (null == _resultEngine) {
            throw new
               AutomationCoreCorruptionException(
                  nameof(ResultEngineInterfaces.RESULT_ENGINE));
         }
      }

      #region Interface IACrosshair
      /// <summary>
      /// Center and PercentageCenter are passed through without conversion or range checks here.
      /// </summary>
      public Point Center {
         get {
            return Crosshair.Center;
         }
         set {
            Crosshair.Center = value;
         }
      }
      public Point PercentageCenter {
         get {
            return Crosshair.PercentageCenter;
         }
         set {
            Crosshair.PercentageCenter = value;
         }
      }
      public ATrackingTypes Tracking {
         get {
            return ToAutoType(Crosshair.Tracking);
         }
         set {
            Crosshair.Tracking = ToCoreType(value);
         }
      }
      #endregion

      #region Private Methods
      /// <summary>
      /// Only the four named values are mapped. Any other value, such as a cast integer outside the
      /// enum, throws ArgumentOutOfRangeException before the setter assigns anything, so the
      /// crosshair stays unchanged.
      /// </summary>
      CrosshairTracking ToCoreType(ATrackingTypes value)
      {
         switch (value) {
            case ATrackingTypes.CENTROID:
               return CrosshairTracking.Centroid;
            case ATrackingTypes.DISABLED:
               return CrosshairTracking.Disabled;
            case ATrackingTypes.MANUAL:
               return CrosshairTracking.Manual;
            case ATrackingTypes.PEAK:
               return CrosshairTracking.Peak;
            default:
               throw new ArgumentOutOfRangeException("value", value, null);
         }
      }

      /// <summary>
      /// A core tracking mode outside the four mapped ones makes the Tracking getter throw
      /// ArgumentOutOfRangeException.
      /// </summary>
      ATrackingTypes ToAutoType(CrosshairTracking crossHairTracking)
      {
         switch (crossHairTracking) {
            case CrosshairTracking.Centroid:
               return ATrackingTypes.CENTROID;
            case CrosshairTracking.Disabled:
               return ATrackingTypes.DISABLED;
            case CrosshairTracking.Manual:
               return ATrackingTypes.MANUAL;
            case CrosshairTracking.Peak:
               return ATrackingTypes.PEAK;
            default:
               throw new ArgumentOutOfRangeException("crossHairTracking",
                  crossHairTracking, null);
         }
      }

      /// <exception cref="AutomationCoreCorruptionException">
      /// Could not get the interface
      /// </exception>
      ICrosshair Crosshair {
         // Cached after the first successful lookup; a failed lookup throws and is retried on the
         // next access.
         get {
            if (null != _crosshair) {
               return _crosshair;
            }
            _crosshair =
               _resultEngine.GetInterfaceX(
                  ResultEngineInterfaces.CROSSHAIR.ToString())
                  as ICrosshair;
            if (null == _crosshair) {
               throw new
                  AutomationCoreCorruptionException(
                     ResultEngineInterfaces.CROSSHAIR.ToString());
            }
            return _crosshair;
         }
      }
      #endregion
      readonly ISupportGetInterfaceX _resultEngine;
      ICrosshair _crosshair;
   }

}
