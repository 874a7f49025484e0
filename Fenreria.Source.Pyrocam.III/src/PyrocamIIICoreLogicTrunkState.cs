/*
 * Declares an enumeration whose only member is PERSISTENT_UI.
 */
namespace Fenreria.Source.Pyrocam.III
{
    public enum PyrocamIIICoreLogicTrunkState
    {
        PERSISTENT_UI
    }
}
