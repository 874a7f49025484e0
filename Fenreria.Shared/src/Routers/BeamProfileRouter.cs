/*
 * Passes beam-profile notifications on to subscribers. Display toggles carry a bool, and profile,
 * Gauss and top-hat recalculation signals carry nothing. Range, visible range, power, length and
 * beam-width changes carry an object sender. Each notify method raises only its matching event,
 * and the null-conditional invoke makes the call do nothing when nobody has subscribed.
 */
using System;

using Fenreria.Interfaces;
using Fenreria.Interfaces.BeamProfile;
using Fenreria.Interfaces.Events;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Shared.Routers
{
   public class BeamProfileRouter :IBeamProfileChange,IServerChange,IUniqueKey
   {
      /// <summary>
      /// Set once per instance from a new GUID and never changed afterwards.
      /// </summary>
      public string UniqueKey { get; } = Guid.NewGuid().ToString();

      /// <summary>
      /// These events carry the new on/off value, so handlers get the state directly instead of
      /// reading it back from a sender.
      /// </summary>
      public event Void_Bool OnAxisChange;
      public event Void_Bool ShowBeamWidthChange;
      public event Void_Bool ShowGaussFitChange;
      public event Void_Bool ShowTophatChange;
      public event Void_Bool ShowCaliperChange;

      /// <summary>
      /// These are signals only, with no payload, and a handler must fetch whatever it needs by
      /// itself.
      /// </summary>
      public event Void_Void ProfileChange;
      public event Void_Void GaussChange;
      public event Void_Void TopHatChange;

      /// <summary>
      /// These events forward the caller's sender as it is, so its type depends on the caller.
      /// </summary>
      public event Void_Object RangeChange;
      public event Void_Object VisibleRangeChange;
      public event Void_Object PowerStateChange;
      public event Void_Object LengthStateChange;
      public event Void_Object BeamWidthChange;

      public void OnAxisChanged(bool onAxis) { OnAxisChange?.Invoke(onAxis); }
      public void ShowBeamWidthChanged(bool showBeamWidth) { ShowBeamWidthChange?.Invoke(showBeamWidth);}
      public void ShowGaussFitChanged(bool showXGauss) { ShowGaussFitChange?.Invoke(showXGauss); }
      public void ShowTophatChanged(bool showTophat) { ShowTophatChange?.Invoke(showTophat); }
      public void ShowCaliperChanged(bool showCaliper) { ShowCaliperChange?.Invoke(showCaliper); }

      public void ProfileChanged() { ProfileChange?.Invoke(); }
      public void RangeChanged(object sender) { RangeChange?.Invoke(sender); }
      public void VisibleRangeChanged(object sender) { VisibleRangeChange?.Invoke(sender); }
      public void GaussChanged() { GaussChange?.Invoke(); }
      public void TopHatChanged() { TopHatChange?.Invoke(); }

      public void PowerStateChanged(object sender) { PowerStateChange?.Invoke(sender); }
      public void LengthStateChanged(object sender) { LengthStateChange?.Invoke(sender); }
      public void BeamWidthChanged(object sender) { BeamWidthChange?.Invoke(sender); }
   }
}
