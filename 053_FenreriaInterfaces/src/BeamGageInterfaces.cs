namespace Fenreria.Interfaces
{
    /// <summary>
    /// Members number from 0 in declaration order. Inserting one shifts every later value.
    /// </summary>
    public enum BeamGageInterfaces
    {
        BG_LAYOUT,
        BEAMGAGE_TRUNK,
        RESULT_WINDOW_MANAGER,

        // The name that the report manager (013) hands the main program's trunk on under.
        BeamGageCoreLogicTrunk = BEAMGAGE_TRUNK,
    }
}
