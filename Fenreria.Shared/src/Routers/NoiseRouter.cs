/*
 * Passes noise setting notifications on to subscribers: NoiseDBChanged, NoiseTypeChanged and
 * OffsetDCChanged each raise only their matching event with the caller's sender. The key is a GUID
 * given to the getter-only property in the constructor.
 */
using System;

using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.Events;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Shared.Routers
{
   public class NoiseRouter : SingletonRefObject, INoiseChange, IServerChange, IUniqueKey
   {
      public event Void_Object NoiseDBChange;
      public event Void_Object NoiseTypeChange;
      public event Void_Object OffsetDCChange;

      public NoiseRouter()
      {
         UniqueKey = Guid.NewGuid().ToString();
      }

      public string UniqueKey { get; }

      public void NoiseDBChanged(object sender)
      {
         // The null-conditional invoke skips the raise when no handler is attached.
         NoiseDBChange?.Invoke(sender);
      }

      public void NoiseTypeChanged(object sender)
      {
         NoiseTypeChange?.Invoke(sender);
      }

      public void OffsetDCChanged(object sender)
      {
         OffsetDCChange?.Invoke(sender);
      }
   }
}
