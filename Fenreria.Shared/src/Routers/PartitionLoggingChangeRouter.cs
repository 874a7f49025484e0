/*
 * PartitionLoggingChanged raises PartitionLoggingChange with the caller's sender, and nothing
 * happens when no handler is attached. The key is a GUID set in the constructor and kept in a
 * readonly field.
 */
using System;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Logger;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Shared.Routers
{
   public class PartitionLoggingChangeRouter : IPartitionLoggingChange, IServerChange, IUniqueKey
   {
      public event Void_Object PartitionLoggingChange;

      private readonly string _callbackKey;

      public PartitionLoggingChangeRouter()
      {
         _callbackKey = Guid.NewGuid().ToString();
      }

      public void PartitionLoggingChanged(object sender)
      {
         if (PartitionLoggingChange != null)
            PartitionLoggingChange(sender);
      }

      public string UniqueKey => _callbackKey;
   }
}
