/*
 * Forwards position, percentage position and tracking to the result engine's cursor object, as
 * AutomationCrosshair does for the crosshair, and adds rotation and a read-only OnAxis flag.
 * Because it also implements IACrosshair, it can be handed to code that only knows the crosshair
 * interface. The engine is resolved in the constructor and the cursor on first property access,
 * then cached.
 */
using System;
using System.Windows;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Results;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.Automation
{
   public class AutomationCursor : SingletonRefObject, IACursor, IACrosshair
   {
      /// <summary>
      /// A null trunk throws NullReferenceException; a failed engine lookup throws
      /// AutomationCoreCorruptionException.
      /// </summary>
      public AutomationCursor(ISupportGetInterfaceX trunk)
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

      #region IACrosshair implementation

      public Point Center {
         get {
            return Cursor.Center;
         }
         set {
            Cursor.Center = value;
         }
      }
      public Point PercentageCenter {
         get {
            return Cursor.PercentageCenter;
         }
         set {
            Cursor.PercentageCenter = value;
         }
      }
      public ATrackingTypes Tracking {
         get {
            return ToAutoType(Cursor.Tracking);
         }
         set {
            Cursor.Tracking = ToCoreType(value);
         }
      }
      #endregion
      #region IACursor implementation
      /// <summary>
      /// Rotation is forwarded unchanged, with no range check here.
      /// </summary>
      public double Rotation {
         get {
            return Cursor.Rotation;
         }
         set {
            Cursor.Rotation = value;
         }
      }
      /// <summary>
      /// OnAxis has no setter here; it only reports the cursor's state.
      /// </summary>
      public bool OnAxis {
         get {
            return Cursor.OnAxis;
         }
      }

      #endregion

      #region Private Methods
      /// <summary>
      /// Same four-value mapping as in AutomationCrosshair; if either enum gains a value, both
      /// copies need it, or that value throws ArgumentOutOfRangeException.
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
      ICursor Cursor {
         // Lazily resolved and cached like the crosshair; a lookup failure throws and is retried
         // on the next access.
         get {
            if (null != _cursor) {
               return _cursor;
            }
            _cursor =
               _resultEngine.GetInterfaceX(
                  ResultEngineInterfaces.CURSOR.ToString())
                  as ICursor;
            if (null == _cursor) {
               throw new
                  AutomationCoreCorruptionException(
                     ResultEngineInterfaces.CURSOR.ToString());
            }
            return _cursor;
         }
      }
      #endregion
      readonly ISupportGetInterfaceX _resultEngine;
      ICursor _cursor;
   }


}
