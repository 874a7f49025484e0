/*
 * Keeps separate lists of displayed results and displayed statistics as ITranslatedResult, removes
 * a translation by name, and is told when a translated result's state changes. It also holds a
 * default format.
 */
using System.Collections.Generic;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface IResultTranslator : ICoreLogicTrunk
    {
        string DefaultFormat { get; set; }

        /// <summary>
        /// Remove a result translation.
        /// </summary>
        /// <param name="name">The name of the result to be removed.</param>
        void RemoveTranslatedResult( string name );

        void TranslatedResultStateChanged(ITranslatedResult result);

        IList<ITranslatedResult> DisplayedResultList { get; }
        IList<ITranslatedResult> DisplayedStatsList { get; }
        /// <summary>
        /// Builds interface names from result, statistic and partition names; the partition and
        /// master statistic parameters are optional.
        /// </summary>
        string buildResultInterfaceName(string result, string partition = "");
        string buildStatisticInterfaceName(string result, string statistic, string partition ="", string masterStatistic = "");
    }
}
