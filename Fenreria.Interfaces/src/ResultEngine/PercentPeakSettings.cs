using System.Linq;

namespace Fenreria.Interfaces.ResultEngine
{
    //Deviation from design note: 
    //A dictionary was used instead of the public class defined in the DN as it is more consistent with the rest of the software
    public enum PercentPeakSettings
    {
        /// <summary>
        /// Key for the percent of peak setting.
        /// </summary>
        PERCENT_PEAK
    }
}
