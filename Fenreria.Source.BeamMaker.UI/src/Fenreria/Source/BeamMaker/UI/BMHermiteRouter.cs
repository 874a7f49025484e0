/*
 * Relays Hermite term-count change notices. NTermsChanged and MTermsChanged pass the sender to the
 * handlers of NTermsChange and MTermsChange, and do nothing when no handler is attached. The
 * constructor stores the client name and draws a fresh GUID key, and both are exposed read-only.
 */
using System;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.Events;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.BeamMaker.UI
{
    public class BMHermiteRouter : SingletonRefObject, IHermiteChange, IUniqueKey, IRouterChange
    {
        private string _callbackKey;
        private string _clientName;

        public BMHermiteRouter(string name)
        {
            _clientName = name;
            _callbackKey = Guid.NewGuid().ToString();
        }

        public string UniqueKey => _callbackKey;

        public string ClientName => _clientName;

        public event Void_Object NTermsChange;

        public void NTermsChanged(object sender)
        {
            if (NTermsChange != null)
                NTermsChange(sender);
        }

        public event Void_Object MTermsChange;

        public void MTermsChanged(object sender)
        {
            if (MTermsChange != null)
                MTermsChange(sender);
        }
    }
}
