/*
 * Looks up an automation instance by id and returns it as ISupportGetInterfaceX. It throws
 * InvalidOperationException when the lookup gives null or an object of another type.
 */
using Fenreria.Interfaces.ConsoleService;
using Fenreria.TreePattern.Interfaces;
using System;

namespace Fenreria.Shared
{
    public static class AutomationExtensions
    {
        public static ISupportGetInterfaceX GetAutomationTrunk(this IAutomationAppManager automationAppManager, string automationId)
        {
            object automation = automationAppManager.GetV5Instance(automationId);
            Type v5Type = automation?.GetType();
            // A null instance yields a null type, so a missing instance and a wrong-type instance
            // end in the same exception.
            if (v5Type == null || !(automation is ISupportGetInterfaceX))
            {
            throw new InvalidOperationException("The automation instance is not castable to type ISupportGetInterfaceX");
            }
            else
            {
            return automation as ISupportGetInterfaceX;
            }
        }
    }
}
