/*
 * Enumerates result groups and the definitions in each, and maps a result name to a calculation
 * name and a library name.
 */
using System.Collections.Generic;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface IResultFactory : ISupportGetInterfaceX
    {
        IList<string> EnumerateGroups();
        IList<GroupedResultDefinition> EnumerateGroup(string groupName);
        string GetCalculationName(string resultName);
        string GetLibraryName(string resultName);
    }
}
