using System.Collections.Generic;
using EvsaLix.Results;

namespace EvsaLix.UI.Results
{
    /// <summary>
    /// The program's choice of the results that its results selection offers: which, in what order, in which group.
    /// </summary>
    public interface IResultFilter
    {
        bool FilterResult(ResultDefinition resultDefinition);

        IReadOnlyList<ResultDefinition> SortResults(IReadOnlyList<ResultDefinition> resultDetails);

        ResultDefinition TransformResult(ResultDefinition resultDefinition);
    }
}
