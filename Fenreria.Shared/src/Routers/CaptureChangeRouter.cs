/*
 * Passes capture change notifications on to subscribers: PriorityChanged, NumToProcessChanged and
 * DistributeFrameFinished each raise their matching event with the caller's sender. The key is a
 * GUID made once in the constructor and kept in a readonly field.
 */
using System;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Events;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Shared.Routers
{
   public class CaptureChangeRouter : SingletonRefObject, ICaptureChange, IServerChange, IUniqueKey
   {
      public event Void_Object PriorityChange;
      public event Void_Object NumToProcessChange;
      public event Void_Object DistributeFrameFinish;

      private readonly string _callbackKey;

      public CaptureChangeRouter()
      {
         _callbackKey = Guid.NewGuid().ToString();
      }

      #region ICaptureChange Members

      public void PriorityChanged(object sender)
      {
         // The null check skips the raise when no handler is attached, because invoking a null
         // delegate would throw.
         if (PriorityChange != null)
            PriorityChange(sender);
      }

      public void NumToProcessChanged(object sender)
      {
         if (NumToProcessChange != null)
            NumToProcessChange(sender);
      }

      public void DistributeFrameFinished(object sender)
      {
         if (DistributeFrameFinish != null)
            DistributeFrameFinish(sender);
      }

      /// <summary>
      /// The key stays the same for the router's lifetime.
      /// </summary>
      public string UniqueKey => _callbackKey;
       #endregion

   }
}
