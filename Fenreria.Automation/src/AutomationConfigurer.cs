/*
 * Hands a shutdown event and an identifier to an AutomationInstance by assigning its ShutdownEvent
 * and ID, so each later Configure call overwrites the earlier values.
 */
using System.Threading;
using Fenreria.Interfaces;

namespace Fenreria.Automation
{
    internal class AutomationConfigurer : IAutomationConfigurer
    {
        private readonly AutomationInstance _automationInstance;

        public AutomationConfigurer(AutomationInstance automationInstance)
        {
            _automationInstance = automationInstance;
        }

        public void Configure(ManualResetEvent shutdownHandler, string id)
        {
            _automationInstance.ShutdownEvent = shutdownHandler;
            _automationInstance.ID = id;
        }
    }
}
