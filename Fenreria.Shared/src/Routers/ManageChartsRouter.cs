/*
 * ChartRemoved raises ChartRemoveChange, a signal with no payload, and does nothing when nobody
 * has subscribed. The key is a GUID made per instance.
 */
using System;
using Fenreria.Interfaces.Charts;
using Fenreria.Interfaces.Events;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Shared.Routers
{
   public class ManageChartsRouter : IManageChartsChange, IServerChange, IUniqueKey
   {
      public event Void_Void ChartRemoveChange;

      private readonly string _uniqueKey = Guid.NewGuid().ToString();

      public void ChartRemoved()
      {
         if (ChartRemoveChange != null)
            ChartRemoveChange();
      }

      #region IUniqueKey Members

      public string UniqueKey => _uniqueKey;

      #endregion
   }
}
