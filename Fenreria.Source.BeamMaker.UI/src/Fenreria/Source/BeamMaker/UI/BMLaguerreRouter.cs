/*
 * Relays Laguerre change notices for the L and P term counts and the mode type. Each Changed
 * method hands its sender to the handlers of the event with the matching name, and skips the call
 * when no handler is attached.
 */
using System;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.Events;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.BeamMaker.UI
{
    public class BMLaguerreRouter : SingletonRefObject, ILaguerreChange, IUniqueKey, IRouterChange
    {
        private string _callbackKey;
        private string _clientName;

        public BMLaguerreRouter(string name)
        {
            _clientName = name;
            // A new GUID on each construction keeps UniqueKey distinct even when two routers share
            // the same client name.
            _callbackKey = Guid.NewGuid().ToString();
        }


        public string UniqueKey => _callbackKey;

        public string ClientName => _clientName;

        public event Void_Object LTermsChange;

        public void LTermsChanged(object sender)
        {
            if (LTermsChange != null)
                LTermsChange(sender);
        }

        public event Void_Object PTermsChange;

        public void PTermsChanged(object sender)
        {
            if (PTermsChange != null)
                PTermsChange(sender);
        }


        public event Void_Object ModeTypeChange;

        public void ModeTypeChanged(object sender)
        {
            if (ModeTypeChange != null)
                ModeTypeChange(sender);
        }
    }
}
