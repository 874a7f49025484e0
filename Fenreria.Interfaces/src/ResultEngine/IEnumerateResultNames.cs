/*
 * Lists the result groups and the result definitions in each group. Also maps a result name to its
 * description, display name, tooltip, tooltip header and library. One display-name overload also
 * takes an on-axis flag.
 */
using System.Collections.Generic;
using Fenreria.TreePattern.Interfaces;


namespace Fenreria.Interfaces.ResultEngine
{
    public interface IEnumerateResultNames : ISupportServerChange
    {
        IList<string> EnumerateGroups { get; }
        IList<GroupedResultDefinition> EnumerateResultsInGroup(string groupName);
        string GetDescription(string resultName);
        string GetDisplayName(string resultName);
        string GetDisplayName(string resultName, bool isOnAxis);
        string GetToolTip(string resultName);
        string GetToolTipHeader(string resultName);
        string GetLibrary(string resultName);
    }
}
