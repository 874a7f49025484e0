/*
 * Passes Laguerre change notifications on to subscribers through three separate events.
 * LTermsChanged, PTermsChanged and ModeTypeChanged each raise only their own event, passing the
 * caller's sender unchanged. Each instance keeps the client name it was built with and a random
 * key made at construction.
 */
using System;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.Events;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Shared.BeamMaker
{
   public class BMLaguerreRouter : SingletonRefObject, ILaguerreChange, IServerChange, IUniqueKey, IRouterChange
   {
      public event Void_Object LTermsChange;
      public event Void_Object PTermsChange;
      public event Void_Object ModeTypeChange;

      private string _callbackKey;
      private string _clientName;

      public BMLaguerreRouter(string name)
      {
         _clientName = name;
         // A new GUID for each instance, so routers with the same client name can still be told
         // apart.
         _callbackKey = Guid.NewGuid().ToString();
      }
      #region ILaguerreChange Members

      /// <summary>
      /// Nothing happens when no handler is attached.
      /// </summary>
      public void LTermsChanged(object sender)
      {
         if (LTermsChange != null)
            LTermsChange(sender);
      }

      public void PTermsChanged(object sender)
      {
         if (PTermsChange != null)
            PTermsChange(sender);
      }

      public void ModeTypeChanged(object sender)
      {
         if (ModeTypeChange != null)
            ModeTypeChange(sender);
      }

      #endregion
		#region IUniqueKey Members

		public string UniqueKey => _callbackKey;

		#endregion
		#region IRouterChange Members

		public string ClientName => _clientName;

		#endregion
	}
}
