using System.Linq;

namespace Fenreria.Interfaces.ResultEngine
{
    //Deviation from design note: 
    //A dictionary was used instead of the public class defined in the DN as it is more consistent with the rest of the software
    public enum HistorgramSettings
    {
        /// <summary>
        /// Keys for the histogram settings dictionary.
        /// </summary>
        BINNING
    }
}
