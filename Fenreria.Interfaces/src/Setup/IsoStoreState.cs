/*
 * Names two IsoStore states, valued 0 and 1 in declaration order.
 */
namespace Fenreria.Interfaces.Setup
{
    public enum IsoStoreState
    {
        RAW_DATASOURCE,
        SOURCE_PANEL_VISIBILITY
    }
}
