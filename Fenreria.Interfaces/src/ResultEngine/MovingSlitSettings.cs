using System.Linq;

namespace Fenreria.Interfaces.ResultEngine
{
    //Deviation from design note: 
    //A dictionary was used instead of the public class defined in the DN as it is more consistent with the rest of the software
    public enum MovingSlitSettings
    {
        /// <summary>
        /// Key for the moving slit clip level setting.
        /// </summary>
        CLIP_LEVEL
    }
}
