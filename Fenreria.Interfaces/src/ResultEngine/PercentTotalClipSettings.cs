using System.Linq;

namespace Fenreria.Interfaces.ResultEngine
{
    //Deviation from design note: 
    //A dictionary was used instead of the public class defined in the DN as it is more consistent with the rest of the software
    public enum PercentTotalClipSettings
    {
        /// <summary>
        /// Key for the percent of total setting.
        /// </summary>
        PERCENT_TOTAL
    }
}
