/*
 * OriginChanged raises OriginChange with the caller's sender, and nothing happens when no handler
 * is attached. The key comes from a readonly GUID field set when the instance is created.
 */
using System;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Shared.Routers
{
   public class OriginChangeRouter : IOriginChange, IServerChange, IUniqueKey
   {
      public event Void_Object OriginChange;

      private readonly string _uniqueKey = Guid.NewGuid().ToString();

      #region IOriginChange Members

      public void OriginChanged(object sender)
      {
         if (OriginChange != null)
            OriginChange(sender);
      }

      #endregion

      #region IUniqueKey Members

      public string UniqueKey => _uniqueKey;

      #endregion
   }
}
