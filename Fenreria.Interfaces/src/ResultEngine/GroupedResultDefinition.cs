using EvsaLix.Results;

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// A result's definition as the result factory lists it: with the group it is shown in. Its
    /// display name and description are the result's name. The result type is that of
    /// EvsaLix.Results, which the definition holds.
    /// </summary>
    public class GroupedResultDefinition : ResultDefinition
    {
        public GroupedResultDefinition(ResultIdentifier identifier, EvsaLix.Results.ResultType resultType, CalculationDefinition calculation, string group,
            bool statisticsSupported, bool isHidden, IsoReference isoReference)
            : base(identifier, resultType, identifier?.Name, identifier?.Name, calculation, statisticsSupported, isHidden, isoReference)
        {
            Group = group;
        }

        public string Group { get; }
    }
}
