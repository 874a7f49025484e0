/*
 * Passes Hermite change notifications on to subscribers. Each notify method raises its matching
 * event with the caller's sender: NTermsChanged raises NTermsChange, and MTermsChanged raises
 * MTermsChange. The two events are independent, so a listener gets only the events it subscribed
 * to. Each instance keeps a client name and a random key.
 */
using System;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.Events;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Shared.BeamMaker
{
   public class BMHermiteRouter :  SingletonRefObject, IHermiteChange, IServerChange, IUniqueKey, IRouterChange
   {
      public event Void_Object NTermsChange;
      public event Void_Object MTermsChange;

      private string _callbackKey;
      private string _clientName;

      public BMHermiteRouter(string name)
      {
         _clientName = name;
         // The key is a new GUID on every construction, so it tells apart routers that share a
         // client name.
         _callbackKey = Guid.NewGuid().ToString();
      }


      #region IHermiteChange Members

      /// <summary>
      /// With no subscribers the event is null and the call does nothing.
      /// </summary>
      public void NTermsChanged(object sender)
      {
         if (NTermsChange != null)
            NTermsChange(sender);
      }

      public void MTermsChanged(object sender)
      {
         if (MTermsChange != null)
            MTermsChange(sender);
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
