/*
 * Two state keys, one pairing container IDs with names and one pairing them with states.
 */
namespace Fenreria.Interfaces.ResultEngine
{
    public enum FloatingResultContainerStateNames
    {
        IDsToNames,
        IDsToStates
    }
}
