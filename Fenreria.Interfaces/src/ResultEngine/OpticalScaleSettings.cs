using System.Linq;

namespace Fenreria.Interfaces.ResultEngine
{
    //Deviation from design note: 
    //A dictionary was used instead of the public class defined in the DN as it is more consistent with the rest of the software
    public enum OpticalScaleSettings
    {
        /// <summary>
        /// Key for the optical scale value in the programmable settings.
        /// </summary>
        OPTICAL_SCALE
    }
}
