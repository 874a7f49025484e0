using System.Linq;

namespace Fenreria.Interfaces.ResultEngine
{
    //Deviation from design note: 
    //A dictionary was used instead of the public class defined in the DN as it is more consistent with the rest of the software
    public enum KnifeEdgeSettings
    {
        /// <summary>
        /// Keys for the knife-edge settings dictionary.
        /// </summary>
        CLIP_LEVEL,
        MULTIPLIER,
        USE_PRIMARY_SECONDARY_AXES
    }
}
