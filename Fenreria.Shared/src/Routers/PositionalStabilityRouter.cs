/*
 * Passes positional-stability notifications on to subscribers. Auto pan/zoom, enable, ISO and
 * map-loading states go out as bools, results go out as an object, and Reset raises a signal with
 * no payload. Each method raises only its own event, and nothing happens when nobody has
 * subscribed.
 */
using System;

using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.PositionalStability;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Shared.Routers
{
   public class PositionalStabilityRouter : IPositionalStabilityChange, IServerChange, IUniqueKey
   {
      public event Void_Bool AutoPanZoomChange;
      public event Void_Bool EnableChange;
      public event Void_Bool ISOChange;
      public event Void_Object ResultsChange;
      public event Void_Bool LoadingMapChange;

      public event Void_Void ResetCalled;

      public void AutoPanZoomChanged(bool autoPanZoom) { AutoPanZoomChange?.Invoke(autoPanZoom); }
      public void EnableChanged(bool enabled) { EnableChange?.Invoke(enabled); }
      public void ISOChanged(bool isISO) { ISOChange?.Invoke(isISO); }
      /// <summary>
      /// The results object is forwarded as given, so handlers must know its runtime type.
      /// </summary>
      public void ResultsChanged(object positionalStability) { ResultsChange?.Invoke(positionalStability); }

      public void Reset() { ResetCalled?.Invoke(); }
      public void LoadingMapChanged(bool loading) { LoadingMapChange?.Invoke(loading); }

      /// <summary>
      /// Set once per instance from a new GUID.
      /// </summary>
      public string UniqueKey { get; } = Guid.NewGuid().ToString();
   }
}
