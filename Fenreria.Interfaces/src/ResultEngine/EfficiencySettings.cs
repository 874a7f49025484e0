namespace Fenreria.Interfaces.ResultEngine
{
    //Deviation from design note: 
    //A dictionary was used instead of the public class defined in the DN as it is more consistent with the rest of the software
    public enum EfficiencySettings
    {
        /// <summary>
        /// Keys for the efficiency settings dictionary used by the efficiency calculation.
        /// </summary>
        EXPECTED_OUTPUT,
        POWER_ENERGY,
    }
}
