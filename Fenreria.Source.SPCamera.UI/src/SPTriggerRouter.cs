using Fenreria.Interfaces;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.SP;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System;

namespace Fenreria.Source.SPCamera.UI
{
    /// <summary>
    /// Relays the SP trigger's change notification (its mode, edges and delays, all at once) as an
    /// event, so the trigger panel subscribes here instead of to the trunk directly.
    /// </summary>
    public class SPTriggerRouter : SingletonRefObject, ISPTriggerChange, IServerChange, IUniqueKey, IRouterChange
    {
        public SPTriggerRouter(string name)
        {
            ClientName = name;
            UniqueKey = Guid.NewGuid().ToString();
        }

        public string UniqueKey { get; }

        public string ClientName { get; }

        public event Void_Object TriggerChange;

        public void TriggerChanged(object sender) => TriggerChange?.Invoke(sender);

        // The trigger tells of its input and output with TriggerChanged too.
        public void TriggerInChanged(object sender)
        {
        }

        public void TriggerOutChanged(object sender)
        {
        }

        public void TriggerTypeChanged(object sender)
        {
        }
    }
}
